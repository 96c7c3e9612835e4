/*
 * Extension helpers over System.Xml and LINQ to XML: reading attributes and XPath results with
 * fallbacks, and producing file or string output. The XPath readers return the supplied default
 * when the node is missing, and the integer reader also does so when the text does not parse.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using log4net;
using log4net.Config;

namespace SytaTro
{
    public static class XmlDocumentExtension
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(XmlDocumentExtension));
        /// <summary>
        /// Writes the serialized document with LF line ends and no space before a self-closing
        /// '/&gt;'. The replacements act on the whole text, so matching sequences inside text
        /// content change too.
        /// </summary>
        public static void UnixSave(this XmlDocument document, string filename)
        {
            var s = document.OuterXml;
            s = s.Replace("\r\n", "\n");
            s = s.Replace(" />", "/>");
            File.WriteAllText(filename, s);
        }

        public static string AttributeValue(this XmlNode node, string name, string defaultValue = null)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                return attr.Value;
            }
            return defaultValue;
        }

        public static string XPathStringValue(this XmlNode node, string xpath, XmlNamespaceManager nsmgr, string defaultValue = null)
        {
            XmlNode n = node.SelectSingleNode(xpath,nsmgr);
            if (n != null)
            {
                return n.InnerText ?? defaultValue;
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the default both for a missing node and for text that int.TryParse rejects, such
        /// as '12a' or an empty element.
        /// </summary>
        public static int XPathIntValue(this XmlNode node, string xpath, XmlNamespaceManager nsmgr, int defaultValue = 0)
        {
            XmlNode n = node.SelectSingleNode(xpath, nsmgr);
            int iv = 0;
            if (n != null && int.TryParse(n.InnerText,out iv))
            {
                return iv;
            }
            return defaultValue;
        }

        /// <summary>
        /// XDocument.ToString leaves out the declaration, so it is prepended when present, followed
        /// by a newline unless DisableFormatting is set.
        /// </summary>
        public static string ToXmlString(this XDocument xdoc, SaveOptions options = SaveOptions.None)
        {
            var separator = ((options & SaveOptions.DisableFormatting) == SaveOptions.DisableFormatting)
                ? String.Empty
                : Environment.NewLine;
            return xdoc.Declaration == null
                ? xdoc.ToString(options)
                : xdoc.Declaration.ToString() + separator + xdoc.ToString(options);
        }
    }
}
