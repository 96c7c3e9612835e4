using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace GarriVex
{
    public static class ConvertUtf8
    {
        /// <summary>
        /// Reads the whole input, repairs known garbled sequences with literal replacements and two
        /// regex passes, and then writes the text as code page 1252, overwriting any existing
        /// output file. On .NET Core and later, code page 1252 is only available once a code-pages
        /// encoding provider is registered.
        /// </summary>
        public static void ConvertFileToWindows1252(string inputPath, string outputPath)
        {
            string fileContent;

            // Leggi il file in UTF-8
            using (StreamReader reader = new StreamReader(inputPath, Encoding.UTF8, true))
            {
                // A byte order mark, if present, overrides UTF-8. Invalid UTF-8 bytes become
                // U+FFFD, the character the regexes below match.
                fileContent = reader.ReadToEnd();
            }

            // Sostituisci i caratteri malformati
            fileContent = fileContent
                .Replace("Ă©", "é")
                .Replace("Ă¨", "è")
                .Replace("Ă\u00A0", "à")
                .Replace("Ă¢", "â")
                .Replace("Ăª", "ê")
                .Replace("Ă®", "î")
                .Replace("Ă´", "ô")
                .Replace("Ă»", "û")
                .Replace("Ă§", "ç")
                .Replace("Ă¹", "ù")
                .Replace("Ă¼", "ü")
                .Replace("Ă¶", "ö")
                .Replace("Ă«", "ë")
                .Replace("Ă¯", "ï")
                .Replace("â€™", "’")
                .Replace("â€“", "–")
                .Replace("â€œ", "“")
                .Replace("â€\u009D", "”")
                .Replace("â€˜", "‘")
                .Replace("â€¢", "•")
                .Replace("â€¦", "…")
                .Replace("â€¡", "‡")
                .Replace("â€", "†")
                .Replace("â‚¬", "€");

            // Sostituisci con § il carattere non riconosciuto che segue una parola di quattro caratteri
            fileContent = Regex.Replace(fileContent, @"(?<=\b\w{4})�", "§", RegexOptions.IgnoreCase);
            // The lookbehind needs a word boundary before the four word characters, so it only
            // matches after words of exactly four characters. For example, "abcd<b>§</b>" becomes
            // "abcd§", and the tags around it are dropped.
            fileContent = Regex.Replace(fileContent, @"(?<=\b\w{4})<[^>]*?>§<\/[^>]*?>", "§", RegexOptions.IgnoreCase);

            // Determina il charset in cui convertire il file
            Encoding windows1252 = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), new DecoderExceptionFallback());

            // Converti il file nel nuovo charset
            byte[] windows1252Bytes = windows1252.GetBytes(fileContent);
            // Characters that code page 1252 cannot represent are already "?" in the result.
            string result = windows1252.GetString(windows1252Bytes);

            // Scrittura del file di output
            using (StreamWriter writer = new StreamWriter(outputPath, false, windows1252))
            {
                writer.Write(result);
            }
        }
    }
}
