namespace Seldavex.Lordevan.Enumerations
{
    public enum FileFormat
    {
        Csv,
        HSIM,
        GraphicsFiles,
        Configuration,
        Xml,
        HiTrack
    }
}
