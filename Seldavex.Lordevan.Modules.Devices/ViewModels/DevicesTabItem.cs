namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    /// <summary>
    /// The tabs of the devices segment, in the order the tab strip shows them.
    /// </summary>
    internal enum DevicesTabItem
    {
        Screeners,
        Facilities,
        RiskFactors,
        Ethnicities,
        Options,
        PatientFields,
        Protocols
    }
}
