using System;
using Hub;
using WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinRT.EltaTix.Tests
{
    /// <summary>
    /// The hub stand-in, started once in this process on a free port, as every test's device.
    /// </summary>
    internal static class TestHub
    {
        public static readonly HubServer Hub = new HubServer(0, new[] { 10, 40, 120 }).Start();
        /// <summary>A hub stand-in playing a printer reached directly.</summary>
        public static readonly HubServer DirectPrinter = new HubServer(0, new[] { 10 }, "printer").Start();
        public static string Address => "127.0.0.1:" + Hub.Port;
        public static string Mac => "02:00:00:00:" + (Hub.Port >> 8).ToString("X2") + ":" + (Hub.Port & 0xFF).ToString("X2");

        /// <summary>
        /// Drops the links that the builder keeps for the whole process while any device id is
        /// registered, so that the next open connects anew to the address it is given.
        /// </summary>
        public static void NewLink()
        {
            for (int id = 0; id < 256; id++) MPosConnectionBuilderImplementation.RemoveDevice(id);
            Environment.SetEnvironmentVariable("MPOS_BLUETOOTH_DEVICES", "Hub=" + Mac + "@" + Address);
        }

        /// <summary>Waits up to two seconds for what the hub has received to meet the condition.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) System.Threading.Thread.Sleep(10);
            return condition();
        }
    }
}
