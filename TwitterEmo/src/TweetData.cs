namespace TwitterEmo;
using Microsoft.ML.Data;
//wczytanie danych 
/// <summary>
/// Przechowuje właściwości pojedyncznego tweetu
/// </summary>
internal class TweetData
{
    /// <summary>
    /// Zawartosc tweetu
    /// LoadColumn indexes are unused by LoadFromEnumerable, which maps columns by property name.
    /// </summary>
    [LoadColumn(0)]

    public string Tweet
    { get; set; }

    /// <summary>
    /// Emocja wywnioskowana z text_id
    /// </summary>
    [LoadColumn(1)]

    public string Emocja 
    { get; set; }

    /// <summary>
    /// Wartość boolowska wyrażająca czy dany
    /// tweet wyraża emocje pozytywne czy też negatywne
    /// </summary>
    [LoadColumn(2)]

    public bool Pozytywne
    { get; set; }

}


/// <summary>
/// Predict Klasa opisująca predykcję emocji wywnioskowaną przez algorytm
/// </summary>
internal class TweetPredict
{
    /// <summary>
    /// Bound to ML.NET's PredictedLabel output column, so the model's predicted class is read
    /// into this property.
    /// Binds to the PredictedLabel column restored to a string by MapKeyToValue.
    /// </summary>
    [ColumnName("PredictedLabel")] 

    public string PredictedEmocja
    { get; set; }

}
