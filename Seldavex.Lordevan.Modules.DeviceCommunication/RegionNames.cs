/*
 * Builds region names prefixed with the module's namespace path; for example, ShellContent gives
 * Seldavex.Lordevan.Modules.DeviceCommunication.ShellContent, and DeviceDisplayContent also ends
 * in Region.
 */
namespace Seldavex.Lordevan.Modules.DeviceCommunication
{
    static class RegionNames
    {
        static readonly string ModulePrefix = $"{nameof(Seldavex)}.{nameof(Lordevan)}.{nameof(Modules)}.{nameof(DeviceCommunication)}";

        public static string ShellContent => $"{ModulePrefix}.{nameof(ShellContent)}";
        public static string DeviceDisplayContent => $"{ModulePrefix}.{nameof(DeviceDisplayContent)}Region";
    }
}
