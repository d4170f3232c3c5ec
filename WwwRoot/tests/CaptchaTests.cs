/*
 * Exercises the FruitCap captcha by rendering the Captcha component with bUnit against a singleton
 * FruitCapService, checking that clicks select and unselect images, submitting a known set of
 * windows, and calling SprawdzOdpowiedz directly to pin its messages.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FruitCap.Tests;

public class CaptchaTests : BunitContext
{
    public CaptchaTests()
    {
        // FruitCapService czyta wwwroot/ względem katalogu roboczego, jak przy starcie z katalogu projektu.
        Directory.SetCurrentDirectory(MLModelTests.KatalogWwwRoot);
        Services.AddSingleton<FruitCapService>();
    }

    /// <summary>
    /// Windows are addressed by the numeric id of their img element, from 1 to 16.
    /// </summary>
    static void Kliknij(IRenderedComponent<Captcha> strona, int okno) => strona.Find($"img[id=\"{okno}\"]").Click();

    [Fact]
    public void Klikniecie_ZaznaczaIOdznaczaPokazaneZdjecie()
    {
        var strona = Render<Captcha>();
        for (int okno = 1; okno <= 16; okno++)
        {
            Kliknij(strona, okno);
            // Window n lists FotkaCaptcha(n-1).png, so window ids are one-based and file numbers
            // zero-based; the second click must empty the list again.
            Assert.EndsWith($"FotkaCaptcha{okno - 1}.png", Assert.Single(strona.FindAll("li")).TextContent);
            Kliknij(strona, okno);
            Assert.Empty(strona.FindAll("li"));
        }
    }

    [Fact]
    public void Zatwierdz_ZaznaczoneMangoDajeSukces()
    {
        var strona = Render<Captcha>();
        foreach (var okno in new[] { 2, 6, 9, 13, 16 })
            Kliknij(strona, okno);
        strona.Find("button").Click();
        Assert.Equal("Sukces", strona.FindAll("b").Last().TextContent);
    }

    [Fact]
    public void SprawdzOdpowiedz_OcenaZaznaczenia()
    {
        var serwis = new FruitCapService();
        List<Zdjecie> Zdjecia(int ile, params int[] mango) =>
            Enumerable.Range(0, ile).Select(i => new Zdjecie { Sciezka = $"z{i}", CzyMango = mango.Contains(i) }).ToList();
        var szesnascie = Zdjecia(16, 0, 1, 2);

        Assert.Equal("Sukces", serwis.SprawdzOdpowiedz(["z2", "z0", "z1"], szesnascie));
        Assert.Equal("Niepowodzenie. Podano za mało mango: 2 za mało.", serwis.SprawdzOdpowiedz(["z1"], szesnascie));
        Assert.Equal("Niepowodzenie. Podano za mało mango: 3 za mało.", serwis.SprawdzOdpowiedz([], szesnascie));
        Assert.Equal("Niepowodzenie. Podano za dużo mango: 1 za dużo.", serwis.SprawdzOdpowiedz(["z0", "z1", "z2", "z5"], szesnascie));
        // A wrong pick counts as too many even when mangoes are missed: z0, z7 and z9 give one hit
        // and two extras, hence "2 za dużo".
        Assert.Equal("Niepowodzenie. Podano za dużo mango: 2 za dużo.", serwis.SprawdzOdpowiedz(["z0", "z7", "z9"], szesnascie));

        var dwadziesciaJeden = Zdjecia(21, 0, 1, 2);
        // With 21 images, one missing or one extra mango still passes while two missing fails;
        // with 16 images there is no such margin.
        Assert.Equal("Sukces", serwis.SprawdzOdpowiedz(["z0", "z1"], dwadziesciaJeden));
        Assert.Equal("Sukces", serwis.SprawdzOdpowiedz(["z0", "z1", "z2", "z3"], dwadziesciaJeden));
        Assert.Equal("Niepowodzenie. Podano za mało mango: 2 za mało.", serwis.SprawdzOdpowiedz(["z0"], dwadziesciaJeden));
    }
}
