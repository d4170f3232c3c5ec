/*
 * Loads a trained image classifier from MLModel.zip and serves predictions from one shared, lazily
 * built engine, and also holds the code to build and retrain that pipeline. ModelInput bytes are
 * decoded by the registered custom mapping, then resized and scored across three labels. Predict
 * locks the engine, so concurrent callers take turns. The model's folder is derived once from the
 * program's own path, in static fields that must keep their order. LoadImageFromFolder supplies
 * training data, and its subfolder names become the labels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Image;
using System.Diagnostics.CodeAnalysis;

namespace FruitCap
{
    public class MLModel
    {
        public class ModelInput
        {
            [ColumnName("Label"), LoadColumn(0)]
            public string? Label { get; set; }

            [ColumnName("ImageSource"), LoadColumn(1)]
            public byte[] ImageSource { get; set; } // Tablica bajtów reprezentująca dane zdjęcia
        }

        public class ModelOutput
        {
            [ColumnName("Label")]
            public uint Label { get; set; } // Wartość jaką powinien wartowawać przypadek

            [ColumnName("ImageSource")]
            public byte[] ImageSource { get; set; } // Tablica bajtów reprezentująca dane zdjęcia

            [ColumnName("PredictedLabel")]
            public string PredictedLabel { get; set; }

            [ColumnName("Score")]
            public float[] Score { get; set; } // Obliczona wartość dla wkażdej klasy w danych treningowych.
        }

        public class ModelObraz
        {
            [ColumnName("image"), ImageType(224, 224)]
            public MLImage? Obraz { get; set; } // Zdjęcie zdekodowane z bajtów
        }

        /// <summary>
        /// Dekoduje bajty ImageSource do kolumny "image"; nazwa kontraktu pozwala wczytać zapisany model.
        /// </summary>
        [CustomMappingFactoryAttribute("DekodujZdjecie")]
        public class DekodujZdjecie : CustomMappingFactory<ModelInput, ModelObraz>
        {
            /// <summary>
            /// A null ImageSource makes the MemoryStream constructor throw, so every input must
            /// carry image bytes.
            /// </summary>
            public override Action<ModelInput, ModelObraz> GetMapping() =>
                (wejscie, wyjscie) => wyjscie.Obraz = MLImage.CreateFromStream(new MemoryStream(wejscie.ImageSource));
        }

        /// <summary>
        /// Static fields initialise in text order, so each of these path fields must stay below the
        /// fields it reads.
        /// </summary>
        private static string ProgramPath = Environment.GetCommandLineArgs()[0]; // Ścieżka programu, bez argumentów
        private static string FullPath = Path.GetFullPath(ProgramPath);
        private static string FruitCapPath = Path.GetDirectoryName(FullPath);
        /// <summary>
        /// The path is cut just after the first "WwwRoot" in any case. If the text is absent,
        /// the model is looked for beside the program.
        /// </summary>
        private static int wwwRootIndex = FruitCapPath.IndexOf("WwwRoot", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Example: a program folder ending in WwwRoot/src/FruitCap/bin gives a prefix ending at
        /// WwwRoot, so MLModel.zip is read from that WwwRoot folder.
        /// </summary>
        private static string wwwRootPath = wwwRootIndex < 0 ? FruitCapPath : FruitCapPath.Substring(0, wwwRootIndex + "WwwRoot".Length);

        /// <summary>
        /// The factory runs on the first access to Value, and Lazy builds the engine only once
        /// across threads. If the factory throws, Lazy stores that exception and rethrows it on
        /// each later access.
        /// </summary>
        public static readonly Lazy<PredictionEngine<ModelInput, ModelOutput>> PredictEngine =
            new Lazy<PredictionEngine<ModelInput, ModelOutput>>(() =>
            {
                try
                {
                    var mlContext = new MLContext();
                    mlContext.ComponentCatalog.RegisterAssembly(typeof(MLModel).Assembly); // Rejestracja DekodujZdjecie przed wczytaniem modelu

                    ITransformer trainedModel;
                    // The file is opened read-only, and FileShare.ReadWrite lets other handles
                    // keep it open. A missing file raises an exception that the AggregateException
                    // handler below does not catch.
                    using (FileStream stream = new FileStream(
                        Path.Combine(wwwRootPath, "MLModel.zip"),
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        trainedModel = mlContext.Model.Load(stream, out var modelInputSchema);
                    }

                    // The engine binds the ModelInput and ModelOutput properties to the model's
                    // columns by their ColumnName attributes.
                    return mlContext.Model.CreatePredictionEngine<ModelInput, ModelOutput>(trainedModel);
                }
                catch (AggregateException ae)
                {
                    StringBuilder sb = new StringBuilder();
                    // Flatten unwraps nested AggregateExceptions, so each inner failure gives one
                    // line, and a missing native library also gets its name appended.
                    foreach (var e in ae.Flatten().InnerExceptions)
                    {
                        var message = $"Exception: {e.GetType().FullName} | {e.Message}";
                        if (e is DllNotFoundException dllNotFoundException)
                        {
                            message = $"{message}, file not found: {dllNotFoundException.TypeName}";
                        }

                        sb.AppendLine(message);
                    }
                    sb.Append(
                        $"Is OS platform supported: {RuntimeInformation.IsOSPlatform(OSPlatform.Create(FruitCapPath))}");

                    // The gathered text replaces the AggregateException, while other exception
                    // types leave the factory as they are.
                    throw new InvalidOperationException(sb.ToString());
                }
            });

        /// <summary>
        /// Use this method to predict scores for all possible labels.
        /// </summary>
        public static IOrderedEnumerable<KeyValuePair<string, float>> PredictAllLabels(ModelInput input)
        {
            var result = Predict(input); // Predict blokuje wspólny silnik
            return GetSortedScoresWithLabels(result);
        }

        public static IOrderedEnumerable<KeyValuePair<string, float>> GetSortedScoresWithLabels(ModelOutput result)
        {
            // These labels are paired with Score by position, so they must follow the key order
            // set in BuildPipeline. A Score with fewer than three entries throws.
            string[] unsortedLabels = new string[] { "-1", "0", "1" };

            var unsortedScores = result.Score;

            var labelsWithScores = unsortedLabels.Select((key, index) => new
            {
                Label = key,
                Score = unsortedScores[index]
            }).ToDictionary(x => x.Label, x => x.Score);

            // Example: a Score of 0.7, 0.2 and 0.1 yields "-1" 0.7, "0" 0.2, "1" 0.1 in that
            // order, so the first pair is the top label.
            var sorted = labelsWithScores.OrderByDescending(c => c.Value);
            // Every call also writes all three pairs to the console.
            Console.WriteLine("All the labels with their probability");
            foreach (var pair in sorted)
            {
                Console.WriteLine("{0}, {1}", pair.Key, pair.Value);
            }
            Console.WriteLine();

            return sorted;
        }

        /// <summary>
        /// Use this method to predict on <see cref="ModelInput"/>.
        /// </summary>
        /// <param name="input">model input.</param>
        /// <returns><seealso cref=" ModelOutput"/></returns>
        public static ModelOutput Predict(ModelInput input)
        {
            var predEngine = PredictEngine.Value;
            lock (predEngine) // PredictionEngine nie jest bezpieczny wątkowo
            {
                return predEngine.Predict(input);
            }
        }

        /// <summary>
        /// Returns an unfitted chain, which RetrainModel fits. A model saved from it loads only
        /// after the DekodujZdjecie contract is registered, as PredictEngine does.
        /// </summary>
        public static IEstimator<ITransformer> BuildPipeline(MLContext mlContext)
        {
            // Data process configuration with pipeline data transformations 
            var pipeline = mlContext.Transforms.CustomMapping(new DekodujZdjecie().GetMapping(), contractName: "DekodujZdjecie")
                            .Append(mlContext.Transforms.Conversion.MapValueToKey("Label", keyOrdinality: ValueToKeyMappingEstimator.KeyOrdinality.ByValue)) // Kolejność Score: "-1", "0", "1"
                            .Append(mlContext.Transforms.ResizeImages(outputColumnName: "image", imageWidth: 224, imageHeight: 224, inputColumnName: "image"))
                            .Append(mlContext.Transforms.ExtractPixels(outputColumnName: "image", interleavePixelColors: true))
                            .Append(mlContext.Transforms.Concatenate("Features", new[] { "image" }))
                            .Append(mlContext.Transforms.NormalizeMinMax("Features", "Features"))
                            .AppendCacheCheckpoint(mlContext)
                            .Append(mlContext.MulticlassClassification.Trainers.LbfgsMaximumEntropy("Label", "Features"))
                            .Append(mlContext.Transforms.Conversion.MapKeyToValue("PredictedLabel"));

            return pipeline;
        }

        /// <summary>
        /// Each call trains a fresh pipeline on trainData and leaves MLModel.zip and the shared
        /// engine untouched.
        /// </summary>
        public static ITransformer RetrainModel(MLContext mlContext, IDataView trainData)
        {
            var pipeline = BuildPipeline(mlContext);
            var model = pipeline.Fit(trainData);
            return model;
        }

        public static IDataView LoadImageFromFolder(MLContext mlContext, string folder)
        {
            // Every file under folder, at any depth, is taken as an image, whatever its extension.
            var fileNames = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
            var labels = fileNames.Select(c =>
            {
                // The label is the name of the file's immediate parent folder, so folder/-1/a.png
                // gets "-1". A file lying directly in folder takes that folder's own name.
                var directory = Path.GetDirectoryName(c);
                return Path.GetFileName(directory);
            });

            // The Select is deferred, so file bytes are read as the data view is iterated, not
            // here.
            var images = labels.Select((value, index) => new ModelInput
            {
                Label = value,
                ImageSource = File.ReadAllBytes(fileNames[index])
            });

            return mlContext.Data.LoadFromEnumerable(images);
        }
    }
}
