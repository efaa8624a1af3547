using System;
using System.Linq;
using LORREVEX.RoboticTransformations.RotationSearch;
using LORREVEX.RoboticTransformations.DataTypes;

namespace LORREVEX.RoboticTransformations
{
    /// <summary>
    /// Static helpers that move positions between robot, vehicle, eyebox and picture box
    /// coordinates; all rotations are taken in degrees and turned to radians before use.
    /// </summary>
    public static class SystemTransformations
    {
        /// <summary>
        /// One shared searcher, so its cache of the last search is shared by every caller of
        /// CalculateCameraRotation.
        /// </summary>
        private static readonly RotationSearch.RotationSearch rotationSearch = new RotationSearch.RotationSearch();

        public static Point3D CalculateCameraRotation(Point3D vehiclePosition, Point3D imagePosition, string currentTool)
        {
            double smallestDistance;
            // Returns the searcher's A, B and C angles in that order; a repeated call with the
            // same positions and tool reuses the cached result.
            double[] angles = rotationSearch.GetAngles(vehiclePosition, imagePosition, currentTool, out smallestDistance); //x is always 0, because of mounting camera
            System.Diagnostics.Debug.WriteLine(smallestDistance);
            return new Point3D(angles[0], angles[1], angles[2]);
        }

        /// <summary>
        /// Builds the rotation that turns the direction of lineToRotate onto that of
        /// lineToRotateInto, via a unit quaternion about the normalized cross product of both
        /// directions.
        /// </summary>
        public static double[,] CalculateRotationMatrix(VectorLine lineToRotate, VectorLine lineToRotateInto)
        {
            Point3D u = VectorOperations.Normalize(lineToRotate.DirectionVector);
            Point3D v = VectorOperations.Normalize(lineToRotateInto.DirectionVector);
            Point3D w = VectorOperations.CalculateCrossProduct(u, v);
            // For parallel or opposite directions the cross product is zero and Normalize returns
            // (0,0,0). Opposite directions then turn by 180 degrees about an axis normal to u.
            w = VectorOperations.Normalize(w);
            if (w.X == 0 && w.Y == 0 && w.Z == 0)
                w = VectorOperations.Normalize(VectorOperations.CalculateCrossProduct(u, Math.Abs(u.X) < 0.9 ? new Point3D(1, 0, 0) : new Point3D(0, 1, 0)));

            double scalarProduct = VectorOperations.CalculateScalarProduct(u, v);

            // Rounding can push the product of two unit vectors slightly past 1 or -1, where Acos
            // is NaN, so it is clamped.
            double angle = Math.Acos(Math.Max(-1, Math.Min(1, scalarProduct)));
            // Half the angle goes into the quaternion; e.g. a 90 degree turn about z gives w0 = wz
            // = 0.7071.
            double w0 = Math.Cos(angle / 2);
            double wx = Math.Sin(angle / 2) * w.X;
            double wy = Math.Sin(angle / 2) * w.Y;
            double wz = Math.Sin(angle / 2) * w.Z;

            //https://de.wikipedia.org/wiki/Quaternion#Drehungen_im_Raum !!! this thing is for TWO part quaternions (which are the only ones we need)
            //https://handwiki.org/wiki/Quaternions_and_spatial_rotation#Quaternion-derived_rotation_matrix
            double[,] rotationMatrix = new double[3, 3] {   { (pow(w0) + pow(wx) - pow(wy) - pow(wz)), 2 * (wx * wy - w0 * wz), 2 * (wx * wz + w0 * wy) },
                                                            { 2 * (wy * wx + w0 * wz), (pow(w0) - pow(wx) + pow(wy) - pow(wz)), 2 * (wy * wz - w0 * wx) },
                                                            { 2 * (wz * wx - w0 * wy), 2 * (wz * wy + w0 * wx), (pow(w0) - pow(wx) - pow(wy) + pow(wz)) } };

            return rotationMatrix;

        }

