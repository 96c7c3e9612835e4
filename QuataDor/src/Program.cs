/*
 * Entry point that reads the command line and runs one action. With no mode it prints usage and
 * opens the main window unless a parent console was attached. Every other implemented mode first
 * loads calrezo-config.xml from the executable's folder and runs its action only when that load
 * succeeds. The actions are echoing the test configuration, creating directories, testing or
 * fetching POP3 mail, and sending one or all pending files through HttpTransportLayer.
 * MainEnv.Initialize runs first so logging is configured before anything is logged.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using QuataDor.Config;
using QuataDor.Service;
using QuataDor.Tools;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace QuataDor
{
    class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Passed to AttachConsole so the process uses the console of the process that launched it,
        /// letting a command-line launch print output.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /**
         * Lit la configuration.
         */
        private static bool ReadConfiguration()
        {
            // Stays false unless the XML file exists and Load throws nothing; callers skip their
            // action on false.
            var rv = false;

            // Détermine le nom du fichier de configuration.
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var fileName = Path.GetFileName(codeBase);
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Looks next to the executable's location, not in the working directory that MainEnv
            // uses for the log4net file.
            var xmlConfiguration = Path.Combine(path, "calrezo-config.xml");
            if (File.Exists(xmlConfiguration))
            {
                log.InfoFormat("Configuration: {0}", Path.GetFileName(xmlConfiguration));

                // Lecture de la configuration XML.
                try
                {
                    CalreZoConfig.Instance.Load(xmlConfiguration);
                    rv = true;
                }
                catch(Exception e)
                {
                    // Any exception from Load is logged and swallowed, leaving rv false.
                    log.ErrorFormat("Fichier de configuration Xml invalide: {0}", e.Message);
                }
            }
            else
            {
                log.ErrorFormat("Configuration: {0} non trouvée !",
                    Path.GetFileName(xmlConfiguration));
            }

            // Logged on every outcome, so TargetPlatform is read even when the file was missing or
            // invalid.
            log.InfoFormat("Target={0}", ExtensionsTarget.GetValue(CalreZoConfig.Instance.TargetPlatform));

            return rv;
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            MainEnv.Initialize();

            // False when the parent has no console, which decides below whether the window opens.
            bool consoleAttached = AttachConsole(ATTACH_PARENT_PROCESS);

            log.Info("Démarrage de l'application.");
            log.InfoFormat("args: {0}", string.Join(" ", args));

            var commandlineHelper = new CommandLineHelper(args);

            commandlineHelper.echoProductName();

            switch (commandlineHelper.LaunchMode)
            {
                case CommandLineLaunchMode.None:
                    commandlineHelper.echoUsage();
                    // The result is ignored here, so the window opens even if the configuration
                    // failed to load.
                    ReadConfiguration();
                    // Started from a console with no arguments, the program only prints usage and
                    // exits without showing the form.
                    if (!consoleAttached)
                    {
                        FreeConsole();
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new MainForm());
                    }
                    break;

                case CommandLineLaunchMode.Test:
                    if (ReadConfiguration()) { CalreZoConfig.Instance.echoTestConfig(); }
                    break;

                case CommandLineLaunchMode.Directories:
                    if (ReadConfiguration()) { CalreZoConfig.Instance.CreateDirectories(); }
                    break;

                case CommandLineLaunchMode.MailTest:
                    if (ReadConfiguration()) { Pop3Manager.Instance.Test(); }
                    break;

                case CommandLineLaunchMode.MailDebug:
                    if (ReadConfiguration())
                    {
                        // Unlike Send, the path is resolved against the working directory, not
                        // ToSendDir.
                        var fi = new FileInfo(commandlineHelper.FileToSend);
                        try
                        {
                            var httpTransportLayer = new HttpTransportLayer(fi.FullName);
                            httpTransportLayer.Execute();
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message, e);
                        }
                    }
                    break;

                case CommandLineLaunchMode.Mail:
                    if (ReadConfiguration()) { Pop3Manager.Instance.FetchAll(); }
                    break;

                case CommandLineLaunchMode.Send:
                    if (ReadConfiguration())
                    {
                        // On attache les logs au nom du fichier .XML en cour de traitement.
                        try
                        {
                            // The command-line name is joined to the configured ToSendDir;
                            // Path.Combine returns the second part unchanged when it is an
                            // absolute path.
                            var filename = Path.Combine(CalreZoConfig.Instance.CalreZo.ToSendDir, commandlineHelper.FileToSend);
                            var httpTransportLayer = new HttpTransportLayer(filename);
                            httpTransportLayer.Execute();
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message, e);
                        }
                    }
                    break;

                case CommandLineLaunchMode.SendAll:
                    if (ReadConfiguration())
                    {
                        // Each entry's Key is a FileInfo; a failure on one file is printed and the
                        // loop goes on with the next.
                        var fiList = DirectoryScanner.Instance.FetchFilesToSend(false);
                        foreach (var fileInfos in fiList)
                        {
                            try
                            {
                                var httpTransportLayer = new HttpTransportLayer(fileInfos.Key.FullName);
                                httpTransportLayer.Execute();
                            }
                            catch (Exception e)
                            {                               
                                // Unlike the other modes, errors here go to the console instead of
                                // the log.
                                Console.WriteLine("ERREUR: {0}", e.Message);
                            }
                        }
                    }
                    break;

                default:
                    {
                        Console.WriteLine("Non implémenté !");
                        break;
                    }
            }

            if (consoleAttached)
            {
                // Sends Enter to the attached console so the shell shows its prompt again after
                // the program's output.
                SendKeys.SendWait("{ENTER}");
            }
        }
    }
}
