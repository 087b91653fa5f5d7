namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// RFID transponder types, sent as their number.
    /// </summary>
    internal enum MPosLabelRfidTransponderType
    {
        MPOS_LABEL_RFID_TYPE_NONE = 0,
        MPOS_LABEL_RFID_TYPE_EPC_CLASS1_GEN2 = 1
    }
}
