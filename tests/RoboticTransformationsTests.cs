/*
 * Checks the coordinate code that turns robot poses into vehicle poses, vehicle-frame points into
 * eyebox positions, and those into a two-dimensional picture box and back. It also covers the
 * vector, line, matrix and allowed-area helpers beneath that code. Small factory and tolerance
 * helpers build each case from round numbers, so every expected value can be traced by hand. Each
 * case makes its own objects, so the cases share no state and can run in any order.
 */
using System;
using System.Collections.Generic;
using LORREVEX.RoboticTransformations;
using LORREVEX.RoboticTransformations.DataTypes;
using LORREVEX.RoboticTransformations.RotationSearch;
using Xunit;

namespace LORREVEX.Tests {
	public class RoboticTransformationsTests {
		// An eyebox 20 wide and 20 high around (0, 0, 0), vehicle not rotated: a 32 x 32 picture box.
		static EyeboxData Eyebox(double right = 10, double rz = 0) {
			var vehicle = new NamedPosition("Vehicle", new double[] { 0, 0, 0, 0, 0, rz });
			// The image position (100, 0, 0) lies straight ahead on +X, which is why a searched
			// rotation for the eyebox origin later comes out as (0, 90, 0). The last array entry
			// is the right-hand extent, so Eyebox(6, 30) narrows the width to 10 + 6 = 16 and
			// turns the vehicle 30 degrees about Z.
			return new EyeboxData(default(EyeboxType), vehicle, new Point3D(100, 0, 0), new double[] { 10, 10, 10, right }, null);
		}

		/// <summary>
		/// Passes when the difference is at most the tolerance, so a value exactly on the tolerance
		/// still counts as equal; the message shows both numbers because Assert.True alone would
		/// not.
		/// </summary>
		static void Near(double expected, double actual, double tolerance = 1e-9) {
			Assert.True(Math.Abs(expected - actual) <= tolerance, $"expected {expected}, got {actual}");
		}

		/// <summary>
		/// Compares through Point3D.IsEqual with the same tolerance and prints both points, so a
		/// failure shows which coordinate drifted.
		/// </summary>
		static void Near(Point3D expected, Point3D actual, double tolerance = 1e-9) {
			Assert.True(expected.IsEqual(actual, tolerance), $"expected ({expected.X}; {expected.Y}; {expected.Z}), got ({actual.X}; {actual.Y}; {actual.Z})");
		}

		[Fact]
		public void CameraRotationAimsAtTheImageAndIsShiftedTowardItsSide() {
			// With the vehicle at the origin and the image at (100, 100, 0), C is atan(100 / 100)
			// = 45 degrees and B is 90.
			Point3D rotation = SystemTransformations.CalculateCameraRotation(new Point3D(0, 0, 0), new Point3D(100, 100, 0), "camera");
			Near(new Point3D(0, 90, 45), rotation, 0.01);
			// An image behind the vehicle shifts B the other way.
			rotation = SystemTransformations.CalculateCameraRotation(new Point3D(0, 0, 0), new Point3D(-100, -100, 0), "camera");
			// (-100, -100, 0) still yields C = 45, the same as for the image in front, so only the
			// sign of B tells the two directions apart.
			Near(new Point3D(0, -90, 45), rotation, 0.01);
		}

		[Fact]
		public void SearchCacheComparesValuesNotTheCallersPoints() {
			var search = new RotationSearch();
			var vehicle = new Point3D(0, 0, 0);
			double distance;
			// The distance reports how closely the found angles reach the image; below 0.01 counts
			// as a hit.
			double[] first = search.GetAngles(vehicle, new Point3D(100, 100, 0), "tool", out distance);
			Assert.True(distance < 0.01);
			// A fresh copy with equal values must give back the very same angles, so lookups
			// compare coordinates rather than object identity.
			double[] again = search.GetAngles(vehicle.ClonePoint3D(), new Point3D(100, 100, 0), "tool", out distance);
			Assert.Equal(first, again);
			// The searcher keeps copies, so moving the caller's point is a new search.
			vehicle.Y = 100;
			// With the vehicle now at (0, 100, 0), the image lies straight along +X, so the angle
			// at index 2 comes out as 0.
			double[] moved = search.GetAngles(vehicle, new Point3D(100, 100, 0), "tool", out distance);
			Near(0, moved[2], 0.01);
			Assert.True(distance < 0.01);
		}

