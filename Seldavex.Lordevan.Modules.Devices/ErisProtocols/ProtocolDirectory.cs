/*
 * Carries one settable directory path, passed to the open-file dialog when importing protocols.
 */
namespace Seldavex.Lordevan.Modules.Devices.ErisProtocols
{
    public class ProtocolDirectory
    {
        public string Path { get; set; }
    }
}
