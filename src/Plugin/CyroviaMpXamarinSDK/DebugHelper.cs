using System.Runtime.CompilerServices;
using System.Threading;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal static class DebugHelper
    {
        /// <summary>
        /// Gives each object a stable id: the first object seen gets "0", the next "1", and a
        /// repeat call returns the same id. The table does not keep the objects alive.
        /// </summary>
        public static string GetId(this object o)
        {
            return d.GetValue(o, _ => (Interlocked.Increment(ref gid) - 1).ToString());
        }

        static ConditionalWeakTable<object, string> d = new ConditionalWeakTable<object, string>();
        static int gid = 0;
    }
}