		[Fact]
		public void RotationsTurnBackAndMatricesMatchTheirAngles() {
			// A 90-degree turn about Z carries the X axis onto the Y axis, which fixes the
			// direction of positive angles.
			Near(new Point3D(0, 1, 0), SystemTransformations.RotatePoint(new Point3D(1, 0, 0), 0, 0, 90));
			var p = new Point3D(3, -4, 5);
			// Using the same three angles, RotateBack must exactly undo RotatePoint for an
			// arbitrary point.
			Near(p, SystemTransformations.RotateBack(SystemTransformations.RotatePoint(p, 10, 20, 30), 10, 20, 30));

			// The matrix turns the first line's direction onto the second's. (0, 0, 2) has length
			// 2, yet (1, 0, 0) lands on (0, 0, 1), so only the directions count, not their
			// lengths.
			double[,] m = SystemTransformations.CalculateRotationMatrix(new VectorLine(p, new Point3D(1, 0, 0)), new VectorLine(p, new Point3D(0, 0, 2)));
			Near(new Point3D(0, 0, 1), SystemTransformations.RotatePoint(new Point3D(1, 0, 0), m));
			// The product of the unit (1,1,1) directions rounds to just past 1: no turn, not NaN.
			var d = new Point3D(1, 1, 1);
			Near(d, SystemTransformations.RotatePoint(d, SystemTransformations.CalculateRotationMatrix(new VectorLine(p, d), new VectorLine(p, d))));

			// A pure 30-degree turn about Z (pi / 6) must show up as 30 at index 4 and as zero at
			// indices 0 and 2.
			double[] angles = SystemTransformations.GetRotationAngles(MatrixOperations.GetRotationMatrixZ(Math.PI / 6));
			Near(0, angles[0]);
			Near(0, angles[2]);
			Near(30, angles[4]);
			// R[2,0] = -1 takes the gimbal branch: theta is 90 and psi 0.
			angles = SystemTransformations.GetRotationAngles(MatrixOperations.GetRotationMatrixY(Math.PI / 2));
			Near(90, angles[2]);
			Near(0, angles[4]);
		}

		[Fact]
		public void PictureBoxPositionsAndTheWayBack() {
			EyeboxData eyebox = Eyebox();
			// The eyebox origin lands in the middle of the 32 x 32 box, at (16, 16).
			Point2D middle = SystemTransformations.EyeboxToPictureBox(new Point3D(0, 0, 0), eyebox, false);
			Near(16, middle.X);
			Near(16, middle.Y);
			// (0, 5, 2) gives X = 16 - 5 = 11 and Y = 16 - 2 = 14: picture X falls as the
			// vehicle-frame Y grows, and picture Y falls as Z grows, one unit per unit.
			Point2D moved = SystemTransformations.EyeboxToPictureBox(new Point3D(0, 5, 2), eyebox, false);
			Near(11, moved.X);
			Near(14, moved.Y);
			Near(new Point3D(0, 5, 2), SystemTransformations.PictureBoxToEyebox(moved, eyebox, false));
			// Relative coordinates count from the middle: X = 11 - 16 = -5 and Y = 16 - 14 = 2. So
			// relative Y matches the vehicle-frame Z, while relative X carries the opposite sign
			// of Y.
			Point2D relative = SystemTransformations.PictureBoxToRelative(moved, eyebox, false);
			Near(-5, relative.X);
			Near(2, relative.Y);
			// Going back from relative coordinates must land on (11, 14) again.
			Point2D back = SystemTransformations.RelativeToPictureBox(relative, eyebox, false);
			Near(11, back.X);
			Near(14, back.Y);
		}

