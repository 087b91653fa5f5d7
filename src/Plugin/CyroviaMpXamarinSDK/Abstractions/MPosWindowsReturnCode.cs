namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The HResults of the exceptions a file access throws.
    /// </summary>
    internal enum MPosWindowsReturnCode
    {
        UnauthorizedAccessException = unchecked((int)0x80070005),
        FileNotFoundException = unchecked((int)0x80070002)
    }
}
