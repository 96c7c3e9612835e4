/*
 * Talks to a remote hotel-exchange SOAP service through one shared instance: it pushes
 * availability counts and rate amounts, pings the link, pulls undelivered reservations,
 * acknowledges them, and reads card text from PDF files. Each outgoing call builds an OTA request
 * with version 1.0, a random echo token and a timestamp from Now. It sends the request through the
 * lazily built Service proxy and treats an ErrorsType as the first response item as failure,
 * logging and throwing the joined error text. Reservations flow from RetrieveReservations into
 * ReadBooking, which maps each HotelReservationType to a VBooking; callers then hand a VBooking to
 * AckBooking, which echoes its status, confirmation number and reservation id. The proxy and its
 * credential header are built once from CalreZoConfig and reused by all calls, and the cvv folder
 * is fixed in the constructor and read by FindCvv.
 */
using log4net;
using org.pdfclown.documents.contents;
using org.pdfclown.tools;
using Siteminder_communicator.Services.com.siteminder.cmtpi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using SytaTro;
using SytaTro.Model;
using org.pdfclown.files;
using org.pdfclown.documents;


namespace Siteminder_communicator.Services
{
    /// <summary>
    /// There is a single shared instance, because the constructor is private; it holds the SOAP
    /// proxy and the cvv folder.
    /// </summary>
    public class SiteminderService
    {
        /// <summary>
        /// Holds the date pattern used both to format outgoing Start and End values and to parse
        /// incoming stay dates, so both directions agree.
        /// </summary>
        class Constants
        {
            /// <summary>
            /// Produces a four-digit year, a two-digit month and a two-digit day joined by hyphens,
            /// with no time part.
            /// </summary>
            public const string JustDateFormat = "yyyy-MM-dd";
        }

        #region Singleton
        /// <summary>
        /// Shared logger; every error path below logs its message before throwing the same text.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SiteminderService));

        /// <summary>
        /// Lazy, in its default thread-safe mode, runs the constructor once, on the first read of
        /// Instance, so the cvv folder is created at that moment.
        /// </summary>
        private static readonly Lazy<SiteminderService> lazy = new Lazy<SiteminderService>(() => new SiteminderService());

        public static SiteminderService Instance
        {
            get
            {
                return lazy.Value;
            }
        }
        #endregion

        /// <summary>
        /// Folder holding one PDF per booking, named "&lt;booking Id&gt;.pdf", which FindCvv reads
        /// and then deletes.
        /// </summary>
        public DirectoryInfo CvvDirectory { get; private set; }

        private SiteminderService()
        {
            // The cvv folder sits beside the incoming folder: with IncomingDir "/srv/in" the
            // parent is "/srv" and the folder becomes "/srv/cvv". Parent is null when IncomingDir
            // is a root, and reading di.FullName would then throw.
            DirectoryInfo di = new DirectoryInfo(CalreZoConfig.Instance.CalreZo.IncomingDir).Parent;
            CvvDirectory = new DirectoryInfo(Path.Combine(di.FullName, "cvv"));
            // Asking the config to create the folder here means later FindCvv lookups resolve
            // against it.
            CalreZoConfig.Instance.CreateDirectory(CvvDirectory.FullName);
        }


        /// <summary>
        /// Backing field for the proxy; it stays null until the first read of Service.
        /// </summary>
        PmsXchangeService _service;
        /// <summary>
        /// Builds the proxy on first use and returns the same instance afterwards, so the login,
        /// password and URL are read from config only once and later config changes are not picked
        /// up.
        /// </summary>
        private PmsXchangeService Service
        {
            get
            {
                if (_service == null)
                {
                    // The UsernameToken, in the security header's namespace, carries the login.
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlElement node = xmlDoc.CreateElement("UsernameToken", Ns.Wsse);
                    XmlElement nodeU = xmlDoc.CreateElement("Username", Ns.Wsse);
                    XmlElement nodeP = xmlDoc.CreateElement("Password", Ns.Wsse);
                    // Login and password go in as text nodes, so the XmlDocument escapes any
                    // markup characters in them when it serializes them.
                    nodeU.AppendChild(xmlDoc.CreateTextNode(CalreZoConfig.Instance.EbXML.Reservit_Login));
                    nodeP.AppendChild(xmlDoc.CreateTextNode(CalreZoConfig.Instance.EbXML.Reservit_Password));

                    node.AppendChild(nodeU);
                    node.AppendChild(nodeP);
                    // The token element is the only child placed in the security header's Any
                    // array.
                    XmlElement[] any = { node };
                    SecurityHeaderType secEle = new SecurityHeaderType();

                    // Setting mustUnderstand means that, under SOAP rules, the receiver has to
                    // process this header or return a fault.
                    secEle.MustUnderstand = true;
                    secEle.Any = any;

                    _service = new PmsXchangeService();
                    _service.Url = CalreZoConfig.Instance.EbXML.Url;
                    // Every call made through this proxy carries the header set here.
                    _service.Security = secEle;
                }
                return _service;
            }
        }

