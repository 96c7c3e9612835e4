/*
 * Static helpers that read XPath values from XmlDocument nodes, with empty-string or default
 * fallbacks, and that load an XML file. LoadFileToXmlDocument picks an encoding path from the
 * file's first line, then parses. If parsing fails, it applies one regex repair before a final
 * parse.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using log4net.Config;

namespace SytaTro
{
    public class XmlHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(XmlHelper));
        /// <summary>
        /// A missing node gives an empty string rather than null.
        /// </summary>
        public static string SelectSingleTextNode(XmlNode rootNode, string xpath)
        {
            string value = "";
            XmlNode node = rootNode.SelectSingleNode(xpath);
            if (node != null)
            {
                value = node.InnerText ?? "";
            }
            return value;
        }

        /// <summary>
        /// A missing node becomes an empty string, which TryParse rejects, so both a missing node
        /// and non-numeric text give defaultValue.
        /// </summary>
        public static int SelectSingleIntNode(XmlNode rootNode, string xpath, int defaultValue)
        {
            int value = defaultValue;
            int iV = 0;
            if (int.TryParse(SelectSingleTextNode(rootNode, xpath), out iV))
            {
                value = iV;
            }
            return value;
        }

        /// <summary>
        /// Reads node.Value, which is null for element nodes, so an XPath that selects an element
        /// yields an empty string. Content comes back only for attribute or text nodes.
        /// </summary>
        public static string SelectSingleValueNode(XmlDocument doc, string xpath, XmlNamespaceManager nsmgr)
        {
            string value = "";
            XmlNode node = doc.SelectSingleNode(xpath, nsmgr);
            if (node != null)
            {
                value = node.Value ?? "";
            }
            return value;
        }

        /// <summary>
        /// Returns the root name without its prefix, or an empty string when there is no root
        /// element.
        /// </summary>
        public static string RootElementLocalName(XmlDocument doc)
        {
            string value = "";
            if (doc.DocumentElement != null)
            {
                value = doc.DocumentElement.LocalName ?? "";
            }
            return value;
        }

        public static XmlDocument LoadFileToXmlDocument(FileInfo fi)
        {
            var xmlString = string.Empty;
            //sans déclaration xml, le fichier est lu en iso-8859-1 et converti en utf-8
            using (StreamReader sr = new StreamReader(fi.FullName))
            {
                // An empty file has no first line: it is read as a file without declaration, and
                // LoadXml rejects it.
                if ((sr.ReadLine() ?? "").StartsWith("<?xml"))
                {
                    // With a declaration present, File.ReadAllText reads the whole file again
                    // using its default encoding detection.
                    xmlString = System.IO.File.ReadAllText(fi.FullName);
                }
                else
                {
                    // Prepends a utf-8 declaration and reads the text as iso-8859-1. In that
                    // encoding every byte decodes to one character, so no byte sequence fails to
                    // decode.
                    var src = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" + System.IO.File.ReadAllText(fi.FullName, Encoding.GetEncoding("iso-8859-1"));
                    var srcEncoding = Encoding.GetEncoding("iso-8859-1");
                    var destEncoding = Encoding.UTF8;
                    byte[] arrSrc = srcEncoding.GetBytes(src);
                    byte[] arrSrcConverted = Encoding.Convert(srcEncoding, destEncoding, arrSrc);
                    xmlString = destEncoding.GetString(arrSrcConverted);
                }
            }
            var doc = new System.Xml.XmlDocument();
            try
            {
                doc.LoadXml(xmlString);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Fichier Xml invalide: {0}\nTentative de réparation", e.Message);
                // Matches an attribute value made of digits followed by a doubled closing quote,
                // and the replacement keeps one quote: Count="2"" becomes Count="2".
                Regex regex = new Regex(@"=\""(\d*)\""\""", RegexOptions.Compiled | RegexOptions.CultureInvariant);
                if (regex.IsMatch(xmlString))
                {
                    xmlString = regex.Replace(xmlString, "=\"$1\"");

                }
                // This second parse is outside the try. If the repair does not apply, or the text
                // is still invalid, the exception reaches the caller.
                doc.LoadXml(xmlString);
            }
            return doc;
        }
    }
}
