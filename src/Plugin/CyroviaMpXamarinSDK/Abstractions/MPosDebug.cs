using System.Diagnostics;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// Debug output of the SDK, tagged with the id of the object that writes it when one is given.
    /// </summary>
    internal static class MPosDebug
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine(message);
        }

        public static void WriteLine(string message, string debugId)
        {
            Debug.WriteLine(debugId == null ? message : "[" + debugId + "] " + message);
        }
    }
}