        /// <summary>
        /// Turns a picture box pixel into an offset from the picture of the eyebox middle, with y
        /// flipped so that up is positive.
        /// </summary>
        public static Point2D PictureBoxToRelative(Point2D pictureBoxPosition, EyeboxData eyeboxData, bool swapLeftRight)
        {
            Point3D eyeBoxMiddlePosition = eyeboxData.GetVehicleXYZPosition();
            Point2D pictureBoxMitte = EyeboxToPictureBox(eyeBoxMiddlePosition, eyeboxData, swapLeftRight);

            Point2D result = new Point2D(pictureBoxPosition.X - pictureBoxMitte.X, -1 * (pictureBoxPosition.Y - pictureBoxMitte.Y));

            // Mirrors about the vertical line through the middle with the reflection helper, then
            // flips x back, reversing what RelativeToPictureBox does.
            if(swapLeftRight)
            {
                Point3D reflectMe = new Point3D(1, result.X, result.Y); //1, 15, 0
                Point3D middle = new Point3D(1, 0, 0); // 1, 0, 0
                Point3D reflected = VectorOperations.ReflectPointOnZAxis(reflectMe, middle);
                result = new Point2D(reflected.Y, reflected.Z);
                result.X *= -1;
            }
            return result;
        }

        /// <summary>
        /// Inverse of PictureBoxToRelative; the mirroring must come before the middle is added
        /// back.
        /// </summary>
        public static Point2D RelativeToPictureBox(Point2D relativePosition, EyeboxData eyeboxData, bool swapLeftRight)
        {
            if(swapLeftRight)
            {
                // Changes the caller's Point2D when it is a reference type, since the parameter is
                // modified in place.
                relativePosition.X *= -1;

                Point3D reflectMe = new Point3D(1, relativePosition.X, relativePosition.Y); //1, 15, 0
                Point3D middle = new Point3D(1, 0, 0); // 1, 0, 0
                Point3D reflected = VectorOperations.ReflectPointOnZAxis(reflectMe, middle);
                relativePosition = new Point2D(reflected.Y, reflected.Z);
            }

            Point3D eyeBoxMiddlePosition = eyeboxData.GetVehicleXYZPosition();

            Point2D pictureBoxMitte = EyeboxToPictureBox(eyeBoxMiddlePosition, eyeboxData, swapLeftRight);

            Point2D result = new Point2D(relativePosition.X + pictureBoxMitte.X, -relativePosition.Y + pictureBoxMitte.Y);

            return result;
        }

        /// <summary>
        /// New Eyebox Calculations.
        /// sets the picture box through eyebox calculations.
        /// </summary>
        /// <param name="eyeboxPosition">eyebox position of the camera</param>
        /// <param name="eyeboxData">The eyebox data wtih the size of the picturebox</param>
        /// <returns>New position of the registered image as x and y position in the picture box</returns>
        public static Point2D EyeboxToPictureBox(Point3D eyeboxPosition, EyeboxData eyeboxData, bool swapLeftRight)
        {
            // -----------rotation; eyebox--->vehicle ------------------------
            Point3D eyeBoxMiddlePosition = eyeboxData.GetVehicleXYZPosition();
            double eyeboxX = eyeboxPosition.X;
            double eyeboxY = eyeboxPosition.Y;
            double eyeboxZ = eyeboxPosition.Z;      //just for clearity reasons in the code, may be removed in the future

            eyeboxX -= eyeBoxMiddlePosition.X;
            eyeboxY -= eyeBoxMiddlePosition.Y;
            eyeboxZ -= eyeBoxMiddlePosition.Z;

            Point3D vehicleRotation = eyeboxData.GetVehicleRotation();
            Point3D rotated = RotateBack(new Point3D(eyeboxX, eyeboxY, eyeboxZ), vehicleRotation.X, vehicleRotation.Y, vehicleRotation.Z);   //back from eyebox to vehicle
            eyeboxY = rotated.Y + eyeBoxMiddlePosition.Y;   //just unecessary lines of code for clearity, may be changed in the future
            eyeboxZ = rotated.Z + eyeBoxMiddlePosition.Z;   //just unecessary lines of code for clearity, may be changed in the future

            // The picture box is 1.6 times the eyebox size, rounded half away from zero; e.g.
            // width 25 gives 40. The same rule is repeated in IsEyeboxPositionOutsidePictureBox
            // and PictureBoxToEyebox and must stay equal.
            int pictureBoxWidth = (int)Math.Round(eyeboxData.GetWidth() * 1.6, MidpointRounding.AwayFromZero);
            int pictureBoxHeight = (int)Math.Round(eyeboxData.GetHeight() * 1.6, MidpointRounding.AwayFromZero);

            // When mirrored, Right takes the role of Left so the middle lands in the same place.
            double left = (swapLeftRight) ? eyeboxData.Right : eyeboxData.Left;

            // The vehicle Y axis runs opposite to the picture x axis, so a larger Y moves left.
            // E.g. width 20, left 10, box width 32 puts the middle at x = 10 - 10 + 16 = 16.
            double x = eyeboxData.GetWidth()/2 - left
                + eyeBoxMiddlePosition.Y - eyeboxY + pictureBoxWidth/2d;

            // Vehicle Z grows upward while picture y grows downward, so Z is subtracted.
            double y = eyeboxData.GetHeight()/2 + eyeBoxMiddlePosition.Z - eyeboxZ + pictureBoxHeight/2d - eyeboxData.Lower;

            Point2D result = new Point2D(x, y);

            // Mirroring is about the picture box centre, not about the eyebox middle.
            if(swapLeftRight)
            {
                Point3D reflectMe = new Point3D(1, result.X, result.Y); //1, 15, 0
                Point3D middle = new Point3D(1, pictureBoxWidth/2d, pictureBoxHeight/2d);
                Point3D reflected = VectorOperations.ReflectPointOnZAxis(reflectMe, middle);
                result = new Point2D(reflected.Y, reflected.Z);
            }

            return result;
        }

