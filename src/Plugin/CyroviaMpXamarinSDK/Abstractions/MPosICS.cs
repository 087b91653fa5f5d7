/*
 * Values run without gaps from 0 to 15, so a cast to byte gives the ESC R argument directly. The
 * two Denmark sets (4 and 10) and the two Spain sets (7 and 11) are separate tables.
 */
namespace WinRT.EltaTix.Plugin.CyroviaMpXamarinSDK.Abstractions
{
    /// <summary>
    /// The international character sets, by the number ESC R takes.
    /// </summary>
    internal enum MPosICS
    {
        MPOS_ICS_USA = 0,
        MPOS_ICS_FRANCE = 1,
        MPOS_ICS_GERMANY = 2,
        MPOS_ICS_UK = 3,
        MPOS_ICS_DENMARK1 = 4,
        MPOS_ICS_SWEDEN = 5,
        MPOS_ICS_ITALY = 6,
        MPOS_ICS_SPAIN1 = 7,
        MPOS_ICS_JAPAN = 8,
        MPOS_ICS_NORWAY = 9,
        MPOS_ICS_DENMARK2 = 10,
        MPOS_ICS_SPAIN2 = 11,
        MPOS_ICS_LATIN_AMERICA = 12,
        MPOS_ICS_KOREA = 13,
        MPOS_ICS_SLOVENIA_CROATIA = 14,
        MPOS_ICS_CHINA = 15
    }
}
