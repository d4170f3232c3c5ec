/*
 * Tests the image model behind FruitCap: predictions on the labelled training folders, the ranked
 * label list, confidence, one shared engine used concurrently, starting the web app from a copy
 * outside its project directory, and retraining, saving and reloading a model.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.ML;
using Xunit;

namespace FruitCap.Tests;

public class MLModelTests
{
    /// <summary>
    /// Four levels above the test output directory, then src/WwwRoot; CaptchaTests also switches
    /// into this directory.
    /// </summary>
    public static readonly string KatalogWwwRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/WwwRoot"));
    static readonly string Mango = Path.Combine(KatalogWwwRoot, "wwwroot/FruitCap/FotkiCaptcha/FotkaCaptcha1.png");
    static readonly string Jablko = Path.Combine(KatalogWwwRoot, "wwwroot/FruitCap/FotkiCaptcha/FotkaCaptcha0.png");

    [Fact]
    public void Model_RozpoznajeMango()
    {
        var serwis = new FruitCapService();
        var zdjecia = Directory.GetFiles(Path.Combine(KatalogWwwRoot, "wwwroot/FruitCap/Zdjecia_Tablica"), "*.png", SearchOption.AllDirectories);
        foreach (var zdjecie in zdjecia)
            Assert.Equal(Path.GetFileName(Path.GetDirectoryName(zdjecie)) == "-1", serwis.RozpoznajMango(zdjecie));

        var etykiety = MLModel.PredictAllLabels(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(Mango) }).Select(p => p.Key).ToList();
        // For the mango image the top-ranked label must be "-1", and the labels must be exactly
        // "-1", "0" and "1" in some order.
        Assert.Equal("-1", etykiety[0]);
        Assert.Equal(["-1", "0", "1"], etykiety.Order());

        Assert.True(serwis.GetPewność(Mango) > serwis.GetPewność(Jablko));

        // Strony captcha przewidują naraz na jednym silniku.
        var naRaz = new string[64];
        Parallel.For(0, naRaz.Length, i => naRaz[i] = MLModel.Predict(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(i % 2 == 0 ? Mango : Jablko) }).PredictedLabel);
        // Even indexes used the mango image, so only they may come back as "-1".
        Assert.All(naRaz, (etykieta, i) => Assert.Equal(i % 2 == 0, etykieta == "-1"));
    }

    [Fact]
    public async Task Start_PozaKatalogiemWwwRootZArgumentamiWczytujeModel()
    {
        // Kopia programu w katalogu bez "WwwRoot", z modelem obok i adresem w argumentach.
        var kopia = Directory.CreateTempSubdirectory().FullName;
        foreach (var plik in Directory.GetFiles(AppContext.BaseDirectory))
            File.Copy(plik, Path.Combine(kopia, Path.GetFileName(plik)));
        // GetFiles copies only top-level files, so the runtimes subfolder is linked instead of
        // copied.
        Directory.CreateSymbolicLink(Path.Combine(kopia, "runtimes"), Path.Combine(AppContext.BaseDirectory, "runtimes"));
        File.Copy(Path.Combine(KatalogWwwRoot, "../../MLModel.zip"), Path.Combine(kopia, "MLModel.zip"));
        // Binding to port 0 lets the OS pick a free port, which is released right away for the app
        // to take.
        var gniazdo = new TcpListener(IPAddress.Loopback, 0);
        gniazdo.Start();
        var adres = $"http://127.0.0.1:{((IPEndPoint)gniazdo.LocalEndpoint).Port}";
        gniazdo.Stop();

        // The working directory stays in the project's WwwRoot so wwwroot content is found there,
        // while the DLL and model come from the copy.
        using var proces = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(kopia, "WwwRoot.dll"), "--urls", adres]) { WorkingDirectory = KatalogWwwRoot, RedirectStandardOutput = true })!;
        using var klient = new HttpClient();
        HttpResponseMessage? odpowiedz = null;
        // Connection failures are retried every 500 ms, up to 120 attempts, until the app answers.
        for (int proba = 0; odpowiedz == null && proba < 120; proba++)
        {
            try { odpowiedz = await klient.GetAsync($"{adres}/captcha"); }
            catch (HttpRequestException) { await Task.Delay(500); }
        }
        proces.Kill();
        Directory.Delete(kopia, true);

        Assert.Equal(HttpStatusCode.OK, odpowiedz?.StatusCode);
        Assert.Contains("FotkaCaptcha15.png", await odpowiedz.Content.ReadAsStringAsync());
    }

    [Fact]
    public void RetrainModel_ZapisanyModelWczytujeSieIRozpoznajeMango()
    {
        var mlContext = new MLContext();
        var dane = MLModel.LoadImageFromFolder(mlContext, Path.Combine(KatalogWwwRoot, "wwwroot/FruitCap/Zdjecia_Tablica"));
        var model = MLModel.RetrainModel(mlContext, dane);
        var plik = Path.GetTempFileName();
        mlContext.Model.Save(model, dane.Schema, plik);

        var nowyContext = new MLContext();
        // Registering the MLModel assembly lets the fresh context resolve components from that
        // assembly when it loads the saved file.
        nowyContext.ComponentCatalog.RegisterAssembly(typeof(MLModel).Assembly);
        var silnik = nowyContext.Model.CreatePredictionEngine<MLModel.ModelInput, MLModel.ModelOutput>(nowyContext.Model.Load(plik, out _));
        File.Delete(plik);
        Assert.Equal("-1", silnik.Predict(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(Mango) }).PredictedLabel);
        Assert.NotEqual("-1", silnik.Predict(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(Jablko) }).PredictedLabel);
    }
}
