/*
 * Builds an inventory-count notification model from an OTA_HotelInvCountNotifRQ document, turning
 * each Inventories/Inventory element into a VInventory in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Xml.XPath;


namespace SytaTro.Model
{
    /*
     *<OTA_HotelInvCountNotifRQ>
      <Inventories HotelCode="...">
        <Inventory InvCode="Z0">
          <StatusApplicationControl Start="2017-09-14" InvTypeCode="Room" InvType="Type" />
          <InvCounts>
            <InvCount CountType="2" Count="1" />
          </InvCounts>
        </Inventory>
      </Inventories>
     */
    public class VHotelInvCountNotifRQ
    {
        public List<VInventory> Inventories { get; private set; }
    
        public VHotelInvCountNotifRQ( XmlDocument doc)
        {
            Inventories = new List<VInventory>();

            OTAVer OTAVer = doc.DetectOTAVersion();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            // Binds prefix x to the namespace detected on the root, so the XPath query matches
            // elements in that namespace.
            nsMgr.AddNamespace("x", OTAVer.XmlNamespace());

            // Inventories/Inventory
            XmlNodeList nodesInventory = doc.SelectNodes("x:OTA_HotelInvCountNotifRQ/x:Inventories/x:Inventory", nsMgr);
            // When nothing matches, Inventories is left empty rather than raising an error.
            foreach (XmlElement nodeInventory in nodesInventory)
            {
                VInventory vInventory = new VInventory(nodeInventory);
                Inventories.Add(vInventory);

            }

        }
    }
}
