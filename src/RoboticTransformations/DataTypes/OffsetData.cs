namespace LORREVEX.RoboticTransformations.DataTypes
{
    /// <summary>
    /// The offsets between robot and vehicle: the translation Offset and the tool offset.
    /// </summary>
    public class OffsetData
    {
        public Point3D Offset { get; }
        public NamedOffset TCPOffset { get; }

        public OffsetData(Point3D offset, NamedOffset tcpOffset)
        {
            Offset = offset;
            TCPOffset = tcpOffset;
        }
    }
}
