<POS xmlns="http://www.opentravel.org/OTA/2006/01">
  <Source>
    <RequestorID Type="{{ RequestorType | escape }}" ID="{{ RequestorID | escape }}">
      <CompanyName>{{ CompanyName | escape }}</CompanyName>
    </RequestorID>
    <BookingChannel Type="{{ BookingChannelType | escape }}">
      <CompanyName Code="{{ CompanyCode | escape }}">{{ CompanyName | escape }}</CompanyName>
    </BookingChannel>
  </Source>
</POS>
