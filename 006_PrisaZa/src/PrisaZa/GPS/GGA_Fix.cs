/*
 * Fix quality levels, in order None, SPS, differential SPS, PPS.
 */
namespace PrisaZa.GPS
{
    public enum GGA_Fix
    {
        None,
        SPSMode,
        Differantial_SPSMode,
        PPSMode
    }
}
