/*
 * Turns the command-line arguments into a launch mode that Program switches on, plus the file name
 * some modes need. Only the first argument picks the mode, compared without case; the second is
 * read as a file name for the send and mail-debug modes, or as the "nocvv" option for -mail. An
 * unknown or absent flag leaves the mode at None, and a missing file name sets error while also
 * leaving None. The class also prints the product name and version, and the usage text.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using log4net.Repository.Hierarchy;
using SytaTro;

namespace Siteminder_communicator
{
    /// <summary>
    /// One value per recognised flag; None stands for no flag, an unknown flag or a flag missing
    /// its file argument.
    /// </summary>
    enum CommandLineLaunchMode
    {
        None = 0,
        Ping = 1,
        Init = 2,
        Test = 3,
        Directories = 4,
        Send = 5,
        SendAll = 6,
        Mail = 7,
        MailNoCvv = 8,
        MailDebug = 9,
        MailDebugNoException = 10,
    }

    class CommandLineHelper
    {
        /// <summary>
        /// Stays None unless a case below sets it.
        /// </summary>
        public CommandLineLaunchMode LaunchMode { get; private set; }
        public string error { get; private set; }
        public string FileToSend { get; private set; }

        /// <summary>
        /// For example {"-SEND", "a.xml"} gives Send with FileToSend "a.xml", while {"-send"} gives
        /// None with error set; arguments after the second are ignored.
        /// </summary>
        public CommandLineHelper(String[] args)
        {
            LaunchMode = CommandLineLaunchMode.None;
            if (args.Length > 0)
            {
               switch (args[0].ToLower())
               {
                  case "-ping":
                     LaunchMode = CommandLineLaunchMode.Ping;
                     break;
                  case "-init":
                     LaunchMode = CommandLineLaunchMode.Init;
                     break;
                  case "-test":
                     LaunchMode = CommandLineLaunchMode.Test;
                     break;
                  case "-directories":
                     LaunchMode = CommandLineLaunchMode.Directories;
                     break;
                  case "-send":
                     if (args.Length >= 2)
                     {
                        LaunchMode = CommandLineLaunchMode.Send;
                        FileToSend = args[1];
                     }
                     else
                     {
                        error = "Fichier à envoyer non spécifié !";
                     }
                     break;
                  case "-sendall":
                     LaunchMode = CommandLineLaunchMode.SendAll;
                     break;
                  // "-mail nocvv" in any case gives MailNoCvv; no second argument or any other
                  // word gives Mail.
                  case "-mail":
                     if (args.Length >= 2 && args[1].ToLower() == "nocvv")
                     {
                        LaunchMode = CommandLineLaunchMode.MailNoCvv;
                     }
                     else
                     {
                        LaunchMode = CommandLineLaunchMode.Mail;
                     }
                     break;
                  case "-maildebug":
                     if (args.Length >= 2)
                     {
                        LaunchMode = CommandLineLaunchMode.MailDebug;
                        FileToSend = args[1];
                     }
                     else
                     {
                        error = "Fichier à envoyer non spécifié !";
                     }
                     break;
                  case "-maildebugnoexception":
                     if (args.Length >= 2)
                     {
                        LaunchMode = CommandLineLaunchMode.MailDebugNoException;
                        FileToSend = args[1];
                     }
                     else
                     {
                        error = "Fichier à envoyer non spécifié !";
                     }
                     break;
               }
            }
        }

        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(CommandLineHelper));

        /// <summary>
        /// The version comes from the file version of the entry assembly, and the product from the
        /// AssemblyProductAttribute of the calling assembly, empty when absent; the line is the
        /// product, a space and the version, written to both console and log.
        /// </summary>
        public void echoProductName()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            object[] customAttributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            string product = customAttributes.Length == 0 ? "" : ((AssemblyProductAttribute) customAttributes[0]).Product;

            string message = String.Format("{0} {1}", product, version);
            Console.WriteLine(message);
            log.Info(message);
        }

        /// <summary>
        /// Lists the flags; the mail-debug flags are accepted by the constructor but not shown
        /// here.
        /// </summary>
        public void echoUsage()
        {
            Console.WriteLine();
            Console.WriteLine("Usage:\n");
            Console.WriteLine("    -init        Initialisation de la configuration");
            Console.WriteLine("    -test        Test de la configuration");
            Console.WriteLine("    -directories Création des répertoires");
            Console.WriteLine("    -send fica   Envoi du fichier <fica>");
            Console.WriteLine("    -sendall     Envoi des fichiers");
            Console.WriteLine("    -mail        Réception des mails");
            Console.WriteLine("    -ping        Ping du serveur");
            Console.WriteLine();
        }
    }
}
