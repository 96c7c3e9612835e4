/*
 * Turns a VBooking into an OTA_HotelResNotifRQ XML file in the configured incoming directory, and
 * parses a rate or inventory notification file into a ZalvarenObject. SaveBooking picks the writer
 * from the booking status. Cancellations get a short message with a fixed shape from
 * WriteHotelResNotifRQCancel. Bookings and modifications go through
 * WriteHotelResNotifRQCreateUpdate, which builds the document from PartRooms, PartRates,
 * PartGuestCountFct, local lambdas and two embedded templates rendered by TemplateHelper. Load
 * reads the file named at construction, classifies its root element with DetectAction and wraps
 * the matching request model. The writers read paths and codes from the CalreZoConfig and
 * DirectoryScanner singletons, and the only instance state is fileInfo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Web;
using System.Collections.Generic;
using SytaTro.Model;

namespace SytaTro
{
    /// <summary>
    /// Writes reservation notifications for bookings, and reads rate and inventory notifications
    /// from the file passed to the constructor.
    /// </summary>
    public class ReservitService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ReservitService));

        private string GenerateMessageId()
        {
            // Random.Next excludes its upper bound, so the suffix always has eight digits
            // (10000000 to 99999998). This gives "MID-<seconds>-1-<8 digits>".
            return string.Format("MID-{0}-1-{1}", TimeStamp.UnixTimeStampUTC(), new Random().Next(10000000, 99999999));
        }
        /// <summary>
        /// Same shape as the message id, with a CID prefix. The conversation id and the message id
        /// are generated by separate calls, so their timestamps and suffixes can differ.
        /// </summary>
        private string GenerateConversationId()
        {
            return string.Format("CID-{0}-1-{1}", TimeStamp.UnixTimeStampUTC(), new Random().Next(10000000, 99999999));
        }
        /// <summary>
        /// Unlike the two ids, the echo token has no separators: a timestamp S and a suffix N give
        /// "RIT" directly followed by S and then N.
        /// </summary>
        private string GenerateEchoToken()
        {
            return string.Format("RIT{0}{1}", TimeStamp.UnixTimeStampUTC(), new Random().Next(10000000, 99999999));
        }
        /// <summary>
        /// Set once by a constructor and never changed afterwards. Only Load reads it, and the
        /// writers never touch it.
        /// </summary>
        public FileInfo fileInfo { get; private set; }

        /// <summary>
        /// Only wraps the path. A FileInfo can be built for a file that does not exist, so a
        /// missing file is reported only when Load runs.
        /// </summary>
        public ReservitService(string filename)
        {
            fileInfo = new FileInfo(filename);
        }

        /// <summary>
        /// Leaves fileInfo null. Only SaveBooking works on an instance built this way, because Load
        /// reads fileInfo.FullName.
        /// </summary>
        public ReservitService()
        {
            fileInfo = null;
        }

        /// <summary>
        /// Formats used for every date attribute written by this class. Full timestamps use local
        /// time with its offset, and stay and departure dates use the date-only form.
        /// </summary>
        static class Constants
        {
            /// <summary>
            /// The milliseconds and the "zzz" offset (such as +01:00) are kept in every full
            /// timestamp.
            /// </summary>
            public const string FullDateFormat = "yyyy-MM-ddTHH:mm:ss.fffzzz";
            /// <summary>
            /// Date only, used for rate EffectiveDate and ExpireDate and for the TimeSpan End.
            /// </summary>
            public const string JustDateFormat = "yyyy-MM-dd";
        }

        /// <summary>
        /// Only the root element name decides the type. It is the qualified name, so a prefixed
        /// root falls through to Unknow.
        /// </summary>
        private ZalvarenObjectType DetectAction(XmlDocument doc)
        {
            // A null document, or one without a root element, is classified as unknown instead of
            // throwing.
            if (doc != null && doc.DocumentElement != null)
            {
                String root = doc.DocumentElement.Name;
                // String equality here is case-sensitive, so a root name that differs only in
                // letter case is also unknown.
                if (root == "OTA_HotelRateAmountNotifRQ")
                    return ZalvarenObjectType.Rate;
                if (root == "OTA_HotelInvCountNotifRQ")
                    return ZalvarenObjectType.Inventory;
            }

            return ZalvarenObjectType.Unknow;
        }

        /// <summary>
        /// The adult count (code 10) is always written, even when zero. Children (8) and infants
        /// (7) get an entry only when their count is positive.
        /// </summary>
        private object[] PartGuestCountFct(VRoomStay room, XNamespace ns)
        {
            var results = new List<object>();

            results.Add(new XElement(
                ns + "GuestCount",
                new XAttribute("AgeQualifyingCode", "10"),
                new XAttribute("Count", room.GuestAdultCount.ToString())
            ));

            // For example, 2 adults, 0 children and 1 infant give two GuestCount elements, with
            // codes 10 (Count 2) and 7 (Count 1).
            if (room.GuestChildCount > 0)
            {
                results.Add(new XElement(
                    ns + "GuestCount",
                    new XAttribute("AgeQualifyingCode", "8"),
                    new XAttribute("Count", room.GuestChildCount.ToString())
                ));
            }

            if (room.GuestInfantCount > 0)
            {
                results.Add(new XElement(
                    ns + "GuestCount",
                    new XAttribute("AgeQualifyingCode", "7"),
                    new XAttribute("Count", room.GuestInfantCount.ToString())
                ));
            }

            // The array is passed as content to the GuestCounts XElement, which adds each entry as
            // a child, in this order.
            return results.ToArray();
        }

        /// <summary>
        /// One RoomStay per booked room, each counted as a single unit. An empty Rooms list gives
        /// an empty RoomStays element.
        /// </summary>
        private object[] PartRooms(VBooking booking, XNamespace ns)
        {
            var results = new List<object>();

            // booking.Rooms must not be null, because foreach over null throws.
            foreach (var room in booking.Rooms)
            {
                // The room code, rate plan code and currency are given to XAttribute without null
                // guards, and XAttribute throws on a null value, so they must be set. A missing
                // Arrival or Departure is replaced by the current local time. Start is a full
                // timestamp and End is a date only. AmountBeforeTax is derived: 110.00 after tax
                // with 10.00 of taxes gives 100.00. A null GuestComment leaves the Text element
                // empty. The HotelCode comes from the configured EbXML ToPartyid.
                results.Add(new XElement(ns + "RoomStay",
                    new XElement(ns + "RoomTypes",
                        new XElement(ns + "RoomType",
                            new XAttribute("NumberOfUnits", "1"),
                            new XAttribute("RoomTypeCode", room.Code),
                            new XElement(ns + "RoomDescription",
                                new XElement(ns + "Text",
                                    new XAttribute("Language", "FR"),
                                    ""
                                )
                            )
                        )
                    ),
                    new XElement(ns + "RoomRates",
                        new XElement(ns + "RoomRate",
                            new XAttribute("NumberOfUnits", "1"),
                            new XAttribute("RoomTypeCode", room.Code),
                            new XAttribute("RatePlanCode", room.RatePlanCode),
                            new XElement(ns + "Rates",
                                PartRates(room, room.PerDayRates, ns)
                                )
                        )
                    ),
                    new XElement(ns + "GuestCounts",
                        PartGuestCountFct(room, ns)
                    ),
                    new XElement(ns + "TimeSpan",
                        new XAttribute("Start", (room.Arrival.HasValue ? room.Arrival.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
                        new XAttribute("End", (room.Departure.HasValue ? room.Departure.Value : DateTime.Now).ToString(Constants.JustDateFormat))
                    ),
                    new XElement(ns + "Total",
                        new XAttribute("AmountAfterTax", room.TotalAmountAfterTaxes.ToEnString()),
                        new XAttribute("AmountBeforeTax", (room.TotalAmountAfterTaxes - room.TotalAmountOfTaxes).ToEnString()),
                        new XAttribute("CurrencyCode", room.TotalAmountCurrency),
                        new XAttribute("DecimalPlaces", "2")
                    ),
                    new XElement(ns + "BasicPropertyInfo",
                        new XAttribute("ChainCode", ""),
                        new XAttribute("HotelCode", CalreZoConfig.Instance.EbXML.ToPartyid)
                    ),
                    new XElement(ns + "Comments",
                        new XElement(ns + "Comment",
                            new XAttribute("CommentOriginatorCode", "0"),
                            new XAttribute("GuestViewable", "false"),
                            new XElement(ns + "Text",
                                new XAttribute("Formatted", "true"),
                                room.GuestComment
                            )
                        )
                    ),
                    new XElement(ns + "SpecialRequests",
                        new XElement(ns + "SpecialRequest",
                            new XAttribute("CreateDateTime", (booking.Created.HasValue ? booking.Created.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
                            new XAttribute("RequestCode", "0"),
                            new XElement(ns + "Text", "")
                        )
                    )
                ));
            }

            return results.ToArray();
        }

        /// <summary>
        /// One Rate per entry, in list order. The currency comes from the room, not from the
        /// individual rate.
        /// </summary>
        private object[] PartRates(VRoomStay room, List<VRoomStay.PerDayRate> rates, XNamespace ns)
        {
            var results = new List<object>();

            // rates must not be null. The same BaseRate is written as both the before-tax and the
            // after-tax amount of Base.
            foreach (var rate in rates)
            {
                // EffectiveDate comes from StayDate and ExpireDate from the rate's own ExpireDate,
                // both in the date-only format.
                results.Add(new XElement(ns + "Rate",
                    new XAttribute("EffectiveDate", rate.StayDate.ToString(Constants.JustDateFormat)),
                    new XAttribute("ExpireDate", rate.ExpireDate.ToString(Constants.JustDateFormat)),
                    new XAttribute("AgeQualifyingCode", "0"),
                    new XElement(ns + "Base",
                        new XAttribute("CurrencyCode", room.PerDayRateCurrency),
                        new XAttribute("AmountBeforeTax", rate.BaseRate.ToEnString()),
                        new XAttribute("AmountAfterTax", rate.BaseRate.ToEnString()),
                        new XAttribute("DecimalPlaces", "2")
                    )
                ));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Builds the notification for a new or modified booking. The two cases differ only in
        /// ResStatus.
        /// </summary>
        private FileInfo WriteHotelResNotifRQCreateUpdate(VBooking booking)
        {
            // The process name and the entry assembly's file version only feed the XML comment at
            // the top of the saved file.
            string currentProcessName = Process.GetCurrentProcess().ProcessName;
            string assemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            // Every element created in code here uses this namespace. The POS and ResGuest
            // elements parsed from templates carry whatever namespace their rendered text
            // declares.
            XNamespace ns = "http://www.opentravel.org/OTA/2006/01";

            // Helpers that build pieces of the message, invoked while the document is being
            // assembled.
            Func<object[]> globalPhonesFct =
                () =>
                {
                    var phoneResults = new List<object>();
                    // GlobalPhones must not be null. Each entry becomes a Telephone with only a
                    // PhoneNumber attribute.
                    foreach (var p in booking.GlobalPhones)
                    {
                        phoneResults.Add(new XElement(ns + "Telephone", new XAttribute("PhoneNumber", p)));
                    }
                    return phoneResults.ToArray();
                };

            Func<object[]> reserGuestsFct =
                () =>
                 {
                     var results = new List<object>();

                     // Each guest is rendered separately, so the ResGuests element gets one child
                     // per guest, in list order. An empty list gives an empty ResGuests element.
                     foreach (var guest in booking.ResGuests)
                     {
                         // Names are encoded on a copy, so the caller's guests stay unchanged.
                         // Without encoding, a "&" or "<" in a name would make XElement.Parse
                         // throw.
                         var wkGuest = guest.DeepCopy<VResGuest>();
                         wkGuest.FirstName = HttpUtility.HtmlEncode(wkGuest.FirstName ?? "");
                         wkGuest.LastName = HttpUtility.HtmlEncode(wkGuest.LastName ?? "");
                         // The template must render exactly one root element, or Parse throws.
                         var node = XElement.Parse(TemplateHelper.Render(wkGuest, "SytaTro.Template.ResGuest.tpl"));
                         results.Add(node);
                     }
                     return results.ToArray();
                 };
            Func<XElement> posElementFct =
                () =>
                {
                    // The whole booking is the template model, so all its public properties are
                    // available as variables. The rendered POS must form one root element, or
                    // Parse throws.
                    return XElement.Parse(TemplateHelper.Render(booking, "SytaTro.Template.Pos.tpl"));
                };
            Func<object[]> globalAddressFct =
                () =>
                 {
                     var result = new List<object>();
                     // Invoked only inside the null check below, so AddressLine is read only when
                     // an address exists.
                     Func<object[]> addressLines =
                        () =>
                        {
                            var results = new List<object>();

                            // When an address exists, its AddressLine collection must also be
                            // non-null.
                            foreach (var addLine in booking.address.AddressLine)
                            {
                                results.Add(new XElement(ns + "AddressLine", addLine));
                            }
                            return results.ToArray();
                        };
                     // Without an address, this helper returns an empty array and adds nothing to
                     // Customer.
                     if (booking.address != null)
                     {
                         // The child order is fixed: address lines first, then city, postal code,
                         // state, country and company. A null value gives an empty element, not a
                         // missing one.
                         result.Add(
                         new XElement(ns + "Address",
                             addressLines.Invoke(),
                             new XElement(ns + "CityName", booking.address.CityName),
                             new XElement(ns + "PostalCode", booking.address.PostalCode),
                             new XElement(ns + "StateProv", booking.address.StateProv),
                             new XElement(ns + "CountryName", booking.address.CountryName),
                             new XElement(ns + "CompanyName", booking.address.CompanyName)
                             )
                         );
                     }
                     return result.ToArray();
                 };
            Func<object[]> payCardFct =
                () =>
                 {
                     var results = new List<object>();
                     // Without a card, an empty PaymentCard placeholder is written. With a card,
                     // null fields become empty strings because XAttribute rejects null values.
                     if (booking.PaymentCard == null)
                     {
                         results.Add(new XElement(ns + "PaymentCard", ""));
                     }
                     else
                     {
                         var card = booking.PaymentCard;

                         results.Add(new XElement(ns + "Guarantee",
                             new XAttribute("GuaranteeType", ""),
                             new XElement(ns + "GuaranteesAccepted",
                                 new XElement(ns + "GuaranteeAccepted",
                                     new XElement(ns + "PaymentCard",
                                     new XAttribute("CardNumber", card.Number ?? ""),
                                     new XAttribute("SeriesCode", card.Series ?? ""),
                                     new XAttribute("CardType", card.Typ.CodeReservit() ?? ""),
                                     new XAttribute("ExpireDate", card.Expire ?? ""),
                                         new XElement(ns + "CardHolderName", card.Holder ?? "")
                                     )
                                 )
                             )
                         ));
                     }

                     // Booking-level totals use the calculated amounts. The before-tax figure is
                     // derived as for each room.
                     results.Add(
                         new XElement(ns + "Total",
                            new XAttribute("AmountAfterTax", booking.CalcTotalAmountAfterTaxes.ToEnString()),
                            new XAttribute("AmountBeforeTax", (booking.CalcTotalAmountAfterTaxes - booking.CalcTotalAmountOfTaxes).ToEnString()),
                            new XAttribute("CurrencyCode", booking.AmountCurrency)
                         )
                     );
                     // A null Id gives an empty ResID_Value here, while the file name below uses
                     // "unknownid" instead. ResID_SourceContext is always empty.
                     results.Add(
                        new XElement(ns + "HotelReservationIDs",
                            new XElement(ns + "HotelReservationID",
                                new XAttribute("ResID_Value", booking.Id ?? ""),
                                new XAttribute("ResID_Source", booking.Source),
                                new XAttribute("ResID_SourceContext", "")
                            )
                        )
                    );

                    // Profiles is added only when there is a phone or an address. GlobalPhones
                    // must not be null.
                    if (booking.GlobalPhones.Count > 0 || booking.address != null)
                    {
                        results.Add(
                           new XElement(ns + "Profiles",
                               new XElement(ns + "ProfileInfo",
                                   new XElement(ns + "Profile",
                                       new XElement(ns + "Customer",
                                           globalPhonesFct.Invoke(),
                                           globalAddressFct.Invoke()
                                       )
                                   )
                               )
                           )
                       );
                    }
                     // ResGlobalInfo gets, in order, the Guarantee or the empty PaymentCard
                     // placeholder, then Total, then HotelReservationIDs, then Profiles when
                     // present.
                     return results.ToArray();
                 };

            // Elements appear in the order they are passed here. Moving an argument changes the
            // output sequence.
            XDocument doc = new XDocument(
               new XDeclaration("1.0", "utf-8", "yes"),
                   new XComment(string.Format("Generated by {0} - {1}", currentProcessName, assemblyVersion)),
                   new XElement(ns + "OTA_HotelResNotifRQ",
                   new XAttribute("Version", "2006"),
                   new XAttribute("ResStatus", booking.BookingStatusReservit),
                   new XAttribute("ConversationId", GenerateConversationId()),
                   new XAttribute("MessageId", GenerateMessageId()),
                   posElementFct.Invoke(),
                   new XElement(ns + "HotelReservations",
                       new XElement(ns + "HotelReservation",
                           new XAttribute("RoomStayReservation", "true"),
                           new XAttribute("CreateDateTime", (booking.Created.HasValue ? booking.Created.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
                           new XElement(ns + "RoomStays",
                               PartRooms(booking, ns)
                           ),
                           new XElement(ns + "ResGuests",
                               reserGuestsFct.Invoke()
                           ),
                           new XElement(ns + "ResGlobalInfo",
                               payCardFct.Invoke()
                           )
                       )
                   )
               )
            );

            // A missing Id does not stop the save. It only changes the file name.
            string id = booking.Id ?? "unknownid";
            // The file name is "ACK-<id>-<status>.xml" in the incoming directory, and is passed
            // through UniqueFileName before saving.
            string filename =
                    DirectoryScanner.Instance.UniqueFileName(
                        Path.Combine(CalreZoConfig.Instance.CalreZo.IncomingDir, $"ACK-{id}-{booking.BookingStatusReservit.ToString()}.xml")
                        );
            log.DebugFormat("Enregistrement de la résa dans <{0}>", filename);
            // The declaration written at the top of the file is version 1.0, utf-8, standalone
            // yes, as built above.
            doc.Save(filename);
            // A FileInfo for the path just written. The only way SaveBooking returns null is its
            // default branch.
            return new FileInfo(filename);
        }

        /// <summary>
        /// A cancellation carries only the booking identifiers, a fixed POS block and comments.
        /// There are no rooms, guests or payment details.
        /// </summary>
        private FileInfo WriteHotelResNotifRQCancel(VBooking booking)
        {
            string currentProcessName = Process.GetCurrentProcess().ProcessName;
            string assemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            XNamespace ns = "http://www.opentravel.org/OTA/2006/01";

            // Unlike the create message, this one has no ConversationId or MessageId. Its POS
            // block is fixed in code rather than rendered from a template, with zeroed requestor
            // ids and a fixed booking channel name. LastModifyDateTime and CancellationDate are
            // the current local time. HotelReservationIDs sits inside Comments, after a
            // guest-viewable Comment and a French Text element with fixed cancellation wording.
            XDocument doc = new XDocument(
               new XDeclaration("1.0", "utf-8", "yes"),
                   new XComment(string.Format("Generated by {0} - {1}", currentProcessName, assemblyVersion)),
                   new XElement(ns + "OTA_HotelResNotifRQ",
                   new XAttribute("Version", "2006"),
                   new XAttribute("ResStatus", booking.BookingStatusReservit),
                   new XElement(ns + "POS",
                    new XElement(ns + "Source",
                        new XElement(ns + "RequestorID",
                            new XAttribute("Type", "0"),
                            new XAttribute("ID", "0"),
                            new XElement(ns + "CompanyName", "")
                        ),
                        new XElement(ns + "BookingChannel",
                            new XAttribute("Type", "0"),
                            new XElement(ns + "CompanyName",
                                new XAttribute("Code", "0"),
                                "SITEMINDER"
                            )
                        )
                    )
                ),
                   new XElement(ns + "HotelReservations",
                       new XElement(ns + "HotelReservation",
                           new XAttribute("RoomStayReservation", "true"),
                           new XAttribute("CreateDateTime", (booking.Created.HasValue ? booking.Created.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
                           new XAttribute("LastModifyDateTime", DateTime.Now.ToString(Constants.FullDateFormat)),
                           new XElement(ns + "ResGlobalInfo",
                                new XElement(ns + "Comments",
                                  new XElement(ns + "Comment",
                                    new XAttribute("GuestViewable", "true"),
                                    new XAttribute("CommentOriginatorCode", "cxx_no_fee"),
                                    new XElement(ns + "Text", "Cancelled ...")
                                  ),
                                  new XElement(ns + "Text",
                                     new XAttribute("Language", "FR"),
                                     "Cancelled ...."
                                  ),
                                  new XElement(ns + "HotelReservationIDs",
                                      new XElement(ns + "HotelReservationID",
                                          new XAttribute("ResID_Value", booking.Id ?? ""),
                                          new XAttribute("ResID_Source", booking.Source),
                                          new XAttribute("CancellationDate", DateTime.Now.ToString(Constants.FullDateFormat))
                                          )
                                  )
                                )
                           )
                       )
                   )
               )
            );

            string id = booking.Id ?? "unknownid";
            // Cancellation files and create files share the ACK-<id>-<status>.xml pattern, and the
            // status part keeps them apart for the same id.
            string filename =
                    DirectoryScanner.Instance.UniqueFileName(
                        Path.Combine(CalreZoConfig.Instance.CalreZo.IncomingDir, $"ACK-{id}-{booking.BookingStatusReservit.ToString()}.xml")
                        );
            log.DebugFormat("Enregistrement de la résa annulée dans <{0}>", filename);
            doc.Save(filename);
            return new FileInfo(filename);
        }

        /// <summary>
        /// Needs the filename constructor. Throws if the file does not exist. An unrecognised root
        /// only logs a warning and returns a ZalvarenObject wrapping null, so callers must check.
        /// </summary>
        public ZalvarenObject Load()
        {
            // After the parameterless constructor, fileInfo is null, so reading FullName here
            // throws a NullReferenceException before any check runs.
            log.LogInfoFormat("Chargement du fichier <{0}>", fileInfo.FullName);
            if (!fileInfo.Exists)
                throw new Exception(String.Format("Fichier non trouvé <{0}>", fileInfo.FullName));

            XmlDocument doc = XmlHelper.LoadFileToXmlDocument(fileInfo);
            ZalvarenObjectType action = DetectAction(doc);
            log.LogInfoFormat("Action <{0}>", action.ToString());

            // Each model constructor receives the whole XmlDocument and does its own reading of
            // the elements.
            switch (action)
            {
                case ZalvarenObjectType.Rate:
                    var rq = new VHotelRateAmountNotifRQ(doc);
                    return new ZalvarenObject(rq);
                case ZalvarenObjectType.Inventory:
                    var inv = new VHotelInvCountNotifRQ(doc);
                    return new ZalvarenObject(inv);
                default:
                    log.WarnFormat("Document inconnu {0}", fileInfo.FullName);
                    return new ZalvarenObject(null);
            }
        }

        /// <summary>
        /// booking must not be null, because its Id is read by the first log call before the status
        /// is examined.
        /// </summary>
        public FileInfo SaveBooking(VBooking booking)
        {
            log.LogInfoFormat("- réservation: {0}", booking.Id);

            // The branch is chosen from Status, while the written ResStatus attribute and the file
            // name both use BookingStatusReservit.
            switch (booking.Status)
            {
                case VBooking.BookingStatus.Cancel:
                    log.Debug("> cancel");
                    return WriteHotelResNotifRQCancel(booking);
                // Modify and Book share one writer. Any other status returns null and no file is
                // written.
                case VBooking.BookingStatus.Modify:
                    log.Debug("> modify");
                    return WriteHotelResNotifRQCreateUpdate(booking);
                case VBooking.BookingStatus.Book:
                    log.Debug("> book");
                    return WriteHotelResNotifRQCreateUpdate(booking);

                default:
                    return null;
            }
        }
    }
}
