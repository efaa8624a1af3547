namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// An offset of x, y, z, rx, ry and rz, such as the tool centre point.
    /// </summary>
    public class NamedOffset
    {
        public double[] Values { get; }

        public NamedOffset(double[] values)
        {
            Values = values;
        }
    }
}