        /// <summary>
        /// Every request timestamp in this class comes from this property, which passes the current
        /// local time through DateTimeExtension.Truncate with a one-second span.
        /// </summary>
        private DateTime Now => SytaTro.DateTimeExtension.Truncate(DateTime.Now, TimeSpan.FromSeconds(1));

        private string GenerateEchoToken()
        {
            // should be a unique transaction ID
            Random rand = new Random();
            // The token is "SMK", then the Unix timestamp, then an eight-digit random number.
            // Random.Next excludes its upper bound, so the suffix runs from 10000000 to 99999998;
            // for example, timestamp digits T and a draw of 12345678 give "SMK" + T + "12345678".
            return string.Format("SMK{0}{1}", TimeStamp.UnixTimeStampUTC(), rand.Next(10000000, 99999999));
        }

        /// <summary>
        /// Sends a ping and returns the text carried as the second response item when the first
        /// item is a success marker. An error list throws with the joined error text. An empty
        /// response, a success with no second item, or any other first item ends in the generic
        /// exception at the end.
        /// </summary>
        public string Ping()
        {
            // inform your system is still connected to us
            // check response
            OTA_PingRQ ping = new OTA_PingRQ();
            ping.Version = 1.0m;
            ping.EchoData = "Hello Zalvaren";
            ping.EchoToken = GenerateEchoToken();
            ping.TimeStamp = Now;
            // XmlSerializer writes an optional value only when its matching Specified flag is
            // true, so without this flag the timestamp would be left out of the request.
            ping.TimeStampSpecified = true;

            OTA_PingRS response = Service.PingRQ(ping);

            if (response.Items.Length != 0)
            {
                object item = response.Items[0];
                if (item is ErrorsType)
                {
                    StringBuilder error = new StringBuilder();
                    foreach (ErrorType err in (item as ErrorsType).Error)
                    {
                        // Errors are appended back to back with no separator: type 3 "Bad" and
                        // type 4 "Late" give "error type 3, Baderror type 4, Late".
                        error.AppendFormat("error type {0}, {1}", err.Type, err.Value);
                    }
                    log.Error(error.ToString());
                    throw new Exception(error.ToString());
                }
                else if (item is SuccessType)
                {
                   if(response.Items.Length >= 2)
                    {
                        // The cast expects the second item to be a string; any other type throws
                        // InvalidCastException.
                        return (string)response.Items[1];
                    }
                }
            }
            // Reached in every case not returned or thrown above.
            throw new Exception("Internal error !");
        }

        


