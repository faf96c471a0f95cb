namespace Seldavex.Lordevan.Enumerations
{
    /// <summary>
    /// Xml and HiTrack are the formats tests are exported to and patients imported from (the
    /// first is the default of an unset format); the others serve one file dialog each.
    /// </summary>
    public enum FileFormat
    {
        Xml,
        HiTrack,
        Csv,
        HSIM,
        GraphicsFiles,
        Configuration
    }
}
