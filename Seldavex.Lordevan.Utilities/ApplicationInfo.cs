/*
 * Reports the running application's identity (company, product version, assembly version and build
 * number) and the versions of named referenced assemblies. Every value is read from the one
 * assembly chosen by CurrentAssembly. The version strings come from the file version resource at
 * that assembly's Location, while the assembly version and the reference list come from its
 * metadata. Each property reads its value again on every access, and nothing is cached.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Seldavex.Lordevan.Utilities
{
    public static class ApplicationInfo
    {
        private static Assembly CurrentAssembly
        {
            get
            {
                // GetEntryAssembly returns null when there is no managed entry point, such as when
                // called from unmanaged code; the executing assembly, this library, is then used
                // instead.
                return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            }
        }

        public static string ProductName
        {
            get { return "HearSIM"; }
        }

        public static string CompanyName
        {
            get
            {
                var companyAttributes = CurrentAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>();
                // Null when the assembly declares no company attribute; if several exist, the
                // first one returned wins.
                return companyAttributes.FirstOrDefault()?.Company;
            }
        }

        public static string ProductVersion
        {
            get
            {
                return GetProductVersion(CurrentAssembly);
            }
        }

        public static System.Version AssemblyVersion
        {
            get
            {
                return CurrentAssembly.GetName().Version;
            }
        }

        public static string BuildNumber
        {
            get
            {
                return GetBuildVersion(CurrentAssembly);
            }
        }

        public static IEnumerable<string> GetThirdPartyItems(IEnumerable<string> assemblyNames)
        {
            var thirdPartyItems = new List<string>();
            var referencedAssemblies = CurrentAssembly.GetReferencedAssemblies();
            foreach (string assemblyName in assemblyNames)
            {
                AssemblyName referencedAssembly = referencedAssemblies.FirstOrDefault(s => s.Name.Equals(assemblyName, System.StringComparison.InvariantCultureIgnoreCase));
                if (referencedAssembly == null)
                {
                    thirdPartyItems.Add(assemblyName + " v?");
                    continue;
                }

                thirdPartyItems.Add(string.Format("{0} v{1}", assemblyName, referencedAssembly.Version));
            }

            return thirdPartyItems;
        }

        private static string GetProductVersion(Assembly assembly)
        {
            // Location is empty for an assembly loaded from bytes, so there is no file to read a
            // version resource from; a null assembly takes the same path.
            if (string.IsNullOrEmpty(assembly?.Location))
            {
                return string.Empty;
            }

            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return string.Format("{0}.{1}.{2}{3}", fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart, PreviewInfo.IsPreview ? " PREVIEW" : string.Empty);
        }

        private static string GetBuildVersion(Assembly assembly)
        {
            if (string.IsNullOrEmpty(assembly?.Location))
            {
                return string.Empty;
            }

            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return string.Format("{0}", fileVersionInfo.ProductPrivatePart);
        }

        private static System.Version GetFullVersion(Assembly assembly)
        {
            if (string.IsNullOrEmpty(assembly?.Location))
            {
                return new System.Version();
            }

            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return new System.Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart,
                fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
        }
    }
}