        /// <summary>
        /// Pushes availability counts for the configured hotel, one status message per room-type
        /// inventory. An acknowledgment whose first item is an error list throws; any other
        /// acknowledgment, including an empty one, returns normally.
        /// </summary>
        private void SendHotelAvailNotifRQ(VHotelInvCountNotifRQ model)
        {
            SourceType pos = new SourceType();
            // The requestor ID comes from FromPartyid, while the hotel code below comes from
            // ToPartyid; the rate and read requests use the same pairing.
            pos.RequestorID = new SourceTypeRequestorID() { Type = "22", ID = CalreZoConfig.Instance.EbXML.FromPartyid };

            OTA_HotelAvailNotifRQ req = new OTA_HotelAvailNotifRQ();
            req.Version = 1.0m;
            req.EchoToken = GenerateEchoToken();
            req.TimeStamp = Now;
            req.TimeStampSpecified = true;
            req.POS = new SourceType[] { pos };
            req.AvailStatusMessages = new OTA_HotelAvailNotifRQAvailStatusMessages();

            req.AvailStatusMessages.HotelCode = CalreZoConfig.Instance.EbXML.ToPartyid;

            List<AvailStatusMessageType> availStatusMessagees = new List<AvailStatusMessageType>();
            // Only room-type inventories are sent; other inventory types in the model are
            // dropped. An empty selection still sends a request with no messages.
            foreach (VInventory inv in model.Inventories.FindAll(i => i.InvType == VInventory.Typ.Type))
            {
                AvailStatusMessageType aStatus = new AvailStatusMessageType();
                aStatus.StatusApplicationControl = new StatusApplicationControlType();
                // The count is sent as its string form, so 5 becomes "5".
                aStatus.BookingLimit = inv.InvCount.ToString();
                // Start and Stop are sent as dates only, so any time part of the model values is
                // dropped.
                aStatus.StatusApplicationControl.Start = inv.Start.ToString(Constants.JustDateFormat);
                aStatus.StatusApplicationControl.End = inv.Stop.ToString(Constants.JustDateFormat);
                // Room type and product are joined with a hyphen, so "DBL" and "BB" give "DBL-BB",
                // while the product alone is the rate plan code. The rate sender builds the same
                // pair of codes.
                aStatus.StatusApplicationControl.InvTypeCode = string.Format("{0}-{1}", inv.RoomType, inv.Product);
                aStatus.StatusApplicationControl.RatePlanCode = inv.Product;

                // Each flag is true when its day is in Days; Days holding only Saturday and Sunday
                // sets only Sat and Sun.
                aStatus.StatusApplicationControl.Mon = inv.Days.Contains(DayOfWeek.Monday);
                aStatus.StatusApplicationControl.Tue = inv.Days.Contains(DayOfWeek.Tuesday);
                aStatus.StatusApplicationControl.Weds = inv.Days.Contains(DayOfWeek.Wednesday);
                aStatus.StatusApplicationControl.Thur = inv.Days.Contains(DayOfWeek.Thursday);
                aStatus.StatusApplicationControl.Fri = inv.Days.Contains(DayOfWeek.Friday);
                aStatus.StatusApplicationControl.Sat = inv.Days.Contains(DayOfWeek.Saturday);
                aStatus.StatusApplicationControl.Sun = inv.Days.Contains(DayOfWeek.Sunday);

                // All seven flags are marked specified, so false days are written too; otherwise a
                // false flag would be omitted and only the true days would appear.
                aStatus.StatusApplicationControl.MonSpecified = true;
                aStatus.StatusApplicationControl.TueSpecified = true;
                aStatus.StatusApplicationControl.WedsSpecified = true;
                aStatus.StatusApplicationControl.ThurSpecified = true;
                aStatus.StatusApplicationControl.FriSpecified = true;
                aStatus.StatusApplicationControl.SatSpecified = true;
                aStatus.StatusApplicationControl.SunSpecified = true;

                availStatusMessagees.Add(aStatus);
            }
            req.AvailStatusMessages.AvailStatusMessage = availStatusMessagees.ToArray();

            // No try block surrounds the call, so any exception the proxy raises reaches the
            // caller of Send.
            MessageAcknowledgementType response = Service.HotelAvailNotifRQ(req);

            // Only the first item is inspected for an error list.
            if (response.Items.Length != 0)
            {
                object item = response.Items[0];
                if (item is ErrorsType)
                {
                    StringBuilder error = new StringBuilder();
                    foreach (ErrorType err in (item as ErrorsType).Error)
                    {
                        error.AppendFormat("error type {0}, {1}", err.Type, err.Value);
                    }
                    log.Error(error.ToString());
                    throw new Exception(error.ToString());
                }
            }
        }



