using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// The state of a connector; Undefined until a cycle has set it, which paints grey.
    /// </summary>
    public enum ConnectorStatus
    {
        Undefined,
        Low,
        High
    }

    /// <summary>
    /// A connection point of a logic node, drawn as a short line, with a ring where it is
    /// inverted. Status is what the node shows outside, InternalStatus what it works with.
    /// </summary>
    public class Connector : Control
    {
        private bool invert;

        public Connector()
        {
            Size = new Size(10, 10);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }

        public ConnectorStatus Status { get; set; }
        public ConnectorStatus InternalStatus { get; set; }
        public string Title { get; set; }
        public LogicNode ParentLogicNode { get; set; }

        public bool Invert
        {
            get { return invert; }
            set
            {
                invert = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(Pens.Black, 0, Height / 2, Width, Height / 2);
            if (invert)
            {
                e.Graphics.FillEllipse(Brushes.White, 1, 1, Width - 3, Height - 3);
                e.Graphics.DrawEllipse(Pens.Black, 1, 1, Width - 3, Height - 3);
            }
        }
    }

    public class InputConnector : Connector
    {
        /// <summary>
        /// The output this input reads, or null.
        /// </summary>
        public OutputConnector LinkedConnector { get; set; }
    }

    public class OutputConnector : Connector
    {
    }

    /// <summary>
    /// The saved state of a connector: its invert flag and, for an input, the Index of the node
    /// it is linked to, or -1.
    /// </summary>
    public class ConnectorConfig
    {
        public bool Invert { get; set; }
        public int LinkedLocigNode { get; set; }
    }
}
