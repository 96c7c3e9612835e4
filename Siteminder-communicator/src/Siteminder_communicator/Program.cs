/*
 * Entry point of a tool that can run either as a console command or as a Windows Forms window.
 * Main first attaches to the parent console, forces TLS 1.2 and registers SoapPatchExtension in
 * the web-services configuration, so all of these are in place before any SOAP call. It then
 * configures log4net from "<process name>-log.xml" in the working directory and parses the flags.
 * For each mode except Init, it loads the configuration through ReadConfiguration before it
 * touches the services. The modes ping the server, create directories, send one or all files from
 * the to-send folder (moving each file through processing to sent or error), or fetch bookings,
 * save them and acknowledge them, using the shared singletons CalreZoConfig, SiteminderService,
 * DirectoryScanner and SoapPatchExtensionContext.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Web.Services.Configuration;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using Siteminder_communicator.Services;
using SytaTro;
using SytaTro.Model;

namespace Siteminder_communicator
{
    internal class Program
    {
        // see https://github.com/dotnet/core-setup/issues/1613#issuecomment-432650600
        private const int ATTACH_PARENT_PROCESS = -1;

        /// <summary>
        /// Returns true when the process could attach to its parent's console, which is the case
        /// when it was started from a command prompt.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern Boolean AttachConsole(int dwProccessId);

        /// <summary>
        /// Detaches from the console before the window opens.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern Boolean FreeConsole();

        /// <summary>
        /// Returns whether the configuration file exists and loaded. Invalid XML is logged and
        /// yields false.
        /// </summary>
        static bool ReadConfiguration()
        {
            var configurationFile = CalreZoConfig.Instance.Fi;

            // The full path is printed before the existence check, so a missing file still shows
            // where it was expected.
            Console.WriteLine(configurationFile.FullName);

            // A missing file is never loaded; the else branch reports it and the final return
            // yields false.
            if (configurationFile.Exists)
            {
                Console.WriteLine("Configuration: {0}", configurationFile.Name);
                log.DebugFormat("Configuration: {0}", configurationFile.Name);

                try
                {
                    CalreZoConfig.Instance.Load();
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Fichier de configuration Xml invalide: {0}", e.Message);
                    Console.WriteLine("Fichier de configuration Xml invalide: {0}", e.Message);
                    return false;
                }
            }
            else
            {
                Console.WriteLine("ERREUR: Configuration: {0} non trouvée !", configurationFile.Name);
                log.ErrorFormat("Configuration: {0} non trouvée !", configurationFile.Name);
            }

            return configurationFile.Exists;
        }


        /// <summary>
        /// Windows Forms, which MainForm and SendKeys use, needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // see https://github.com/dotnet/core-setup/issues/1613#issuecomment-432650600
            bool hasConsole = AttachConsole(ATTACH_PARENT_PROCESS);

            // enable tls 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Add our patching soap extension
            Program.RegisterSoapExtension(typeof(SoapPatchExtension),1, PriorityGroup.Low);


            // For a process named "tool", the log configuration file becomes "tool-log.xml".
            string basefname = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().ProcessName);
            string fname = string.Format("{0}-log.xml", basefname);
            // Resolved against the current working directory, so starting the program from another
            // folder looks for the file there.
            FileInfo configurationFile = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), fname));
            if (!configurationFile.Exists)
            {
                Console.WriteLine(string.Format("NOT FOUND ! {0}", fname));
            }
            // Configure runs even when the file is missing; only the console message above marks
            // that case.
            XmlConfigurator.Configure(configurationFile);

            log.Info("Démarrage de l'application.");
            log.Info(string.Format("args: {0}", string.Join(" ",args)));

            // When the file argument is missing, LaunchMode stays None, so that call takes the
            // same path as one with no flag.
            var cmd = new CommandLineHelper(args);
            cmd.echoProductName();

            switch (cmd.LaunchMode)
            {
                // The window opens only without a parent console; Application.Run blocks until it
                // closes, and echoUsage runs afterwards in both cases.
                case CommandLineLaunchMode.None:
                    if (!hasConsole)
                    {
                        FreeConsole();
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new MainForm());
                    }

                    cmd.echoUsage();
                    break;

                // A ping failure is printed to the console but not logged.
                case CommandLineLaunchMode.Ping:
                    if (ReadConfiguration())
                    {
                        try
                        {
                            Console.WriteLine(SiteminderService.Instance.Ping());
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine("ERREUR: {0}", e.Message);
                        }
                    }

                    break;

                // Runs without ReadConfiguration, so it works when no configuration file exists
                // yet.
                case CommandLineLaunchMode.Init:
                    CalreZoConfig.Instance.Init();
                    break;

                case CommandLineLaunchMode.Test:
                    // A file that failed to load is reported too.
                    if (ReadConfiguration() || CalreZoConfig.Instance.loadingInfo != null)
                    {
                        CalreZoConfig.Instance.echoTestConfig();
                    }
                    break;

                case CommandLineLaunchMode.Directories:
                    if (ReadConfiguration())
                    {
                        CalreZoConfig.Instance.CreateDirectories();
                    }
                    break;

                // Path.Combine joins the to-send folder and the argument, so "a.xml" becomes that
                // folder plus "a.xml", while a rooted argument replaces the folder entirely.
                case CommandLineLaunchMode.Send:
                    if (ReadConfiguration())
                    {
                        try
                        {
                            FileInfo theFile = new FileInfo(Path.Combine(CalreZoConfig.Instance.CalreZo.ToSendDir,cmd.FileToSend));
                            Console.WriteLine("{0}", theFile.FullName);

                            // The file is moved into the processing folder before it is read, and
                            // the later moves act on that moved copy; if this move throws, the
                            // outer catch reports it and no further move is attempted.
                            FileInfo theWorkingFile = DirectoryScanner.Instance.MoveFileToProcessingFolder(theFile);
                            try
                            {
                                var reservitService = new ReservitService(theWorkingFile.FullName);
                                SiteminderService.Instance.Send(reservitService.Load());
                                // Reached only after Send returns, so a file lands in the sent
                                // folder only when both loading and sending succeeded; any failure
                                // sends it to the error folder instead.
                                DirectoryScanner.Instance.MoveFileToSentFolder(theWorkingFile);
                            }
                            catch (System.Exception e)
                            {
                                Console.WriteLine("ERREUR: {0}", e.Message);
                                DirectoryScanner.Instance.MoveFileToErrorFolder(theWorkingFile);
                            }
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine("ERREUR: {0}", e.Message);
                        }
                    }
                    break;

                case CommandLineLaunchMode.SendAll:
                    if (ReadConfiguration())
                    {
                        // Only the keys of the returned map are used here.
                        var files = DirectoryScanner.Instance.FetchFilesToSend(false);
                        foreach (KeyValuePair<FileInfo,string> entry in files)
                        {
                            // lock the files to prevent further modification while we are working on it
                            FileInfo theWorkingFile = DirectoryScanner.Instance.MoveFileToProcessingFolder(entry.Key);
                            // The move above sits outside this try, so an exception from it is not
                            // handled by this case; a failure inside the try affects only the
                            // current file, and the loop goes on.
                            try
                            {
                                var reservitService = new ReservitService(theWorkingFile.FullName);
                                ZalvarenObject vo = reservitService.Load();

                                SiteminderService.Instance.Send(vo);

                                DirectoryScanner.Instance.MoveFileToSentFolder(theWorkingFile);
                            }
                            catch (System.Exception e)
                            {
                                Console.WriteLine("ERREUR: {0}", e.Message);
                                DirectoryScanner.Instance.MoveFileToErrorFolder(theWorkingFile);
                            }
                        }
                    }
                    break;

                case CommandLineLaunchMode.Mail:
                    if (ReadConfiguration())
                    {
                        // The outer try covers the retrieval of bookings; the inner one lets each
                        // booking fail alone without stopping the loop.
                        try
                        {
                            List<VBooking> bookings = SiteminderService.Instance.RetrieveReservations();
                            Console.WriteLine("{0} réservation(s) à traiter", bookings.Count);
                            log.InfoFormat("{0} réservation(s) à traiter", bookings.Count);

                            // One ReservitService saves every booking in the list.
                            var reservitService = new ReservitService();

                            foreach (VBooking booking in bookings)
                            {
                                try
                                {
                                    bool shouldAck = false;

                                    // For a cancelled booking that has a payment card, the card's
                                    // Series is replaced with "000" before it is saved.
                                    if (booking.Status == VBooking.BookingStatus.Cancel)
                                    {
                                        Console.WriteLine("Booking {0} Annulé. ", booking.Id);
                                        log.InfoFormat("Booking {0} Annulé. ", booking.Id);
                                        if (booking.PaymentCard != null)
                                        {
                                            booking.PaymentCard.Series = "000";
                                        }
                                        shouldAck = true;
                                    }
                                    else
                                    {
                                        Console.WriteLine("Booking {0}.", booking.Id);
                                        log.InfoFormat("Booking {0}.", booking.Id);
                                        shouldAck = true;
                                    }

                                    // Both branches above set shouldAck, so every booking that got
                                    // this far without an exception is saved and then
                                    // acknowledged.
                                    if (shouldAck)
                                    {
                                        Console.WriteLine("Acquittement du booking {0}.", booking.Id);
                                        log.InfoFormat("Acquittement du booking {0}.", booking.Id);
                                        // Saving comes first, so a booking whose save throws is
                                        // not acknowledged.
                                        reservitService.SaveBooking(booking);
                                        SiteminderService.Instance.AckBooking(booking);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Console.WriteLine("ERREUR: {0}", e.Message);
                                    log.ErrorFormat("ERREUR: {0}", e.Message);
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine("ERREUR: {0}", e.Message);
                            log.ErrorFormat("ERREUR: {0}",e.Message);
                        }
                    }
                    break;

                // Same booking flow as Mail, but writes through LogHelper and saves each booking
                // without calling AckBooking.
                case CommandLineLaunchMode.MailDebug:
                    if (ReadConfiguration())
                    {
                        LogHelper.LogInfo(log, "Mail debug");
                        try
                        {
                            FileInfo theFile = new FileInfo(cmd.FileToSend);
                            LogHelper.LogInfoFormat(log, "Fichier à injecter: {0}", theFile.FullName);

                            // The file name and flag go into the shared SOAP extension context
                            // before RetrieveReservations, the SOAP call that follows.
                            SoapPatchExtensionContext.Instance.fname = theFile.FullName;
                            SoapPatchExtensionContext.Instance.needInjectFile = true;

                            List<VBooking> bookings = SiteminderService.Instance.RetrieveReservations();
                            LogHelper.LogInfoFormat(log, "{0} réservation(s) à traiter", bookings.Count);

                            var reservitService = new ReservitService();

                            foreach (VBooking booking in bookings)
                            {
                                try
                                {
                                    bool shouldAck = false;

                                    if (booking.Status == VBooking.BookingStatus.Cancel)
                                    {
                                        LogHelper.LogInfoFormat(log, "Booking {0} Annulé. ", booking.Id);
                                        if (booking.PaymentCard != null)
                                        {
                                            booking.PaymentCard.Series = "000";
                                        }
                                        shouldAck = true;
                                    }
                                    else
                                    {
                                        LogHelper.LogInfoFormat(log, "Booking {0}.", booking.Id);
                                        shouldAck = true;
                                    }

                                    if (shouldAck)
                                    {
                                        LogHelper.LogInfoFormat(log, "Acquittement du booking {0}.", booking.Id);
                                        reservitService.SaveBooking(booking);
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Console.WriteLine("ERREUR: {0}", e.Message);
                                    log.ErrorFormat("ERREUR: {0}", e.Message);
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            Console.WriteLine("ERREUR: {0}", e.Message);
                            log.ErrorFormat("ERREUR: {0}", e.Message);
                        }
                    }
                    break;


                // Same as MailDebug but with no try/catch, so any exception from retrieval or
                // saving leaves Main and stops the remaining bookings.
                case CommandLineLaunchMode.MailDebugNoException:
                    if (ReadConfiguration())
                    {
                        LogHelper.LogInfo(log, "Mail debug");
                        FileInfo theFile = new FileInfo(cmd.FileToSend);
                        LogHelper.LogInfoFormat(log, "Fichier à injecter: {0}", theFile.FullName);

                        SoapPatchExtensionContext.Instance.fname = theFile.FullName;
                        SoapPatchExtensionContext.Instance.needInjectFile = true;

                        List<VBooking> bookings = SiteminderService.Instance.RetrieveReservations();
                        LogHelper.LogInfoFormat(log, "{0} réservation(s) à traiter", bookings.Count);

                        var reservitService = new ReservitService();

                        foreach (VBooking booking in bookings)
                        {
                            bool shouldAck = false;

                            if (booking.Status == VBooking.BookingStatus.Cancel)
                            {
                                LogHelper.LogInfoFormat(log, "Booking {0} Annulé. ", booking.Id);
                                if (booking.PaymentCard != null)
                                {
                                    booking.PaymentCard.Series = "000";
                                }
                                shouldAck = true;
                            }
                            else
                            {
                                LogHelper.LogInfoFormat(log, "Booking {0}.", booking.Id);
                                shouldAck = true;
                            }

                            if (shouldAck)
                            {
                                LogHelper.LogInfoFormat(log, "Acquittement du booking {0}.", booking.Id);
                                reservitService.SaveBooking(booking);
                            }
                        }
                    }
                    break;


                // Reached by MailNoCvv, which has no case of its own.
                default:
                    Console.WriteLine("Non implémenté !");
                    break;
            }

            if (hasConsole)
            {
                // Refocus parent console window, so user can hit ENTER to display prompt again and see output tree.
                SendKeys.SendWait("{ENTER}");
            }
        }

        /// <summary>
        /// Adds a SOAP extension type to WebServicesSection.Current at run time; Main calls it
        /// once, before any service is used.
        /// </summary>
        [ReflectionPermission(SecurityAction.Demand, Unrestricted = true)]
        public static void RegisterSoapExtension(Type type, int priority, PriorityGroup group)
        {
            // Only subclasses of SoapExtension are accepted; any other type throws
            // ArgumentException.
            if (!type.IsSubclassOf(typeof(System.Web.Services.Protocols.SoapExtension)))
            {
                throw new ArgumentException("Type must be derived from SoapException.", "type");
            }

            // Priority 0 or below throws; Main passes 1.
            if (priority < 1)
            {
                throw new ArgumentOutOfRangeException("priority", priority, "Priority must be greater or equal to 1.");
            }

            var wss = WebServicesSection.Current;

            // Clears the collection's private read-only flag, since Add is refused while it is
            // set. Where the runtime has no such field (Mono), the collection is not read-only.
            typeof(ConfigurationElementCollection).GetField("bReadOnly",
                BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(wss.SoapExtensionTypes, false);

            // Add is made while the read-only flag is cleared.
            wss.SoapExtensionTypes.Add(new SoapExtensionTypeElement(type, priority, group));

            // Clears the collection's modified state after the addition.
            typeof(ConfigurationElement).GetMethod("ResetModified",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wss.SoapExtensionTypes, null);

            // Puts the collection back to read-only once the extension has been added.
            typeof(ConfigurationElement).GetMethod("SetReadOnly",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wss.SoapExtensionTypes, null);
        }

        /// <summary>
        /// Shared logger for Main and ReadConfiguration.
        /// </summary>
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(Program));
    }
}
