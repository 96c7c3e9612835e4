using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Siteminder_communicator.Services;
using SytaTro;
using SytaTro.Model;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Siteminder_communicator.Tests
{
    /// <summary>The public calls of the libraries that the program does not make itself.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Builds a one-page A4 PDF with the text in Helvetica 12, so FindCvv has a real PDF to
        /// extract text from.
        /// </summary>
        static void WritePdf(string path, string text)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            File.WriteAllBytes(path, builder.Build());
        }

        [Fact]
        public void FindCvvReadsTheBookingsPdfOnce()
        {
            // Uses the folder the service is set up with; the PDF is named after the booking id.
            var cvv = SiteminderService.Instance.CvvDirectory.FullName;
            var pdf = Path.Combine(cvv, "SM1001.pdf");
            // A PDF placed one level above the CVV folder, reachable only through a relative id.
            var outside = Path.Combine(cvv, "..", "outside.pdf");
            WritePdf(pdf, "CVV 123");
            WritePdf(outside, "CVV 999");

            Assert.Equal("CVV 123", SiteminderService.Instance.FindCvv(new VBooking { Id = "SM1001" }));
            // Reading the CVV deletes the PDF, so the same booking yields null on the next call.
            Assert.False(File.Exists(pdf));
            Assert.Null(SiteminderService.Instance.FindCvv(new VBooking { Id = "SM1001" }));
            // An id that climbs out of the CVV folder yields null, and the file outside stays in
            // place.
            Assert.Null(SiteminderService.Instance.FindCvv(new VBooking { Id = "../outside" }));
            Assert.True(File.Exists(outside));
            File.Delete(outside);
        }

        /// <summary>
        /// A small graph type with a back reference to its parent, a list and a dictionary, used to
        /// exercise CloneObject.
        /// </summary>
        public class Node
        {
            public string Name { get; set; }
            public Node Parent { get; set; }
            public List<Node> Children { get; set; } = new List<Node>();
            public Dictionary<string, int> Counts { get; set; } = new Dictionary<string, int>();
        }

        [Fact]
        public void CloneObjectCopiesListsDictionariesAndBackReferences()
        {
            var parent = new Node { Name = "parent", Counts = { ["rooms"] = 2 } };
            parent.Children.Add(new Node { Name = "child", Parent = parent });

            // The clone must be a new graph: new nodes, copied dictionary values, and the child's
            // Parent pointing at the cloned parent rather than the original.
            var clone = (Node)parent.CloneObject();

            Assert.NotSame(parent, clone);
            Assert.Equal(2, clone.Counts["rooms"]);
            var child = clone.Children.Single();
            Assert.NotSame(parent.Children[0], child);
            Assert.Equal("child", child.Name);
            Assert.Same(clone, child.Parent);
        }

        [Fact]
        public void ConvertFileToWindows1252RepairsTheGarbledSequences()
        {
            var input = Path.GetTempFileName();
            var output = Path.GetTempFileName();
            // Written as UTF-8 without a BOM, so the converter sees only the garbled characters.
            File.WriteAllText(input, "Ă©tĂ© â€™ â‚¬ \u20a9", new UTF8Encoding(false));

            GarriVex.ConvertUtf8.ConvertFileToWindows1252(input, output);

            // The garbled pairs become é, ’ and €, while U+20A9, which Windows-1252 cannot hold,
            // ends as '?'.
            Assert.Equal(Encoding.GetEncoding(1252).GetBytes("été ’ € ?"), File.ReadAllBytes(output));
            File.Delete(input);
            File.Delete(output);
        }

        [Fact]
        public void MainEnvConfiguresLog4netFromTheWorkingFolder()
        {
            // A fresh empty folder, so the first run finds no log config in it.
            var dir = Path.Combine(Path.GetTempPath(), "mainenv-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Loads QuataDor.dll in the csharp shell and calls MainEnv.Initialize, with the new
            // folder as working folder.
            var call = "-r:\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "QuataDor.dll") + "\" -e \"QuataDor.MainEnv.Initialize();\"";

            var without = Site.Exec("csharp", call, dir, "MONO_IOMAP=all").Output;
            File.WriteAllText(Path.Combine(dir, "calrezo4net.config"),
                "<log4net><appender name=\"Console\" type=\"log4net.Appender.ConsoleAppender\"><layout type=\"log4net.Layout.SimpleLayout\"/></appender>"
                + "<root><level value=\"INFO\"/><appender-ref ref=\"Console\"/></root></log4net>");
            var with = Site.Exec("csharp", call, dir, "MONO_IOMAP=all").Output;

            // Without the config file Initialize prints that it is missing and logs nothing; with
            // it, the console appender prints the INFO line.
            Assert.Contains("Configuration introuvable ! calrezo4net.config", without);
            Assert.DoesNotContain("Assembly loaded", without);
            Assert.Contains("INFO - Assembly loaded: QuataDor", with);
            Directory.Delete(dir, true);
        }
    }
}
