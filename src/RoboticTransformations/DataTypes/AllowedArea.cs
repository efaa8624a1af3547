/*
 * Describes a box of allowed robot poses as up to six per-axis ranges (X, Y, Z and the rotations
 * RX, RY, RZ) and tests a six-value pose against it. Every constructor ends in the six-range one.
 * The three-range forms leave the rotation ranges null, and a null range is skipped by the check,
 * so those areas constrain position only.
 */
using System;

namespace LORREVEX.RoboticTransformations.DataTypes
{
    public class AllowedArea
    {
        public AllowedArea(MinMaxRange xRange, MinMaxRange yRange, MinMaxRange zRange, MinMaxRange rxRange, MinMaxRange ryRange, MinMaxRange rzRange)
        {
            XRange = xRange;
            YRange = yRange;
            ZRange = zRange;
            RXRange = rxRange;
            RYRange = ryRange;
            RZRange = rzRange;
        }

        public AllowedArea(MinMaxRange xRange, MinMaxRange yRange, MinMaxRange zRange) : this(xRange, yRange, zRange, null, null, null)
        {
        }

        /// <summary>
        /// Parameters come as min/max pairs per axis in X, Y, Z, RX, RY, RZ order, and each pair
        /// becomes one MinMaxRange.
        /// </summary>
        public AllowedArea(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax, double rxMin, double rxMax, double ryMin, double ryMax, double rzMin, double rzMax) : this(new MinMaxRange(xMin, xMax),
            new MinMaxRange(yMin, yMax),
            new MinMaxRange(zMin, zMax),
            new MinMaxRange(rxMin, rxMax),
            new MinMaxRange(ryMin, ryMax),
            new MinMaxRange(rzMin, rzMax))
        {
        }

        public AllowedArea(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax) : this(new MinMaxRange(xMin, xMax),
            new MinMaxRange(yMin, yMax),
            new MinMaxRange(zMin, zMax))
        {
        }

        public MinMaxRange RXRange { get; }
        public MinMaxRange RYRange { get; }
        public MinMaxRange RZRange { get; }
        public MinMaxRange XRange { get; }
        public MinMaxRange YRange { get; }
        public MinMaxRange ZRange { get; }

        /// <summary>
        /// Reads pose elements by index: 0-2 are checked against X, Y, Z and 3-5 against RX, RY,
        /// RZ, and anything past the sixth element is ignored. Returns false at the first failing
        /// axis, so with an XRange of 0..100 a pose starting at 150 fails without checking the
        /// rest.
        /// </summary>
        public bool IsRobotPositionInRange(double[] robotPosition)
        {
            if (robotPosition.Length < 6) throw new Exception("At least six coordinates were expected to describe the robot position in Allowed Area check.");
            if (XRange != null && !XRange.IsInRange(robotPosition[0])) return false;
            if (YRange != null && !YRange.IsInRange(robotPosition[1])) return false;
            if (ZRange != null && !ZRange.IsInRange(robotPosition[2])) return false;
            if (RXRange != null && !RXRange.IsInRange(robotPosition[3])) return false;
            if (RYRange != null && !RYRange.IsInRange(robotPosition[4])) return false;
            if (RZRange != null && !RZRange.IsInRange(robotPosition[5])) return false;

            return true;
        }
    }
}
