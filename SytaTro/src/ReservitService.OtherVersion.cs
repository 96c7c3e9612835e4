/*
 * Turns OTA XML files into model objects, and writes bookings out as OTA_HotelResNotifRQ XML
 * files. Load reads the file given to the constructor, picks a model type from the root element
 * name and wraps the result in a ZalvarenObject. SaveBooking sends a booking to one of two writers
 * according to its status. Create and modify share one builder, which assembles the document from
 * per-room, per-rate and per-guest fragment helpers. Cancellation writes a fixed-shape document.
 * Both writers save into the configured incoming directory under an ACK-prefixed name and return
 * that file.
 */
namespace SytaTro
{
    using System;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;
    using System.Reflection;
    using System.Linq;
    using System.Collections.Generic;
    using System.Diagnostics;
    using log4net;
    using Model;

    public class ReservitService
    {		
		#region Générateurs 
		/// <summary>
		/// Builds IDs of the form MID-&lt;TimeStamp.UnixTimeStampUTC()&gt;-1-&lt;random&gt;.
		/// Next(10000000, 99999999) excludes its upper bound, so the suffix always has eight
		/// digits, from 10000000 to 99999998.
		/// </summary>
		private string GenerateMessageId()
		{
			var r = new Random();
			return String.Format(
				"MID-{0}-1-{1}", 
				TimeStamp.UnixTimeStampUTC(), 
				r.Next(10000000, 99999999));
		}

		/// <summary>
		/// Has the same shape as the message ID but uses the CID- prefix. It fills the
		/// ConversationId attribute of create and modify requests.
		/// </summary>
		private string GenerateConversationId()
		{
			var r = new Random();
			return String.Format(
				"CID-{0}-1-{1}", 
				TimeStamp.UnixTimeStampUTC(), 
				r.Next(10000000, 99999999));
		}

		/// <summary>
		/// Has no separators: RIT, the timestamp value and the eight-digit random suffix are run
		/// together.
		/// </summary>
		private string GenerateEchoToken()
		{
			var r = new Random();
			return String.Format(
				"RIT{0}{1}", 
				TimeStamp.UnixTimeStampUTC(),
				r.Next(10000000, 99999999));
		}
		#endregion

		/// <summary>
		/// Stays null with the parameterless constructor. Load dereferences it, so loading needs
		/// the filename constructor; SaveBooking does not use it.
		/// </summary>
		public FileInfo fileInfo { get; private set; }
		public ReservitService(string filename)
		{
			fileInfo = new FileInfo(filename);
		}

		public ReservitService()
		{
			fileInfo = null;
		}
		/// <summary>
		/// Compares the qualified Name of the root, so a root that carries a namespace prefix does
		/// not match. That root falls to Unknow, as does a null document or one without a root
		/// element.
		/// </summary>
		private ZalvarenObjectType DetectAction(XmlDocument doc)
		{
			if (doc != null && doc.DocumentElement != null)
			{
				switch (doc.DocumentElement.Name)
				{
					case "OTA_HotelRateAmountNotifRQ":
						return ZalvarenObjectType.Rate;
					
					case "OTA_HotelInvCountNotifRQ":
						return ZalvarenObjectType.Inventory;
				}
			}
			return ZalvarenObjectType.Unknow;
		}

