using System;
using System.Collections.Generic;
using System.Linq;

namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    internal static class MPosByteArrayHelper
    {
        /// <summary>
        /// Returns every index of data at which pattern starts.
        /// </summary>
        public static List<int> searchBytePattern(byte[] pattern, byte[] data)
        {
            List<int> positions = new List<int>();
            if (pattern == null || data == null || pattern.Length == 0) return positions;
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) positions.Add(i);
            }
            return positions;
        }

        /// <summary>
        /// Returns count bytes of src from offset, or fewer where src ends first.
        /// </summary>
        public static byte[] getSubDataArray(byte[] src, int offset, int count)
        {
            count = Math.Min(count, src.Length - offset);
            byte[] result = new byte[Math.Max(count, 0)];
            Array.Copy(src, offset, result, 0, result.Length);
            return result;
        }

        public static string hexaString(byte[] data)
        {
            if (data == null) return "";
            return string.Join(" ", data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Returns 0 when value lies within min and max (the bounds themselves excluded when
        /// excludeBounds is set), else MPOS_FAIL_INVALID_PARAMETER (1004).
        /// </summary>
        public static int inRangeInt(int value, int min, int max, bool excludeBounds)
        {
            bool inRange = excludeBounds ? (min < value && value < max) : (min <= value && value <= max);
            return inRange ? 0 : 1004;
        }

        public static byte[] concat(params byte[][] parts)
        {
            return parts.Where(p => p != null).SelectMany(p => p).ToArray();
        }
    }
}
