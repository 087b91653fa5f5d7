/*
 * Gives each object a lasting id string for debug output: its first GetId call stores the next
 * counter value, starting at 0, and later calls return that value.
 */
using System.Collections.Generic;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal static class DebugHelper
    {
        public static string GetId(this object o)
        {
            uint res = 0;

            if (d.ContainsKey(o))
            {
                res = d[o];
            }
            else
            {
                res = gid++;
                d[o] = res;
            }
            return res.ToString();
        }

        static Dictionary<object,uint> d = new Dictionary<object,uint>();
        static uint gid = 0;
    }
}