		/// <summary>
		/// Always emits the adult GuestCount with code 10, even when the count is zero. The child
		/// (code 8) and infant (code 7) entries appear only for counts above zero. Returning
		/// object[] lets the XElement constructor add each entry as a separate child.
		/// </summary>
		private object[] PartGuestCountFct(VRoomStay room, XNamespace ns)
		{
			var result = new List<object>();
			result.Add(new XElement(ns + "GuestCount",
				new XAttribute("AgeQualifyingCode", "10"),
				new XAttribute("Count", room.GuestAdultCount.ToString())));
			if (room.GuestChildCount > 0)
			{
				result.Add(new XElement(ns + "GuestCount",
					new XAttribute("AgeQualifyingCode", "8"),
					new XAttribute("Count", room.GuestChildCount.ToString())));
			}
			if (room.GuestInfantCount > 0)
			{
				result.Add(new XElement(ns + "GuestCount",
					new XAttribute("AgeQualifyingCode", "7"),
					new XAttribute("Count", room.GuestInfantCount.ToString())));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Produces one RoomStay per room, in booking order, each with NumberOfUnits fixed at 1. An
		/// empty Rooms list yields an empty RoomStays element.
		/// </summary>
		private object[] PartRooms(VBooking booking, XNamespace ns)
		{
			var result = new List<object>();
			foreach (var room in booking.Rooms)
			{				
				// Start is written in the full timestamp format and End in the date-only format; a
				// missing arrival or departure falls back to the current time. AmountBeforeTax is
				// derived as after-tax minus taxes, so 120.00 and 20.00 give 100.00. HotelCode
				// comes from the configured ToPartyid.
				result.Add(new XElement(ns + "RoomStay",
					new XElement(ns + "RoomTypes",
						new XElement(ns + "RoomType",
							new XAttribute("NumberOfUnits", "1"),
							new XAttribute("RoomTypeCode", room.Code),
							new XElement(ns + "RoomDescription",
								new XElement(ns + "Text",
									new XAttribute("Language", "FR"), "")))),
					new XElement(ns + "RoomRates",
						new XElement(ns + "RoomRate",
							new XAttribute("NumberOfUnits", "1"),
							new XAttribute("RoomTypeCode", room.Code),
							new XAttribute("RatePlanCode", room.RatePlanCode),
							new XElement(ns + "Rates", 
								PartRates(room, room.PerDayRates, ns)))),
					new XElement(ns + "GuestCounts", PartGuestCountFct(room, ns)),
					new XElement(ns + "TimeSpan",
						new XAttribute("Start", (room.Arrival.HasValue ? room.Arrival.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
						new XAttribute("End", (room.Departure.HasValue ? room.Departure.Value : DateTime.Now).ToString(Constants.JustDateFormat))
						),
					new XElement(ns + "Total",
						new XAttribute("AmountAfterTax",room.TotalAmountAfterTaxes.ToEnString()),
						new XAttribute("AmountBeforeTax", (room.TotalAmountAfterTaxes - room.TotalAmountOfTaxes).ToEnString()),
						new XAttribute("CurrencyCode", room.TotalAmountCurrency),
						new XAttribute("DecimalPlaces", "2")),
					new XElement(ns + "BasicPropertyInfo", 
						new XAttribute("ChainCode", ""),
						new XAttribute("HotelCode", CalreZoConfig.Instance.EbXML.ToPartyid)),
					new XElement(ns + "Comments",
						new XElement(ns + "Comment",
							new XAttribute("CommentOriginatorCode", "0"),
							new XAttribute("GuestViewable", "false"),
							new XElement(ns + "Text",
								new XAttribute("Formatted", "true"),
								room.GuestComment))),
					new XElement(ns + "SpecialRequests",
						new XElement(ns + "SpecialRequest",
							new XAttribute("CreateDateTime", (booking.Created.HasValue ? booking.Created.Value : DateTime.Now).ToString(Constants.FullDateFormat)),
							new XAttribute("RequestCode", "0"),
							new XElement(ns + "Text", ""))
						)
					) /* fin element RoomStay*/
				);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Writes one Rate per entry, with its stay and expire dates as yyyy-MM-dd. The before-tax
		/// and after-tax attributes both carry the same BaseRate, and the currency comes from the
		/// room, not from the rate.
		/// </summary>
		private object[] PartRates(VRoomStay room,List<VRoomStay.PerDayRate> rates, XNamespace ns)
		{
			var result = new List<object>();
			foreach (var rate in rates)
			{
				result.Add(new XElement(ns + "Rate",
					new XAttribute("EffectiveDate", rate.StayDate.ToString(Constants.JustDateFormat)),
					new XAttribute("ExpireDate", rate.ExpireDate.ToString(Constants.JustDateFormat)),
					new XAttribute("AgeQualifyingCode", "0"),
					new XElement(ns + "Base",
						new XAttribute("CurrencyCode", room.PerDayRateCurrency),
						new XAttribute("AmountBeforeTax", rate.BaseRate.ToEnString()),
						new XAttribute("AmountAfterTax", rate.BaseRate.ToEnString()),
						new XAttribute("DecimalPlaces", "2"))
					));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Builds the create or modify request. The local lambdas run only while the XDocument is
		/// being built, in element order: POS, room stays, guests, then global info. Any template
		/// output must be one well-formed element; otherwise XElement.Parse throws and nothing is
		/// saved.
		/// </summary>
		private FileInfo WriteHotelResNotifRQCreateUpdate(VBooking booking)
		{
			XNamespace ns = "http://www.opentravel.org/OTA/2006/01";
			// The process name and the entry assembly's file version feed only the generated-by
			// comment at the top of the document.
			var programName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			var programVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
			
			Func<object[]> globalPhonesFct = () =>
			{
				var result = new List<object>();
				foreach (var gp in booking.GlobalPhones)
				{
					result.Add(new XElement(ns + "Telephone", new XAttribute("PhoneNumber", gp)));
				}
				return result.ToArray();
			};

			Func<object[]> guestFct = () =>
			{
				var result = new List<object>();
				foreach (var resGuest in booking.ResGuests)
				{
					// Each ResGuest is rendered through the embedded ResGuest template and parsed
					// back into an element, so the template's markup decides the namespace of
					// these elements.
					XElement fragment = XElement.Parse(TemplateHelper.Render(resGuest, "SytaTro.Template.ResGuest.tpl"));
					result.Add(fragment);
				}
				return result.ToArray();
			};

			Func<XElement> posFct = () =>
			{
				// The whole POS block comes from a template rendered against the booking, unlike
				// the cancel request, which builds a fixed POS inline.
				string fragment = TemplateHelper.Render(booking, "SytaTro.Template.Pos.tpl");
				return XElement.Parse(fragment);
			};

			Func<object[]> globalAddressFct = () =>
			{
				var result = new List<object>();
				// Dereferences booking.address, so it is invoked only inside the null check below.
				Func<object[]> addressLinesFct = () =>
				{
					var addLines = new List<object>();

					foreach(var addLine in booking.address.AddressLine)
					{
						addLines.Add(new XElement(ns + "AddressLine", addLine));
					}

					return addLines.ToArray();
				};

				// Without an address this returns an empty array, and the Customer element then
				// holds only telephones.
				if (booking.address != null)
				{
					result.Add(new XElement(ns + "Address",
						addressLinesFct(),
						new XElement(ns + "CityName", booking.address.CityName),
						new XElement(ns + "PostalCode", booking.address.PostalCode),
						new XElement(ns + "StateProv", booking.address.StateProv),
						new XElement(ns + "CountryName", booking.address.CountryName),
						new XElement(ns + "CompanyName", booking.address.CompanyName)
					));
				}
				return result.ToArray();
			};

			Func<object[]> paymentCardFct = () =>
			{
				var result = new List<object>();
				// With no card, an empty PaymentCard element stands where the Guarantee block
				// would go.
				if (booking.PaymentCard == null)
				{
					result.Add(
						new XElement(ns + "PaymentCard", "")
					);
				}
				else
				{
					var pc = booking.PaymentCard;
					result.Add(
						new XElement(ns + "Guarantee",
							new XAttribute("GuaranteeType", ""),
							new XElement(ns + "GuaranteesAccepted",
								new XElement(ns + "GuaranteeAccepted",
									new XElement(ns + "PaymentCard",
										new XAttribute("CardNumber", (pc.Number ?? "")), //ne peut pas etre NULL
										new XAttribute("SeriesCode", pc.Series ?? ""),
										new XAttribute("CardType", pc.Typ.CodeReservit() ?? ""),
										new XAttribute("ExpireDate", pc.Expire ?? ""),
										new XElement(ns + "CardHolderName", pc.Holder)
									)
								)
							)
						)
					);
				}
				// Uses the booking's computed totals; the before-tax amount is again after-tax
				// minus taxes.
				result.Add(
					new XElement(ns + "Total",
						new XAttribute("AmountAfterTax", booking.CalcTotalAmountAfterTaxes.ToEnString()),
						new XAttribute("AmountBeforeTax", (booking.CalcTotalAmountAfterTaxes - booking.CalcTotalAmountOfTaxes).ToEnString()),
						new XAttribute("CurrencyCode", booking.AmountCurrency))
				);
				result.Add(
					new XElement(ns + "HotelReservationIDs",
						new XElement(ns + "HotelReservationID",
							new XAttribute("ResID_Value", booking.Id ?? ""),
							new XAttribute("ResID_Source", booking.Source),
							new XAttribute("ResID_SourceContext", "")
						)
					)
				);
				// Profiles is added only when there is at least one phone or an address, so a
				// booking with neither gets no Customer element.
				if (booking.GlobalPhones.Count > 0 || booking.address != null)
				{
					result.Add(new XElement(ns + "Profiles",
						new XElement(ns + "ProfileInfo",
							new XElement(ns + "Profile",
								new XElement(ns + "Customer",
									globalPhonesFct(),
									globalAddressFct()
								)
							)
						)
					));
				}
				return result.ToArray();
			};

			// MessageId and ConversationId are generated fresh on every call, so writing the same
			// booking twice gives different IDs.
			var xmlDoc = new XDocument(
				new XDeclaration("1.0", "utf-8", "yes"),
					new XComment(String.Format("Generated by {0} - {1}", programName, programVersion)),
					new XElement(ns + "OTA_HotelResNotifRQ",
						new XAttribute("Version", "2006"),
						new XAttribute("ResStatus", booking.BookingStatusReservit),
						new XAttribute("ConversationId", GenerateConversationId()),
						new XAttribute("MessageId", GenerateMessageId()),
						posFct(),
						new XElement(ns + "HotelReservations",
							new XElement(ns + "HotelReservation",
								new XAttribute("RoomStayReservation", "true"),
								new XAttribute("CreateDateTime", (booking.Created.HasValue ? booking.Created.Value : DateTime.Now).ToString(Constants.FullDateFormat) ),
								new XElement(ns + "RoomStays",
									PartRooms(booking, ns)
								),
								new XElement(ns + "ResGuests",
									guestFct()
								),
								new XElement(ns + "ResGlobalInfo", 
									paymentCardFct()
								)
							)
						)					
					)
				);
			// The name is ACK-<Id, or unknownid when Id is null>-<status>.xml. The full path in
			// the incoming directory goes through DirectoryScanner.UniqueFileName, and its result
			// is the path that is written and returned.
			var tempFilename = String.Format("ACK-{0}-{1}.xml", booking.Id ?? "unknownid", booking.BookingStatusReservit.ToString());
			var filename = DirectoryScanner.Instance.UniqueFileName(Path.Combine(CalreZoConfig.Instance.CalreZo.IncomingDir, tempFilename));
			log.DebugFormat("Enregistrement de la résa dans <{0}>", filename);
			xmlDoc.Save(filename);
			return new FileInfo(filename);
		}

		/// <summary>
		/// Writes a cancellation with a fixed POS block and fixed comment text, and sets no
		/// ConversationId or MessageId, unlike the create path. LastModifyDateTime and
		/// CancellationDate both take the current time at build time.
		/// </summary>
		private FileInfo WriteHotelResNotifRQCancel(VBooking booking)
		{
			var programName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			var programVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
			XNamespace ns = "http://www.opentravel.org/OTA/2006/01";
			var xmlDoc = new XDocument(
				new XDeclaration("1.0", "utf-8", "yes"),
				new XComment(String.Format("Generated by {0} - {1}", programName, programVersion)),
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
			// Uses the same naming as the create path, so only the status part of the name tells a
			// booking's cancellation file apart from its booking file.
			var tempFilename = String.Format("ACK-{0}-{1}.xml", booking.Id ?? "unknownid", booking.BookingStatusReservit.ToString());
			var filename = DirectoryScanner.Instance.UniqueFileName(System.IO.Path.Combine(CalreZoConfig.Instance.CalreZo.IncomingDir, tempFilename));
			log.DebugFormat("Enregistrement de la résa annulée dans <{0}>", filename);
			xmlDoc.Save(filename);
			return new FileInfo(filename);
		}
        /// <summary>
        /// Shared by all instances; used for debug, info and warning traces.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ReservitService));

        /// <summary>
        /// These formats are used for every date written. FullDateFormat includes milliseconds and
        /// the UTC offset from zzz; JustDateFormat gives the calendar date only.
        /// </summary>
        private static class Constants
    	{
    		public const string FullDateFormat = @"yyyy-MM-ddTHH:mm:ss.fffzzz";
    		public const string JustDateFormat = @"yyyy-MM-dd";
    	}

        #region fonction publique

        /// <summary>
        /// Throws when the file is missing; an unrecognised document yields a ZalvarenObject wrapping
        /// null instead of an exception.
        /// </summary>
        public ZalvarenObject Load()
		{
            // Console and log get the same message, so progress stays visible when the program
            // runs interactively.
            Console.WriteLine("Chargement du fichier <{0}>", fileInfo.FullName);
            log.InfoFormat("Chargement du fichier <{0}>", fileInfo.FullName);
            if (!fileInfo.Exists)
			{
				throw new Exception(String.Format("Fichier non trouvé <{0}>", fileInfo.FullName));
			}

			// XmlHelper handles files without a declaration and one kind of repair. A document
			// that is still invalid after that makes this call throw.
			var doc = XmlHelper.LoadFileToXmlDocument(fileInfo);
			var action = DetectAction(doc);

            Console.WriteLine("Action <{0}>", action.ToString());
            log.InfoFormat("Action <{0}>", action.ToString());

            // Only the two recognised root names produce a model, and the model constructors
            // receive the whole XmlDocument.
            switch (action)
			{
				case ZalvarenObjectType.Rate:
					return new ZalvarenObject(new VHotelRateAmountNotifRQ(doc));
				case ZalvarenObjectType.Inventory:
					return new ZalvarenObject(new VHotelInvCountNotifRQ(doc));
				default:
                    log.WarnFormat("Document inconnu {0}", fileInfo.FullName);
					return new ZalvarenObject(null);
			}
		}

		/// <summary>
		/// Chooses the writer by Status. Cancel writes a cancellation; Modify and Book share the
		/// create/update writer and differ only in the ResStatus that the booking supplies. Any
		/// other status returns null without writing a file.
		/// </summary>
		public FileInfo SaveBooking(VBooking booking)
		{
            Console.WriteLine("- réservation: {0}", booking.Id);
            log.InfoFormat("- réservation: {0}", booking.Id);
			switch (booking.Status)
			{
				case VBooking.BookingStatus.Cancel:
					log.Debug("> cancel");
					return WriteHotelResNotifRQCancel(booking);

				case VBooking.BookingStatus.Modify:
					log.Debug("> modify");
                    return WriteHotelResNotifRQCreateUpdate(booking);
				case VBooking.BookingStatus.Book:
                    log.Debug("> book");
                    return WriteHotelResNotifRQCreateUpdate(booking);
			}
			return null;
		}
        #endregion
    }
}
