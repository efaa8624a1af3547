using System;

namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// A point or vector in 3D; the arithmetic works value by value.
    /// </summary>
    public class Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The same value in x, y and z, e.g. a factor for PointMultiplication.
        /// </summary>
        public Point3D(double s) : this(s, s, s)
        {
        }

        public Point3D(double[] xyz) : this(xyz[0], xyz[1], xyz[2])
        {
        }

        public Point3D ClonePoint3D()
        {
            return new Point3D(X, Y, Z);
        }

        public bool IsEqual(Point3D point, double epsilon = 0.0001)
        {
            return Math.Abs(X - point.X) <= epsilon && Math.Abs(Y - point.Y) <= epsilon && Math.Abs(Z - point.Z) <= epsilon;
        }

        public static Point3D PointAddition(Point3D p1, Point3D p2)
        {
            return new Point3D(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
        }

        public static Point3D PointSubstraction(Point3D p1, Point3D p2)
        {
            return new Point3D(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        }

        public static Point3D PointMultiplication(Point3D p1, Point3D p2)
        {
            return new Point3D(p1.X * p2.X, p1.Y * p2.Y, p1.Z * p2.Z);
        }
    }
}
