/*
 * Keeps a fixed lower and upper bound and tests values against them, both ends included.
 */
namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// An inclusive range of allowed values.
    /// </summary>
    public class MinMaxRange
    {
        public double Min { get; }
        public double Max { get; }

        public MinMaxRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public bool IsInRange(double value)
        {
            // NaN fails both comparisons, so it is never in range, and with Min above Max no value
            // is.
            return value >= Min && value <= Max;
        }
    }
}
