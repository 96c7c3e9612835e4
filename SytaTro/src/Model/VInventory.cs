/*
 * Builds one inventory entry from an inventory XML element: the constructor reads everything, and
 * the properties are read-only afterwards. From the status-control child it takes the type, the
 * code, the date range and the weekdays. From the counts child it takes the room count. If either
 * child is absent, the matching properties keep their defaults: None, null, DateTime.MinValue, an
 * empty set and 0.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace SytaTro.Model
{
    public class VInventory
    {
        #region Enums

        /// <summary>
        /// None is the value zero, so it is also what an unset or unrecognised InvType attribute
        /// leaves in place.
        /// </summary>
        public enum Typ
        {
            None = 0,
            Type,
            Category
        }

        #endregion Enums

        #region Properties

        // Inventory type: RoomType or RoomCategory
        public Typ InvType { get; private set; }

        /// <summary>
        /// The part of InvCode before the first hyphen, or the whole code when there is no hyphen.
        /// It is null when the status-control element is missing.
        /// </summary>
        public string RoomType { get; private set; }

        // Value for  Product
        public string Product { get; private set; }

        // Start date of the inventory
        public DateTime Start { get; private set; }

        // End date of the inventory
        public DateTime Stop { get; private set; }

        /// <summary>
        /// Holds only the weekdays whose attribute was "1" or "true". The set is empty, not null,
        /// when none match.
        /// </summary>
        public HashSet<DayOfWeek> Days { get; private set; }

        public int InvCount { get; private set; }

        #endregion Properties

        #region Private Properties

        private static readonly ILog log = LogManager.GetLogger(typeof(VInventory));

        #endregion

        #region Constructors

        /// <summary>
        /// Reads only the first status-control child and the first InvCount child. Any later
        /// siblings are ignored.
        /// </summary>
        public VInventory(XmlElement nodeInventory)
        {
            this.InvType = Typ.None;
            this.Days = new HashSet<DayOfWeek>();

            /* x:StatusApplicationControl */
            var nsmgr = new XmlNamespaceManager(nodeInventory.OwnerDocument.NameTable);
            // Binds the prefix to the element's own namespace URI, so the XPath queries find
            // children in that same namespace.
            nsmgr.AddNamespace("x", nodeInventory.NamespaceURI);
            var nodeStatusControl = nodeInventory.SelectSingleNode("x:StatusApplicationControl", nsmgr);

            if (nodeStatusControl != null)
            {
                //Get InvType
                string sType = nodeStatusControl.Attributes["InvType"]?.Value;
                // Any InvType value other than "Type" or "Category", or none, leaves InvType as
                // None.
                switch (sType)
                {
                    case "Type": InvType = Typ.Type; break;
                    case "Category": InvType = Typ.Category; break;
                }

                // Get InvCode, on StatusApplicationControl or, as in the sample of
                // VHotelInvCountNotifRQ, on the Inventory element
                String invCode = nodeStatusControl.Attributes["InvCode"]?.Value ?? nodeInventory.GetAttribute("InvCode");

                // if "-" contain
                // get RoomType = value[0]
                // get Product = value[1]
                if (invCode.Contains("-"))
                {
                    // For "A-B-C" this gives RoomType "A" and Product "B", and "C" is dropped. For
                    // "-B" RoomType is the empty string.
                    var parts = invCode.Split('-');
                    this.RoomType = parts[0];
                    this.Product = parts[1];
                }
                else
                {
                    this.RoomType = invCode;
                }

                // Get valore update actived date
                DateTime date;
                // The exact format rejects times, slashes and single-digit months. A missing or
                // failed value leaves the date at DateTime.MinValue, not at the other end of the
                // range.
                if (DateTime.TryParseExact(nodeStatusControl.Attributes["Start"]?.Value ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    this.Start = date;
                }
                if (DateTime.TryParseExact(nodeStatusControl.Attributes["End"]?.Value ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    this.Stop = date;
                }

                // A weekday is included when its attribute is "1" or "true"; an absent
                // attribute counts as "0".
                Action<string, DayOfWeek> testDay = (dayStr, day) =>
                {
                    // The match is case-sensitive, so "True" or "yes" leaves the day out.
                    string dayValue = nodeStatusControl.Attributes[dayStr]?.Value ?? "0";
                    if (dayValue == "1" || dayValue == "true")
                    {
                        Days.Add(day);
                    }
                };

                testDay("Mon", DayOfWeek.Monday);
                testDay("Tue", DayOfWeek.Tuesday);
                testDay("Weds", DayOfWeek.Wednesday);
                testDay("Thur", DayOfWeek.Thursday);
                testDay("Fri", DayOfWeek.Friday);
                testDay("Sat", DayOfWeek.Saturday);
                testDay("Sun", DayOfWeek.Sunday);
            }

            // x:InvCounts > x:InvCount
            // Get inventory available
            var nodeAvailabitity = nodeInventory.SelectSingleNode("x:InvCounts/x:InvCount", nsmgr);
            if (nodeAvailabitity != null)
            {
                // A missing value becomes the empty string, so Convert.ToInt32 throws and the
                // catch sets the count to 0, instead of Convert quietly returning 0 for null.
                string sInvCount = nodeAvailabitity.AttributeValue("Count") ?? "";

                try
                {
                    this.InvCount = Convert.ToInt32(sInvCount);
                }

                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    // Non-numeric text and values outside the Int32 range both end here, so a bad
                    // count reads the same as zero availability.
                    this.InvCount = 0;
                }
            }
        }

        #endregion
    }
}