        /// <summary>
        /// Pushes rate amounts for the configured hotel, one message with a single rate for each
        /// selected model rate. Errors in the acknowledgment are handled as in
        /// SendHotelAvailNotifRQ.
        /// </summary>
        private void SendHotelRateAmountNotifRQ(VHotelRateAmountNotifRQ model)
        {
            SourceType pos = new SourceType();
            pos.RequestorID = new SourceTypeRequestorID() { Type = "22", ID = CalreZoConfig.Instance.EbXML.FromPartyid };

            OTA_HotelRateAmountNotifRQ req = new OTA_HotelRateAmountNotifRQ();
            req.Version = 1.0m;
            req.EchoToken = GenerateEchoToken();
            req.TimeStamp = Now;
            req.TimeStampSpecified = true;
            req.POS = new SourceType[] { pos };
            req.RateAmountMessages = new OTA_HotelRateAmountNotifRQRateAmountMessages();

            req.RateAmountMessages.HotelCode = CalreZoConfig.Instance.EbXML.ToPartyid;

            List<RateAmountMessageType> rateAmountMessages = new List<RateAmountMessageType>();

            // Only room-type rates are sent, and external rates never. Amounts are always tagged
            // EUR whatever currency the model uses.
            foreach (VRateAmount rate in model.Rates.FindAll(i => i.InvType == VRateAmount.Typ.Type && !i.IsExternal))
            {
                RateAmountMessageType rateMessage = new RateAmountMessageType();
                // The message is added to the list before it is filled; the list holds the same
                // object, so the assignments below still reach the request.
                rateAmountMessages.Add(rateMessage);

                rateMessage.StatusApplicationControl = new StatusApplicationControlType();
                rateMessage.StatusApplicationControl.InvTypeCode = string.Format("{0}-{1}", rate.RoomType, rate.Product);
                rateMessage.StatusApplicationControl.RatePlanCode = rate.Product;

                RateAmountMessageTypeRate rat = new RateAmountMessageTypeRate();
                // Each message carries exactly one rate, holding the day flags, the date range,
                // the currency and one base amount.
                rateMessage.Rates = new RateAmountMessageTypeRate[] { rat };
                rat.Mon = rate.Days.Contains(DayOfWeek.Monday);
                rat.Tue = rate.Days.Contains(DayOfWeek.Tuesday);
                rat.Weds = rate.Days.Contains(DayOfWeek.Wednesday);
                rat.Thur = rate.Days.Contains(DayOfWeek.Thursday);
                rat.Fri = rate.Days.Contains(DayOfWeek.Friday);
                rat.Sat = rate.Days.Contains(DayOfWeek.Saturday);
                rat.Sun = rate.Days.Contains(DayOfWeek.Sunday);
                // As in the availability request, every day flag is marked specified so that false
                // days are sent as well.
                rat.MonSpecified = true;
                rat.TueSpecified = true;
                rat.WedsSpecified = true;
                rat.ThurSpecified = true;
                rat.FriSpecified = true;
                rat.SatSpecified = true;
                rat.SunSpecified = true;

                rat.Start = rate.Start.ToString(Constants.JustDateFormat);
                rat.End = rate.Stop.ToString(Constants.JustDateFormat);

                rat.CurrencyCode = "EUR";
                RateUploadTypeBaseByGuestAmt baseAmt = new RateUploadTypeBaseByGuestAmt();
                rat.BaseByGuestAmts = new RateUploadTypeBaseByGuestAmt[] { baseAmt };
                // The model amount is converted to decimal and sent as the after-tax value of the
                // single base-by-guest entry.
                baseAmt.AmountAfterTax = Convert.ToDecimal(rate.Amount);
                baseAmt.AmountAfterTaxSpecified = true;
            }
            req.RateAmountMessages.RateAmountMessage = rateAmountMessages.ToArray();

            MessageAcknowledgementType response = Service.HotelRateAmountNotifRQ(req);

            if (response.Items.Length != 0)
            {
                object item = response.Items[0];
                if (item is ErrorsType)
                {
                    StringBuilder error = new StringBuilder();
                    foreach (ErrorType err in (item as ErrorsType).Error)
                    {
                        error.AppendFormat("error type {0}, {1}", err.Type, err.Value);
                    }
                    log.Error(error.ToString());
                    throw new Exception(error.ToString());
                }
            }
        }


