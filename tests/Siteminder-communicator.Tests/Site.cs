using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Siteminder_communicator.Tests
{
    /// <summary>
    /// A copy of the built program in its own folder, a working folder beside it, and the
    /// exchange server stand-in when a test asks for it.
    /// </summary>
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// A GUID per Site keeps the sandboxes of separate tests apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "smc-" + Guid.NewGuid().ToString("N"));
        public string App => Path.Combine(Root, "app");
        public string Work => Path.Combine(Root, "work");
        public string Exe => Path.Combine(App, "Siteminder-communicator.exe");
        public string ConfigFile => Path.Combine(App, "Siteminder-communicator-config.xml");
        public string Reservations => Path.Combine(Root, "reservations");
        public readonly StringBuilder StubOutput = new StringBuilder();
        private Process stub;

        /// <summary>
        /// Every test starts with no config: the copied one is deleted, so -init or Configure must
        /// write it. The log config is copied into the working folder, the folder the program runs
        /// in.
        /// </summary>
        public Site()
        {
            Directory.CreateDirectory(Work);
            Copy(Metadata("ProgramDir"), App);
            File.Delete(ConfigFile);
            File.Copy(Path.Combine(App, "Siteminder-communicator-log.xml"), Path.Combine(Work, "Siteminder-communicator-log.xml"));
        }

        /// <summary>
        /// Reads a key-value pair baked into this test assembly; Single throws if the key is
        /// missing or repeated.
        /// </summary>
        public static string Metadata(string key) =>
            typeof(Site).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;

        /// <summary>
        /// Recursive copy; File.Copy throws if a target file already exists, so the target is
        /// expected to be new.
        /// </summary>
        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (var dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// The exchange folders live under vegalinkminder in the working folder.
        /// </summary>
        public string Dir(string name) => Path.Combine(Work, "vegalinkminder", name);

        /// <summary>
        /// Names only, sorted, so tests can compare them with fixed arrays.
        /// </summary>
        public string[] Files(string name) => Directory.GetFiles(Dir(name)).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        /// <summary>Runs the program in the working folder, standard input not a terminal.</summary>
        public (int Code, string Output) Run(params string[] args) =>
            Exec("mono", Quote(new[] { Exe }.Concat(args)), Work);

        /// <summary>
        /// Wraps each argument in double quotes so paths with spaces pass as one argument.
        /// </summary>
        public static string Quote(IEnumerable<string> args) => string.Join(" ", args.Select(a => "\"" + a + "\""));

        /// <summary>
        /// Runs a process in the given folder and returns its exit code with stdout and stderr
        /// interleaved in one text; environment takes one NAME=value pair.
        /// </summary>
        public static (int Code, string Output) Exec(string file, string args, string dir, string environment = null)
        {
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (environment != null)
            {
                info.EnvironmentVariables[environment.Split('=')[0]] = environment.Split('=')[1];
            }
            var output = new StringBuilder();
            using (var process = Process.Start(info))
            {
                // The two handlers run on separate threads, hence the lock on the shared builder.
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Closing standard input at once means the program sees no terminal and no input,
                // and cannot wait on a read.
                process.StandardInput.Close();
                // After 60 seconds the process is killed; its exit code and output so far are
                // still returned.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                }
                // The second wait, without a timeout, also waits until the redirected streams have
                // ended, so the output is complete before it is read.
                process.WaitForExit();
                return (process.ExitCode, output.ToString());
            }
        }

        /// <summary>
        /// Writes the default config with -init, points it at the stand-in for the given hotel
        /// and creates the exchange folders.
        /// </summary>
        public void Configure(string hotelCode = "HOTEL1")
        {
            // -init and -directories run only the first time; a later call, such as
            // Configure("OTHER"), only rewrites the two values.
            if (!File.Exists(ConfigFile))
            {
                Run("-init");
                Run("-directories");
            }
            var config = XDocument.Load(ConfigFile);
            config.Root.Element("EbXML").Element("Url").Value = string.Format("http://127.0.0.1:{0}/", Port);
            config.Root.Element("EbXML").Element("ToPartyid").Value = hotelCode;
            config.Save(ConfigFile);
        }

        public int Port { get; private set; }

        /// <summary>Starts the stand-in for HOTEL1 with a copy of its sample reservations.</summary>
        public void StartStub()
        {
            Copy(Metadata("Samples"), Reservations);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var listening = new ManualResetEventSlim();
            stub = Process.Start(new ProcessStartInfo("mono", Quote(new[] { Metadata("StubExe"), "127.0.0.1", Port.ToString(), "HOTEL1", Reservations }))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            stub.OutputDataReceived += (s, e) =>
            {
                lock (StubOutput) StubOutput.AppendLine(e.Data);
                if (e.Data != null && e.Data.StartsWith("Listening")) listening.Set();
            };
            stub.BeginOutputReadLine();
            if (!listening.Wait(30000))
            {
                throw new Exception("The exchange server stand-in did not start: " + StubOutput);
            }
            Configure();
        }

        public string Stub
        {
            get { lock (StubOutput) return StubOutput.ToString(); }
        }

        public void Dispose()
        {
            if (stub != null && !stub.HasExited)
            {
                stub.Kill();
                stub.WaitForExit();
            }
            // Deletes the program copy, the working folder and the reservations together.
            Directory.Delete(Root, true);
        }
    }
}
