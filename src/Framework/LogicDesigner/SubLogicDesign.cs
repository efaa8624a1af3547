/*
 * A WinForms control for a block in the logic designer, with the same connectors, repainting
 * setters, config round-trip and paint layout as LogicNode, but without processing-time tracking
 * or a type name. Its static StoredGetValues and StoredSetValues belong to this class, so they are
 * separate from LogicNode's maps and are cleared and flushed only through this class's own static
 * methods. Unlike LogicNode, OnPaint draws Comment on the icon and places Text on a center point.
 * ProcessCycle and CanProcess return true and Reset does nothing here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Visualization;

namespace LORREVEX.Framework.LogicDesigner
{
    public class SubLogicDesign : BaseNode
    {
        /// <summary>
        /// Static on SubLogicDesign: one map shared by all its instances and distinct from the
        /// LogicNode field of the same name.
        /// </summary>
        protected static Dictionary<string, bool> StoredGetValues = new Dictionary<string, bool>();
        /// <summary>
        /// Buffered writes sent by ProcessStoredSetValues; a null value becomes an event.
        /// </summary>
        protected static Dictionary<string, object> StoredSetValues = new Dictionary<string, object>();

        [Browsable(false)]
        public OutputConnector OutputConnector { get; protected set; }

        [Browsable(false)]
        public InputConnector[] InputConnectors { get; protected set; }

        [Browsable(false)]
        public Point MouseDownLocation { get; set; }

        /// <summary>
        /// ToConfig stores the Index of each linked input's parent node, so indexes must be set
        /// before saving.
        /// </summary>
        [Browsable(false)]
        public int Index { get; set; }

        private readonly MainForm mainForm;
        private Color borderColor;
        private string title;
        private string comment;
        private bool showStatus;
        private bool selected;
        private bool showProcessingIndex;
        /// <summary>
        /// Starts at -1, drawn as '-'; changed only through SetProcessingIndex, which does not
        /// repaint.
        /// </summary>
        private int processingIndex;
        [Description("Shows the processing sequence")]
        [Category("Logic node")]
        public int ProcessingIndex
        {
            get { return processingIndex; }
        }

        public void SetProcessingIndex(int value)
        {
            processingIndex = value;
        }

        private Color fillColor;
        /// <summary>
        /// Set by SetDebugIoControl and null until then.
        /// </summary>
        protected DigitalIoControl DebugDigitalIoControl;
        protected LogicDesignersOverview LogicDesignersOverview;
        private bool showInternalStatus;

        [Browsable(false)]
        public Color BorderColor
        {
            get { return borderColor; }
            // Repaints on every assignment, even when the color is unchanged.
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        [Description("Text that is displayed in the center of the icon"), Category("Logic node")]
        public new string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Same rule as Text: a Control-typed reference bypasses this setter and its Invalidate.
        /// </summary>
        public new Point Location
        {
            get { return base.Location; }
            set
            {
                base.Location = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                Invalidate();
            }
        }

        [Description("Text that is displayed in the upper part of the icon"), Category("Logic node")]
        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public bool ShowStatus
        {
            get { return showStatus; }
            set
            {
                showStatus = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public bool ShowInternalStatus
        {
            get { return showInternalStatus; }
            set
            {
                showInternalStatus = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                Invalidate();
            }
        }

        protected MainForm MainForm
        {
            get { return mainForm; }
        }

        [Browsable(false)]
        public bool ShowProcessingIndex
        {
            get { return showProcessingIndex; }
            set
            {
                showProcessingIndex = value;
                Invalidate();
            }
        }

        [Description("Background color of the icon"), Category("Logic node")]
        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                Invalidate();
            }
        }

        [Browsable(false)]
        public bool DesignModeEnabled { get; set; }

        /// <summary>
        /// Same format as LogicNode.ToConfig. Each input is saved as its Invert flag plus the Index
        /// of the linked parent node, or -1 when unlinked. The output is saved as its Invert flag,
        /// or as null when absent, and Type stays None.
        /// </summary>
        public virtual LogicNodeConfig ToConfig()
        {
            List<ConnectorConfig> configInputMembers = new List<ConnectorConfig>();
            if (InputConnectors != null)
            {
                foreach (InputConnector inputConnector in InputConnectors)
                {
                    configInputMembers.Add(inputConnector.LinkedConnector == null
                        ? new ConnectorConfig {Invert = inputConnector.Invert, LinkedLocigNode = -1}
                        : new ConnectorConfig
                        {
                            Invert = inputConnector.Invert,
                            LinkedLocigNode = inputConnector.LinkedConnector.ParentLogicNode.Index
                        });
                }
            }

            ConnectorConfig configConnectorOutput = null;
            if (OutputConnector != null)
            {
                configConnectorOutput = new ConnectorConfig {Invert = OutputConnector.Invert};
            }

            LogicNodeConfig config = new LogicNodeConfig
            {
                Type = LogicNodeType.None,
                Text = Text,
                Location = Location,
                Comment = Comment,
                InputConnectors = configInputMembers,
                OutputConnector = configConnectorOutput,
                FillColorHelper = new ColorHelper
                {
                    R = FillColor.R,
                    G = FillColor.G,
                    B = FillColor.B
                }
            };

            return config;
        }

        /// <summary>
        /// Expects config.InputConnectors to be non-null with at most as many entries as
        /// InputConnectors, matched by position, and an OutputConnector whenever the config carries
        /// one. Links and Type are not restored here.
        /// </summary>
        public virtual void FromConfig(LogicNodeConfig config)
        {
            Text = config.Text;
            Location = config.Location;
            Comment = config.Comment;
            if (config.FillColorHelper != null)
            {
                // The three-argument FromArgb makes the color opaque; a null helper keeps the
                // current fill.
                FillColor = Color.FromArgb(config.FillColorHelper.R, config.FillColorHelper.G,
                    config.FillColorHelper.B);
            }

            if (config.OutputConnector != null)
            {
                OutputConnector.Invert = config.OutputConnector.Invert;
            }

            for (int i = 0; i < config.InputConnectors.Count; i++)
            {
                ConnectorConfig connectorConfigMember = config.InputConnectors[i];
                InputConnectors[i].Invert = connectorConfigMember.Invert;
            }
        }

        [Browsable(false)]
        [Description("Symbol that is displayed in the center of the icon"), Category("Logic node")]
        protected virtual Image Symbol { get; set; } = null;

        /// <summary>
        /// The 60 by 100 size matches the paint layout, and processingIndex -1 shows '-' until set.
        /// No connectors are created here.
        /// </summary>
        public SubLogicDesign(MainForm mainForm)
        {
            FillColor = Color.White;
            processingIndex = -1;
            this.mainForm = mainForm;
            showStatus = false;
            showProcessingIndex = false;
            borderColor = Color.Black;
            Size = new Size(60, 100);
            Title = string.Empty;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);


            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Alpha 192 makes the fill partly transparent; the body is inset 5 px, giving 50 by 90
            // on a 60 by 100 client.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(192, FillColor)))
            {
                graphics.FillRectangle(brush, 5, 5, ClientSize.Width - 2 - 8, ClientSize.Height - 2 - 8);
            }

            using (Pen pen = new Pen(borderColor, 2))
            {
                graphics.DrawRectangle(pen, 5, 5, ClientSize.Width - 2 - 8, ClientSize.Height - 2 - 8);
            }

            if (!string.IsNullOrEmpty(title))
            {
                // Title, Text and Comment are centered on points at one quarter, one half and
                // three quarters of the height, which is 25, 50 and 75 on a 100 px client.
                graphics.DrawString(title, Font, Brushes.Black, ClientSize.Width / 2f, ClientSize.Height * 1f / 4f,
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
            }

            if (Symbol != null)
            {
                // A 16 by 16 symbol on 60 by 100 is drawn at (22,17), centered in the top half.
                graphics.DrawImage(Symbol, new Point((ClientSize.Width - Symbol.Width) / 2, (ClientSize.Height / 2 - Symbol.Height) / 2));
            }

            if (!string.IsNullOrEmpty(Text))
            {
                graphics.DrawString(Text, Font, Brushes.Black, ClientSize.Width / 2f, ClientSize.Height * 1f / 2f,
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
            }

            // The comment sits at three quarters height, below Text.
            if (!string.IsNullOrEmpty(comment))
            {
                graphics.DrawString(comment, Font, Brushes.Black, ClientSize.Width / 2f, ClientSize.Height * 3f / 4f,
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
            }

            // Status mode here adds only the connector dots; no time label is drawn.
            if (showStatus)
            {
                if (OutputConnector != null)
                {
                    // The output dot sits 10 px left of the connector, and input dots sit 11 px
                    // right, for linked inputs only.
                    Point locationOutput = new Point(OutputConnector.Location.X - 10, OutputConnector.Location.Y + 1);
                    using (SolidBrush brush = new SolidBrush(ConnectorStatusToColor(OutputConnector)))
                    {
                        graphics.FillEllipse(brush, locationOutput.X, locationOutput.Y, 8, 8);
                    }

                    graphics.DrawEllipse(Pens.Black, locationOutput.X, locationOutput.Y, 8, 8);
                }

                if (InputConnectors != null)
                {
                    foreach (InputConnector inputConnector in InputConnectors)
                    {
                        Point locationInput = new Point(inputConnector.Location.X + 11, inputConnector.Location.Y + 1);
                        if (inputConnector.LinkedConnector != null)
                        {
                            using (SolidBrush brush = new SolidBrush(ConnectorStatusToColor(inputConnector)))
                            {
                                graphics.FillEllipse(brush, locationInput.X, locationInput.Y, 8, 8);
                            }
                            graphics.DrawEllipse(Pens.Black, locationInput.X, locationInput.Y, 8, 8);
                        }
                    }
                }
            }

            if (InputConnectors != null)
            {
                foreach (InputConnector inputConnector in InputConnectors)
                {
                    if (!string.IsNullOrEmpty(inputConnector.Title))
                    {
                        // Input titles are drawn whether or not status is shown.
                        graphics.DrawString(inputConnector.Title, Font, Brushes.Black, inputConnector.Location.X + 9,
                            inputConnector.Location.Y + 10,
                            new StringFormat
                                {Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near});
                    }
                }
            }

            // The index appears only when both conditions hold, anchored 4 px from the
            // bottom-right corner.
            if (showProcessingIndex && CanProcess())
            {
                graphics.DrawString(processingIndex >= 0 ? processingIndex.ToString() : "-", Font, Brushes.DarkGray,
                    ClientSize.Width - 4, ClientSize.Height - 4,
                    new StringFormat
                        {Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far});
            }

            if (Selected)
            {
                // The dotted selection outline follows the control edge, outside the body.
                using (Pen pen = new Pen(Color.Gray, 1) {DashStyle = DashStyle.Dot})
                {
                    graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                }
            }
        }

        private Color ConnectorStatusToColor(Connector connector)
        {
            // Low draws blue, High yellow and anything else light gray; ShowInternalStatus chooses
            // which status is read.
            switch (showInternalStatus ? connector.InternalStatus : connector.Status)
            {
                case ConnectorStatus.Low:
                    return Color.Blue;
                case ConnectorStatus.High:
                    return Color.Yellow;
                default:
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// Returns true without touching any connector.
        /// </summary>
        public virtual bool ProcessCycle()
        {
            return true;
        }

        public virtual bool CanProcess()
        {
            return true;
        }

        public void SetFont(Font value)
        {
            Font = value;
        }

        /// <summary>
        /// Stores the debug targets for subclasses; nothing in this class reads them.
        /// </summary>
        public void SetDebugIoControl(LogicDesignersOverview designersOverview, DigitalIoControl ioControl)
        {
            DebugDigitalIoControl = ioControl;
            LogicDesignersOverview = designersOverview;
        }

        /// <summary>
        /// Clears only this class's two maps; LogicNode's maps are left as they are.
        /// </summary>
        public static void ResetStoredGetValues()
        {
            StoredGetValues.Clear();
            StoredSetValues.Clear();
        }

        /// <summary>
        /// Sends every buffered write, through SetEvent for null values and through SetValue with
        /// the ToString text otherwise. The map is not cleared here.
        /// </summary>
        public static void ProcessStoredSetValues(MainForm mainForm)
        {
            foreach (KeyValuePair<string, object> item in StoredSetValues)
            {
                if (item.Value == null)
                {
                    mainForm.SetEvent(item.Key, false, "SetEvent");
                }
                else
                {
                    mainForm.SetValue(item.Key, item.Value.ToString(), false, "SetValue");
                }
            }
        }

        /// <summary>
        /// Empty, since this class keeps no timing state to clear.
        /// </summary>
        public virtual void Reset()
        {
        }
    }
}
