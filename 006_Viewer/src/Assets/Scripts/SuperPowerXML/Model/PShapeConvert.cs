using System;
using System.Linq;

namespace SuperPowerXML.Model
{
    /// <summary>
    /// One point is 12700 EMUs (914400 per inch / 72).
    /// </summary>
    public class Convert
    {
        /// <summary>
        /// Converts value from EMUs to points
        /// </summary>
        /// <param name="value">Value in EMUs</param>
        /// <returns>Value in points</returns>
        public static long EtP(long value)
        {
            // Float division, then Math.Round to even. For example, 914400 gives 72 and 31750
            // (2.5) gives 2. Large values lose precision in float.
            return (long)Math.Round(value / 12700f);
        }

        /// <summary>
        /// Converts value from points to EMUs
        /// </summary>
        /// <param name="value">Value in points</param>
        /// <returns>Value in EMUs</returns>
        public static long PtE(long value)
        {
            // Multiplies in float, so results beyond about 16.7 million EMUs are no longer exact.
            return (long)Math.Round(value * 12700f);
        }
    }
}
