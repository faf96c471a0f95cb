namespace Seldavex.Eris.Hardware
{
    /// <summary>
    /// A function of the device that its options switch on or off. The first eight follow the
    /// program's device options; OSHA testing is set on the device alone.
    /// </summary>
    public enum Option
    {
        AutoId,
        CommentDialog,
        ScreenerDialog,
        Printer,
        QuickTest,
        StopReasonDialog,
        TestFieldsDialog,
        EthnicityDialog,
        OshaTestingDialog
    }
}
