/*
 * Builds a vehicle pose, an eyebox tied to it, robot offsets and a robot pose, then prints what
 * SystemTransformations computes from them. It prints the camera rotation toward the eyebox's
 * image position, a point offset from the eyebox middle mapped into the picture box and back, the
 * robot pose in vehicle coordinates and back, and whether the robot lies outside the picture box.
 */
using System;
using LORREVEX.RoboticTransformations;
using LORREVEX.RoboticTransformations.DataTypes;

namespace LORREVEX.Examples {
	/// <summary>
	/// Builds a vehicle position, an eyebox and a robot position, and prints what the library
	/// computes from them.
	/// </summary>
	public static class RoboticTransformationsExample {
		public static void Main() {
			var vehicle = new NamedPosition("Vehicle", new double[] { 1200, -350, 900, 0, 0, 15 });
			var eyebox = new EyeboxData(default(EyeboxType), vehicle, new Point3D(3000, -350, 1100), new double[] { 40, 40, 60, 60 }, null);
			var offsets = new OffsetData(new Point3D(100, 0, -50), new NamedOffset(new double[] { 0, 0, 120, 0, 0, 0 }));
			double[] robot = { 1110, -340, 1080, 0, 0, 15 };

			Point3D eyeboxMiddle = eyebox.GetVehicleXYZPosition();
			Print("camera rotation (A, B, C)", SystemTransformations.CalculateCameraRotation(eyeboxMiddle, eyebox.ImagePosition, "Camera"));

			// 20 to the side and 15 up in the eyebox plane, which turns with the vehicle.
			Point3D eyeboxPosition = Point3D.PointAddition(eyeboxMiddle, SystemTransformations.RotatePoint(new Point3D(0, 20, 15), 0, 0, 15));
			Point2D picture = SystemTransformations.EyeboxToPictureBox(eyeboxPosition, eyebox, false);
			Console.WriteLine("eyebox position {0} in the picture box: x {1:0.###}, y {2:0.###}", Text(eyeboxPosition), picture.X, picture.Y);
			// Each round trip prints its result after the input it started from, so the two can be
			// compared by eye.
			Print("and back to the eyebox", SystemTransformations.PictureBoxToEyebox(picture, eyebox, false));

			NamedPosition robotInVehicle = SystemTransformations.RobotToVehicle(robot, offsets);
			Console.WriteLine("robot {0} in the vehicle: {1}", string.Join("; ", robot), string.Join("; ", robotInVehicle.Values));
			Console.WriteLine("and back to the robot: {0}", string.Join("; ", SystemTransformations.VehicleToRobot(robotInVehicle, offsets)));
			Console.WriteLine("robot outside the picture box: {0}", SystemTransformations.IsRobotOutSidePictureBox(robot, offsets, eyebox, 50, false));
		}

		static void Print(string title, Point3D point) {
			Console.WriteLine("{0}: {1}", title, Text(point));
		}

		/// <summary>
		/// The 0.### format shows at most three decimals and drops trailing zeros, so 1110 prints
		/// as 1110 and 2.50049 as 2.5.
		/// </summary>
		static string Text(Point3D point) {
			return string.Format("{0:0.###}; {1:0.###}; {2:0.###}", point.X, point.Y, point.Z);
		}
	}
}
