<ResGuest xmlns="http://www.opentravel.org/OTA/2006/01" ResGuestRPH="{{ ResGuestRPH | escape }}">
  <Profiles>
    <ProfileInfo>
      <Profile>
        <Customer>
          <PersonName>
            <GivenName>{{ FirstName }}</GivenName>
            <Surname>{{ LastName }}</Surname>
          </PersonName>
{% for phone in Phones %}          <Telephone PhoneNumber="{{ phone | escape }}"/>
{% endfor %}          <Email>{{ Email | escape }}</Email>
          <Address>
            <AddressLine>{{ AddressLine | escape }}</AddressLine>
            <CityName>{{ CityName | escape }}</CityName>
            <PostalCode>{{ PostalCode | escape }}</PostalCode>
            <CountryName Code="{{ CountryCode | escape }}">{{ CountryName | escape }}</CountryName>
          </Address>
        </Customer>
      </Profile>
    </ProfileInfo>
  </Profiles>
</ResGuest>
