namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Rotations, sent as their number.
    /// </summary>
    internal enum MPosLabelRotation
    {
        MPOS_LABEL_ROTATION_0 = 0,
        MPOS_LABEL_ROTATION_90 = 1,
        MPOS_LABEL_ROTATION_180 = 2,
        MPOS_LABEL_ROTATION_270 = 3
    }
}
