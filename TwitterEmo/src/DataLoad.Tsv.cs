using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.ML.Data;

namespace TwitterEmo
{
    internal partial class DataLoad
    {
        /// <summary>
        /// Wczytuje obiekt klasy data z pliku tsv
        /// </summary>
        /// <param name="path">Ścieżka do pliku </param>
        /// <returns>Lista tweetów wczytana z pliku </returns>
        public static List<TweetData>? WczytajDaneTsv(string path) //Wczytanie tweetow
        {
            int res = 0;
            bool validParse = false;
            List<TweetData>? listTweetData = new List<TweetData>(); //Lista zawierająca pojedyncze tweety
            string[] splitedData;
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path); //Wszystkie linie pliku
                for (int i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    splitedData = line.Split('\t'); //Split linii po '\t' znaku
                    // Lines with fewer than three tab-separated fields are skipped; extra fields
                    // beyond the third are ignored.
                    if (splitedData.Length < 3) continue;
                    // Reset per row so a previous row's result cannot let an unparsed flag
                    // through.
                    validParse = false;
                    TweetData tweetData = new()
                    {
                        Tweet = splitedData[0],
                        Emocja = splitedData[1],
                        Pozytywne = int.TryParse(splitedData[2], out res) ? res == 1 : false
                    };
                    if (tweetData != null && int.TryParse(splitedData[2], out res))
                    {
                        validParse = res == 1 || res == 0;
                    }
                    // Rows whose third column is not an integer, or is an integer other than 0 or
                    // 1, are dropped here, so Pozytywne is only ever set from a real 0/1 flag.
                    if (!validParse) continue;
                    listTweetData.Add(tweetData);
                }
                return listTweetData;
            }
            // A missing file gives null, while an existing file with no valid rows gives an empty
            // list, so callers must check both.
            return null;
        }
    }
}
