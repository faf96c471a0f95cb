/*
 * Builds the content region key, yielding "Seldavex.Lordevan.Modules.Devices.ContentRegion".
 */
namespace Seldavex.Lordevan.Modules.Devices
{
    internal static class RegionNames
    {
        public static string ContentRegion => $"{nameof(Seldavex)}.{nameof(Lordevan)}.Modules.{nameof(Devices)}.ContentRegion";
    }
}
