using System;
using System.Xml.XPath;
using System.Globalization;
using System.ComponentModel.Design;

namespace SytaTro
{
    public static class StringExtension
    {
        /// <summary>
        /// Retourne un DateTime à partir d'une chaîne de caractères transmise
        /// </summary>
        /// <param name="input">Chaîne de caractère à analyser</param>
        /// <param name="format">Format de description de la chaîne. Exemple : "yyyyMMdd"</param>
        /// <returns>DateTime si la conversion a réussi sinon null</returns>
        public static DateTime? StrToDateTime(this string input, string format)
        {
            DateTime dt;

            if ( input == null) return null;

            if (DateTime.TryParseExact(input, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;

            return null;
        }

        /// <summary>
        /// Retourne un DateTime à partir d'une chaîne de caractères transmise
        /// </summary>
        /// <param name="input">Chaîne de caractère à analyser</param>
        /// <param name="format">Format de description de la chaîne. Exemple : "yyyyMMdd"</param>
        /// <returns>DateTime si la conversion a réussi sinon defaultValue</returns>
        public static DateTime StrToDateTime(this string input, string format, DateTime defaultValue )
        {
            DateTime? dt = input.StrToDateTime(format);

            if (dt.HasValue)
                return dt.Value;

            return defaultValue;
        }


        /// <summary>
        /// Retourne un double à partir d'une string
        /// </summary>
        /// <returns>double</returns>
        public static double StrToDouble(this string input )
        {
            double dRes;

            if (input != null)
            {
                CultureInfo en_US = CultureInfo.CreateSpecificCulture("en-US");

                string str = input.Replace(",", ".");
 
                if (Double.TryParse(str, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, en_US, out dRes))
                {
                    return dRes;
                }
            }

            return 0;
        }

        /// <summary>
        /// Retourne un entier à partir d'une string
        /// </summary>
        /// <returns>int</returns>
        public static int StrToIntDef(this string input, int defaultValue = 0)
        {
            int iRes;

            
            if ( input != null && int.TryParse(input, out iRes))
                return iRes;
            
            return defaultValue;
        }


  
    }
}
