/*
 * Resolves assemblies the runtime cannot find by serving them from deflate-compressed manifest
 * resources of the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve only once. Each request is checked in turn against a cache of names already
 * known to be missing, against assemblies already loaded, and then against the resource name maps
 * filled by the static constructor. Symbol data is loaded together with an assembly when a
 * matching symbol resource exists.
 */
using System.IO;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.IO.Compression;
using System.Linq;
namespace Costura
{
    [ExcludeFromCodeCoverage]
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, and every read and write of it happens under this lock.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Holds the full requested names that have no embedded resource; a hit makes
        /// ResolveAssembly return null at once.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Keys are lowercase simple names, with a culture prefix for satellite assemblies, and
        /// values are resource names. symbolNames uses the same keys.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Stays 0 until Attach runs, which swaps it to 1 atomically.
        /// </summary>
        static int isAttached;

        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("inthehand.net.personal", "costura.inthehand.net.personal.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
        }

        /// <summary>
        /// Null maps to an empty string, so a missing culture compares equal to the invariant
        /// culture, whose name is also empty.
        /// </summary>
        private static string CultureToString(System.Globalization.CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Matches on simple name and culture only, ignoring case. Version and public key are not
        /// compared, so any loaded version is reused.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resources ending in .compressed are inflated fully into a MemoryStream rewound to 0.
        /// Other names return the raw resource stream, or null when the resource is absent.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var arrStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var decompress = new DeflateStream(arrStream, CompressionMode.Decompress))
                {
                    //Unfortunately we cannot just return the "DeflateStream" as some
                    //code needs to do seek operations.
                    var ms = new MemoryStream();

                    CopyTo(decompress, ms);

                    ms.Position = 0;
                    return ms;
                }
            }
            else
            {
                return thisAssembly.GetManifestResourceStream(fullName);
            }
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from Length, so the stream must support Length; the MemoryStream from
        /// LoadStream does.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];

            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the map key; for example, "Foo.resources" with culture de becomes
            // "de.foo.resources".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name +"."+ assemblyName;
            }

            byte[] assemblyData;

            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                // No map entry means this assembly is not embedded, and the caller then records
                // the miss.
                if (stream == null)
                    return null;

                assemblyData = ReadStream(stream);
            }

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

        public static System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            // Returning an already loaded copy avoids loading the same assembly a second time from
            // bytes.
            var existing = ReadExistingAssembly(requestedAssemblyName);

            if (existing != null)
            {
                return existing;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                // The miss is recorded before the retargetable fallback, so a resolve raised again
                // for the same name during that load returns null at once.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed for loading assemblies compiled for .NET Framework from NuGet that are retargetable.
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }
        public static void Attach()
        {
            // Exchange returns the old value, so only the first caller, even across threads, adds
            // the handler.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            var currentDomain = AppDomain.CurrentDomain;

            currentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
