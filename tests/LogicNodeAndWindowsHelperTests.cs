/*
 * Tests the registry change that turns off taskbar flashing, and the logic designer's nodes. A
 * two-input test node is linked to a Low node, turned into a config and back, and painted through
 * OnPaint into a bitmap whose pixels are checked. Values queued on the nodes are then sent to a
 * running program. Naming, timing, config mismatches, designer defaults and data contract
 * serialization of the designer config are pinned as well.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.LogicDesigner;
using LORREVEX.Framework.Tools;
using LORREVEX.Options;
using Microsoft.Win32;
using Xunit;

namespace LORREVEX.Tests {
	public class LogicNodeAndWindowsHelperTests {
		/// <summary>
		/// A node with two inputs and an output, as the designer's node types have them.
		/// </summary>
		class TwoInputNode : LogicNode {
			/// <summary>
			/// Each connector's ParentLogicNode points back to this node, and all of them become
			/// child controls: inputs at heights 30 and 60, the output at (50, 45).
			/// </summary>
			public TwoInputNode(MainForm mainForm) : base(mainForm) {
				InputConnectors = new[] { new InputConnector { Location = new Point(0, 30), ParentLogicNode = this }, new InputConnector { Location = new Point(0, 60), ParentLogicNode = this } };
				OutputConnector = new OutputConnector { Location = new Point(50, 45), ParentLogicNode = this };
				Controls.AddRange(InputConnectors);
				Controls.Add(OutputConnector);
			}

			/// <summary>
			/// Gives the test a way to write into the inherited static StoredSetValues; a second
			/// value under the same name replaces the first.
			/// </summary>
			public static void Queue(string name, object value) {
				StoredSetValues[name] = value;
			}
		}

		/// <summary>
		/// OnPaint is protected, so it is invoked through reflection on a bitmap-backed Graphics of
		/// the control's size; the pixels can then be read without the control being shown.
		/// </summary>
		static Bitmap Paint(Control node) {
			var bitmap = new Bitmap(node.Width, node.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap)) {
				typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, new object[] { new PaintEventArgs(graphics, node.ClientRectangle) });
			}
			return bitmap;
		}

		/// <summary>
		/// Color equality also compares names, so a known colour such as Color.Blue never equals a
		/// GetPixel result; comparing ARGB values avoids that.
		/// </summary>
		static void SameColour(Color expected, Color actual) => Assert.Equal(expected.ToArgb(), actual.ToArgb());

		[Fact]
		public void TaskBarFlashingIsDisabledInTheCurrentUsersRegistry() {
			const string keyName = @"Control Panel\Desktop";
			// The key is deleted first, without an error if it is absent, so the test starts with
			// no key: the Try call then reports false and the direct call throws.
			Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
			Assert.False(WindowsHelper.TryDisableTaskBarFlashingIfNeeded());
			var error = Assert.Throws<Exception>(() => WindowsHelper.DisableTaskBarFlashing());
			Assert.StartsWith("Can't disable taskbar flashing. Can't open key for writing", error.Message);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName)) {
				key.SetValue("ForegroundFlashCount", 7);
				key.SetValue("ForegroundLockTimeout", 200000);
			}
			// With the flash count at 7 and the lock timeout at 200000, the call reports true and
			// writes them as 1 and 0.
			Assert.True(WindowsHelper.TryDisableTaskBarFlashingIfNeeded());
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName)) {
				Assert.Equal(1, key.GetValue("ForegroundFlashCount"));
				Assert.Equal(0, key.GetValue("ForegroundLockTimeout"));
			}
			Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
		}

		[Fact]
		public void NodesCycleKeepTheirConfigPaintAndSendQueuedWrites() {
			using (var p = new RunningProgram("nodes")) {
				var low = new LowNode(p.MainForm) { Index = 0, ShowStatus = true };
				low.OutputConnector.Status = ConnectorStatus.Undefined;
				// The pixel at (44, 50) shows the output status: light gray while Undefined, blue
				// once a cycle has set it Low.
				SameColour(Color.LightGray, Paint(low).GetPixel(44, 50));
				Assert.True(low.ProcessCycle());
				Assert.Equal(ConnectorStatus.Low, low.OutputConnector.Status);
				Assert.Equal(ConnectorStatus.Low, low.OutputConnector.InternalStatus);
				SameColour(Color.Blue, Paint(low).GetPixel(44, 50));

				var node = new TwoInputNode(p.MainForm) { Index = 1, Text = "and", Comment = "checks", Location = new Point(120, 40), FillColor = Color.FromArgb(10, 20, 30) };
				node.InputConnectors[1].LinkedConnector = low.OutputConnector;
				node.InputConnectors[0].Invert = true;
				// The test node type is not one of the known designer types, so its config type is
				// None. The LinkedLocigNode of each input is the linked node's Index: -1 for the
				// unlinked input, 0 for the one linked to the Low node.
				LogicNodeConfig config = node.ToConfig();
				Assert.Equal(LogicNodeType.None, config.Type);
				Assert.Equal(LogicNodeType.Low, low.ToConfig().Type);
				Assert.Equal(new[] { -1, 0 }, new[] { config.InputConnectors[0].LinkedLocigNode, config.InputConnectors[1].LinkedLocigNode });

				var copy = new TwoInputNode(p.MainForm);
				copy.FromConfig(config);
				Assert.Equal(new object[] { "and", "checks", new Point(120, 40), Color.FromArgb(10, 20, 30).ToArgb(), true, false }, new object[] { copy.Text, copy.Comment, copy.Location, copy.FillColor.ToArgb(), copy.InputConnectors[0].Invert, copy.InputConnectors[1].Invert });

				// A linked input shows its status, the processing index its number, the title its text.
				node.ShowStatus = true;
				node.InputConnectors[1].Status = ConnectorStatus.High;
				// The pixel at (15, 65) lies on the second input at (0, 60), shown yellow for
				// High.
				SameColour(Color.Yellow, Paint(node).GetPixel(15, 65));
				Bitmap plain = Paint(node);
				node.SetProcessingIndex(3);
				node.ShowProcessingIndex = true;
				node.Title = "AND";
				Bitmap marked = Paint(node);
				// Two areas must change once the processing index and the title are set: where the
				// number is drawn (40, 85) and where the title is drawn (10, 15).
				Assert.Contains(true, Differences(plain, marked, new Rectangle(40, 85, 15, 10)));
				Assert.Contains(true, Differences(plain, marked, new Rectangle(10, 15, 40, 15)));

				p.Raise("Open");
				TwoInputNode.Queue("HostName", "queued:23");
				TwoInputNode.Queue("Clear", null);
				// The queued HostName goes into the terminal options, and the queued Clear empties
				// the history.
				LogicNode.ProcessStoredSetValues(p.MainForm);
				Assert.Equal("queued:23", ((TelnetOptionsData)p.MainForm.Options).TerminalOptions.HostName);
				Assert.Equal(string.Empty, p.Read("History"));
				// The stored get values are static, so they outlive this program instance.
				LogicNode.ResetStoredGetValues();
			}
		}

		/// <summary>
		/// One flag per pixel, in column order at index x * Height + y; a 15 by 10 area gives 150
		/// flags, and any true one means the two paintings differ there.
		/// </summary>
		static bool[] Differences(Bitmap a, Bitmap b, Rectangle area) {
			var differences = new bool[area.Width * area.Height];
			for (int x = 0; x < area.Width; x++)
				for (int y = 0; y < area.Height; y++)
					differences[x * area.Height + y] = a.GetPixel(area.X + x, area.Y + y) != b.GetPixel(area.X + x, area.Y + y);
			return differences;
		}

		[Fact]
		public void NodeRules() {
			var node = new TwoInputNode(null);
			// Without a title or text, ToString starts with the short type name; once both are
			// set, they take its place.
			Assert.Equal("TwoInput", node.TypeNameShort);
			node.Comment = "note";
			Assert.Equal("TwoInput note", node.ToString());
			node.Title = "AND";
			node.Text = "x";
			Assert.Equal("AND x note", node.ToString());

			node.ProcessingTime = 5;
			// ProcessingTimeMax keeps the highest time seen (5 after 5 and then 2), until Reset
			// zeroes both values.
			node.ProcessingTime = 2;
			Assert.Equal(5, node.ProcessingTimeMax);
			node.Reset();
			Assert.Equal(0, node.ProcessingTimeMax);
			Assert.Equal(0, node.ProcessingTime);

			LogicNodeConfig config = node.ToConfig();
			config.InputConnectors.Add(new ConnectorConfig());
			// A config with one input more than the node has fails. The two-input node reads past
			// its array; the Low node, which has no inputs, throws a null reference.
			Assert.Throws<IndexOutOfRangeException>(() => new TwoInputNode(null).FromConfig(config));
			config = new LowNode(null).ToConfig();
			config.InputConnectors.Add(new ConnectorConfig());
			Assert.Throws<NullReferenceException>(() => new LowNode(null).FromConfig(config));

			var defaults = new LogicDesignerConfig();
			Assert.Equal(new object[] { 20, true, true, 1000, 8.0F, true, 100 }, new object[] { defaults.GridSize, defaults.DrawGrid, defaults.SnapToGrid, defaults.Interval, defaults.FontSize, defaults.HaltOnError, defaults.CommentsWidth });
			Assert.Empty(defaults.LogicNodeConfigs);
			// The DefaultValue attribute of CommentsForeColorHelper holds DimGray's RGB, and a new
			// config starts with that same colour.
			var dimGray = (ColorHelper)((DefaultValueAttribute)typeof(LogicDesignerConfig).GetProperty("CommentsForeColorHelper").GetCustomAttribute(typeof(DefaultValueAttribute))).Value;
			Assert.Equal(new[] { Color.DimGray.R, Color.DimGray.G, Color.DimGray.B }, new[] { dimGray.R, dimGray.G, dimGray.B });
			Assert.Equal(new[] { dimGray.R, dimGray.G, dimGray.B }, new[] { defaults.CommentsForeColorHelper.R, defaults.CommentsForeColorHelper.G, defaults.CommentsForeColorHelper.B });
		}

		[Fact]
		public void DesignerConfigWithNodesIsSerialized() {
			var designer = new LogicDesignerConfig();
			designer.LogicNodeConfigs.Add(new LowNode(null).ToConfig());
			var serializer = new DataContractSerializer(typeof(LogicDesignerConfig));
			var stream = new MemoryStream();
			serializer.WriteObject(stream, designer);
			stream.Position = 0;
			// A round trip through the DataContractSerializer keeps the node config's type.
			Assert.Equal(LogicNodeType.Low, ((LogicDesignerConfig)serializer.ReadObject(stream)).LogicNodeConfigs.Single().Type);
		}
	}
}