        /// <summary>
        ///     Derives the needed vehicle position for the camera from the eyebox position
        ///     by replacing the xyz coordinates of the vehicle position with the eyebox position.
        /// </summary>
        /// <param name="eyeboxPosition">The eyebox position</param>
        /// <param name="eyeboxData">Includes eyebox size and the vehicle position</param>
        /// <param name="currentTool">Current tool</param>
        /// <returns></returns>
        public static NamedPosition EyeboxToVehicle(Point3D eyeboxPosition, EyeboxData eyeboxData, string currentTool)
        {
            NamedPosition oldPosition = eyeboxData.VehiclePosition;

            // Clones the values so the stored vehicle position is left unchanged.
            double[] values = (double[])oldPosition.Values.Clone();
            if (values.Length < 6)
            {
                throw new ArgumentException("At least 6 coordinates were expected.");
            }

            values[0] = eyeboxPosition.X;
            values[1] = eyeboxPosition.Y;
            values[2] = eyeboxPosition.Z;

            // A fixed rotation, when set, takes the place of the camera angle search.
            Point3D rotation = eyeboxData.FixedRotation ?? CalculateCameraRotation(eyeboxPosition, eyeboxData.ImagePosition, currentTool);

            values[3] = rotation.X;
            values[4] = rotation.Y;
            values[5] = rotation.Z;

            return new NamedPosition(oldPosition.Name, values);
        }

