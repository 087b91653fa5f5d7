namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// RFID data types; each value is the letter sent after ">RFW,".
    /// </summary>
    internal enum MPosLabelRfidDataType
    {
        MPOS_LABEL_RFID_DATA_TYPE_ASCII = 'A',
        MPOS_LABEL_RFID_DATA_TYPE_HEX = 'H',
        MPOS_LABEL_RFID_DATA_TYPE_USER_HEX = 'U',
        MPOS_LABEL_RFID_DATA_TYPE_EPC = 'E'
    }
}
