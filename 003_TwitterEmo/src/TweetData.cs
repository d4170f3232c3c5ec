namespace TwitterEmo;
using Microsoft.ML.Data;
//wczytanie danych 
internal class TweetData
{
    /// <summary>
    /// LoadColumn indexes are unused by LoadFromEnumerable, which maps columns by property name.
    /// </summary>
    [LoadColumn(0)]

    public string Tweet
    { get; set; }

    [LoadColumn(1)]

    public string Emocja 
    { get; set; }

    [LoadColumn(2)]

    public bool Pozytywne
    { get; set; }

}


internal class TweetPredict
{
    /// <summary>
    /// Binds to the PredictedLabel column restored to a string by MapKeyToValue.
    /// </summary>
    [ColumnName("PredictedLabel")] 

    public string PredictedEmocja
    { get; set; }

}
