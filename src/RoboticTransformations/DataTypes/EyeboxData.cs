/*
 * Holds one eyebox: its type, the vehicle pose at its middle, the image position the camera aims
 * at, its extents (Upper, Lower, Left, Right) and its named measuring points. The vehicle pose is
 * an array indexed with XYZ in 0-2 and rotation in 3-5, and every Get/Set pair reads or writes
 * that array through VehiclePosition.Values. ImagePosition can be changed and later restored from
 * OriginalImagePosition, which is set at construction. FixedRotation starts null, and
 * ResetRotationInEyebox clears it again.
 */
using System;
using System.Collections.Generic;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    public class EyeboxData
    {
        public EyeboxType EyeboxType { get; }
        public Point3D FixedRotation { get; set; }
        public Point3D ImagePosition { get; set; }
        public Point3D OriginalImagePosition { get; set; }
        public double Left { get; }
        public double Lower { get; }
        public List<MeasuringPoint> MeasuringPoints { get; set; } 
        public double Right { get; }
        public double Upper { get; }
        public NamedPosition VehiclePosition { get; }
        public double Depth { get; set; }

        public EyeboxData(EyeboxType eyeboxType, NamedPosition vehiclePosition, Point3D imagePosition, double upper, double lower, double left, double right, List<MeasuringPoint> measuringPoints)
        {
            EyeboxType = eyeboxType;
            VehiclePosition = vehiclePosition;
            ImagePosition = imagePosition;
            OriginalImagePosition = imagePosition.ClonePoint3D();
            Upper = upper;
            Lower = lower;
            Left = left;
            Right = right;
            FixedRotation = null;
            // A null list becomes an empty one, so GetMeasuringPoint can loop without a null
            // check.
            MeasuringPoints = measuringPoints ?? new List<MeasuringPoint>();
        }

        public EyeboxData(EyeboxType eyeboxType, NamedPosition vehiclePosition, Point3D imagePosition, double[] sizeParameters, List<MeasuringPoint> measuringPoints)
        {
            // The array order is upper, lower, left, right; any other length throws before any
            // property is set.
            if (sizeParameters.Length != 4) throw new ArgumentException("Four size parameters for the eyebox were expected.");
            EyeboxType = eyeboxType;
            VehiclePosition = vehiclePosition;
            ImagePosition = imagePosition;
            OriginalImagePosition = imagePosition.ClonePoint3D();
            Upper = sizeParameters[0];
            Lower = sizeParameters[1];
            Left = sizeParameters[2];
            Right = sizeParameters[3];
            FixedRotation = null;
            MeasuringPoints = measuringPoints ?? new List<MeasuringPoint>();
        }

        /// <summary>
        /// Height spans both vertical extents around the middle, so Upper 10 and Lower 15 give 25;
        /// GetWidth adds Left and Right the same way.
        /// </summary>
        public double GetHeight()
        {
            return Upper + Lower;
        }

        public Point3D GetVehicleRotation()
        {
            // Indices 3-5 hold the rotation; a Values array shorter than six throws
            // IndexOutOfRangeException.
            double[] values = VehiclePosition.Values;
            return new Point3D(values[3], values[4], values[5]);
        }

        public Point3D GetVehicleXYZPosition()
        {
            double[] values = VehiclePosition.Values;
            return new Point3D(values[0], values[1], values[2]);
        }

        public double GetWidth()
        {
            return Left + Right;
        }

        public void setVehicleRotation(double[] abc)
        {
            if (abc.Length != 3)
                throw new ArgumentException("Three rotation values were expected.");
            
            SetVehicleRotation(new Point3D(abc));
        }

        public void SetVehicleRotation(Point3D rotation)
        {
            // Writes into the array that VehiclePosition exposes, since VehiclePosition itself has
            // no setter.
            double[] values = VehiclePosition.Values;
            values[3] = rotation.X;
            values[4] = rotation.Y;
            values[5] = rotation.Z;
        }

        public void ResetImagePosition()
        {
            ImagePosition = OriginalImagePosition.ClonePoint3D();
        }

        public void ResetRotationInEyebox()
        {
            FixedRotation = null;
        }

        public void SetVehicleXYZPosition(Point3D position)
        {
            double[] values = VehiclePosition.Values;
            values[0] = position.X;
            values[1] = position.Y;
            values[2] = position.Z;
        }

        public MeasuringPoint GetMeasuringPoint(string name)
        {
            // Uses an exact, case-sensitive string match. With duplicate names the first in list
            // order is returned, and null is returned when no name matches.
            foreach (var m in MeasuringPoints) if (m.Name == name) return m;
            return null;
        }

    }
}
