using System;

namespace Atom.Core
{
    /// <summary>
    /// Tolerance comparison and decimal-digit counting for floating-point values.
    /// </summary>
    public static class DoubleHelper
    {
        /// <summary>
        /// The scale comes from a, and a null or non-positive epsi falls back to 1e-7.
        /// </summary>
        public static bool AreDoubleAlmostEqual(double a, double b, double? epsi = null)
        {
            // we need to circumvent floating point rounding errors and we do a simple comparison with a given decimal precision
            double factor = a;
            double epsilon = epsi.HasValue && epsi.Value > 0 ? epsi.Value : 0.0000001;

            return IsDoubleAlmostEqualInternal(a, b, factor, epsilon);
        }
        /// <summary>
        /// NaN equals only NaN, a single zero or opposite signs fail, and otherwise both values are
        /// divided by a power of ten above |factor|. With a = 1234.5, valPow is 4 and valF is
        /// 10000, so b = 1234.6 differs by 1e-5 and is unequal, while b = 1234.50001 differs by
        /// 1e-9 and is equal.
        /// </summary>
        private static bool IsDoubleAlmostEqualInternal(double a, double b, double factor, double epsilon)
        {
            if (double.IsNaN(a) && double.IsNaN(b))
                return true;

            if((double.IsNaN(a) && !double.IsNaN(b)) || (!double.IsNaN(a) && double.IsNaN(b)))
                return false;

            if ((a == 0) ^ (b == 0))
                return false;

            if ((a == 0) && (b == 0))
                return true;

            if (a < 0 && b > 0 || a > 0 && b < 0)
                return false;

            double valPow = Math.Floor(Math.Log10(Math.Abs(factor))) + 1;
            double valF = Math.Pow(10, valPow);

            return Math.Abs(a / valF - b / valF) < epsilon;
        }

        /// <summary>
        /// Returns -1 for NaN, infinity or values outside the decimal range, because the cast to
        /// decimal would fail there.
        /// </summary>
        public static int CountDecimalPlaces(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value > (double)decimal.MaxValue || value < (double)decimal.MinValue)
                return -1;

            return CountDecimalPlaces((decimal)value);
        }
        /// <summary>
        /// The absolute value is multiplied by growing powers of ten until it is whole. For 1.25,
        /// the values go 12.5 then 125, count reaches 3, and the method returns 2. A whole number
        /// returns 0.
        /// </summary>
        public static int CountDecimalPlaces(decimal value)
        {
            decimal originalValue = Math.Abs(value);
            decimal newValue = originalValue;
            int count = 1;
            while ((newValue % 1) != 0)
            {
                newValue = originalValue * (decimal)Math.Pow(10, count++);
            }

            return count - 1;
        }
    }
}