        /// <summary>
        /// Maps one reservation into a VBooking: header data and ids, status, ordered guests, the
        /// first global profile's phones and address, one VRoomStay per stay with per-day rates,
        /// guest counts and totals, and the first accepted card. Absent optional parts mostly
        /// become empty strings. ResGlobalInfo and each stay's TimeSpan, RatePlans, RoomTypes,
        /// RoomRates, GuestCounts and Total must be present, since they are read directly.
        /// </summary>
        private VBooking ReadBooking(HotelReservationType resa)
        {
            VBooking booking = new VBooking();
            // CreateDateTime is copied only when it is flagged as specified; otherwise Created
            // keeps its default.
            if (resa.CreateDateTimeSpecified)
            {
                booking.Created = resa.CreateDateTime;
            }
            booking.Source = "SITEMINDER";
            // Only the first POS source is read; only a null array is guarded, so an empty POS
            // array makes First() throw.
            booking.RequestorID = resa.POS?.First()?.RequestorID?.ID ?? string.Empty;
            booking.RequestorType = resa.POS?.First()?.RequestorID?.Type ?? string.Empty;
            booking.BookingChannelType = resa.POS?.First()?.BookingChannel?.Type ?? string.Empty;
            booking.CompanyCode = resa.POS?.First()?.BookingChannel?.CompanyName?.Code ?? string.Empty;
            booking.CompanyName = resa.POS?.First()?.BookingChannel?.CompanyName?.Value ?? string.Empty;
            // Type "14" fills Id and type "16" fills ConfirmNumber; when a type repeats, the last
            // one wins. UniqueID must not be null.
            foreach (UniqueID_Type id in resa.UniqueID)
            {
                if (id.Type == "14")
                {
                    booking.Id = id.ID;
                }
                else if (id.Type == "16")
                {
                    booking.ConfirmNumber = id.ID;
                }
            }
            booking.CurrencyCode = resa.ResGlobalInfo?.Total?.CurrencyCode ?? ""; // Property Currency

            // Any text other than the three exact, case-sensitive values maps to Unknown, so
            // "book" gives Unknown.
            switch (resa.ResStatus)
            {
                case "Book":
                    booking.Status = VBooking.BookingStatus.Book;
                    break;
                case "Cancel":
                    booking.Status = VBooking.BookingStatus.Cancel;
                    break;
                case "Modify":
                    booking.Status = VBooking.BookingStatus.Modify;
                    break;
                default:
                    booking.Status = VBooking.BookingStatus.Unknown;
                    break;
            }
            // The sort key is 0 for a primary guest or 1000 for any other, plus the RPH number
            // from StrToIntDef(0). A primary guest with RPH "3" gets 3 and a secondary one with
            // RPH "1" gets 1001, so the primary comes first; an unspecified flag counts as not
            // primary.
            if (resa.ResGuests != null)
            {
                // Primary guest has to be at list 1, other guests can not be specified
                foreach (ResGuestType guest in resa.ResGuests.OrderBy(x => ((x.PrimaryIndicatorSpecified ? x.PrimaryIndicator : false) ? 0 : 1) * 1000 + x.ResGuestRPH.StrToIntDef(0)))
                {
                    // Guests with no customer in their first profile are skipped and never reach
                    // ResGuests.
                    CustomerType customer = guest.Profiles?.First()?.Profile?.Customer;
                    if (customer != null)
                    {
                        VResGuest vGuest = new VResGuest();
                        booking.ResGuests.Add(vGuest);
                        vGuest.ResGuestRPH = guest.ResGuestRPH ?? "";
                        // The guest currency copies the booking currency, which was already read
                        // from the global total.
                        vGuest.CurrencyCode = booking.CurrencyCode;
                        // Only the first given name of the first person name is kept.
                        vGuest.FirstName = customer.PersonName?.First()?.GivenName?.First() ?? "";
                        vGuest.LastName = customer.PersonName?.First()?.Surname ?? "";
                        vGuest.Email = customer.Email?.First()?.Value ?? "";
                        // All numbers are added, then the last one is repeated until there are at
                        // least two: one number "555" yields "555" twice, three numbers stay
                        // three, and a guest with no phones gets none.
                        if (customer.Telephone?.Count() > 0)
                        {
                            String phone = string.Empty;
                            foreach (var t in customer.Telephone)
                            {
                                phone = t.PhoneNumber ?? "";
                                vGuest.Phones.Add(phone);
                            }
                            while (vGuest.Phones.Count < 2)
                            {
                                vGuest.Phones.Add(phone);
                            }
                        }
                        // Only the first address is copied; CityName is taken as it is and can
                        // stay null, unlike the other fields.
                        CustomerTypeAddress address = customer.Address?.First();
                        if (address != null)
                        {
                            vGuest.AddressLine = address.AddressLine?.First() ?? "";
                            vGuest.CityName = address.CityName;
                            vGuest.CountryCode = address.CountryName?.Code ?? "";
                            vGuest.CountryName = address.CountryName?.Value ?? "";
                            vGuest.PostalCode = address.PostalCode ?? "";
                        }
                    }
                }
            }

            // The first profile's phones are added as sent, nulls included.
            if ((resa.ResGlobalInfo.Profiles?.Length ?? 0) > 0)
            {
                // Only the first profile is read, and its Profile and Customer must be present.
                ProfilesTypeProfileInfo profile = resa.ResGlobalInfo.Profiles[0];
                if (profile.Profile.Customer.Telephone != null)
                {
                    foreach (CustomerTypeTelephone t in profile.Profile.Customer.Telephone)
                    {
                        booking.GlobalPhones.Add(t.PhoneNumber);
                    }
                }
                // The address is built from the first entry only, with every address line kept in
                // order and absent fields set to empty strings.
                if (profile.Profile.Customer.Address?.Any() ?? false)
                {
                    CustomerTypeAddress ctt = profile.Profile.Customer.Address[0];
                    VAddress address = new VAddress();
                    if (ctt.AddressLine != null)
                    {
                        foreach (String s in ctt.AddressLine)
                        {
                            address.AddressLine.Add(s);
                        }
                    }
                    address.CityName = ctt.CityName ?? "";
                    address.PostalCode = ctt.PostalCode ?? "";
                    address.StateProv = ctt.StateProv?.Value ?? "";
                    address.CountryName = ctt.CountryName?.Value ?? "";
                    address.CompanyName = ctt.CompanyName?.Value ?? "";
                    booking.address = address;
                }
            }

            // A type "14" id here overwrites any Id taken from UniqueID, so this source wins when
            // both exist. HotelReservationIDs must not be null.
            foreach (HotelReservationIDsTypeHotelReservationID ids in resa.ResGlobalInfo.HotelReservationIDs)
            {
                if (ids.ResID_Type == "14")
                {
                    booking.Id = ids.ResID_Value;
                }
            }
            // A null RoomStays yields a booking with no rooms.
            foreach (RoomStaysTypeRoomStay stay in resa.RoomStays ?? new RoomStaysTypeRoomStay[0])
            {
                VRoomStay roomStay = new VRoomStay();
                booking.Rooms.Add(roomStay);
                // Dates are parsed with the date-only pattern; a missing Start or End is passed to
                // StrToDateTime as an empty string.
                roomStay.Arrival = (stay.TimeSpan.Start ?? "").StrToDateTime(Constants.JustDateFormat);
                roomStay.Departure = (stay.TimeSpan.End ?? "").StrToDateTime(Constants.JustDateFormat);

                // The same text, taken from the first item of the first global comment, is copied
                // to every room stay; a first item that is not formatted text leaves GuestComment
                // unset.
                if (resa.ResGlobalInfo.Comments != null && resa.ResGlobalInfo.Comments.Count() > 0)
                {
                    var item = resa.ResGlobalInfo.Comments.First().Items.First() as FormattedTextTextType;
                    if (item != null)
                    {
                        roomStay.GuestComment = item.Value;
                    }
                }
                // Only the first rate plan and the first room type are kept.
                if (stay.RatePlans.Length > 0)
                {
                    roomStay.PlanId = stay.RatePlans[0].RatePlanCode;
                }

                if (stay.RoomTypes.Length > 0)
                {
                    roomStay.RoomTypeId = stay.RoomTypes[0].RoomTypeCode;
                }

                // Only the first room rate is read, and each of its rates becomes one per-day
                // entry.
                if (stay.RoomRates.RoomRate.Length > 0)
                {
                    RoomStayTypeRoomRatesRoomRate r = stay.RoomRates.RoomRate[0];
                    roomStay.RatePlanCode = r.RatePlanCode;
                    foreach (RateTypeRate rate in r.Rates)
                    {
                        // The larger of the after-tax and before-tax totals is used, and an
                        // unspecified one counts as 0: before 90 and after 99 give 99, while
                        // before 90 alone gives 90.
                        double amount = Math.Max(rate.Total.AmountAfterTaxSpecified ? (double)rate.Total.AmountAfterTax : 0, rate.Total.AmountBeforeTaxSpecified ? (double)rate.Total.AmountBeforeTax : 0);
                        // Without an expire date the entry ends on its effective date, covering a
                        // single day.
                        roomStay.PerDayRates.Add(new VRoomStay.PerDayRate { BaseRate = amount, StayDate = rate.EffectiveDate, ExpireDate = rate.ExpireDateSpecified ? rate.ExpireDate : rate.EffectiveDate });
                    }
                }

                if (stay.GuestCounts.GuestCount.Length > 0)
                {
                    foreach (GuestCountTypeGuestCount count in stay.GuestCounts.GuestCount)
                    {
                        // Codes "10", "8" and "7" fill the adult, child and infant counts; other
                        // codes are ignored, and a repeated code keeps its last count.
                        if (count.AgeQualifyingCode == "10")
                        {
                            roomStay.GuestAdultCount = Convert.ToInt32(count.Count);
                        }
                        else if (count.AgeQualifyingCode == "8")
                        {
                            roomStay.GuestChildCount = Convert.ToInt32(count.Count);
                        }
                        else if (count.AgeQualifyingCode == "7")
                        {
                            roomStay.GuestInfantCount = Convert.ToInt32(count.Count);
                        }
                    }
                }

                // Both currencies are taken from the stay total.
                roomStay.PerDayRateCurrency = stay.Total.CurrencyCode; // Property Currency
                roomStay.TotalAmountCurrency = stay.Total.CurrencyCode; // Property Currency
                double amountBefore = 0.0;
                if (stay.Total.AmountBeforeTaxSpecified)
                {
                    amountBefore = Convert.ToDouble(stay.Total.AmountBeforeTax);
                }
                double amountAfter = 0.0;
                if (stay.Total.AmountAfterTaxSpecified)
                {
                    amountAfter = Convert.ToDouble(stay.Total.AmountAfterTax);
                }
                // The checks use the integer part, so an amount below 1 counts as absent. A
                // missing after-tax total takes the before-tax value and the reverse also holds,
                // with taxes as the difference: before 100 and after 110 give 110 and taxes 10;
                // only before 100 gives 100 and 0; after 0.5 and before 80 give 80 and 0.
                if ((int)amountAfter == 0)
                {
                    amountAfter = amountBefore;
                }
                else if ((int)amountBefore == 0)
                {
                    amountBefore = amountAfter;
                }
                roomStay.TotalAmountAfterTaxes = amountAfter;
                roomStay.TotalAmountOfTaxes = amountAfter - amountBefore;
            }

            // NeedCvv is true whenever a guarantee exists, even if no card is found below.
            booking.NeedCvv = resa.ResGlobalInfo.Guarantee != null;
            if (booking.NeedCvv && (resa.ResGlobalInfo.Guarantee.GuaranteesAccepted?.Length ?? 0) > 0)
            {
                // Only the first accepted guarantee is read, and only when its item is a payment
                // card.
                PaymentCardType pct = resa.ResGlobalInfo.Guarantee.GuaranteesAccepted[0].Item as PaymentCardType;
                if (pct != null)
                {
                    VPaymentCard payment = new VPaymentCard();
                    payment.Typ = CardTypeExtensions.From(pct.CardCode);
                    payment.Number = pct.CardNumber;
                    payment.Expire = pct.ExpireDate;
                    // No security code is taken from the card data; Code is set to "?".
                    payment.Code = "?";
                    payment.Holder = pct.CardHolderName;
                    booking.PaymentCard = payment;
                }
            }
            else
            {
                // This is logged both when there is no guarantee and when a guarantee has no
                // accepted entries.
                log.Info("Pas de paiement par CB !");
            }
            return booking;
        }


