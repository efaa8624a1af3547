using System;
using System.Linq;
using LORREVEX.RoboticTransformations.DataTypes;

namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// Vector helpers on Point3D for plain 3D geometry.
    /// </summary>
    public static class VectorOperations
    {

        /// <summary>
        /// calculates magnitude i.e. the length of a vector
        /// </summary>
        /// <param name="vector">the vector</param>
        /// <returns>the length of a vector</returns>
        public static double CalculateVectorMagnitude(Point3D vector)
        {
            return Math.Sqrt(Math.Pow(vector.X, 2) + Math.Pow(vector.Y, 2) + Math.Pow(vector.Z, 2));
        }

        public static double CalculateScalarProduct(Point3D v1, Point3D v2)
        {
            double result = v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;

            return result;
        }

        /// <summary>
        /// Cross product of two vectors
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns>the vector winkelrecht on the direction vectors of v1 and v2</returns>
        public static Point3D CalculateCrossProduct(Point3D v1, Point3D v2)
        {
            double x = v1.Y * v2.Z - v2.Y * v1.Z;
            double y = (v1.X * v2.Z - v2.X * v1.Z) * -1;
            double z = v1.X * v2.Y - v2.X * v1.Y;

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// creates a vector with the same direction with the magnitude 1
        /// </summary>
        /// <param name="vector">vector with arbitrary magnitude</param>
        /// <returns>a normalized vector</returns>
        public static Point3D Normalize(Point3D vector)
        {
            double magnitude = CalculateVectorMagnitude(vector);

            // A near-zero vector comes back as (0,0,0), not as NaN, so callers get a zero
            // direction silently.
            if(Math.Abs(magnitude) < 0.00000000001)
            {
                 return new Point3D(0, 0, 0);
            }




            double x = vector.X / magnitude;
            double y = vector.Y / magnitude;
            double z = vector.Z / magnitude;

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// A vector winkelrecht on v1 and v2
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="rX"></param>
        /// <param name="rY"></param>
        /// <param name="rZ"></param>
        /// <returns>the cross product of the rotated v1 and v2</returns>
        public static Point3D CalculatePerpendicular(Point3D v1, Point3D v2, double rX = 0, double rY = 0, double rZ = 0)
        {
            v1 = SystemTransformations.RotatePoint(v1, rX, rY, rZ);
            v2 = SystemTransformations.RotatePoint(v2, rX, rY, rZ);
            v1 = Normalize(v1);
            v2 = Normalize(v2);

            Point3D result = CalculateCrossProduct(v1, v2);

            return result;
        }

        /// <summary>
        /// Calculating the distance from a plain through n = normal vector and p = support vector to a point r
        /// </summary>
        /// <param name="r">the point from where the distance is to be calculated</param>
        /// <param name="p">supportvector to the plain</param>
        /// <param name="n">normal vector to the plain</param>
        /// <returns></returns>
        public static double CalculatePlainPointDistance(Point3D r, Point3D p, Point3D n)
        {
            // After normalizing, the magnitude is 1 (or 0 for a zero normal, which gives NaN).
            n = Normalize(n);

            double a = n.X * p.X + n.Y * p.Y + n.Z * p.Z;
            double magnitude = CalculateVectorMagnitude(n);

            double distance = (n.X * r.X + n.Y * r.Y + n.Z * r.Z - a) / magnitude;

            return Math.Abs(distance);
        }

        /// <summary>
        /// Calculating the distance from a y and z plain to a point r
        /// </summary>
        /// <param name="r">the point from where the distance is to be calculated</param>
        /// <param name="p">supportvector to the plain</param>
        /// <param name="rX">X rotation of the plain in degree</param>
        /// <param name="rY">Y rotation of the plain in degree</param>
        /// <param name="rZ">Z rotation of the plain in degree</param>
        /// <returns></returns>
        public static double CalculateYZPlainPointDistance(Point3D r, Point3D p = null, double rX = 0, double rY = 0, double rZ = 0)
        {
            if (p == null)
                p = new Point3D(0, 0, 0);

            Point3D v1 = new Point3D(0, 1, 0);           //y line
            Point3D v2 = new Point3D(0, 0, 1);           //z line

            Point3D n = CalculatePerpendicular(v1, v2, rX, rY, rZ);

            double distance = CalculatePlainPointDistance(r, p, n);

            return distance;
        }

        /// <summary>
        /// Calculates the distance between two vectorlines, through doing so the most nearest point onto each of the lines is calculated
        /// </summary>
        /// <param name="v1">First VectorLine</param>
        /// <param name="v2">Second VectorLine</param>
        /// <returns></returns>
        public static double CalculateSmallestDistance(VectorLine v1, VectorLine v2)
        {
            Point3D u = Normalize(v1.DirectionVector);
            Point3D v = Normalize(v2.DirectionVector);

            Point3D w = Point3D.PointSubstraction(v1.SupportVector, v2.SupportVector);

            double a = CalculateScalarProduct(u, u);
            double b = CalculateScalarProduct(u, v);
            double c = CalculateScalarProduct(v, v);
            double d = CalculateScalarProduct(u, w);
            double e = CalculateScalarProduct(v, w);
            double denominator = a * c - b * b;

            double s;       //factor for first vectorline
            double t;       //factor for second vectorline

            double epsilon = 0.00001;

            // For parallel lines s is set to 0 and t projects w onto the line with the larger
            // coefficient.
            if (denominator < epsilon)                       //roughly zero, and parallel to each other
            {
                s = 0;
                t = (b > c ? d / b : e / c);
            }
            else
            {
                s = (b * e - c * d) / denominator;
                t = (a * e - b * d) / denominator;
            }

            
            Point3D shiftOnFirstLine = Point3D.PointMultiplication(new Point3D(s), u);
            Point3D shiftOnSecondLine = Point3D.PointMultiplication(new Point3D(t), v);

            Point3D shiftDifference = Point3D.PointSubstraction(shiftOnFirstLine, shiftOnSecondLine);
           
            Point3D distance = Point3D.PointAddition(w, shiftDifference);


            double magnitude = CalculateVectorMagnitude(distance);
            return magnitude;
        }

        /// <summary>
        /// calculates the sallest distance from a point to a vectorline
        /// </summary>
        /// <param name="point"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static double CalculateSmallestDistance(Point3D point, VectorLine v)
        {
            Point3D w = Point3D.PointSubstraction(point, v.SupportVector);
            Point3D u = VectorOperations.Normalize(v.DirectionVector);
            Point3D crossProduct = VectorOperations.CalculateCrossProduct(u, w);
            double distance = VectorOperations.CalculateVectorMagnitude(crossProduct);
            return distance;
        }

        /// <summary>
        /// Calculates a point on a line (defined through a starting point r and a line)
        /// </summary>
        /// <param name="r">Startpoint</param>
        /// <param name="distance">Distance from the startpoint that shall be calculated</param>
        /// <param name="rotation">x, y and z rotation of the line</param>
        /// <returns>The desired point</returns>
        public static Point3D CalculateDistantPoint(Point3D r, double distance, Point3D rotation)
        {
            return CalculateDistantPoint(r, distance, rotation.X, rotation.Y, rotation.Z);
        }

        /// <summary>
        /// Moves distance units from r along the rotated x axis, the normal of the rotated YZ
        /// plane.
        /// </summary>
        public static Point3D CalculateDistantPoint(Point3D r, double distance, double rX=0, double rY=0, double rZ=0)
        {
            Point3D v1 = new Point3D(0, 1, 0);           //y line
            Point3D v2 = new Point3D(0, 0, 1);           //z line
            Point3D x = CalculatePerpendicular(v1, v2, rX, rY, rZ);         //this x Vector is perpendicular (Winkelrecht) on the plain y and z line

            Point3D distantPoint = Point3D.PointMultiplication(new Point3D(distance), x);
            Point3D result = Point3D.PointAddition(r, distantPoint);
            return result;
        }

        public static Point3D CalculateDistantPoint(Point3D r, double distance, EyeboxData eyeboxData)
        {
            double rX, rY, rZ;

            // A fixed rotation, when set, wins over the vehicle rotation, as in EyeboxToVehicle.
            if(eyeboxData.FixedRotation == null)
            {
                Point3D rotation = eyeboxData.GetVehicleRotation();
                rX = rotation.X;
                rY = rotation.Y;
                rZ = rotation.Z;
            }else
            {
                rX = eyeboxData.FixedRotation.X;
                rY = eyeboxData.FixedRotation.Y;
                rZ = eyeboxData.FixedRotation.Z;
            }

            return CalculateDistantPoint(r, distance, rX, rY, rZ);
        }

        /// <summary>
        /// Both Point3s, which represent a line, are only defined in a plain x (rX = 90, rY = 0, rZ = 0) where the yline is the same for both and zline is the normale of p1 ins ame direction and normale vector p2 reversed.
        /// Hence one point is rotated 180 degree along a half circle from left to right or at opposite direction
        /// </summary>
        /// <param name="p">Point to be reflected</param>
        /// <param name="middle">middle point on the half circle that is centered</param>
        /// <returns>the reflected Point3</returns>
        public static Point3D ReflectPointOnZAxis(Point3D p, Point3D middle)
        {
            Point3D middleInPlane = middle.ClonePoint3D();
            // X is forced to 1 on both copies so the distance measures only the offset in the YZ
            // plane.
            middleInPlane.X = 1;
            VectorLine z = new VectorLine(middleInPlane, new Point3D(0, 0, 1));
            Point3D pointInPlane = p.ClonePoint3D();
            pointInPlane.X = 1;
            double distance = CalculateSmallestDistance(pointInPlane, z);

            Point3D yAxis = new Point3D(0, 1, 0);

            double amountOfShiftInYDirection = 2 * distance;

            if (middle.Y < p.Y) amountOfShiftInYDirection *= -1;

            Point3D shiftInYDirection = Point3D.PointMultiplication(new Point3D(amountOfShiftInYDirection), yAxis);


            Point3D result = Point3D.PointAddition(p, shiftInYDirection);

            

            return result;
        }
    }
}
