/*
 * Success is 0 both as the plain constant and as the first MPosError member.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK
{
    internal static class Defines
    {
        public const int MPOS_SUCCESS = 0;

        public enum MPosError
        {
            MPOS_SUCCESS = 0,
            MPOS_ALREADY_OPEN = 1,
            MPOS_ERR_OTHER = 1006
        }
    }
}