		[Fact]
		public void SwapLeftRightMirrorsAndRoundTrips() {
			// Left 10, right 6 in a picture box 26 wide: the middle stays at 11 either way, a point
			// beside it moves to the other side when swapped.
			EyeboxData eyebox = Eyebox(6, 30);
			Near(11, SystemTransformations.EyeboxToPictureBox(new Point3D(0, 0, 0), eyebox, false).X);
			Near(11, SystemTransformations.EyeboxToPictureBox(new Point3D(0, 0, 0), eyebox, true).X);
			// Turning (0, 3, 0) by the vehicle's own 30 degrees gives a point 3 to the side in the
			// vehicle frame. The expected values are therefore 11 - 3 = 8 unswapped and 11 + 3 =
			// 14 swapped.
			var beside = SystemTransformations.RotatePoint(new Point3D(0, 3, 0), 0, 0, 30);
			Near(8, SystemTransformations.EyeboxToPictureBox(beside, eyebox, false).X);
			Near(14, SystemTransformations.EyeboxToPictureBox(beside, eyebox, true).X);

			// With swapping on, both the 3D round trip and the relative round trip must hold, so
			// each inverse applies the same mirroring as its forward conversion.
			var point = SystemTransformations.RotatePoint(new Point3D(0, 3, -2), 0, 0, 30);
			Point2D picture = SystemTransformations.EyeboxToPictureBox(point, eyebox, true);
			Near(point, SystemTransformations.PictureBoxToEyebox(picture, eyebox, true));
			Point2D relative = SystemTransformations.PictureBoxToRelative(picture, eyebox, true);
			Point2D back = SystemTransformations.RelativeToPictureBox(relative, eyebox, true);
			Near(picture.X, back.X);
			Near(picture.Y, back.Y);
		}

		[Fact]
		public void OutsideThePictureBoxFromItsEdges() {
			EyeboxData eyebox = Eyebox();
			// y = -15.9 maps to picture X 31.9, still inside the 32-wide box, while y = -16 maps
			// to 32, the edge, which already counts as outside.
			Assert.False(SystemTransformations.IsEyeboxPositionOutsidePictureBox(new Point3D(0, -15.9, 0), eyebox, false));
			Assert.True(SystemTransformations.IsEyeboxPositionOutsidePictureBox(new Point3D(0, -16, 0), eyebox, false));
			Assert.False(SystemTransformations.IsEyeboxPositionOutsidePictureBox(new Point3D(0, 16, 0), eyebox, true));
			// z = 16.1 maps to picture Y = 16 - 16.1 = -0.1, above the top edge.
			Assert.True(SystemTransformations.IsEyeboxPositionOutsidePictureBox(new Point3D(0, 0, 16.1), eyebox, false));
		}

		[Fact]
		public void RobotAndVehiclePositions() {
			// The offsets pair a point (1, 2, 3) with a six-value offset, and VehicleToRobot must
			// return exactly the original robot array.
			var offsets = new OffsetData(new Point3D(1, 2, 3), new NamedOffset(new double[] { 0.5, 0.5, 0.5, 1, 2, 3 }));
			double[] robot = { 10, 20, 30, 40, 50, 60 };
			NamedPosition vehicle = SystemTransformations.RobotToVehicle(robot, offsets);
			// Compared with the robot array, the position moves by 0.5, 1.5 and 2.5 and the angles
			// drop by 1, 2 and 3.
			Assert.Equal(new double[] { 10.5, 21.5, 32.5, 39, 48, 57 }, vehicle.Values);
			Assert.Equal(robot, SystemTransformations.VehicleToRobot(vehicle, offsets));
			// Once Figure is set, VehicleToRobot appends it as a seventh value after the six pose
			// values.
			vehicle.Figure = 2;
			Assert.Equal(new double[] { 10, 20, 30, 40, 50, 60, 2 }, SystemTransformations.VehicleToRobot(vehicle, offsets));

			EyeboxData eyebox = Eyebox();
			// With the eyebox's vehicle at the origin and unturned, the vehicle-frame position
			// passes through unchanged.
			Near(new Point3D(10.5, 21.5, 32.5), SystemTransformations.VehicleToEyebox(vehicle, eyebox));
			eyebox.FixedRotation = new Point3D(1, 2, 3);
			// A fixed rotation is copied into the result's angles, while the position (0, 1, 2)
			// passes through. The eyebox's own vehicle pose stays all zeros, so the call does not
			// write back into it.
			NamedPosition fixedPosition = SystemTransformations.EyeboxToVehicle(new Point3D(0, 1, 2), eyebox, "camera");
			Assert.Equal("Vehicle", fixedPosition.Name);
			Assert.Equal(new double[] { 0, 1, 2, 1, 2, 3 }, fixedPosition.Values);
			Assert.Equal(new double[] { 0, 0, 0, 0, 0, 0 }, eyebox.VehiclePosition.Values);
			eyebox.ResetRotationInEyebox();
			// After the reset, the rotation is searched toward the image at (100, 0, 0), straight
			// ahead on +X, so C is 0 and B is 90, as in the camera rotation case.
			NamedPosition searched = SystemTransformations.EyeboxToVehicle(new Point3D(0, 0, 0), eyebox, "camera");
			Near(new Point3D(0, 90, 0), new Point3D(searched.Values[3], searched.Values[4], searched.Values[5]), 0.01);
		}

