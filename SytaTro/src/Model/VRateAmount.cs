/*
 * Reads one OTA RateAmountMessage element into flat properties: room type and product, validity
 * dates, the weekdays it applies to, block code, an external flag and the after-tax amount.
 * Nothing is read when the message has no StatusApplicationControl child, which leaves every
 * property at its default and Days empty. Missing or unparsable values keep their defaults instead
 * of throwing. Callers must therefore treat a Start or Stop of DateTime.MinValue, or an Amount of
 * zero, as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.Globalization;
using log4net;


namespace SytaTro.Model
{
    public class VRateAmount
    {

        /*
                <RateAmountMessage>
                  <StatusApplicationControl InvTypeCode="Room" InvType="Type" InvCode="LIBR-Z0" End="2017-09-14" Start="2017-09-14" />
                  <Rates>
                    <Rate Start="2017-09-14" End="2017-09-25" RateTimeUnit="Day" Tue="1" Weds="1" Thur="1" Fri="1" Sat="1" Sun="1">
                      <BaseByGuestAmts>
                        <BaseByGuestAmt AmountAfterTax="150.0" CurrencyCode="EUR" />
                      </BaseByGuestAmts>
                    </Rate>
                  </Rates>
                </RateAmountMessage>
        */
        public enum Typ { None, Type }

        /// <summary>
        /// Set to Type only when the InvType attribute is exactly "Type"; otherwise it stays None.
        /// </summary>
        public Typ InvType { get; private set; }
        public string RoomType { get; private set; } // InvCode apres analyse
        public string Product  { get; private set; } // InvCode apres analyse
        public DateTime Start { get; private set; }
        public DateTime Stop { get; private set; }

        /// <summary>
        /// Empty when no weekday attribute on the first Rate was "1" or "true".
        /// </summary>
        public HashSet<DayOfWeek> Days { get; private set; }

        public string InvBlockCode { get; private set; }
        /// <summary>
        /// True only when InvTypeCode is exactly "External".
        /// </summary>
        public bool IsExternal { get; private set; }

        public double Amount { get; private set; }

        static readonly ILog log = LogManager.GetLogger(typeof(VRateAmount));

        public VRateAmount(XmlElement nodeRate)
        {
            InvType = Typ.None;

            Days = new HashSet<DayOfWeek>();
            var nsmgr = new XmlNamespaceManager(nodeRate.OwnerDocument.NameTable);
            // Prefix x is bound to the message element's own namespace, so the child queries work
            // whichever OTA version the document uses.
            nsmgr.AddNamespace("x", nodeRate.NamespaceURI);

            XmlNode nodeSac = nodeRate.SelectSingleNode("x:StatusApplicationControl", nsmgr);
            if (nodeSac != null)
            {
                // CHAMBRE ?
                if (nodeSac.Attributes["InvType"]?.Value == "Type")
                {
                    InvType = Typ.Type;
                }

                // InvCode => RoomType-Product
                string invCode = nodeSac.Attributes["InvCode"]?.Value ?? "";
                // Example: InvCode "LIBR-Z0" gives RoomType "LIBR" and Product "Z0". For "A-B-C"
                // only the first two parts are kept. Without a dash, Product stays null.
                if (invCode.Contains("-"))
                {
                    string[] parts = invCode.Split('-');
                    RoomType = parts[0];
                    Product = parts[1];
                }
                else
                {
                    RoomType = invCode;
                }

                // External
                IsExternal = nodeSac.AttributeValue("InvTypeCode") == "External";

                // InvBlockCode
                InvBlockCode = nodeSac.AttributeValue("InvBlockCode");

                // Rates 
                XmlNode nodeFirstRate = nodeRate.SelectSingleNode("x:Rates/x:Rate", nsmgr);
                // Only the first Rate is read; any further Rate elements in the message are
                // ignored.
                if (nodeFirstRate != null)
                {
                    // Start & End
                    DateTime dt;
                    // Dates must be exactly yyyy-MM-dd; any other form leaves Start or Stop at
                    // DateTime.MinValue.
                    if (DateTime.TryParseExact(nodeFirstRate.Attributes["Start"]?.Value ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                        Start = dt;
                    if (DateTime.TryParseExact(nodeFirstRate.Attributes["End"]?.Value ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                        Stop = dt;

                    // Valid days
                    Action<string, DayOfWeek> testDay = (dayStr, day) =>
                    {
                        // A day counts when its attribute is "1" or "true"; a missing attribute
                        // counts as not set. Note the OTA names "Weds" and "Thur".
                        string dayValue = nodeFirstRate.Attributes[dayStr]?.Value ?? "0";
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

                    // Amount
                    XmlNode nodeBBGA = nodeFirstRate.SelectSingleNode("x:BaseByGuestAmts/x:BaseByGuestAmt", nsmgr);
                    if (nodeBBGA != null)
                    {
                        string strAmountAfterTax = nodeBBGA.AttributeValue("AmountAfterTax") ?? "";
                        try
                        {
                            // Parsed with en-US rules, so "150.0" gives 150. An empty or malformed
                            // value throws, is logged, and leaves Amount at 0.
                            Amount = Convert.ToDouble(strAmountAfterTax, new CultureInfo("en-US"));
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message);
                            Amount = 0;
                        }

                    }
                }

            }

        } // VRateAmount
    }
}
