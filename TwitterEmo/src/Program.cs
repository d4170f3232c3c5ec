/*
 * Trains an emotion classifier on tweets and predicts the emotion of one tweet typed at the
 * console. The data file comes from the first argument, or from a fixed path if there is none. A
 * path ending in ".tsv" goes to the TSV loader, and any other path goes to the JSON loader. If the
 * data is empty the program exits before anything else runs; otherwise it builds and fits the
 * ML.NET pipeline, then predicts.
 */
using Microsoft.ML.Data;
using Microsoft.ML;
using Microsoft.ML.Transforms;
using Newtonsoft.Json;

namespace TwitterEmo
{

   internal class Program
    {

        static void Main(string[] args)
        {
            //Scieżka pliku dane.json
            string path = args.Length > 0 ? args[0] : @"C:\Users\briviza\source\repos\TwitterEmo\TwitterEmo\dane.json";
            // The first argument names the data file; only without one is the fixed path read.
            Console.WriteLine("Ścieżka do pliku " + path);

            //lista przechowująca dane z json
            List<TweetData>? tweetData = path.EndsWith(".tsv") ? DataLoad.WczytajDaneTsv(path) : DataLoad.WczytajDane(path);

            //Sprawdzenie czy plik json istnieje i jest prawidlowy
            if (tweetData == null || tweetData.Count == 0)
            {
                // An empty list covers both a missing file and JSON that deserializes to null, so
                // training never starts without rows.
                Console.WriteLine("Dane są puste, sprawdź plik Json");
                Console.ReadKey();
                return;
            }


            // Utworzenie MLContext
            var mlContext = new MLContext();

            // Załadowanie danych
            var dataView = mlContext.Data.LoadFromEnumerable(tweetData);

            //Przebuwsowywanie danych 
            Console.WriteLine("Pipeline dla modelu");
            // Tweet text becomes "Features", and Emocja is mapped to key-typed "Label" as the
            // multiclass SDCA trainer requires. MapKeyToValue turns PredictedLabel back into the
            // emotion string that TweetPredict reads; Pozytywne is not used.
            var pipeline = mlContext.Transforms.Text.FeaturizeText("Features", "Tweet") 
                .Append(mlContext.Transforms.Conversion.MapValueToKey("Label", nameof(TweetData.Emocja))) 
                .Append(mlContext.Transforms.NormalizeMinMax("Features"))
                .Append(mlContext.MulticlassClassification.Trainers.SdcaNonCalibrated("Label", "Features"))
                .Append(mlContext.Transforms.Conversion.MapKeyToValue("PredictedLabel"));
            
            //Trenowanie modelu
            var model = pipeline.Fit(dataView);

            //Test modelu 
            var prediction = mlContext.Model.CreatePredictionEngine<TweetData, TweetPredict>(model);

            Console.WriteLine("Wprowadź przykładowy tweet:");
            string tweetInput = Console.ReadLine();
            // Only Tweet is set, because the model builds its features from the text alone.
            var tweet = new TweetData { Tweet = tweetInput };

            var result = prediction.Predict(tweet);
            
            Console.WriteLine("Przewidywana emocja: " + result.PredictedEmocja);

            Console.WriteLine("Naciśnij dowolny klawisz, aby zakończyć");
            Console.ReadKey();
        }
    }
}
