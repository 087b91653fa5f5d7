namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Builds the commands of a directly reached printer.
    /// </summary>
    internal static class MPosEscPosCmdBuilder
    {
        /// <summary>
        /// The printer's own security code is not known, so nothing is sent for it.
        /// </summary>
        public static byte[] getSecurityCode()
        {
            return new byte[0];
        }
    }
}