        /// <summary>
        /// Routes an outgoing object by its type: rates and inventories go to their senders, each
        /// reading only its matching payload, and any other type is logged and throws.
        /// </summary>
        public void Send(ZalvarenObject obj)
        {
            if (obj.ObjectType == ZalvarenObjectType.Rate)
            {
                SendHotelRateAmountNotifRQ(obj.hotelRateAmountNotifRQ);
            }
            else if (obj.ObjectType == ZalvarenObjectType.Inventory)
            {
                SendHotelAvailNotifRQ(obj.hotelInvCountNotifRQ);
            }
            else
            {
                log.Error("unknown zalvaren object !");
                throw new Exception("unknown zalvaren object !");
            }
        }



        /// <summary>
        /// Asks for undelivered reservations for the configured hotel and maps each one with
        /// ReadBooking. An error list throws as elsewhere. An empty response, any other first item,
        /// or a success without a reservation list returns an empty list.
        /// </summary>
        public List<VBooking> RetrieveReservations()
        {
            List<VBooking> bookings = new List<VBooking>();
            SourceType pos = new SourceType();
            pos.RequestorID = new SourceTypeRequestorID() { Type = "22", ID = CalreZoConfig.Instance.EbXML.FromPartyid };

            OTA_ReadRQ req = new OTA_ReadRQ();
            req.Version = 1.0m;
            req.EchoToken = GenerateEchoToken();
            req.TimeStamp = Now;
            req.TimeStampSpecified = true;
            req.POS = new SourceType[] { pos };
            req.ReadRequests = new OTA_ReadRQReadRequests();
            OTA_ReadRQReadRequestsHotelReadRequest readhotel = new OTA_ReadRQReadRequestsHotelReadRequest();
            req.ReadRequests.Items = new object[] { readhotel };
            readhotel.HotelCode = CalreZoConfig.Instance.EbXML.ToPartyid;
            readhotel.SelectionCriteria = new OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteria();
            readhotel.SelectionCriteria.SelectionType = OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteriaSelectionType.Undelivered;
            readhotel.SelectionCriteria.SelectionTypeSpecified = true;


            OTA_ResRetrieveRS response = Service.ReadRQ(req);

            if (response.Items.Length != 0)
            {
                object item = response.Items[0];
                if (item is ErrorsType)
                {
                    StringBuilder error = new StringBuilder();
                    foreach (ErrorType err in (item as ErrorsType).Error)
                    {
                        error.AppendFormat("error type {0}, {1}", err.Type, err.Value);
                    }
                    log.Error(error.ToString());
                    throw new Exception(error.ToString());
                }
                else if (item is SuccessType)
                {
                    if (response.Items.Length >= 2)
                    {
                        var obj = response.Items[1];
                        // The pattern match leaves the list empty when the second item is not a
                        // reservations list.
                        if (obj is OTA_ResRetrieveRSReservationsList readReservations)
                        {
                            foreach (var resaObj in readReservations.Items)
                            {
                                // Each item is cast directly; an item of another type throws
                                // InvalidCastException, and that call returns no bookings.
                                bookings.Add(ReadBooking((HotelReservationType)resaObj));
                            }
                        }
                    }
                }
            }
            return bookings;
        }


