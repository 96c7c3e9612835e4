using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Siteminder_communicator.Tests
{
    /// <summary>The commands that talk to the exchange server, here its stand-in.</summary>
    public class ExchangeTests
    {
        /// <summary>
        /// Namespace of the acknowledgement files that the mail commands write; SavedReply builds
        /// its input under a different OTA namespace.
        /// </summary>
        static readonly XNamespace Ota = "http://www.opentravel.org/OTA/2006/01";

        /// <summary>
        /// Puts a file in the to-send folder: a copy of the sample of the same name from the data
        /// folder beside the test binaries when content is null, otherwise the given text.
        /// </summary>
        static void ToSend(Site site, string name, string content = null)
        {
            var path = Path.Combine(site.Dir("aenvoyer"), name);
            if (content == null)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name), path);
            }
            else
            {
                File.WriteAllText(path, content);
            }
        }

        [Fact]
        public void PingPrintsTheEchoedText()
        {
            using (var site = new Site())
            {
                site.StartStub();

                Assert.Contains("Hello Zalvaren", site.Run("-ping").Output);
                Assert.Contains("User: user", site.Stub);
            }
        }

        [Fact]
        public void SendMovesRateAndAvailabilityFilesToSentDir()
        {
            using (var site = new Site())
            {
                site.StartStub();
                ToSend(site, "rate.xml");
                ToSend(site, "avail.xml");

                // Each file is sent by name with its own -send run, so both must end in envoye on
                // their own.
                site.Run("-send", "rate.xml");
                site.Run("-send", "avail.xml");

                // Files sorts the names, so the order here does not depend on the order of
                // sending.
                Assert.Equal(new[] { "avail.xml", "rate.xml" }, site.Files("envoye"));
                Assert.Contains("Rate DBL-BAR BAR 2027-01-10..2027-01-20 Mon,Tue,Weds,Thur,Fri amount 150.5 EUR", site.Stub);
                Assert.Contains("Avail DBL-BAR BAR 2027-01-10..2027-01-15 Mon,Sat limit 4", site.Stub);
                Assert.DoesNotContain("DBL-OTA", site.Stub);
                Assert.DoesNotContain("STD-BAR", site.Stub);
            }
        }

        [Fact]
        public void SendReadsTheSampleLayoutAndMessagesWithoutInvType()
        {
            using (var site = new Site())
            {
                site.StartStub();
                // Inline messages cover two layouts: InvType set on StatusApplicationControl, and
                // an Inventory whose InvCode sits on StatusApplicationControl instead of on
                // Inventory.
                ToSend(site, "avail.xml", "<OTA_HotelInvCountNotifRQ xmlns=\"http://www.opentravel.org/OTA/2006/01\"><Inventories HotelCode=\"HOTEL1\">"
                    + "<Inventory InvCode=\"DBL-BAR\"><StatusApplicationControl Start=\"2027-02-01\" End=\"2027-02-03\" InvType=\"Type\" Sun=\"1\" />"
                    + "<InvCounts><InvCount Count=\"2\" /></InvCounts></Inventory>"
                    + "<Inventory><StatusApplicationControl InvCode=\"STD-BAR\" /></Inventory></Inventories></OTA_HotelInvCountNotifRQ>");
                ToSend(site, "rate.xml", "<OTA_HotelRateAmountNotifRQ xmlns=\"http://www.opentravel.org/OTA/2006/01\"><RateAmountMessages HotelCode=\"HOTEL1\">"
                    + "<RateAmountMessage><StatusApplicationControl InvCode=\"STD-BAR\" /></RateAmountMessage></RateAmountMessages></OTA_HotelRateAmountNotifRQ>");

                site.Run("-sendall");

                Assert.Equal(new[] { "avail.xml", "rate.xml" }, site.Files("envoye"));
                // Start 2027-02-01, End 2027-02-03, Sun="1" and Count 2 come out as the date
                // range, the single day and "limit 2".
                Assert.Contains("Avail DBL-BAR BAR 2027-02-01..2027-02-03 Sun limit 2", site.Stub);
                Assert.DoesNotContain("STD-BAR", site.Stub);
            }
        }

        [Fact]
        public void SendOfAnotherRootOrForAnotherHotelEndsInErrorDir()
        {
            using (var site = new Site())
            {
                site.StartStub();
                // A well-formed message with a root the program has no handler for.
                ToSend(site, "other.xml", "<OTA_HotelResNotifRQ/>");
                ToSend(site, "rate.xml");

                var other = site.Run("-send", "other.xml").Output;
                site.Configure("OTHER");
                var rate = site.Run("-send", "rate.xml").Output;

                Assert.Contains("ERREUR: unknown zalvaren object !", other);
                // Both failures are printed as ERREUR lines and both files go to erreur; nothing
                // reaches envoye.
                Assert.Contains("ERREUR: error type 3, Unknown hotel code OTHER", rate);
                Assert.Equal(new[] { "other.xml", "rate.xml" }, site.Files("erreur"));
                Assert.Empty(site.Files("envoye"));
            }
        }

        [Fact]
        public void SendAllSendsEveryFileAndMovesTheInvalidOnesToErrorDir()
        {
            using (var site = new Site())
            {
                site.StartStub();
                ToSend(site, "rate.xml");
                ToSend(site, "avail.xml");
                // An unclosed root element, so the file cannot be parsed.
                ToSend(site, "broken.xml", "<OTA_HotelRateAmountNotifRQ>");

                site.Run("-sendall");

                Assert.Equal(new[] { "avail.xml", "rate.xml" }, site.Files("envoye"));
                Assert.Equal(new[] { "broken.xml" }, site.Files("erreur"));
                // -sendall leaves nothing behind in aenvoyer: the good files go to envoye and the
                // broken one goes to erreur.
                Assert.Empty(site.Files("aenvoyer"));
                Assert.Contains("Avail DBL-BAR", site.Stub);
            }
        }

        [Fact]
        public void MailWritesAndAcknowledgesEachReservation()
        {
            using (var site = new Site())
            {
                site.StartStub();

                var first = site.Run("-mail").Output;
                var second = site.Run("-mail").Output;

                Assert.Contains("2 réservation(s) à traiter", first);
                // The ACK file names carry the reservation id and its kind, Initiate for the
                // booking and Cancel for the cancellation.
                Assert.Equal(new[] { "ACK-SM0990-Cancel.xml", "ACK-SM1001-Initiate.xml" }, site.Files("resas"));
                Assert.Contains("Delivered: SM1001", site.Stub);
                Assert.Contains("Delivered: SM0990", site.Stub);
                Assert.Contains("0 réservation(s) à traiter", second);
            }
        }

        [Fact]
        public void MailWritesTheWholeBooking()
        {
            using (var site = new Site())
            {
                site.StartStub();
                var sample = Path.Combine(site.Reservations, "booking-SM1001.xml");
                File.WriteAllText(sample, File.ReadAllText(sample).Replace("<Surname>Martin</Surname>", "<Surname>Martin &amp; &lt;Fils&gt;</Surname>"));

                site.Run("-mail");

                var text = File.ReadAllText(Path.Combine(site.Dir("resas"), "ACK-SM1001-Initiate.xml"));
                // Parsing the file proves it is well-formed XML; the text check below proves the
                // escapes survived as written.
                var doc = XDocument.Parse(text);
                var source = doc.Descendants(Ota + "POS").Single().Element(Ota + "Source");
                Assert.Equal("BOOKINGSITE", (string)source.Element(Ota + "RequestorID").Attribute("ID"));
                Assert.Equal("BKS", (string)source.Element(Ota + "BookingChannel").Element(Ota + "CompanyName").Attribute("Code"));
                var guests = doc.Descendants(Ota + "ResGuest").ToList();
                Assert.Equal(new[] { "Jeanne", "Paul" }, guests.Select(g => (string)g.Descendants(Ota + "GivenName").Single()));
                Assert.Equal("paul.martin@example.org", (string)guests[1].Descendants(Ota + "Email").Single());
                Assert.Equal("+33 6 11 22 33 44", (string)guests[1].Descendants(Ota + "Telephone").First().Attribute("PhoneNumber"));
                Assert.Contains("<Surname>Martin &amp; &lt;Fils&gt;</Surname>", text);
                // Two nightly base amounts, 120.00 and 130.00, and a stay total of 250.00, their
                // sum.
                Assert.Equal(new[] { "120.00", "130.00" }, doc.Descendants(Ota + "Base").Select(b => (string)b.Attribute("AmountAfterTax")));
                Assert.Equal("250.00", (string)doc.Descendants(Ota + "RoomStay").Single().Element(Ota + "Total").Attribute("AmountAfterTax"));
                Assert.Equal("VI", (string)doc.Descendants(Ota + "PaymentCard").Single().Attribute("CardType"));
                var address = doc.Descendants(Ota + "ResGlobalInfo").Single().Descendants(Ota + "Address").Single();
                Assert.Equal("Lyon", (string)address.Element(Ota + "CityName"));
                Assert.Equal("Martin Conseil", (string)address.Element(Ota + "CompanyName"));
                Assert.Equal("12 rue des Lilas", (string)address.Element(Ota + "AddressLine"));
                // The phone checked here is the sibling of the address element, so it belongs to
                // the profile's contact data and not to a guest.
                Assert.Equal("+33 1 23 45 67 89", (string)address.Parent.Element(Ota + "Telephone").Attribute("PhoneNumber"));
                Assert.Equal("SM1001", (string)doc.Descendants(Ota + "HotelReservationIDs").Single().Element(Ota + "HotelReservationID").Attribute("ResID_Value"));
            }
        }

        /// <summary>
        /// A saved reply holding two reservations that the stand-in does not hold: DBG1, a booking,
        /// and DBG2, a cancellation.
        /// </summary>
        static string SavedReply(Site site)
        {
            // The reply uses the 2003/05 OTA namespace and a SOAP envelope, while the
            // acknowledgement files are read with the 2006/01 one.
            XNamespace ota = "http://www.opentravel.org/OTA/2003/05";
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            var booking = File.ReadAllText(Path.Combine(site.Reservations, "booking-SM1001.xml")).Replace("SM1001", "DBG1");
            var cancel = File.ReadAllText(Path.Combine(site.Reservations, "cancel-SM0990.xml")).Replace("SM0990", "DBG2");
            var path = Path.Combine(site.Work, "saved.xml");
            // Both sample reservations are wrapped in one OTA_ResRetrieveRS with a Success
            // element, inside the SOAP body.
            new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body",
                new XElement(ota + "OTA_ResRetrieveRS", new XAttribute("Version", "1.0"), new XElement(ota + "Success"),
                    new XElement(ota + "ReservationsList", XElement.Parse(booking), XElement.Parse(cancel)))))).Save(path);
            return path;
        }

        [Theory]
        [InlineData("-maildebug")]
        [InlineData("-maildebugnoexception")]
        public void MailDebugWritesTheSavedReplyAndAcknowledgesNothing(string command)
        {
            using (var site = new Site())
            {
                site.StartStub();

                var result = site.Run(command, SavedReply(site));

                Assert.Contains("2 réservation(s) à traiter", result.Output);
                Assert.Equal(new[] { "ACK-DBG1-Initiate.xml", "ACK-DBG2-Cancel.xml" }, site.Files("resas"));
                Assert.DoesNotContain("Delivered", site.Stub);
                Assert.Equal(2, Directory.GetFiles(site.Reservations).Length);
            }
        }

        [Fact]
        public void MailDebugOfAFileThatIsNoSoapReply()
        {
            using (var site = new Site())
            {
                site.StartStub();
                File.WriteAllText(Path.Combine(site.Work, "bad.txt"), "no reply");

                // The same plain-text file is given to both debug commands to compare how each
                // handles the failure.
                var caught = site.Run("-maildebug", "bad.txt");
                var uncaught = site.Run("-maildebugnoexception", "bad.txt");

                Assert.Contains("ERREUR: ", caught.Output);
                // -maildebug reports the failure as an ERREUR line and still exits with 0.
                Assert.Equal(0, caught.Code);
                Assert.Contains("Unhandled Exception", uncaught.Output);
                // -maildebugnoexception lets the exception escape, so the runtime prints it and
                // the process exits with a non-zero code.
                Assert.NotEqual(0, uncaught.Code);
            }
        }
    }
}
