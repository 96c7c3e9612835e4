/*
 * Holds one guest's name, contact and address details. Every property is initialised, to an empty
 * string or an empty phone list, so a new guest has no nulls until a setter assigns one.
 */
using System;
using System.Collections.Generic;

namespace SytaTro.Model
{
    public class VResGuest
    {
        #region public Field
        public string CurrencyCode { get; set; } = String.Empty;
        public string ResGuestRPH { get; set; } = String.Empty;
        public string FirstName { get; set; } = String.Empty;
        public string LastName { get; set; } = String.Empty;
        public string Email { get; set; } = String.Empty;
        /// <summary>
        /// The guest can carry several phone numbers. The list is replaceable through its setter.
        /// </summary>
        public List<String> Phones { get; set; } = new List<string>();
        public string AddressLine { get; set; } = String.Empty;
        public string CityName { get; set; } = String.Empty;
        public string PostalCode { get; set; } = String.Empty;
        public string CountryCode { get; set; } = String.Empty;
        public string CountryName { get; set; } = String.Empty;
        #endregion
    }
}
