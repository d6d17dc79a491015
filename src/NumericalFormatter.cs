using System;
using System.Globalization;

namespace mobi.garnodor
{
    /// <summary>
    /// Short idle-game notation: whole numbers below 1000, then one decimal with a suffix per
    /// thousand: 950, 1.5K, 2.3M, 4B, 7.1T, then aa, ab, ... Digits beyond the one decimal are cut,
    /// not rounded, so 999999 is 999.9K and never 1000K.
    /// </summary>
    public static class NumericalFormatter
    {
        private static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

        public static string Format(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString(CultureInfo.InvariantCulture);

            if (value < 0)
                return "-" + Format(-value);

            if (value < 1000)
                return Math.Floor(value).ToString(CultureInfo.InvariantCulture);

            var thousands = (int) Math.Floor(Math.Log10(value) / 3);
            // Log10 can be a hair off at exact powers of 1000, so settle the group by comparison.
            if (value < Math.Pow(1000, thousands))
                thousands--;
            else if (value >= Math.Pow(1000, thousands + 1))
                thousands++;

            // Counting tenths of the unit keeps 1500 / 100 = 15 exact.
            var tenths = Math.Floor(value / Math.Pow(10, thousands * 3 - 1));
            return (tenths / 10).ToString("0.#", CultureInfo.InvariantCulture) + GetSuffix(thousands);
        }

        private static string GetSuffix(int thousands)
        {
            if (thousands < Suffixes.Length)
                return Suffixes[thousands];

            // aa, ab, ..., az, ba, ...
            var index = thousands - Suffixes.Length;
            return new string(new[] { (char) ('a' + index / 26), (char) ('a' + index % 26) });
        }
    }
}
