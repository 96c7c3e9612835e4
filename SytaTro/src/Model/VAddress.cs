using System.Collections.Generic;

namespace SytaTro.Model
{
    /*
        <AddressInfo>
          <AddressLine>123, The Sate Rd</AddressLine>
          <CityName>Springfield</CityName>
          <PostalCode>PA19836</PostalCode>
          <StateProv>PA</StateProv>
          <CountryName>US</CountryName>
          <CompanyName Code="SLL">Sun Ltd Liability Partnership</CompanyName>
          <BranchName Code="WEST___B" CodeContext="VENDORBRANCH" />
        </AddressInfo>*/
    public class VAddress
    {
        public List<string> AddressLine { get; set; }
        public string CityName { get; set; }
        public string PostalCode { get; set; }
        public string StateProv { get; set; }
        public string CountryName { get; set; }
        public string CompanyName { get; set; }

        public VAddress()
        {
            AddressLine = new List<string>();
        }
    }
}
