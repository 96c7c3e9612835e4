/*
 * Maps the three known OpenTravel schema versions to their XML namespace URIs and back.
 * XmlNamespace gives the URI for a version and an empty string for any other value;
 * DetectOTAVersion reads the root element's xmlns attribute and returns the matching version, or
 * None. The parsing models use this pair to bind an XPath prefix to whichever namespace a message
 * arrived in.
 */
using System.Xml;

namespace SytaTro.Model
{
    public class OTAHelper
    {
        public static string XmlNamespace( OTAVer version)
        {
            switch (version)
            {
                case OTAVer.v2001:
                    return "http://www.opentravel.org/OTA";
                case OTAVer.v2006:
                    return "http://www.opentravel.org/OTA/2006/01";
                case OTAVer.v2008:
                    return "http://www.opentravel.org/OTA/2008/01";
                default:
                    return "";
            }
        }
    }


    public static class ModelHelperExtension
    {
        public static string XmlNamespace( this OTAVer version)
        {
            return OTAHelper.XmlNamespace(version);
        }

        /// <summary>
        /// Retourne la version de l'instance XML transmise en paramètre
        /// </summary>
        /// <param name="doc">Instance XML</param>
        /// <returns></returns>
        public static OTAVer DetectOTAVersion(this XmlDocument doc)
        {
            if (doc != null && doc.DocumentElement != null)
            {
                // Only a default namespace declared on the root element counts; a prefixed
                // declaration or no declaration yields None.
                XmlAttribute a = doc.DocumentElement.Attributes["xmlns"];

                if (a != null)
                {
                    if (a.Value == "http://www.opentravel.org/OTA")
                        return OTAVer.v2001;

                    if (a.Value == "http://www.opentravel.org/OTA/2006/01")
                        return OTAVer.v2006;

                    if (a.Value == "http://www.opentravel.org/OTA/2008/01")
                        return OTAVer.v2008;                    
                }
            }

            return OTAVer.None;
        }
    }
}