        /// <summary>
        /// Reports one booking back with a success marker, echoing its status, confirmation number
        /// and reservation id, and throws when the acknowledgment starts with an error list.
        /// </summary>
        public void AckBooking(VBooking booking)
        {
            OTA_NotifReportRQ req = new OTA_NotifReportRQ();
            req.Version = 1.0m;
            req.EchoToken = GenerateEchoToken();
            req.TimeStamp = Now;
            req.TimeStampSpecified = true;

            req.NotifDetails = new OTA_NotifReportRQNotifDetails();
            req.NotifDetails.HotelNotifReport = new OTA_NotifReportRQNotifDetailsHotelNotifReport();

            var notif = new OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservations();
            var notifHotel = new OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservationsHotelReservation();
            notif.HotelReservation = new OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservationsHotelReservation[] { notifHotel };

            // Book sends the creation time, falling back to Now when Created is null; Cancel and
            // Modify send Now as the last-modify time. Unknown matches no case, which leaves the
            // status and both times unset.
            switch (booking.Status)
            {
                case VBooking.BookingStatus.Book:
                    notifHotel.ResStatus = "Book";
                    notifHotel.CreateDateTime = booking.Created ?? Now;
                    notifHotel.CreateDateTimeSpecified = true;
                    break;
                case VBooking.BookingStatus.Cancel:
                    notifHotel.ResStatus = "Cancel";
                    notifHotel.LastModifyDateTime = Now;
                    notifHotel.LastModifyDateTimeSpecified = true;
                    break;
                case VBooking.BookingStatus.Modify:
                    notifHotel.ResStatus = "Modify";
                    notifHotel.LastModifyDateTime = Now;
                    notifHotel.LastModifyDateTimeSpecified = true;
                    break;
            }
            notifHotel.UniqueID = new UniqueID_Type[] { new UniqueID_Type() { Type = "16", ID = booking.ConfirmNumber } }; // confirm number
            notifHotel.ResGlobalInfo = new ResGlobalInfoType();

            notifHotel.ResGlobalInfo.HotelReservationIDs = new HotelReservationIDsTypeHotelReservationID[] { new HotelReservationIDsTypeHotelReservationID() { ResID_Type = "14", ResID_Value = booking.Id } }; // reservation id

            // The request carries one success marker and one reservation entry.
            req.Items = new object[] { new SuccessType() };
            req.NotifDetails.HotelNotifReport.Item = notif;

            MessageAcknowledgementType response = Service.NotifReportRQ(req);

            if (response.Items.Length != 0)
            {
                object item = response.Items[0];
                if (item is ErrorsType)
                {
                    StringBuilder error = new StringBuilder();
                    foreach (ErrorType err in (item as ErrorsType).Error)
                    {
                        error.AppendFormat("error type {0}, {1}", err.Type, err.Value);
                    }
                    log.Error(error.ToString());
                    throw new Exception(error.ToString());
                }
            }
        }


