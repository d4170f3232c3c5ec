namespace TwitterEmo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
internal partial class DataLoad
{
    /// <summary>
    /// Returns an empty list instead of throwing when the file is missing or the JSON is the
    /// literal null, so callers need only check Count.
    /// </summary>
    public static List<TweetData> WczytajDane(string path)
    {
        // sprawdzenie czy plik istnieje
        if (!File.Exists(path)) 
        {
            Console.WriteLine("Nie znalezlismy pliku z danymi");

            //brak danych wychodzimy
            return new List<TweetData>();
        }

        //wczytanie pliku do tesktu
        string jsonContent = File.ReadAllText(path);

        //deserializacja do listy pliku
        return JsonConvert.DeserializeObject<List<TweetData>>(jsonContent) ?? new List<TweetData>(); 
    }


}
