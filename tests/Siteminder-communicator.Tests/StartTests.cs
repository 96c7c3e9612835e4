/*
 * Runs the program in ways that need no exchange server: started with no command, both from a
 * terminal and with standard input that is not one, and the -init, -directories, -test and -mail
 * nocvv commands. It also checks a command run before any config has been written. Each test uses
 * a fresh Site and reads the program's output or the files it leaves behind.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Siteminder_communicator.Tests
{
    /// <summary>The start of the program and the commands that need no exchange server.</summary>
    public class StartTests
    {
        [Fact]
        public void WithoutConsoleTheMainWindowOpens()
        {
            // Started with no command and with standard input redirected, the program opens its
            // window instead of printing the usage.
            using (var site = new Site())
            using (var program = Process.Start(new ProcessStartInfo("mono", Site.Quote(new[] { site.Exe }))
            {
                WorkingDirectory = site.Work,
                UseShellExecute = false,
                RedirectStandardInput = true,
            }))
            {
                var opened = false;
                // Polls the X window tree every 500 ms, up to 60 times, for a window titled
                // Siteminder-communicator, and stops early if the program exits.
                for (var i = 0; i < 60 && !opened && !program.HasExited; i++)
                {
                    Thread.Sleep(500);
                    opened = Site.Exec("xwininfo", "-root -tree", site.Work).Output.Contains("\"Siteminder-communicator\"");
                }
                if (!program.HasExited)
                {
                    program.Kill();
                }
                Assert.True(opened);
            }
        }

        [Fact]
        public void FromATerminalWithoutCommandTheUsagePrints()
        {
            using (var site = new Site())
            {
                // script runs the program under a pseudo-terminal and discards its own record file
                // to /dev/null, so the program sees a terminal.
                var result = Site.Exec("script", "-qec " + Site.Quote(new[] { "mono '" + site.Exe + "'" }) + " /dev/null", site.Work);

                Assert.Equal(0, result.Code);
                Assert.Contains("Usage:", result.Output);
                Assert.Contains("-sendall     Envoi des fichiers", result.Output);
            }
        }

        [Fact]
        public void InitWritesTheDefaultConfigAndKeepsAnExistingOne()
        {
            using (var site = new Site())
            {
                site.Run("-init");
                // A fresh default config has "-" as its URL.
                Assert.Contains("<Url>-</Url>", File.ReadAllText(site.ConfigFile));
                // Marks the file so the second -init can be shown to leave it untouched.
                File.AppendAllText(site.ConfigFile, "<!-- edited -->");

                var result = site.Run("-init");

                Assert.Contains("existe déjà", result.Output);
                Assert.EndsWith("<!-- edited -->", File.ReadAllText(site.ConfigFile));
            }
        }

        [Fact]
        public void DirectoriesCreatesTheSixExchangeFolders()
        {
            using (var site = new Site())
            {
                site.Run("-init");

                site.Run("-directories");

                // -directories creates exactly these six folders under vegalinkminder, sorted here
                // by name.
                Assert.Equal(new[] { "aenvoyer", "envoye", "erreur", "reponse", "resas", "transit" },
                    Directory.GetDirectories(Path.Combine(site.Work, "vegalinkminder")).Select(Path.GetFileName).OrderBy(d => d));
            }
        }

        [Fact]
        public void TestReportsTheLoadTheFoldersAndTheFilesToSend()
        {
            using (var site = new Site())
            {
                site.Run("-init");
                // Only the to-send folder is created, so -test reports it as OK and SentDir as an
                // error.
                Directory.CreateDirectory(site.Dir("aenvoyer"));
                File.WriteAllText(Path.Combine(site.Dir("aenvoyer"), "rate.xml"), "<OTA_HotelRateAmountNotifRQ/>");
                // An empty file is reported as Invalide but, unlike with -sendall, stays in place.
                File.WriteAllText(Path.Combine(site.Dir("aenvoyer"), "empty.xml"), "");

                var result = site.Run("-test").Output;

                Assert.Contains("> OK: Siteminder-communicator-config.xml", result);
                Assert.Contains("> OK: ToSendDir", result);
                Assert.Contains("> ERROR: SentDir", result);
                // Each file to send is listed with the root element name of its XML.
                Assert.Contains("> rate.xml: OTA_HotelRateAmountNotifRQ", result);
                Assert.Contains("> empty.xml: Invalide", result);
                Assert.True(File.Exists(Path.Combine(site.Dir("aenvoyer"), "empty.xml")));
            }
        }

        [Fact]
        public void MailNoCvvIsNotImplemented()
        {
            using (var site = new Site())
            {
                // The nocvv variant stops at its message, before any server is reached.
                Assert.Contains("Non implémenté !", site.Run("-mail", "nocvv").Output);
            }
        }

        [Fact]
        public void WithoutConfigACommandStopsAtTheMissingFile()
        {
            using (var site = new Site())
            {
                // Without a config, -directories stops with an error and creates no folder.
                var result = site.Run("-directories").Output;

                Assert.Contains("ERREUR: Configuration: Siteminder-communicator-config.xml non trouvée !", result);
                Assert.False(Directory.Exists(Path.Combine(site.Work, "vegalinkminder")));
            }
        }
    }
}
