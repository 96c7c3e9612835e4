/*
 * Lists the XML files waiting in the configured to-send folder with their root element's local
 * name, and moves files between the to-send, error, processing and sent folders. FetchFilesToSend
 * does the scan: it requires the folder to exist, loads each file, and sets aside any file that
 * fails to load or has an empty root name, moving it to the error folder unless called read-only.
 * EchoToSendDir prints that listing without moving anything. Each move goes through
 * MoveFileToFolder, which requires the destination to exist and adds a two-digit counter suffix so
 * a name already taken is not reused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using log4net;
using System.Security.Policy;


using SytaTro.Model;

namespace SytaTro
{
    /// <summary>
    /// Single shared instance that lists, checks and moves files in the exchange folders named in
    /// CalreZoConfig.
    /// </summary>
    public class DirectoryScanner
    {
        static readonly ILog log = LogManager.GetLogger(typeof(DirectoryScanner)); 

        /// <summary>
        /// Created once when the type initializes; the private constructor keeps callers from
        /// making other instances.
        /// </summary>
        private static readonly DirectoryScanner instance = new DirectoryScanner();
        private DirectoryScanner() { }

        public static DirectoryScanner Instance
        {
            get
            {
                return instance;
            }
        }

        public void EchoToSendDir()
        {
            if (Directory.Exists(CalreZoConfig.Instance.CalreZo.ToSendDir))
            {
                Console.WriteLine("Fichiers à envoyer");
                // Passing true keeps invalid files where they are while they are only listed.
                var kvToSend = FetchFilesToSend(true);

                if (kvToSend.Count == 0)
                {
                    Console.WriteLine("> aucun");
                } 

                foreach (var kv in kvToSend)
                {
                    Console.WriteLine("> {0}: {1}", kv.Key.Name, kv.Value);
                }
            }
        }

        /// <summary>
        /// Keys are the files and values their root element local names; throws if the folder is
        /// missing. A failure on one file is caught so the scan goes on with the next.
        /// </summary>
        public Dictionary<FileInfo,string> FetchFilesToSend(bool readOnly)
        {
            CheckDirectory(CalreZoConfig.Instance.CalreZo.ToSendDir);
            var kvRes = new Dictionary<FileInfo, string>();
            var di = new DirectoryInfo(CalreZoConfig.Instance.CalreZo.ToSendDir);
            foreach (var f in di.GetFiles())
            {
                try
                {
                    var elementName = XmlHelper.RootElementLocalName( XmlHelper.LoadFileToXmlDocument(f) );
                    // An empty root name is handled like a load failure, so the file ends up in
                    // the catch branch.
                    if ( elementName == String.Empty )
                        throw new Exception("Fichier vide");

                    kvRes.Add( f, elementName );
                }
                catch (Exception err)
                {
                    Console.WriteLine("> {0}: Invalide", f.Name );
                    log.ErrorFormat("{0} invalide: {1}", f.Name, err.Message);
                    if (!readOnly)
                    {
                        MoveFileToErrorFolder(f);
                    }
                }
            }

            return kvRes;
        }

        /// <summary>
        /// Returns the FileInfo for the new location; throws when the destination folder does not
        /// exist.
        /// </summary>
        public FileInfo MoveFileToFolder(FileInfo fi, DirectoryInfo destination)
        {
            CheckDirectory(destination.FullName);

            var n = Path.Combine(destination.FullName, fi.Name);
            // Example: moving a.xml into a folder that already holds a.xml and a-00.xml gives
            // a-01.xml.
            var n2 = new FileInfo(UniqueFileName(n));

            log.DebugFormat("Déplacement du fichier <{0}> vers <{1}>", fi.FullName, n2.FullName);
            File.Move(fi.FullName, UniqueFileName(n ));

            return n2;
        }


        public FileInfo MoveFileToErrorFolder(FileInfo fi)
        {
            return MoveFileToFolder(fi, new DirectoryInfo( CalreZoConfig.Instance.CalreZo.ErrorDir ));
        }
        public FileInfo MoveFileToProcessingFolder(FileInfo fi)
        {
            return MoveFileToFolder(fi, new DirectoryInfo(CalreZoConfig.Instance.CalreZo.ProcessingDir));
        }

        public FileInfo MoveFileToSentFolder(FileInfo fi)
        {
            return MoveFileToFolder(fi, new DirectoryInfo(CalreZoConfig.Instance.CalreZo.SentDir));
        }

        /// <summary>
        /// Throws a plain Exception carrying the missing path in its message.
        /// </summary>
        public void CheckDirectory(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                throw new Exception(string.Format("Répertoire non trouvé <{0}>", directoryName));
            }
        }

        /// <summary>
        /// Returns the name unchanged when no file has it; otherwise inserts -NN before the
        /// extension, counting up from 00 until a free name is found.
        /// </summary>
        public string UniqueFileName(string filename)
        {
            var n = filename;

            if (File.Exists(filename))
            {
                var f = new FileInfo(filename);
                var cpt = 0;
                bool continu = true;

                while (continu)
                {
                    // Example: report.xml becomes report-00.xml, or report-01.xml if that is
                    // taken; past 99 the counter just widens to three digits.
                    var p = string.Format("{0}-{1}{2}", f.Name.Substring(0, f.Name.Length - f.Extension.Length), cpt.ToString("D2"), f.Extension);
                    var p2 = Path.Combine(f.Directory.FullName, p);


                    if (File.Exists(p2))
                    {
                        cpt++;
                    }
                    else
                    {
                        continu = false;
                        n = p2;
                    }
                }

            }

            return n;
        }
    }
}