        /// <summary>
        /// Gets the angles from a rotation matrix
        /// </summary>
        /// <param name="R">rotation matrix in radian</param>
        /// <returns>The angles in degree in the following order phi1, phi2, theta1, theta2, psi1, psi2</returns>
        public static double[] GetRotationAngles(double[,] R)
        {
            double eps = 1e-9;

            double theta1, theta2, phi1, phi2, psi1, psi2;
            if (Math.Abs(R[2, 0] - 1) > eps && Math.Abs(R[2, 0] - -1) > eps)
            {
                theta1 = -Math.Asin(R[2, 0]);
                theta2 = Math.PI - theta1;
                // The cosine is never zero here because the branch leaves out R[2,0] = +/-1.
                phi1 = Math.Atan2(R[2, 1] / Math.Cos(theta1), R[2, 2] / Math.Cos(theta1));
                phi2 = Math.Atan2(R[2, 1] / Math.Cos(theta2), R[2, 2] / Math.Cos(theta2));
                psi1 = Math.Atan2(R[1, 0] / Math.Cos(theta1), R[0, 0] / Math.Cos(theta1));
                psi2 = Math.Atan2(R[1, 0] / Math.Cos(theta2), R[0, 0] / Math.Cos(theta2));
            }

            else
            {
                psi1 = psi2 = 0;
                if (Math.Abs(R[2, 0] - -1) < eps)
                {
                    theta1 = theta2 = Math.PI / 2;
                    phi1 = phi2 = psi1 + Math.Atan2(R[0, 1], R[0, 2]);
                }

                else
                {
                    theta1 = theta2 = -Math.PI / 2;
                    phi1 = phi2 = -psi1 + Math.Atan2(-R[0, 1], -R[0, 2]);
                }
            }

            phi1 = phi1 * 180 / Math.PI;
            phi2 = phi2 * 180 / Math.PI;
            theta1 = theta1 * 180 / Math.PI;
            theta2 = theta2 * 180 / Math.PI;
            psi1 = psi1 * 180 / Math.PI;
            psi2 = psi2 * 180 / Math.PI;


            return new double[6] { phi1, phi2, theta1, theta2, psi1, psi2 };

        }

