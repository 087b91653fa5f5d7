namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The HResults of the Windows errors the code tests for.
    /// </summary>
    internal static class WinDef
    {
        public const int E_FILE_NOT_FOUND = unchecked((int)0x80070002);
        public const int E_ACCESSDENIED = unchecked((int)0x80070005);
    }
}
