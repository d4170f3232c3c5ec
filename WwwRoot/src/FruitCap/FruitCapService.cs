using System.IO;
using Microsoft.ML;
using Microsoft.ML.Data;
using System.Linq;
using System.Collections.Generic;

namespace FruitCap
{
    /// <summary>
    /// Each call lists the folder and runs the classifier once per file, so building the list costs
    /// one prediction per photo and nothing is cached between calls.
    /// </summary>
    public class FruitCapService
    {
        /// <summary>
        /// Pobiera liste zdjec z folderu
        /// </summary>
        /// <returns>Zwraca folder</returns>
        public List<Zdjecie> PobierzZdjecia()
        {
            // The relative path is resolved against the process working directory, so the folder
            // is found only when the host starts from the project root.
            var sciezkaFolderu = Path.Combine("wwwroot", "FruitCap", "FotkiCaptcha"); // Ścieżka do folderu
            // The page maps click number N to list position N-1, so the files are sorted by name
            // length, then name: FotkaCaptcha{N-1}.png stands at position N-1.
            var zdjecia = Directory.GetFiles(sciezkaFolderu) // Pobierz wszystkie pliki w folderze
                .OrderBy(sciezka => sciezka.Length).ThenBy(sciezka => sciezka, StringComparer.Ordinal)
                .Select(sciezka => new Zdjecie
                {
                    Sciezka = sciezka, // Sciezka do zdjecia
                    CzyMango = RozpoznajMango(sciezka) // Sprawdź, czy zdjęcie zawiera mango
                })
                .ToList();

            return zdjecia; // Zwróc liste zdjec
        }

        /// <summary>
        /// Rozpoznaje czy zdjęcie zawiera mango
        /// </summary>
        /// <param name="sciezka">Ścieżka do zdjęcia</param>
        /// <returns>Boolean czy zdjęcie zawiera mango</returns>
        public bool RozpoznajMango(string sciezka)
        {
            // Utwórz obiekt wejściowy dla modelu
            var wejscieDanych = new MLModel.ModelInput()
            {
                ImageSource = File.ReadAllBytes(sciezka) // Dane pobierane z pliku zdjęcia
            };

            // All predictions share the single lazily created engine in MLModel.
            MLModel.ModelOutput wyjsciePredykcji = MLModel.Predict(wejscieDanych); // Szacowanie wyniku na podstawie dostarczonych danych wejściowych

            // The photo counts as mango when the model's top label (PredictedLabel) is "-1", the
            // first label in MLModel's label order.
            bool czyMango = wyjsciePredykcji.PredictedLabel == "-1"; // Przyjęcie że etykieta "-1" oznacza mango

            return czyMango; // Zwraca wynik
        }

        /// <summary>
        /// Pobiera pewność, że zdjęcie zawiera mango
        /// </summary>
        /// <param name="sciezka">Ścieżka do zdjęcia</param>
        /// <returns>Dobule reprezentujący pewność, że zdjęcie zawiera mango</returns>
        public double GetPewność(string sciezka)
        {
            // Utwórz obiekt wejściowy dla modelu
            var wejscieDanych = new MLModel.ModelInput()
            {
                ImageSource = File.ReadAllBytes(sciezka) // Dane pobierane z pliku zdjęcia
            };

            MLModel.ModelOutput wyjsciePredykcji = MLModel.Predict(wejscieDanych); // Szacowanie wyniku na podstawie dostarczonych danych wejściowych

            return wyjsciePredykcji.Score[0]; // Zwraca wynik
        }

        /// <summary>
        /// Sprawdza czy użytkownik zaznaczył dobrze
        /// </summary>
        /// <param name="zaznaczoneZdjecia">Lista reprezentująca ścieżki do zdjęć o indeksie odpowiadającym indeksowi okna graficznego na którym użytkownik kliknął</param>
        /// <param name="listaZdjec">Lista obiektów zdjęć z informacjami o zdjęciu</param>
        /// <returns>String reprezentujący komunikat sukcesu lub porażki</returns>
        public string SprawdzOdpowiedz(List<string> zaznaczoneZdjecia, List<Zdjecie> listaZdjec)
        {
            var toleranceThreshold = 0.05; // Tolerancja liczby błędów w odniesieniu do ilości zdjęć w CAPTCHIE

            // Sprawdzenie czy użytkownik zaznaczył mango
            int mango = 0;
            for (int i = 0; i < zaznaczoneZdjecia.Count; i++)
            {
                // Single throws if the selected path matches no photo or more than one; selections
                // come from this same list, so each matches exactly once.
                if (listaZdjec.Single(x => x.Sciezka == zaznaczoneZdjecia[i]).CzyMango)
                    mango++;
            }

            // Obliczenie ilości prawdziwych odpowiedzi
            int prawdziwe = listaZdjec.Where(x => x.CzyMango == true).Count();
            int bledne = zaznaczoneZdjecia.Count - mango; // Zaznaczone zdjęcia, które nie są mango

            // Procentowy wynik błędnych odpowiedzi (zaznaczone nie-mango i pominięte mango)
            double result = (double)(bledne + prawdziwe - mango) / listaZdjec.Count;
            // Up to toleranceThreshold of the photos may be answered wrong; with 16 photos none may.
            double roznica = result - toleranceThreshold;


            // Photos wrongly selected are reported before mango left out.
            if (roznica > 0 && bledne > 0)
            {
                return $"Niepowodzenie. Podano za dużo mango: {bledne} za dużo.";
            } 
            else if (roznica > 0) 
            {
                return $"Niepowodzenie. Podano za mało mango: {prawdziwe - mango} za mało.";
            }
            else
            {
                return "Sukces";
            }
        }
    }

}
