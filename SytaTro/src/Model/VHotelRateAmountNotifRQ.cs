/*
 * Builds a rate notification model from an OTA_HotelRateAmountNotifRQ document. It finds each
 * RateAmountMessages/RateAmountMessage element through a prefix bound to the detected OTA
 * namespace and turns each one into a VRateAmount, in document order.
 */
using System.Collections.Generic;

using System.Xml;
using System.Xml.XPath;

namespace SytaTro.Model
{
    public class VHotelRateAmountNotifRQ
    {
        public List<VRateAmount> Rates { get; private set; }

        public VHotelRateAmountNotifRQ(XmlDocument doc)
        {
            Rates = new List<VRateAmount>();

            OTAVer OTAVer = doc.DetectOTAVersion();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("x", OTAVer.XmlNamespace());

            // RateAmountMessages/RateAmountMessage
            XmlNodeList nodesRate = doc.SelectNodes("x:OTA_HotelRateAmountNotifRQ/x:RateAmountMessages/x:RateAmountMessage", nsMgr);
            // When nothing matches, Rates is left empty.
            foreach (XmlElement nodeRate in nodesRate)
            {
                VRateAmount vRate = new VRateAmount(nodeRate);
                Rates.Add(vRate);
            }
        }
    
    }
}
