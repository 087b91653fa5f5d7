namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Status of the customer display when connected.
    /// </summary>
    internal enum MPosSuccessStatusCode
    {
        MPOS_SUCCESS = 0
    }
}
