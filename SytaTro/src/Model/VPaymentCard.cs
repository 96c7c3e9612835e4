/*
 * Holds payment-card details and converts card types to and from two-letter codes. Each code
 * produced by CodeReservit is accepted by From and gives back the same enum value. Unknown goes
 * out as "?" and comes back as Unknown.
 */
namespace SytaTro.Model
{
    /// <summary>
    /// Every string property starts empty instead of null.
    /// </summary>
    public class VPaymentCard
    {
        public string Code { get; set; }
        public CardType Typ { get; set; }
        public string Expire { get; set; }
        public string Number { get; set; }
        public string Holder { get; set; }

        public string Series { get; set; }
        /// <summary>
        /// Sets Typ explicitly, because the enum's zero value is AmericanExpress and would
        /// otherwise be the default.
        /// </summary>
        public VPaymentCard()
        {
            Code = string.Empty;
            Typ = CardType.Unknown;
            Expire = string.Empty;
            Number = string.Empty;
            Holder = string.Empty;
            Series = string.Empty;
        }
        /// <summary>
        /// Unknown is the last member, value 15, and is never the default by itself.
        /// </summary>
        public enum CardType
        {
            AmericanExpress = 0,
            BankCard,
            CarteBleu,
            CarteBlanche,
            DinersClub,
            DiscoverCard,
            Eurocard,
            JapaneseCreditBureauCreditCard,
            MaestroMA,
            MasterCard,
            Solo,
            UnionPay,
            UniversalAirTravelCard,
            VisaElectron,
            Visa,
            Unknown
        }
    }

    public static class CardTypeExtensions
    {
        #region Public Methods

        /// <summary>
        /// Unknown, or any integer cast outside the listed members, falls through to "?".
        /// </summary>
        public static string CodeReservit(this VPaymentCard.CardType enumValue)
        {
            switch (enumValue)
            {
                case VPaymentCard.CardType.AmericanExpress: return "AX";
                case VPaymentCard.CardType.BankCard: return "BC";
                case VPaymentCard.CardType.CarteBleu: return "BL";
                case VPaymentCard.CardType.CarteBlanche: return "CB";
                case VPaymentCard.CardType.DinersClub: return "DN";
                case VPaymentCard.CardType.DiscoverCard: return "DS";
                case VPaymentCard.CardType.Eurocard: return "EC";
                case VPaymentCard.CardType.JapaneseCreditBureauCreditCard: return "JC";
                case VPaymentCard.CardType.MaestroMA: return "MA";
                case VPaymentCard.CardType.MasterCard: return "MC";
                case VPaymentCard.CardType.Solo: return "SO";
                case VPaymentCard.CardType.UnionPay: return "CU";
                case VPaymentCard.CardType.UniversalAirTravelCard: return "TP";
                case VPaymentCard.CardType.VisaElectron: return "VE";
                case VPaymentCard.CardType.Visa: return "VI";
            }

            return "?";
        }

        /// <summary>
        /// The match is exact and case-sensitive: "VI" gives Visa, but "vi", " VI", "?" or null all
        /// give Unknown.
        /// </summary>
        public static VPaymentCard.CardType From(string rawString)
        {
            switch (rawString)
            {
                case "AX": return VPaymentCard.CardType.AmericanExpress;
                case "BC": return VPaymentCard.CardType.BankCard;
                case "BL": return VPaymentCard.CardType.CarteBleu;
                case "CB": return VPaymentCard.CardType.CarteBlanche;
                case "DN": return VPaymentCard.CardType.DinersClub;
                case "DS": return VPaymentCard.CardType.DiscoverCard;
                case "EC": return VPaymentCard.CardType.Eurocard;
                case "JC": return VPaymentCard.CardType.JapaneseCreditBureauCreditCard;
                case "MA": return VPaymentCard.CardType.MaestroMA;
                case "MC": return VPaymentCard.CardType.MasterCard;
                case "SO": return VPaymentCard.CardType.Solo;
                case "CU": return VPaymentCard.CardType.UnionPay;
                case "TP": return VPaymentCard.CardType.UniversalAirTravelCard;
                case "VE": return VPaymentCard.CardType.VisaElectron;
                case "VI": return VPaymentCard.CardType.Visa;
            }

            return VPaymentCard.CardType.Unknown;
        }

        #endregion Public Methods
    }
}