        /// <summary>
        /// Checks if eyebox is also in pictureboxsize
        /// </summary>
        /// <param name="eyeboxPosition">The eyebox position</param>
        /// <param name="eyeboxData">The EyeboxData data type filled with the eyebox size</param>
        /// <param name="swapLeftRight">Not used for this check</param>
        /// <returns></returns>
        public static bool IsEyeboxPositionOutsidePictureBox(Point3D eyeboxPosition, EyeboxData eyeboxData, bool swapLeftRight)
        {
            int pictureBoxWidth = (int)Math.Round(eyeboxData.GetWidth() * 1.6, MidpointRounding.AwayFromZero);
            int pictureBoxHeight = (int)Math.Round(eyeboxData.GetHeight() * 1.6, MidpointRounding.AwayFromZero);

            Point2D pictureBoxPosition = EyeboxToPictureBox(eyeboxPosition, eyeboxData, false); //swapping left and right shall not influence this check

            if (pictureBoxPosition.X >= 0 && pictureBoxPosition.Y >= 0 && pictureBoxPosition.X < pictureBoxWidth && pictureBoxPosition.Y < pictureBoxHeight)    //>= and < on purpose
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Checks if eyebox position is also in pictureboxsize and x in range
        /// </summary>
        /// <param name="robotPosition">The coordintes of the robot position</param>
        /// <param name="offsetData">The OffsetData data type filled with the offsets</param>
        /// <param name="eyeboxData">The EyeboxData data type filled with the eyebox size</param>
        /// <returns></returns>
        public static bool IsRobotOutSidePictureBox(double[] robotPosition, OffsetData offsetData, EyeboxData eyeboxData, double allowedXDistance, bool swapLeftRight)
        {
            
            NamedPosition vehiclePosition = RobotToVehicle(robotPosition, offsetData);
            Point3D eyeboxMiddlePosition = eyeboxData.GetVehicleXYZPosition();
            Point3D vehicleRotation = eyeboxData.GetVehicleRotation();

            Point3D v = new Point3D(vehiclePosition.X, vehiclePosition.Y, vehiclePosition.Z);



            double xDistanceToEyeboxMiddle =
                VectorOperations.CalculateYZPlainPointDistance(v, eyeboxMiddlePosition, vehicleRotation.X, vehicleRotation.Y, vehicleRotation.Z);

            if (xDistanceToEyeboxMiddle > allowedXDistance)
            {
                return true;    //outside
            }


            Point3D eyeboxPosition = VehicleToEyebox(vehiclePosition, eyeboxData);

            return IsEyeboxPositionOutsidePictureBox(eyeboxPosition, eyeboxData, swapLeftRight);
        }

        /// <summary>
        /// Inverse of EyeboxToPictureBox: the eyebox point is placed in the plane x = 0 relative to
        /// the middle and then rotated by the vehicle rotation, with RotatePoint standing in for
        /// RotateBack.
        /// </summary>
        public static Point3D PictureBoxToEyebox(Point2D pictureBoxPosition, EyeboxData eyeboxData, bool swapLeftRight)
        {
            Point3D eyeBoxMiddlePosition = eyeboxData.GetVehicleXYZPosition();

            int pictureBoxWidth = (int)Math.Round(eyeboxData.GetWidth() * 1.6, MidpointRounding.AwayFromZero);
            int pictureBoxHeight = (int)Math.Round(eyeboxData.GetHeight() * 1.6, MidpointRounding.AwayFromZero);

            // Mirrors before the pixel is converted, the reverse order of EyeboxToPictureBox.
            if(swapLeftRight)
            {
                Point3D reflectMe = new Point3D(1, pictureBoxPosition.X, pictureBoxPosition.Y); //1, 15, 0
                Point3D middle = new Point3D(1, pictureBoxWidth / 2d, pictureBoxHeight / 2d);
                Point3D reflected = VectorOperations.ReflectPointOnZAxis(reflectMe, middle);
                pictureBoxPosition = new Point2D(reflected.Y, reflected.Z);
            }



            double left = (swapLeftRight) ? eyeboxData.Right : eyeboxData.Left;

            double y = eyeboxData.GetWidth() / 2 + eyeBoxMiddlePosition.Y + pictureBoxWidth / 2d - left - pictureBoxPosition.X;
            double z = eyeboxData.GetHeight()/2 - pictureBoxPosition.Y + eyeBoxMiddlePosition.Z + pictureBoxHeight / 2d - eyeboxData.Lower;

            double x = 0;


            // -----------rotation; eyebox--->vehicle ------------------------
            y -= eyeBoxMiddlePosition.Y;
            z -= eyeBoxMiddlePosition.Z;

            Point3D rotation = eyeboxData.GetVehicleRotation();
            Point3D rotated = RotatePoint(new Point3D(x, y, z), rotation.X, rotation.Y, rotation.Z);
            x = rotated.X + eyeBoxMiddlePosition.X;
            y = rotated.Y + eyeBoxMiddlePosition.Y;
            z = rotated.Z + eyeBoxMiddlePosition.Z;

            Point3D eyeboxPosition = new Point3D(x, y, z);

            return eyeboxPosition;
        }

        /// <summary>
        /// calculations for robot coordinates, for Robot-simulation.
        /// </summary>
        /// <param name="robotCoordinates">x, y, z, rx, ry, rz, e1, e2,... var size, just x, y, z, rx, ry, rz used. All for Eyebox-Simulation</param>
        /// <param name="offsetData">The OffsetData data type filled with the offsets</param>
        /// <returns>Adapted new robotCoordinate vars for Eyebox.</returns>
        public static NamedPosition RobotToVehicle(double[] robotCoordinates, OffsetData offsetData)
        {
            Point3D offset = offsetData.Offset;
            NamedOffset tcpOffset = offsetData.TCPOffset;

            double[] rawOffset = new double[6] { offset.X, offset.Y, offset.Z, 0, 0, 0 };
            double[] rawRobotCoordinates = new double[6];

            // Only translations are offset, because rawOffset holds zeros for the rotations. The
            // TCP offset applies to all six.
            for (int i = 0; i < 6; i++)
            {
                rawRobotCoordinates[i] = robotCoordinates[i] + rawOffset[i] - tcpOffset.Values[i];
            }

            return new NamedPosition("Vehicle position", rawRobotCoordinates);
        }

        /// <summary>
        /// Inverse of RotatePoint with the same angles: the inverse of Rx*Ry*Rz, with the angles in
        /// degrees.
        /// </summary>
        public static Point3D RotateBack(Point3D point, double rX, double rY, double rZ)
        {
            double alpha = (rX / 180) * Math.PI;
            double beta = (rY / 180) * Math.PI;
            double gamma = (rZ / 180) * Math.PI;


            double[,] mRotX = MatrixOperations.GetRotationMatrixX(alpha);
            double[,] mRotY = MatrixOperations.GetRotationMatrixY(beta);
            double[,] mRotZ = MatrixOperations.GetRotationMatrixZ(gamma);

            double[,] mRotXY = MatrixOperations.Multiply(mRotX, mRotY);
            double[,] m = MatrixOperations.Multiply(mRotXY, mRotZ);

            m = MatrixOperations.GetInverseThreeByThreeMatrix(m);
            // Column vector 3x1 so the 3x3 matrix can multiply it.
            double[,] vector = new double[3, 1] { { point.X }, { point.Y }, { point.Z } };          //Vektor needs to be created to rotate it in three dimensions
            double[,] vR = MatrixOperations.Multiply(m, vector);                             //Form final rotationMatrix and apply it
            double[] result = new double[3] { vR[0, 0], vR[1, 0], vR[2, 0] };
            return new Point3D(result);
        }

        public static Point3D RotatePoint(Point3D point, double[,] rotationMatrix)
        {
            double[,] vector = new double[3, 1] { { point.X }, { point.Y }, { point.Z } };          //Vektor needs to be created to rotate it in three dimensions
            double[,] vR = MatrixOperations.Multiply(rotationMatrix, vector);                             //Form final rotationMatrix and apply it
            double[] result = new double[3] { vR[0, 0], vR[1, 0], vR[2, 0] };
            return new Point3D(result);
        }

        public static Point3D RotatePoint(Point3D point, double rX, double rY, double rZ)
        {
            double alpha = (rX / 180) * Math.PI;
            double beta = (rY / 180) * Math.PI;
            double gamma = (rZ / 180) * Math.PI;


            double[,] mRotX = MatrixOperations.GetRotationMatrixX(alpha);
            double[,] mRotY = MatrixOperations.GetRotationMatrixY(beta);
            double[,] mRotZ = MatrixOperations.GetRotationMatrixZ(gamma);

            double[,] mRotXY = MatrixOperations.Multiply(mRotX, mRotY);
            // Composed as Rx*Ry*Rz, so z is applied to the point first; changing the order changes
            // every transform that uses this.
            double[,] m = MatrixOperations.Multiply(mRotXY, mRotZ);

            double[,] vector = new double[3, 1] { { point.X }, { point.Y }, { point.Z } };          //Vektor needs to be created to rotate it in three dimensions
            double[,] vR = MatrixOperations.Multiply(m, vector);                             //Form final rotationMatrix and apply it
            double[] result = new double[3] { vR[0, 0], vR[1, 0], vR[2, 0] };
            return new Point3D(result);
        }

        /// <summary>
        /// Only the translation is taken over; the eyebox and vehicle frames share xyz, and the
        /// rotation values are checked for length but not used.
        /// </summary>
        public static Point3D VehicleToEyebox(NamedPosition vehiclePosition, EyeboxData eyeboxData)
        {
            double[] values = vehiclePosition.Values;
            if (values.Length < 6)
            {
                throw new ArgumentException("At least 6 coordinates were expected.");
            }

            Point3D eyeboxPosition = new Point3D(values[0], values[1], values[2]);
            return eyeboxPosition;
        }

        /// <summary>
        /// Inverse of RobotToVehicle. The Figure value is added as a seventh entry only when it is
        /// positive.
        /// </summary>
        public static double[] VehicleToRobot(NamedPosition vehicleCoordinates, OffsetData offsetData)
        {
            Point3D offset = offsetData.Offset;
            NamedOffset tcpOffset = offsetData.TCPOffset;
            bool hasFigure = vehicleCoordinates.Figure > 0;

            double[] rawOffset = new double[6] { offset.X, offset.Y, offset.Z, 0, 0, 0 };
            double[] rawRobotCoordinates = new double[hasFigure ? 7 : 6];

            for (int i = 0; i < 6; i++)
            {
                rawRobotCoordinates[i] = vehicleCoordinates.Values[i] - rawOffset[i] + tcpOffset.Values[i];
            }

            if (hasFigure)
            {
                rawRobotCoordinates[6] = vehicleCoordinates.Figure;
            }

            return rawRobotCoordinates;
        }

        private static double pow(double value)
        {
            return Math.Pow(value, 2);
        }
    }
}
