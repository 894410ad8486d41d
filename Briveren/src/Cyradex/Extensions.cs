/*
 * Small conversions: a bool to a byte of 1 or 0, and a speed in metres per second to tenths of
 * km/h.
 */
namespace Briveren.Cyradex
{
    public static class Extensions
    {
        public static byte ToByte(this bool value)
        {
            return value ? (byte)0x01 : (byte)0x00;
        }

        /// <summary>
        /// Example: 10 m/s gives 360, and the cast drops any fraction.
        /// </summary>
        public static ushort FromMpsToCyradexSpeed(this double speedMps)
        {
            return ((ushort)(speedMps * 3.6 * 10));
        }
    }
}