		[Fact]
		public void RobotOutsideByDistanceOrByPicture() {
			// With zero offsets, the robot's X, Y and Z equal its vehicle-frame position, so only
			// the distance limit of 5 and the picture box decide.
			var offsets = new OffsetData(new Point3D(0, 0, 0), new NamedOffset(new double[6]));
			EyeboxData eyebox = Eyebox();
			// X = 4 lies within the limit of 5 and Y = 5 maps inside the picture. X = 6 passes the
			// limit, and Y = 20 maps to picture X = 16 - 20 = -4, outside the picture even though
			// X is 0.
			Assert.False(SystemTransformations.IsRobotOutSidePictureBox(new double[] { 4, 5, 0, 0, 0, 0 }, offsets, eyebox, 5, false));
			Assert.True(SystemTransformations.IsRobotOutSidePictureBox(new double[] { 6, 5, 0, 0, 0, 0 }, offsets, eyebox, 5, false));
			Assert.True(SystemTransformations.IsRobotOutSidePictureBox(new double[] { 0, 20, 0, 0, 0, 0 }, offsets, eyebox, 5, false));
		}

		[Fact]
		public void VectorOperationsAndLines() {
			var x = new Point3D(1, 0, 0);
			var y = new Point3D(0, 1, 0);
			// A 3-4-5 triangle gives the magnitude, and the scalar product is 1*3 + 2*2 + 3*2 =
			// 13.
			Near(5, VectorOperations.CalculateVectorMagnitude(new Point3D(3, 4, 0)));
			Near(13, VectorOperations.CalculateScalarProduct(new Point3D(1, 2, 3), new Point3D(3, 2, 2)));
			Near(new Point3D(0, 0, 1), VectorOperations.CalculateCrossProduct(x, y));
			Near(new Point3D(0.6, 0.8, 0), VectorOperations.Normalize(new Point3D(3, 4, 0)));
			// With no rotation, the distance to the YZ plane is the X value, 7; after a 90-degree
			// turn about Z, the answer 1 comes from the point's Y instead.
			Near(7, VectorOperations.CalculateYZPlainPointDistance(new Point3D(7, 1, 1)));
			Near(1, VectorOperations.CalculateYZPlainPointDistance(new Point3D(7, 1, 1), null, 0, 0, 90));
			Near(4, VectorOperations.CalculateSmallestDistance(new Point3D(0, 4, 0), new VectorLine(new Point3D(0, 0, 0), x)));
			Near(5, VectorOperations.CalculateSmallestDistance(new VectorLine(new Point3D(0, 0, 0), x), new VectorLine(new Point3D(0, 0, 5), y)));
			Near(3, VectorOperations.CalculateSmallestDistance(new VectorLine(new Point3D(0, 0, 0), x), new VectorLine(new Point3D(0, 3, 0), new Point3D(2, 0, 0))));
			// From (1, 1, 1), a distance of 10 goes along +X, and after a 90-degree turn about Z
			// it goes along +Y instead.
			Near(new Point3D(11, 1, 1), VectorOperations.CalculateDistantPoint(new Point3D(1, 1, 1), 10));
			Near(new Point3D(1, 11, 1), VectorOperations.CalculateDistantPoint(new Point3D(1, 1, 1), 10, new Point3D(0, 0, 90)));
			// Mirroring across Y = 2 maps Y = 5 to 2 - (5 - 2) = -1, while X and Z stay the same.
			Near(new Point3D(1, -1, 2), VectorOperations.ReflectPointOnZAxis(new Point3D(1, 5, 2), new Point3D(1, 2, 0)));

			// The direction is end minus start, (2, 0, 0), and is not normalised.
			VectorLine line = VectorLine.GetVectorLine(new Point3D(1, 1, 1), new Point3D(3, 1, 1));
			Near(new Point3D(2, 0, 0), line.DirectionVector);
			Near(90, line.CalcAngle(new VectorLine(x, y)));
			Near(0, new VectorLine(x, new Point3D(1, 1, 1)).CalcAngle(new VectorLine(x, new Point3D(2, 2, 2))));
			// RotateLine turns only the direction, leaving the support vector at (1, 1, 1);
			// RotateBack then restores (2, 0, 0).
			line.RotateLine(0, 0, 90);
			Near(new Point3D(0, 2, 0), line.DirectionVector);
			Near(new Point3D(1, 1, 1), line.SupportVector);
			line.RotateBack(0, 0, 90);
			Near(new Point3D(2, 0, 0), line.DirectionVector);
		}

