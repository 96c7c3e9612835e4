/*
 * Sets up process-wide logging and network defaults a single time. Initialize lets the operating
 * system choose the TLS protocol, loads log4net settings from calrezo4net.config in the current
 * working directory when that file exists, logs the executing assembly name and then sets a flag
 * so later calls do nothing. Touching the class first runs the static constructor, which hooks an
 * assembly-load handler.
 */
using log4net;
using System;
using System.IO;
using System.Net;
using System.Net.Security;

namespace QuataDor
{
    public class MainEnv
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainEnv));

        /// <summary>
        /// Guards Initialize so that repeated calls return at once without configuring log4net
        /// again.
        /// </summary>
        private static bool configured { get; set; } = false;

        static MainEnv()
        {
            AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(CurrentAssemblyLoadEventHandler);
        }

        public static void Initialize()
        {
            if (!configured)
            {
                //Pour autoriser les connexions sécurisées.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                // Détermine le nom du fichier de configuration.
                var configFilename = Directory.GetCurrentDirectory() + "\\calrezo4net.config";
                var xmlFile = new FileInfo(configFilename);
                // A missing file only prints a console message, and the flag is still set below,
                // so a later call will not look for the file again.
                if (!xmlFile.Exists)
                {
                    Console.WriteLine(string.Format("Configuration introuvable ! {0}", "calrezo4net.config"));
                }
                else // Initialisation de la console log4net
                {
                    log4net.Config.XmlConfigurator.Configure(xmlFile);
                }

                log.Info("Assembly loaded: " + System.Reflection.Assembly.GetExecutingAssembly().FullName);

                configured = true;
            }
        }

        private static void CurrentAssemblyLoadEventHandler(object sender, AssemblyLoadEventArgs args)
        {
        }
    }
}
