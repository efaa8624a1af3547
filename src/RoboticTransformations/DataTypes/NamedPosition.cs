namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// A named pose: x, y, z in Values 0..2 and the rotations in 3..5. Figure is the robot's
    /// figure (posture) value; 0 when there is none.
    /// </summary>
    public class NamedPosition
    {
        public string Name { get; }
        public double[] Values { get; }
        public int Figure { get; set; }

        public double X => Values[0];
        public double Y => Values[1];
        public double Z => Values[2];

        public NamedPosition(string name, double[] values)
        {
            Name = name;
            Values = values;
        }
    }
}