		[Fact]
		public void ZeroVectorNormalizesToZeroAndHasNoAngle() {
			// Normalising the zero vector returns zero instead of NaN, whereas an angle measured
			// against a zero direction is NaN.
			Near(new Point3D(0, 0, 0), VectorOperations.Normalize(new Point3D(0, 0, 0)));
			var zero = new VectorLine(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
			Assert.True(double.IsNaN(zero.CalcAngle(new VectorLine(new Point3D(0, 0, 0), new Point3D(1, 0, 0)))));
		}

		[Fact]
		public void EyeboxDataAndAllowedArea() {
			// Lower and upper limits for each value: X, Y and Z each run from 0 to 10, and the
			// three angles from -5 to 5.
			var area = new AllowedArea(0, 10, 0, 10, 0, 10, -5, 5, -5, 5, -5, 5);
			// Values on the limits count as inside, and a seventh value (99) is ignored.
			Assert.True(area.IsRobotPositionInRange(new double[] { 0, 10, 5, -5, 5, 0, 99 }));
			// C = 6 exceeds its upper limit of 5.
			Assert.False(area.IsRobotPositionInRange(new double[] { 0, 10, 5, -5, 5, 6 }));
			// When built with only the six position limits, the angles are not checked at all, so
			// 99 passes.
			Assert.True(new AllowedArea(0, 10, 0, 10, 0, 10).IsRobotPositionInRange(new double[] { 1, 1, 1, 99, 99, 99 }));
			// Fewer than six values throws a plain Exception.
			Assert.Throws<Exception>(() => area.IsRobotPositionInRange(new double[5]));

			var points = new List<MeasuringPoint> { new MeasuringPoint { Name = "A" } };
			// From the four extents, height is 4 + 6 = 10 and width is 3 + 5 = 8.
			var eyebox = new EyeboxData(default(EyeboxType), new NamedPosition("V", new double[6]), new Point3D(1, 2, 3), 4, 6, 3, 5, points);
			Assert.Equal(10, eyebox.GetHeight());
			Assert.Equal(8, eyebox.GetWidth());
			// Lookup by name returns the stored instance itself, and null for an unknown name.
			Assert.Same(points[0], eyebox.GetMeasuringPoint("A"));
			Assert.Null(eyebox.GetMeasuringPoint("B"));
			// The rotation fills values 3 to 5 and the XYZ setter fills values 0 to 2, each
			// leaving the other half alone.
			eyebox.setVehicleRotation(new double[] { 1, 2, 3 });
			eyebox.SetVehicleXYZPosition(new Point3D(4, 5, 6));
			Assert.Equal(new double[] { 4, 5, 6, 1, 2, 3 }, eyebox.VehiclePosition.Values);
			Near(new Point3D(1, 2, 3), eyebox.GetVehicleRotation());
			eyebox.ImagePosition.X = 9;
			// ResetImagePosition restores (1, 2, 3) after X was changed to 9, so the starting
			// position is kept apart from ImagePosition.
			eyebox.ResetImagePosition();
			Near(new Point3D(1, 2, 3), eyebox.ImagePosition);
			// A rotation with fewer than three values, and a null vehicle position, both throw
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => eyebox.setVehicleRotation(new double[2]));
			Assert.Throws<ArgumentException>(() => new EyeboxData(default(EyeboxType), null, new Point3D(0, 0, 0), new double[3], null));
		}
	}
}
