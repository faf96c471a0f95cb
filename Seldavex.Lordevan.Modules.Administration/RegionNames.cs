namespace Seldavex.Lordevan.Modules.Administration
{
    internal static class RegionNames
    {
        /// <summary>
        /// Resolves to "Seldavex.Lordevan.Modules.Administration.ContentRegion"; the namespace prefix
        /// keeps it distinct from other modules' regions.
        /// </summary>
        public static string ContentRegion => $"{typeof(Module).Namespace}.ContentRegion";
    }
}