        /// <summary>
        /// Reads the text of "&lt;Id&gt;.pdf" in the cvv folder, deletes the file and returns the
        /// text. It returns null when Id is null, when the path resolves outside the folder, or
        /// when no file exists; an existing file with no extractable text gives "".
        /// </summary>
        public string FindCvv(VBooking booking)
        {
            string pdfString = null;
            if (booking.Id != null)
            {
                FileInfo cvvFile = new FileInfo(Path.Combine(CvvDirectory.FullName, string.Format("{0}.pdf", booking.Id)));
                // The root gets exactly one trailing separator, so a sibling folder such as "cvv2"
                // cannot match the prefix; an Id such as "../x" resolves outside the root and is
                // rejected.
                string cvvRoot = CvvDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!cvvFile.FullName.StartsWith(cvvRoot, StringComparison.OrdinalIgnoreCase))
                {
                    log.Error(string.Format("Invalid booking id for cvv file: {0}", booking.Id));
                    return pdfString;
                }
                if (cvvFile.Exists)
                {
                    using (var f = new org.pdfclown.files.File(cvvFile.FullName))
                    {
                        pdfString = "";
                        Document d = f.Document;
                        TextExtractor textExtractor = new TextExtractor();
                        foreach (org.pdfclown.documents.Page p in d.Pages)
                        {
                            // Text from every page's default area is joined in page order, with no
                            // separator between fragments.
                            foreach (ITextString words in textExtractor.Extract(p)[TextExtractor.DefaultArea])
                            {
                                pdfString += words.Text;
                            }
                        }
                    }
                    // The file is deleted right after the PDF is closed, so a second call for the
                    // same booking returns null.
                    cvvFile.Delete();
                    // A background task that is not awaited tries the delete again after one
                    // second if the file still shows as present; this method does not observe that
                    // task's exceptions.
                    Task.Run(async () =>
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        if (cvvFile.Exists)
                        {
                            cvvFile.Delete();
                        }
                    });
                }
            }
            return pdfString;
        }
    }


}
