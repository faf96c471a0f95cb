/*
 * Holds the content region's name, qualified by the module namespace.
 */
namespace Seldavex.Lordevan.Modules.Configuration
{
    static class RegionNames
    {
        public static string ContentRegion => "Seldavex.Lordevan.Modules.Configuration.ContentRegion";        
    }
}
