/*
 * Holds one captcha photo's file path, mango verdict and model confidence score.
 */
using FruitCap.Pages;
using System.Reflection.PortableExecutable;

namespace FruitCap
{
    public class Zdjecie
    {
        public string Sciezka { get; set; }
        public bool CzyMango { get; set; }
        public double Pewnosc { get; set; }
    }
}
