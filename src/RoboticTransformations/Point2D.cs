namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// A position in the picture box. A class, so a change made by a method reaches its caller.
    /// </summary>
    public class Point2D
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
