using Microsoft.ML;
using Xunit;

namespace FruitCap.Tests;

public class MLModelTests
{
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
        Assert.Equal("-1", etykiety[0]);
        Assert.Equal(["-1", "0", "1"], etykiety.Order());

        Assert.True(serwis.GetPewność(Mango) > serwis.GetPewność(Jablko));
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
        nowyContext.ComponentCatalog.RegisterAssembly(typeof(MLModel).Assembly);
        var silnik = nowyContext.Model.CreatePredictionEngine<MLModel.ModelInput, MLModel.ModelOutput>(nowyContext.Model.Load(plik, out _));
        File.Delete(plik);
        Assert.Equal("-1", silnik.Predict(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(Mango) }).PredictedLabel);
        Assert.NotEqual("-1", silnik.Predict(new MLModel.ModelInput { ImageSource = File.ReadAllBytes(Jablko) }).PredictedLabel);
    }
}
