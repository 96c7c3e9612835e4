// Stand-in for the channel manager's exchange web service (the server end of PmsXchangeService):
// serves its SOAP 1.1 document/literal OTA messages for one hotel, on the address and port given
// on the command line, with the pending reservations held as files in a folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace PmsXchange
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ota = "http://www.opentravel.org/OTA/2003/05";
        static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        static string hotelCode;
        static string folder;

        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: PmsXchange ADDRESS PORT HOTELCODE RESERVATIONS_FOLDER");
                return 2;
            }
            hotelCode = args[2];
            folder = args[3];
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", args[0], args[1]));
            listener.Start();
            Console.WriteLine("Listening on http://{0}:{1}/ for hotel {2}", args[0], args[1], hotelCode);
            while (true)
            {
                var context = listener.GetContext();
                XElement reply;
                try
                {
                    var envelope = XDocument.Load(context.Request.InputStream).Root;
                    // Each request carries the login in the UsernameToken of its Security header.
                    var user = envelope.Descendants(Wsse + "UsernameToken").Elements(Wsse + "Username").FirstOrDefault();
                    // This stub only checks that a user name is present and ignores the password,
                    // so it accepts any login, whereas the real service authenticates it.
                    if (user == null)
                    {
                        throw new Exception("No UsernameToken in the Security header");
                    }
                    Console.WriteLine("User: {0}", user.Value);
                    reply = Handle(envelope.Element(Soap + "Body").Elements().First());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Fault: {0}", e.Message);
                    context.Response.StatusCode = 500;
                    reply = new XElement(Soap + "Fault",
                        new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                using (var output = context.Response.OutputStream)
                {
                    new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                        new XElement(Soap + "Body", reply))).Save(output);
                }
                Console.Out.Flush();
            }
        }

        static XElement Handle(XElement request)
        {
            switch (request.Name.LocalName)
            {
                case "OTA_PingRQ":
                    return Reply("OTA_PingRS", new XElement(Ota + "EchoData", (string)request.Element(Ota + "EchoData")));
                case "OTA_HotelAvailNotifRQ":
                    return Notif(request, "OTA_HotelAvailNotifRS", "AvailStatusMessages", m =>
                        string.Format("Avail {0} {1} limit {2}", Control(m.Element(Ota + "StatusApplicationControl")),
                            Days(m.Element(Ota + "StatusApplicationControl")), (string)m.Attribute("BookingLimit")));
                case "OTA_HotelRateAmountNotifRQ":
                    return Notif(request, "OTA_HotelRateAmountNotifRS", "RateAmountMessages", m =>
                        string.Join(Environment.NewLine, m.Descendants(Ota + "Rate").Select(r =>
                            string.Format("Rate {0} {1} amount {2} {3}", Control(m.Element(Ota + "StatusApplicationControl")), Days(r),
                                (string)r.Descendants(Ota + "BaseByGuestAmt").First().Attribute("AmountAfterTax"), (string)r.Attribute("CurrencyCode")))));
                case "OTA_ReadRQ":
                    var read = request.Descendants(Ota + "HotelReadRequest").First();
                    if ((string)read.Attribute("HotelCode") != hotelCode)
                    {
                        return Error("OTA_ResRetrieveRS", "Unknown hotel code " + (string)read.Attribute("HotelCode"));
                    }
                    // This stub ignores SelectionType and returns only the files at the top of the
                    // folder. A PreviouslyDelivered request therefore gets the pending
                    // reservations, not the acknowledged ones, which sit in the delivered
                    // subfolder.
                    var pending = Directory.GetFiles(folder, "*.xml").OrderBy(f => f).Select(f => XElement.Load(f)).ToList();
                    Console.WriteLine("Read: {0} reservation(s)", pending.Count);
                    return Reply("OTA_ResRetrieveRS", pending.Count == 0 ? null : new XElement(Ota + "ReservationsList", pending));
                case "OTA_NotifReportRQ":
                    return Acknowledge(request);
                default:
                    throw new Exception("Unknown message " + request.Name.LocalName);
            }
        }

        /// <summary>Prints one line a message of a notification for this hotel.</summary>
        static XElement Notif(XElement request, string replyName, string messagesName, Func<XElement, string> describe)
        {
            var messages = request.Element(Ota + messagesName);
            if ((string)messages.Attribute("HotelCode") != hotelCode)
            {
                return Error(replyName, "Unknown hotel code " + (string)messages.Attribute("HotelCode"));
            }
            foreach (var message in messages.Elements())
            {
                Console.WriteLine(describe(message));
            }
            return Reply(replyName);
        }

        /// <summary>Moves each reservation named by the report to the delivered folder.</summary>
        static XElement Acknowledge(XElement request)
        {
            var ids = request.Descendants(Ota + "HotelReservation").Select(ReservationId).ToList();
            var delivered = Directory.CreateDirectory(Path.Combine(folder, "delivered")).FullName;
            foreach (var id in ids)
            {
                var file = Directory.GetFiles(folder, "*.xml").FirstOrDefault(f => ReservationId(XElement.Load(f)) == id);
                if (file == null)
                {
                    return Error("OTA_NotifReportRS", "Unknown reservation " + id);
                }
                File.Move(file, Path.Combine(delivered, Path.GetFileName(file)));
                Console.WriteLine("Delivered: {0}", id);
            }
            return Reply("OTA_NotifReportRS");
        }

        static string ReservationId(XElement reservation)
        {
            return reservation.Descendants(Ota + "HotelReservationID")
                .Where(i => (string)i.Attribute("ResID_Type") == "14").Select(i => (string)i.Attribute("ResID_Value")).FirstOrDefault();
        }

        static string Control(XElement control)
        {
            return string.Format("{0} {1}", (string)control.Attribute("InvTypeCode"), (string)control.Attribute("RatePlanCode"));
        }

        /// <summary>The dates and the days of the week of a message.</summary>
        static string Days(XElement element)
        {
            var days = new[] { "Mon", "Tue", "Weds", "Thur", "Fri", "Sat", "Sun" };
            return string.Format("{0}..{1} {2}", (string)element.Attribute("Start"), (string)element.Attribute("End"),
                string.Join(",", days.Where(d => (string)element.Attribute(d) == "true")));
        }

        static XElement Message(string name, params object[] content)
        {
            return new XElement(Ota + name, new XAttribute("Version", "1.0"), new XAttribute("TimeStamp", DateTime.Now), content);
        }

        static XElement Reply(string name, params object[] content)
        {
            return Message(name, new XElement(Ota + "Success"), content);
        }

        static XElement Error(string name, string message)
        {
            Console.WriteLine("Error: {0}", message);
            return Message(name, new XElement(Ota + "Errors", new XElement(Ota + "Error", new XAttribute("Type", "3"), message)));
        }
    }
}
