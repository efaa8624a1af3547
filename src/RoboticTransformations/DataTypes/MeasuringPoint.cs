namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// A measuring point of an eyebox, found by its name.
    /// </summary>
    public class MeasuringPoint
    {
        public string Name { get; set; }
    }
}
