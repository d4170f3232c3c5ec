/*
 * Checks how DataLoad reads TSV and JSON files: which rows are kept, how the third column maps to
 * Pozytywne, and that a missing file gives null while a JSON null gives an empty list.
 */
using Xunit;

namespace TwitterEmo.Tests;

public class DataLoadTests
{
    [Fact]
    public void WczytajDaneTsv_StosujeRegulyWierszy()
    {
        var plik = Path.GetTempFileName();
        try
        {
            // Only rows with at least three fields whose third field is 0 or 1 are kept, so "2"
            // and "x" are dropped and a fourth field is ignored.
            File.WriteAllLines(plik, ["krótka\tlinia", "zły\tradość\t2", "nie liczba\tradość\tx", "dobry dzień\tradość\t1\tnadmiar", "zły dzień\tsmutek\t0"]);
            var dane = DataLoad.WczytajDaneTsv(plik)!;
            Assert.Equal(["dobry dzień", "zły dzień"], dane.Select(t => t.Tweet));
            Assert.Equal(["radość", "smutek"], dane.Select(t => t.Emocja));
            Assert.Equal([true, false], dane.Select(t => t.Pozytywne));

            File.WriteAllLines(plik, ["krótka\tlinia", "zły\tradość\t5"]);
            Assert.Empty(DataLoad.WczytajDaneTsv(plik)!);
        }
        finally
        {
            File.Delete(plik);
        }
        Assert.Null(DataLoad.WczytajDaneTsv(plik));
    }

    [Fact]
    public void WczytajDane_JsonNullDajePustaListe()
    {
        var plik = Path.GetTempFileName();
        File.WriteAllText(plik, "null");
        try
        {
            Assert.Empty(DataLoad.WczytajDane(plik));
        }
        finally
        {
            File.Delete(plik);
        }
    }
}
