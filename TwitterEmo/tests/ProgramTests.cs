/*
 * Starts the built TwitterEmo program for each test, types one line into it and checks its printed
 * output, both after training on the JSON or TSV file and when the data file is missing.
 */
using System.Diagnostics;
using Xunit;

namespace TwitterEmo.Tests;

/// <summary>
/// Uruchamia zbudowany program w pseudoterminalu (script), bo Main kończy się Console.ReadKey.
/// </summary>
public class ProgramTests
{
    /// <summary>
    /// Four levels above the test output directory; used as the working directory so the bare data
    /// file names passed to the program resolve there.
    /// </summary>
    static readonly string KatalogTwitterEmo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    static string Uruchom(string plik, string wpis)
    {
        var program = Path.Combine(AppContext.BaseDirectory, "TwitterEmo.dll");
        var start = new ProcessStartInfo("script", ["-qec", $"dotnet \"{program}\" \"{plik}\"", "/dev/null"])
        {
            WorkingDirectory = KatalogTwitterEmo,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var proces = Process.Start(start)!;
        proces.StandardInput.WriteLine(wpis);
        proces.StandardInput.Close();
        // Output is read to the end before waiting, so a full output pipe cannot block the child
        // while the test waits; the wait then allows up to 120 seconds.
        var wyjscie = proces.StandardOutput.ReadToEnd();
        Assert.True(proces.WaitForExit(120_000));
        return wyjscie;
    }

    [Theory]
    [InlineData("dane.json")]
    [InlineData("dane.tsv")]
    public void Main_TrenujeIPrzewidujeEmocjeWpisanegoPostu(string plik)
    {
        var wyjscie = Uruchom(plik, "Boję się burzy w nocy, strach");

        Assert.Contains("Wprowadź przykładowy tweet:", wyjscie);
        Assert.Contains("Przewidywana emocja: strach", wyjscie);
    }

    [Fact]
    public void Main_BrakPlikuNieTrenuje()
    {
        var wyjscie = Uruchom("brak.json", "");

        Assert.Contains("Nie znalezlismy pliku z danymi", wyjscie);
        Assert.Contains("Dane są puste, sprawdź plik Json", wyjscie);
        Assert.DoesNotContain("Pipeline dla modelu", wyjscie);
    }
}
