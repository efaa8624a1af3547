namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// The kind of eyebox; EyeboxData only carries it.
    /// </summary>
    public enum EyeboxType
    {
    }
}
