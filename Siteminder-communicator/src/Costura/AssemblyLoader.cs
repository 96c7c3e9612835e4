/*
 * Resolves assemblies the runtime cannot find by loading them from compressed manifest resources
 * of the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve event, once. Each request is then checked in order: against a cache of names
 * already known to be missing, against assemblies already loaded in the domain (by name and
 * culture), and against the name-to-resource tables filled by the static constructor. A matching
 * resource is inflated with DeflateStream into memory and loaded from bytes, with its symbol data
 * when a symbol resource is listed. The static dictionaries are shared by all calls, and only the
 * miss cache is guarded by a lock.
 */
#pragma warning disable 1591

namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Stateless apart from the static tables below, so every resolve request in the process goes
    /// through the same caches.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DebuggerStepThrough]
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can be raised on several threads at once.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Full requested names (e.Name, version and key included) that matched no resource; a hit
        /// makes ResolveAssembly return null at once without scanning again.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lower-case simple name, prefixed by the culture name for satellite assemblies, to
        /// its manifest resource name.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as assemblyNames, but for symbol resources; a missing key means the assembly
        /// is loaded without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Fills both tables before the first lookup; the keys must be lower case because
        /// ReadFromEmbeddedResources lower-cases the requested name before the lookup.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("dotliquid", "costura.dotliquid.dll.compressed");
            assemblyNames.Add("it.dotliquid.resources", "costura.it.dotliquid.resources.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("openpop", "costura.openpop.dll.compressed");
            assemblyNames.Add("pdfclown", "costura.pdfclown.dll.compressed");
            assemblyNames.Add("resourcer", "costura.resourcer.dll.compressed");
            assemblyNames.Add("siteminder-communicator.services", "costura.siteminder-communicator.services.dll.compressed");
            // Only this assembly has a symbol entry, so it is the only one loaded through
            // Assembly.Load(byte[], byte[]).
            symbolNames.Add("siteminder-communicator.services", "costura.siteminder-communicator.services.pdb.compressed");
            assemblyNames.Add("siteminder-communicator.services.xmlserializers", "costura.siteminder-communicator.services.xmlserializers.dll.compressed");
            assemblyNames.Add("sytatro", "costura.sytatro.dll.compressed");
        }

        /// <summary>
        /// Maps a null culture to the empty string so that a name with no culture compares equal to
        /// one with a neutral culture.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly in the domain whose simple name and culture match,
        /// ignoring case, version and public key token; a request for any version of log4net is
        /// therefore satisfied by whichever log4net is already loaded.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resource names ending in ".compressed" are inflated fully into a MemoryStream; the
        /// resource and DeflateStream are disposed on return, while the MemoryStream is handed to
        /// the caller, who must dispose it.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStreamDecomp = new MemoryStream();
                    CopyTo(compressStream, memStreamDecomp);
                    // Rewinds the stream so the caller's reading starts at the first inflated byte
                    // instead of at its end.
                    memStreamDecomp.Position = 0;
                    return memStreamDecomp;
                }
            }

            // An uncompressed resource is returned as the raw manifest stream, which is null when
            // no resource has that name.
            var manifestResourceStream = executingAssembly.GetManifestResourceStream(fullName);

            return manifestResourceStream;
        }

        /// <summary>
        /// Returns null when the name has no entry in the table, which ReadFromEmbeddedResources
        /// treats as "not embedded".
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            return resourceNames.TryGetValue(name, out resourceName) ? LoadStream(resourceName) : null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must support Length, as the
        /// MemoryStream from LoadStream does.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Builds the lookup key, loads the assembly bytes, then loads symbols when listed; returns
        /// null when no resource matches.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                // A satellite request such as "DotLiquid.resources" with culture "it" becomes the
                // key "it.dotliquid.resources", which matches the entry in the static constructor.
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are looked up only after the assembly bytes were found, since a missing
            // assembly has already returned null.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Handler for AppDomain.AssemblyResolve; returning null lets the runtime report the load
        /// as failed.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            // Parses the display name so that name, culture and flags can be compared separately.
            var requestedAssemblyName = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                // Records the miss before the Retargetable fallback, so a later identical request
                // returns null at the cache check without trying that fallback again.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
            }
            // Only retargetable requests get a second try through the normal loader.
            if (assembly == null && (requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
            {
                assembly = Assembly.Load(requestedAssemblyName);
            }

            return assembly;
        }

        /// <summary>
        /// 0 until Attach has run once, then 1.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Interlocked.Exchange sets the flag and returns its previous value atomically, so only
        /// the first caller subscribes and repeated calls never add the handler twice.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
#pragma warning restore 1591
