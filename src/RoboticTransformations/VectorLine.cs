using System;
using LORREVEX.RoboticTransformations.DataTypes;

namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// A line given by a support point and a direction; only the direction changes under rotation.
    /// </summary>
    public class VectorLine
    {
        public Point3D SupportVector { get; }
        public Point3D DirectionVector { get; private set; }

        public VectorLine(Point3D supportVector, Point3D directionVector)
        {
            SupportVector = supportVector;
            DirectionVector = directionVector;
        }

        /// <summary>
        /// Angle between the directions in degrees. Gives NaN if either direction has zero length.
        /// </summary>
        public double CalcAngle(VectorLine vectorLine)
        {
            double scalar = VectorOperations.CalculateScalarProduct(DirectionVector, vectorLine.DirectionVector);
            double magThis = VectorOperations.CalculateVectorMagnitude(DirectionVector);
            double magOther = VectorOperations.CalculateVectorMagnitude(vectorLine.DirectionVector);

            // Clamped, as rounding can push the ratio of parallel directions slightly past 1 or -1.
            double result = Math.Acos(Math.Max(-1, Math.Min(1, scalar / (magThis*magOther))));
            result = result * 180 / Math.PI;

            return result;
        }

        /// <summary>
        /// generates a vectorline, which is given through two points
        /// </summary>
        /// <param name="p1">vector of the first distinct point</param>
        /// <param name="p2">vektor of the second point</param>
        /// <returns></returns>
        public static VectorLine GetVectorLine(Point3D p1, Point3D p2)
        {
            Point3D dirVector = new Point3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return new VectorLine(p1, dirVector);
        }

        /// <summary>
        /// Rotates the direction only; the support point stays where it is.
        /// </summary>
        public void RotateLine(double rX, double rY, double rZ)
        {
            DirectionVector = SystemTransformations.RotatePoint(DirectionVector, rX, rY, rZ);
        }

        public void RotateBack(double rX, double rY, double rZ)
        {
            DirectionVector = SystemTransformations.RotateBack(DirectionVector, rX, rY, rZ);
        }
    }
}
