/*
 * Turns byte counts and speeds into display text, dividing by 1024 or 1000 per the size setting
 * until the value drops below one step or reaches PB.
 */
using FTPRushCore.Settings;

namespace FTPRushCore
{
    public static class DoubleExtensions
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// Formats a byte count by Options.Setting.SizeType: plain bytes, or in units of 1024
        /// (Binary) or 1000 (Decimal).
        /// </summary>
        public static string FormatBytes(this long bytes)
        {
            var sizeType = Options.Setting.SizeType;
            if (sizeType == SizeType.Byte)
                return bytes.ToString("N0") + " B";
            double step = sizeType == SizeType.Binary ? 1024 : 1000;
            double value = bytes;
            int unit = 0;
            // With Binary, 1536 gives 1.5 and unit 1, shown as "1.5 KB"; negative or sub-step
            // counts stay in B.
            while (value >= step && unit < Units.Length - 1)
            {
                value /= step;
                unit++;
            }
            return value.ToString("0.##") + " " + Units[unit];
        }

        public static string FormatSpeed(this double bytesPerSecond)
        {
            // The speed is truncated to whole bytes before formatting.
            return ((long)bytesPerSecond).FormatBytes();
        }
    }
}
