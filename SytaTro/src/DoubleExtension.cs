using System.Xml.XPath;
using System.Globalization;

namespace SytaTro
{
    public static class DoubleExtension
    {
        /// <summary>
        /// Retourne une string à partir d'un double, au format anglais avec deux décimales
        /// </summary>
        /// <returns>string</returns>
        public static string ToEnString(this double input)
        {
            CultureInfo en_US = CultureInfo.CreateSpecificCulture("en-US");

            return string.Format(en_US, "{0:0.00}", input);
        }


    }
}
