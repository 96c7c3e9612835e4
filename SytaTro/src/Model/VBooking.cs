using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SytaTro.Model
{
    /// <summary>
    /// Reservation with its rooms, guests, company and payment card.
    /// </summary>
    public class VBooking
    {
        #region Public Enums

        /// <summary>
        /// Rappresent action request into stay action attribute
        /// </summary>
        public enum BookingStatus
        {
            Unknown = 0,
            Book,
            Modify,
            Cancel
        }

        #endregion Public Enums



        #region Public Fields

        /// <summary>
        /// Room request
        /// </summary>
        public List<VRoomStay> Rooms;

        /// <summary>
        /// Currency code requested
        /// </summary>
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Created date reservation
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// status request
        /// </summary>
        public BookingStatus Status { get; set; }

        /// <summary>
        /// Source of reservation request
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Id reservation
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Code of comfirmation
        /// </summary>
        public string ConfirmNumber { get; set; }

        public String RequestorID { get; set; } = String.Empty;
        public String RequestorType { get; set; } = String.Empty;

        public string BookingChannelType { get; set; } = String.Empty;

        #endregion Public Fields


        #region Public Constructors

        /// <summary>
        /// Id and ConfirmNumber start as "?" so an unset value is visible in output instead of
        /// being null.
        /// </summary>
        public VBooking()
        {
            Rooms = new List<VRoomStay>();
            GlobalPhones = new List<string>();
            Id = "?";
            ConfirmNumber = "?";
            ResGuests = new List<VResGuest>();
        }

        #endregion Public Constructors

        #region public method
        /// <summary>
        /// Total amount after tax
        /// </summary>
        public double CalcTotalAmountAfterTaxes
        {
            // Totals are summed from every room on each read and are never stored; with no rooms
            // they are 0.
            get { return Rooms.Sum(item => item.TotalAmountAfterTaxes); }
        }

        /// <summary>
        /// Total amount tax
        /// </summary>
        public double CalcTotalAmountOfTaxes
        {
            get { return Rooms.Sum(item => item.TotalAmountOfTaxes); }
        }

        #endregion


        /// <summary>
        /// Status as the text used for the Reservit side; Book maps to "Initiate".
        /// </summary>
        public string BookingStatusReservit
        {
            get
            {
                switch (Status)
                {
                    case BookingStatus.Book: return "Initiate";
                    case BookingStatus.Modify: return "Modify";
                    case BookingStatus.Cancel: return "Cancel";
                    // Unknown is written as its own name.
                    default: return Status.ToString();
                }

            }
        }

        public string AmountCurrency
        {
            get
            {
                // The currency comes from the first room only; other rooms are assumed to share
                // it, and with no rooms the result is "?".
                var vRoom = Rooms.FirstOrDefault();

                if (vRoom != null)
                {
                    return vRoom.TotalAmountCurrency;
                }

                return "?";
            }
        }
        public VAddress address { get; set; }
        public bool NeedCvv { get; set; }
        public List<string> GlobalPhones { get; set; }

        public VPaymentCard PaymentCard { get; set; }
        public List<VResGuest> ResGuests { get; set; }

        public string CompanyCode { get; set; } = String.Empty;
        public string CompanyName { get; set; } = String.Empty;

        private static readonly ILog log = LogManager.GetLogger(typeof(VBooking));
    }

    /// <summary>
    /// One booked room with its guest counts, rate plan, stay dates, nightly rates and totals.
    /// </summary>
    public class VRoomStay
    {
        #region Public Fields

        public List<PerDayRate> PerDayRates;

        #endregion Public Fields

        #region Public Properties

        // Numero di ospiti adulti
        public int GuestAdultCount { get; set; }

        // Numero di ospiti bambini
        public int GuestChildCount { get; set; }

        //Numero di neonati
        public int GuestInfantCount { get; set; }

        // IDRoom
        public string RoomTypeId { get; set; }

        /// <summary>
        /// RoomStay Code
        /// </summary>
        public string Code { get { return this.RoomTypeId; } }

        public string RatePlanCode { get; set; }

        // IDRatePlan
        public string PlanId { get; set; }

        // Checkin date
        public DateTime? Arrival { get; set; }

        //Checkout date
        public DateTime? Departure { get; set; }

        public string PerDayRateCurrency { get; set; }

        // Totalmount calculate of tax
        public double TotalAmountOfTaxes { get; set; }

        // Totalamount calculate with tax
        public double TotalAmountAfterTaxes { get; set; }

        public string TotalAmountCurrency { get; set; }

        // Comment request guest
        public string GuestComment { get; set; }

        #endregion Public Properties



        #region Public Constructors

        public VRoomStay()
        {
            PerDayRates = new List<PerDayRate>();

            GuestAdultCount = 0;
            GuestChildCount = 0;
            GuestInfantCount = 0;

            TotalAmountOfTaxes = 0;
            TotalAmountAfterTaxes = 0;
            // Currencies default to "?", matching the booking-level unknown marker, so a missing
            // currency stays visible.
            TotalAmountCurrency = "?";
            PerDayRateCurrency = "?";
            GuestComment = "";
        }

        #endregion Public Constructors



        #region Public Class

        /// <summary>
        /// Class rappresents a single rate for date night
        /// </summary>
        public class PerDayRate
        {
            #region Public Properties

            // Data di riferimento della proposta (checkin date)
            public DateTime StayDate { get; set; }

            //Data di scadenza della proposta (checkout date)
            public DateTime ExpireDate { get; set; }

            // BaseRate amount for date
            public double BaseRate { get; set; }

            #endregion Public Properties
        }

        #endregion
    }
}
