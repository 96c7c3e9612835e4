// Client proxy of the channel manager's exchange web service (SOAP 1.1, document/literal, bare)
// and the OTA 2003/05 message types, with the members that SiteminderService uses.

namespace Siteminder_communicator.Services.com.siteminder.cmtpi
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Namespace URIs are kept as constants so that the serialization attributes below can name
    /// them: the OTA messages use the first, and the WS-Security header uses the second.
    /// </summary>
    internal static class Ns
    {
        public const string OTA = "http://www.opentravel.org/OTA/2003/05";
        public const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    }

    /// <summary>
    /// Each call writes its request object as the whole SOAP body and reads the reply element back
    /// into the typed result. The endpoint comes from the inherited Url property, which nothing
    /// here sets, so the caller must set it before calling. A SOAP fault from the server comes back
    /// as an exception from Invoke, not as a returned object.
    /// </summary>
    [WebServiceBinding(Name = "PmsXchangeServiceSoapBinding", Namespace = Ns.OTA)]
    [DesignerCategory("code")]
    public class PmsXchangeService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Every call below names this field in its SoapHeader attribute, so its value is sent as
        /// the Security header of each call. The caller fills it before calling, and the server
        /// stub answers with a fault when it holds no UsernameToken.
        /// </summary>
        public SecurityHeaderType Security;

        /// <summary>
        /// The action string becomes the SOAPAction. With the bare style, the OTA_PingRQ element is
        /// the direct child of the Body and is not wrapped in a method element. The reply element
        /// must be named OTA_PingRS to be read back.
        /// </summary>
        [SoapHeader("Security")]
        [SoapDocumentMethod("PingRQ", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("OTA_PingRS", Namespace = Ns.OTA)]
        public OTA_PingRS PingRQ([XmlElement(Namespace = Ns.OTA)] OTA_PingRQ OTA_PingRQ)
        {
            // Invoke finds this method's attributes by the name given, so the string must match
            // the method name. Its result array holds the return value at index 0, which is cast
            // here to the reply type.
            return (OTA_PingRS)Invoke("PingRQ", new object[] { OTA_PingRQ })[0];
        }

        [SoapHeader("Security")]
        [SoapDocumentMethod("HotelAvailNotifRQ", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("OTA_HotelAvailNotifRS", Namespace = Ns.OTA)]
        public MessageAcknowledgementType HotelAvailNotifRQ([XmlElement(Namespace = Ns.OTA)] OTA_HotelAvailNotifRQ OTA_HotelAvailNotifRQ)
        {
            // The OTA_HotelAvailNotifRS reply holds only Success or Errors, so it is read into the
            // shared acknowledgement type. A returned Errors item is not an exception, and the
            // caller must look for it.
            return (MessageAcknowledgementType)Invoke("HotelAvailNotifRQ", new object[] { OTA_HotelAvailNotifRQ })[0];
        }

        [SoapHeader("Security")]
        [SoapDocumentMethod("HotelRateAmountNotifRQ", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("OTA_HotelRateAmountNotifRS", Namespace = Ns.OTA)]
        public MessageAcknowledgementType HotelRateAmountNotifRQ([XmlElement(Namespace = Ns.OTA)] OTA_HotelRateAmountNotifRQ OTA_HotelRateAmountNotifRQ)
        {
            // This follows the availability call: rate updates come back as an acknowledgement
            // read from OTA_HotelRateAmountNotifRS.
            return (MessageAcknowledgementType)Invoke("HotelRateAmountNotifRQ", new object[] { OTA_HotelRateAmountNotifRQ })[0];
        }

        [SoapHeader("Security")]
        [SoapDocumentMethod("ReadRQ", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("OTA_ResRetrieveRS", Namespace = Ns.OTA)]
        public OTA_ResRetrieveRS ReadRQ([XmlElement(Namespace = Ns.OTA)] OTA_ReadRQ OTA_ReadRQ)
        {
            // The request is OTA_ReadRQ but the reply element is OTA_ResRetrieveRS, so here the
            // request and reply names do not pair up as they do for the other calls.
            return (OTA_ResRetrieveRS)Invoke("ReadRQ", new object[] { OTA_ReadRQ })[0];
        }

        [SoapHeader("Security")]
        [SoapDocumentMethod("NotifReportRQ", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("OTA_NotifReportRS", Namespace = Ns.OTA)]
        public MessageAcknowledgementType NotifReportRQ([XmlElement(Namespace = Ns.OTA)] OTA_NotifReportRQ OTA_NotifReportRQ)
        {
            // This call confirms reservations already read, and its acknowledgement is read from
            // the OTA_NotifReportRS element.
            return (MessageAcknowledgementType)Invoke("NotifReportRQ", new object[] { OTA_NotifReportRQ })[0];
        }
    }

    /// <summary>WS-Security header.</summary>
    [XmlType(Namespace = Ns.Wsse)]
    [XmlRoot("Security", Namespace = Ns.Wsse)]
    public class SecurityHeaderType : SoapHeader
    {
        /// <summary>
        /// The header content is taken as raw elements, so the caller builds the UsernameToken XML
        /// itself in the WS-Security namespace, and nothing here checks its shape.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement[] Any;
    }

    /// <summary>Version, EchoToken and TimeStamp, common to every OTA message.</summary>
    [XmlType(Namespace = Ns.OTA)]
    public abstract class OTAMessage
    {
        [XmlAttribute] public string EchoToken;
        /// <summary>
        /// TimeStamp is written only when TimeStampSpecified is true. When reading, the serializer
        /// sets the flag if the attribute is present, so a false flag means the time stamp was
        /// absent.
        /// </summary>
        [XmlAttribute] public DateTime TimeStamp;
        [XmlIgnore] public bool TimeStampSpecified;
        /// <summary>
        /// Version has no Specified flag, so it is always written, as 0 when left unset.
        /// </summary>
        [XmlAttribute] public decimal Version;
    }

    /// <summary>An OTA request sent on behalf of the partner (POS).</summary>
    [XmlType(Namespace = Ns.OTA)]
    public abstract class OTARequest : OTAMessage
    {
        /// <summary>
        /// The Source entries are wrapped in one POS element, and a null array leaves POS out
        /// altogether.
        /// </summary>
        [XmlArrayItem("Source", IsNullable = false)]
        public SourceType[] POS;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_PingRQ : OTAMessage
    {
        /// <summary>
        /// The server copies this text into the EchoData of its OTA_PingRS, as the stub does.
        /// </summary>
        public string EchoData;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_PingRS : OTAMessage
    {
        /// <summary>
        /// This is a choice. When reading, each child element becomes an entry of the matching type
        /// in document order; for example, Success followed by EchoData gives a SuccessType
        /// followed by a string. Callers find success or errors by testing the types of the
        /// entries.
        /// </summary>
        [XmlElement("Success", typeof(SuccessType))]
        [XmlElement("EchoData", typeof(string))]
        [XmlElement("Errors", typeof(ErrorsType))]
        public object[] Items;
    }

    /// <summary>
    /// This type has no members, because the presence of an empty Success element is the whole
    /// signal.
    /// </summary>
    [XmlType(Namespace = Ns.OTA)]
    public class SuccessType
    {
    }

    [XmlType(Namespace = Ns.OTA)]
    public class ErrorsType
    {
        /// <summary>
        /// Error elements sit directly inside Errors, with no further wrapper.
        /// </summary>
        [XmlElement("Error")]
        public ErrorType[] Error;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class ErrorType
    {
        /// <summary>
        /// Type is carried as text, and the error message is the element's content.
        /// </summary>
        [XmlAttribute] public string Type;
        [XmlText] public string Value;
    }

    /// <summary>
    /// This reply type serves several calls. Each proxy method names the element it is read from,
    /// so the same class reads OTA_HotelAvailNotifRS, OTA_HotelRateAmountNotifRS and
    /// OTA_NotifReportRS.
    /// </summary>
    [XmlType(Namespace = Ns.OTA)]
    public class MessageAcknowledgementType : OTAMessage
    {
        /// <summary>
        /// Holds Success or Errors entries, which are read and written the same way as the choice
        /// in OTA_PingRS.
        /// </summary>
        [XmlElement("Success", typeof(SuccessType))]
        [XmlElement("Errors", typeof(ErrorsType))]
        public object[] Items;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class SourceType
    {
        /// <summary>
        /// RequestorID and BookingChannel are left out of the XML when null.
        /// </summary>
        public SourceTypeRequestorID RequestorID;
        public SourceTypeBookingChannel BookingChannel;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class SourceTypeRequestorID
    {
        [XmlAttribute] public string Type;
        [XmlAttribute] public string ID;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class SourceTypeBookingChannel
    {
        /// <summary>
        /// The company code is an attribute, and the company name is the element text.
        /// </summary>
        public CompanyNameType CompanyName;
        [XmlAttribute] public string Type;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class CompanyNameType
    {
        [XmlAttribute] public string Code;
        [XmlText] public string Value;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class UniqueID_Type
    {
        /// <summary>
        /// This type is used both in reservations that are read and in the acknowledgement that
        /// names them back.
        /// </summary>
        [XmlAttribute] public string Type;
        [XmlAttribute] public string ID;
    }

    // Availability

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_HotelAvailNotifRQ : OTARequest
    {
        /// <summary>
        /// This is the root content of the availability request.
        /// </summary>
        public OTA_HotelAvailNotifRQAvailStatusMessages AvailStatusMessages;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_HotelAvailNotifRQAvailStatusMessages
    {
        /// <summary>
        /// Each message repeats directly under AvailStatusMessages. HotelCode must equal the hotel
        /// the server serves, or the stub answers with Errors.
        /// </summary>
        [XmlElement("AvailStatusMessage")]
        public AvailStatusMessageType[] AvailStatusMessage;
        [XmlAttribute] public string HotelCode;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class AvailStatusMessageType
    {
        public StatusApplicationControlType StatusApplicationControl;
        /// <summary>
        /// The integer is kept as a string and written as given, and a null string leaves the
        /// attribute out.
        /// </summary>
        [XmlAttribute(DataType = "integer")] public string BookingLimit;
    }

    /// <summary>The days of the week on which a message applies.</summary>
    [XmlType(Namespace = Ns.OTA)]
    public abstract class DaysOfWeek
    {
        /// <summary>
        /// Each day flag pairs with a Specified flag, and a day is written only when its flag is
        /// true. So Mon = true alone writes nothing, while Mon = true with MonSpecified = true
        /// writes Mon="true", which is the form the stub's day list looks for.
        /// </summary>
        [XmlAttribute] public bool Mon;
        [XmlIgnore] public bool MonSpecified;
        [XmlAttribute] public bool Tue;
        [XmlIgnore] public bool TueSpecified;
        [XmlAttribute] public bool Weds;
        [XmlIgnore] public bool WedsSpecified;
        [XmlAttribute] public bool Thur;
        [XmlIgnore] public bool ThurSpecified;
        [XmlAttribute] public bool Fri;
        [XmlIgnore] public bool FriSpecified;
        [XmlAttribute] public bool Sat;
        [XmlIgnore] public bool SatSpecified;
        [XmlAttribute] public bool Sun;
        [XmlIgnore] public bool SunSpecified;
        /// <summary>
        /// Start and End are plain strings, written as the caller formats them with no date check,
        /// and null leaves them out.
        /// </summary>
        [XmlAttribute] public string Start;
        [XmlAttribute] public string End;
    }

    /// <summary>
    /// Adds the room and rate plan codes to the inherited date range and days, naming what a
    /// message applies to.
    /// </summary>
    [XmlType(Namespace = Ns.OTA)]
    public class StatusApplicationControlType : DaysOfWeek
    {
        [XmlAttribute] public string RatePlanCode;
        [XmlAttribute] public string InvTypeCode;
    }

    // Rates

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_HotelRateAmountNotifRQ : OTARequest
    {
        /// <summary>
        /// This is the root content of the rate request.
        /// </summary>
        public OTA_HotelRateAmountNotifRQRateAmountMessages RateAmountMessages;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_HotelRateAmountNotifRQRateAmountMessages
    {
        [XmlElement("RateAmountMessage")]
        public RateAmountMessageType[] RateAmountMessage;
        /// <summary>
        /// The stub checks this value against its hotel, as it does for availability.
        /// </summary>
        [XmlAttribute] public string HotelCode;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class RateAmountMessageType
    {
        public StatusApplicationControlType StatusApplicationControl;
        /// <summary>
        /// The Rate entries are wrapped in one Rates element.
        /// </summary>
        [XmlArrayItem("Rate", IsNullable = false)]
        public RateAmountMessageTypeRate[] Rates;
    }

    /// <summary>
    /// Rate also derives from DaysOfWeek, so each Rate carries its own Start, End and days,
    /// separate from those of StatusApplicationControl. The stub prints each Rate's own days
    /// together with the codes of the message's control.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RateAmountMessageTypeRate : DaysOfWeek
    {
        /// <summary>
        /// This wraps the BaseByGuestAmt entries, and the stub reads the AmountAfterTax of the
        /// first entry only.
        /// </summary>
        [XmlArrayItem("BaseByGuestAmt", IsNullable = false)]
        public RateUploadTypeBaseByGuestAmt[] BaseByGuestAmts;
        [XmlAttribute] public string CurrencyCode;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RateUploadTypeBaseByGuestAmt
    {
        /// <summary>
        /// The amount is written only when AmountAfterTaxSpecified is true; otherwise it is left
        /// out, even if it is set.
        /// </summary>
        [XmlAttribute] public decimal AmountAfterTax;
        [XmlIgnore] public bool AmountAfterTaxSpecified;
    }

    // Reservations

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ReadRQ : OTARequest
    {
        /// <summary>
        /// This is the root content of the reservation read.
        /// </summary>
        public OTA_ReadRQReadRequests ReadRequests;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ReadRQReadRequests
    {
        /// <summary>
        /// The field is typed as object but mapped to one element name, so each entry must be a
        /// HotelReadRequest instance for the serializer to write it.
        /// </summary>
        [XmlElement("HotelReadRequest", typeof(OTA_ReadRQReadRequestsHotelReadRequest))]
        public object[] Items;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ReadRQReadRequestsHotelReadRequest
    {
        public OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteria SelectionCriteria;
        /// <summary>
        /// The stub answers with Errors for any hotel code other than its own.
        /// </summary>
        [XmlAttribute] public string HotelCode;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteria
    {
        /// <summary>
        /// SelectionType is sent only when SelectionTypeSpecified is true. If it is left unset, the
        /// enum defaults to its first member, Undelivered.
        /// </summary>
        [XmlAttribute] public OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteriaSelectionType SelectionType;
        [XmlIgnore] public bool SelectionTypeSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public enum OTA_ReadRQReadRequestsHotelReadRequestSelectionCriteriaSelectionType
    {
        /// <summary>
        /// Member names are written as they stand, so renaming them changes the XML.
        /// </summary>
        Undelivered,
        PreviouslyDelivered,
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ResRetrieveRS : OTAMessage
    {
        /// <summary>
        /// This is read like the OTA_PingRS choice. When no reservations are pending, the stub
        /// sends Success without a ReservationsList, so callers must allow for the list being
        /// absent.
        /// </summary>
        [XmlElement("Success", typeof(SuccessType))]
        [XmlElement("ReservationsList", typeof(OTA_ResRetrieveRSReservationsList))]
        [XmlElement("Errors", typeof(ErrorsType))]
        public object[] Items;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_ResRetrieveRSReservationsList
    {
        /// <summary>
        /// Each HotelReservation element becomes a HotelReservationType entry.
        /// </summary>
        [XmlElement("HotelReservation", typeof(HotelReservationType))]
        public object[] Items;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class HotelReservationType
    {
        /// <summary>
        /// The reservation's own POS is wrapped the same way as a request's.
        /// </summary>
        [XmlArrayItem("Source", IsNullable = false)]
        public SourceType[] POS;
        /// <summary>
        /// UniqueID elements repeat directly under the reservation.
        /// </summary>
        [XmlElement("UniqueID")]
        public UniqueID_Type[] UniqueID;
        [XmlArrayItem("RoomStay", IsNullable = false)]
        public RoomStaysTypeRoomStay[] RoomStays;
        [XmlArrayItem("ResGuest", IsNullable = false)]
        public ResGuestType[] ResGuests;
        public ResGlobalInfoType ResGlobalInfo;
        /// <summary>
        /// CreateDateTime counts only when CreateDateTimeSpecified is true. When reading, a false
        /// flag means the attribute was absent and the date holds its default value.
        /// </summary>
        [XmlAttribute] public DateTime CreateDateTime;
        [XmlIgnore] public bool CreateDateTimeSpecified;
        [XmlAttribute] public string ResStatus;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class ResGuestType
    {
        /// <summary>
        /// Profiles wraps ProfileInfo entries, and each entry holds one Profile with one Customer.
        /// </summary>
        [XmlArrayItem("ProfileInfo", IsNullable = false)]
        public ProfilesTypeProfileInfo[] Profiles;
        [XmlAttribute] public string ResGuestRPH;
        /// <summary>
        /// PrimaryIndicator has meaning only when its Specified flag is true.
        /// </summary>
        [XmlAttribute] public bool PrimaryIndicator;
        [XmlIgnore] public bool PrimaryIndicatorSpecified;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class ProfilesTypeProfileInfo
    {
        public ProfileType Profile;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class ProfileType
    {
        public CustomerType Customer;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class CustomerType
    {
        /// <summary>
        /// Names, phones, e-mails and addresses each repeat directly under Customer, with no
        /// wrapper.
        /// </summary>
        [XmlElement("PersonName")]
        public PersonNameType[] PersonName;
        [XmlElement("Telephone")]
        public CustomerTypeTelephone[] Telephone;
        [XmlElement("Email")]
        public CustomerTypeEmail[] Email;
        [XmlElement("Address")]
        public CustomerTypeAddress[] Address;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class PersonNameType
    {
        /// <summary>
        /// GivenName may repeat, while Surname occurs once.
        /// </summary>
        [XmlElement("GivenName")]
        public string[] GivenName;
        public string Surname;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class CustomerTypeTelephone
    {
        [XmlAttribute] public string PhoneNumber;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class CustomerTypeEmail
    {
        [XmlText] public string Value;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class CustomerTypeAddress
    {
        /// <summary>
        /// AddressLine repeats, while the other parts occur at most once.
        /// </summary>
        [XmlElement("AddressLine")]
        public string[] AddressLine;
        public string CityName;
        public string PostalCode;
        public StateProvType StateProv;
        public CountryNameType CountryName;
        public CompanyNameType CompanyName;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class StateProvType
    {
        [XmlText] public string Value;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class CountryNameType
    {
        [XmlAttribute] public string Code;
        [XmlText] public string Value;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RoomStaysTypeRoomStay
    {
        /// <summary>
        /// RoomTypes and RatePlans are wrapper elements over their entries. RoomRates has no array
        /// attribute, so its RoomRate entries sit directly inside the RoomRates element.
        /// </summary>
        [XmlArrayItem("RoomType", IsNullable = false)]
        public RoomTypeType[] RoomTypes;
        [XmlArrayItem("RatePlan", IsNullable = false)]
        public RatePlanType[] RatePlans;
        public RoomStayTypeRoomRates RoomRates;
        public GuestCountType GuestCounts;
        public DateTimeSpanType TimeSpan;
        public TotalType Total;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class RoomTypeType
    {
        [XmlAttribute] public string RoomTypeCode;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class RatePlanType
    {
        [XmlAttribute] public string RatePlanCode;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RoomStayTypeRoomRates
    {
        [XmlElement("RoomRate")]
        public RoomStayTypeRoomRatesRoomRate[] RoomRate;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RoomStayTypeRoomRatesRoomRate
    {
        /// <summary>
        /// Each RoomRate groups the per-period rates of one rate plan.
        /// </summary>
        [XmlArrayItem("Rate", IsNullable = false)]
        public RateTypeRate[] Rates;
        [XmlAttribute] public string RatePlanCode;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class RateTypeRate
    {
        public TotalType Total;
        /// <summary>
        /// With the date data type, only the day is read and written, so any time part of these
        /// values is dropped. EffectiveDate has no Specified flag and is always written, while
        /// ExpireDate is written only when ExpireDateSpecified is true.
        /// </summary>
        [XmlAttribute(DataType = "date")] public DateTime EffectiveDate;
        [XmlAttribute(DataType = "date")] public DateTime ExpireDate;
        [XmlIgnore] public bool ExpireDateSpecified;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class TotalType
    {
        /// <summary>
        /// Each amount is written only when its Specified flag is true, and CurrencyCode is left
        /// out when null.
        /// </summary>
        [XmlAttribute] public decimal AmountBeforeTax;
        [XmlIgnore] public bool AmountBeforeTaxSpecified;
        [XmlAttribute] public decimal AmountAfterTax;
        [XmlIgnore] public bool AmountAfterTaxSpecified;
        [XmlAttribute] public string CurrencyCode;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class GuestCountType
    {
        [XmlElement("GuestCount")]
        public GuestCountTypeGuestCount[] GuestCount;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class GuestCountTypeGuestCount
    {
        [XmlAttribute] public string AgeQualifyingCode;
        /// <summary>
        /// Count is a string typed as a non-negative integer, and AgeQualifyingCode is passed
        /// through as given.
        /// </summary>
        [XmlAttribute(DataType = "nonNegativeInteger")] public string Count;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class DateTimeSpanType
    {
        /// <summary>
        /// Unlike DaysOfWeek, this type holds the stay's dates as plain strings, with no days of
        /// the week.
        /// </summary>
        [XmlAttribute] public string Start;
        [XmlAttribute] public string End;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class ResGlobalInfoType
    {
        /// <summary>
        /// Comments, HotelReservationIDs and Profiles wrap their entries, while Guarantee and Total
        /// occur once.
        /// </summary>
        [XmlArrayItem("Comment", IsNullable = false)]
        public CommentTypeComment[] Comments;
        public GuaranteeType Guarantee;
        public TotalType Total;
        [XmlArrayItem("HotelReservationID", IsNullable = false)]
        public HotelReservationIDsTypeHotelReservationID[] HotelReservationIDs;
        [XmlArrayItem("ProfileInfo", IsNullable = false)]
        public ProfilesTypeProfileInfo[] Profiles;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class CommentTypeComment
    {
        /// <summary>
        /// Each Text element becomes a FormattedTextTextType entry, whose value is the element
        /// text.
        /// </summary>
        [XmlElement("Text", typeof(FormattedTextTextType))]
        public object[] Items;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class FormattedTextTextType
    {
        [XmlText] public string Value;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class GuaranteeType
    {
        /// <summary>
        /// Each GuaranteeAccepted holds at most one PaymentCard.
        /// </summary>
        [XmlArrayItem("GuaranteeAccepted", IsNullable = false)]
        public GuaranteeTypeGuaranteeAccepted[] GuaranteesAccepted;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class GuaranteeTypeGuaranteeAccepted
    {
        /// <summary>
        /// The single PaymentCard element is read into a PaymentCardType, held as object.
        /// </summary>
        [XmlElement("PaymentCard", typeof(PaymentCardType))]
        public object Item;
    }

    [XmlType(Namespace = Ns.OTA)]
    public class PaymentCardType
    {
        public string CardHolderName;
        [XmlAttribute] public string CardCode;
        [XmlAttribute] public string CardNumber;
        [XmlAttribute] public string ExpireDate;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class HotelReservationIDsTypeHotelReservationID
    {
        /// <summary>
        /// The stub identifies a reservation by the ResID_Value of the entry whose ResID_Type is
        /// "14". It acknowledges a reservation only if that value matches the one in a pending
        /// file.
        /// </summary>
        [XmlAttribute] public string ResID_Type;
        [XmlAttribute] public string ResID_Value;
    }

    // Acknowledgement

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_NotifReportRQ : OTAMessage
    {
        /// <summary>
        /// This type derives from OTAMessage, not OTARequest, so the request carries no POS.
        /// Success or Errors come first, and NotifDetails names the reservations being reported.
        /// </summary>
        [XmlElement("Success", typeof(SuccessType))]
        [XmlElement("Errors", typeof(ErrorsType))]
        public object[] Items;
        public OTA_NotifReportRQNotifDetails NotifDetails;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_NotifReportRQNotifDetails
    {
        /// <summary>
        /// Holds the single report on the hotel's reservations.
        /// </summary>
        public OTA_NotifReportRQNotifDetailsHotelNotifReport HotelNotifReport;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_NotifReportRQNotifDetailsHotelNotifReport
    {
        /// <summary>
        /// The field is typed as object but is written only for a HotelReservations instance.
        /// </summary>
        [XmlElement("HotelReservations", typeof(OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservations))]
        public object Item;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservations
    {
        /// <summary>
        /// There is one entry for each reported reservation. The stub moves each named reservation
        /// to its delivered folder; at the first one it cannot find, it stops and answers with
        /// Errors, and the reservations moved before that stay moved.
        /// </summary>
        [XmlElement("HotelReservation")]
        public OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservationsHotelReservation[] HotelReservation;
    }

    [XmlType(AnonymousType = true, Namespace = Ns.OTA)]
    public class OTA_NotifReportRQNotifDetailsHotelNotifReportHotelReservationsHotelReservation
    {
        /// <summary>
        /// The reservation ID that the stub matches on is taken from ResGlobalInfo, not from
        /// UniqueID.
        /// </summary>
        [XmlElement("UniqueID")]
        public UniqueID_Type[] UniqueID;
        public ResGlobalInfoType ResGlobalInfo;
        [XmlAttribute] public string ResStatus;
        /// <summary>
        /// Both dates are written only when their Specified flags are true.
        /// </summary>
        [XmlAttribute] public DateTime CreateDateTime;
        [XmlIgnore] public bool CreateDateTimeSpecified;
        [XmlAttribute] public DateTime LastModifyDateTime;
        [XmlIgnore] public bool LastModifyDateTimeSpecified;
    }
}
