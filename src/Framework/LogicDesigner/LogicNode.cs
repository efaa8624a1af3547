/*
 * A base class for one block in a logic diagram, drawn as a WinForms control. It holds an optional
 * output connector, an array of input connectors, appearance properties whose setters repaint, and
 * timing figures for the last processing pass. ToConfig and FromConfig turn the common state into
 * a LogicNodeConfig and back, with Index standing in for links between nodes. OnPaint reads the
 * same fields the setters change, so each Invalidate in a setter shows up on the next paint. Two
 * static dictionaries, shared by every instance, buffer values between ResetStoredGetValues and
 * ProcessStoredSetValues.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Visualization;

namespace LORREVEX.Framework.LogicDesigner
{
    public class LogicNode : BaseNode
    {
        /// <summary>
        /// Static, so one map is shared by every LogicNode and every subclass instance; it is
        /// emptied only by ResetStoredGetValues.
        /// </summary>
        protected static Dictionary<string, bool> StoredGetValues = new Dictionary<string, bool>();
        /// <summary>
        /// Buffered writes keyed by name, also shared by all instances; ProcessStoredSetValues
        /// sends a null value as an event and any other value as its ToString text.
        /// </summary>
        protected static Dictionary<string, object> StoredSetValues = new Dictionary<string, object>();

        /// <summary>
        /// Set once in the constructor from the runtime type, so a subclass reports its own class
        /// name rather than LogicNode.
        /// </summary>
        private readonly string typeName;
        private readonly string typeNameShort;

        [Browsable(false)]
        public string TypeName
        {
            get { return typeName; }
        }

        [Browsable(false)]
        public OutputConnector OutputConnector { get; protected set; }

        [Browsable(false)]
        public InputConnector[] InputConnectors { get; protected set; }

        [Browsable(false)]
        public Point MouseDownLocation { get; set; }

        /// <summary>
        /// Saved configs refer to nodes by this number: ToConfig writes the Index of each linked
        /// input's parent node, so indexes must be assigned before saving.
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
        /// Starts at -1, which OnPaint draws as '-'.
        /// </summary>
        private int processingIndex;
        [Description("Shows the processing sequence")]
        [Category("Logic node")]
        public int ProcessingIndex
        {
            get { return processingIndex; }
        }

        /// <summary>
        /// Does not call Invalidate, so the new index appears only at the next repaint triggered by
        /// something else.
        /// </summary>
        public void SetProcessingIndex(int value)
        {
            processingIndex = value;
        }

        private Color fillColor;
        /// <summary>
        /// Both debug references stay null until SetDebugIoControl is called.
        /// </summary>
        protected DigitalIoControl DebugDigitalIoControl;
        protected LogicDesignersOverview LogicDesignersOverview;
        private bool showInternalStatus;
        private long processingTime;
        /// <summary>
        /// Largest ProcessingTime seen since the last Reset; the status label uses it to choose
        /// between '-' and a time.
        /// </summary>
        private long processingTimeMax;

        [Browsable(false)]
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                // Repaints only when the color really changes, unlike the other appearance
                // setters, which repaint on every assignment.
                if (borderColor != value)
                {
                    borderColor = value;
                    Invalidate();
                }
            }
        }

        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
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
        /// Hides Control.Location with new, so the extra Invalidate runs only when set through a
        /// LogicNode-typed reference.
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

        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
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

                [Browsable(false)]
        public long ProcessingTime
        {
            get { return processingTime; }
            set
            {
                // Equals compares the two long values; the maximum update and repaint happen only
                // on a change. Example: setting 3, then 7, then 2 leaves ProcessingTime 2 and
                // ProcessingTimeMax 7.
                if (!Equals(processingTime, value))
                {
                    processingTime = value;
                    if (processingTime > processingTimeMax)
                    {
                        processingTimeMax = processingTime;
                    }
                    Invalidate();
                }
            }
        }

        [Browsable(false)]
        public long ProcessingTimeMax
        {
            get { return processingTimeMax; }
        }

        [Browsable(false)]
        public virtual string TypeNameShort
        {
            get { return typeNameShort; }
        }

        /// <summary>
        /// Collects the state common to all node kinds, with Type left as None for subclasses to
        /// overwrite after calling the base. Each input is saved as its Invert flag plus the Index
        /// of the node its link comes from, or -1 when unlinked. The output is saved as its Invert
        /// flag only, or as null when the node has no output.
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
        /// Restores what ToConfig wrote, except links and Type. Preconditions:
        /// config.InputConnectors is not null and has no more entries than this node's
        /// InputConnectors, matched by position, and OutputConnector exists whenever the config
        /// carries one.
        /// </summary>
        public virtual void FromConfig(LogicNodeConfig config)
        {
            Text = config.Text;
            Location = config.Location;
            Comment = config.Comment;
            // A null FillColorHelper keeps the current fill color.
            if (config.FillColorHelper != null)
            {
                // The three-argument FromArgb gives alpha 255.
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
        /// The 60 by 100 size matches the layout OnPaint assumes, and no connectors are created
        /// here. FillColor and Title go through their repainting setters, while the other fields
        /// are set directly.
        /// </summary>
        public LogicNode(MainForm mainForm)
        {
            FillColor = Color.White;
            processingIndex = -1;
            this.mainForm = mainForm;
            showStatus = false;
            showProcessingIndex = false;
            borderColor = Color.Black;
            Size = new Size(60, 100);
            Title = string.Empty;
            typeName = GetType().Name;
            // Strips a trailing "Node": LowNode gives Low, and a name without that suffix is kept
            // whole.
            typeNameShort = typeName.EndsWith("Node") ? typeName.Substring(0, typeName.Length - 4) : typeName;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Body rectangle inset 5 px from the top-left; a 60 by 100 client area gives
            // (5,5,50,90), leaving a band for the selection outline.
            Rectangle rect = new Rectangle(5, 5, ClientSize.Width - 2 - 8, ClientSize.Height - 2 - 8);
            // Alpha 192 draws the fill partly transparent over what lies behind it.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(192, FillColor)))
            {
                graphics.FillRectangle(brush, rect);
            }

            using (Pen pen = new Pen(borderColor, 2))
            {
                graphics.DrawRectangle(pen, rect);
            }

            if (!string.IsNullOrEmpty(title))
            {
                // The title is centered on a point a quarter of the way down, which is (30,25) on
                // a 60 by 100 client.
                graphics.DrawString(title, Font, Brushes.Black, ClientSize.Width / 2f, ClientSize.Height * 1f / 4f,
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
            }


            if (Symbol != null)
            {
                // Centers the symbol horizontally and within the top half vertically: a 16 by 16
                // image on 60 by 100 lands at (22,17).
                graphics.DrawImage(Symbol, new Point((ClientSize.Width - Symbol.Width) / 2, (ClientSize.Height / 2 - Symbol.Height) / 2));
            }

            if (!string.IsNullOrEmpty(Text))
            {
                // Text wraps inside the lower half of the body, starting 4 px below the middle; on
                // 60 by 100 the box is (5,54,50,45).
                graphics.DrawString(Text, Font, Brushes.Black,
                    new RectangleF(rect.Left, ClientSize.Height / 2f+4, rect.Width, rect.Height / 2f),
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
            }

            if (showStatus)
            {
                // Shows '-' until a time of at least 1 ms has been recorded since Reset; after
                // that the latest time is shown in the top-right corner, even when it is 0.
                graphics.DrawString(processingTimeMax < 1 ? "-" : (processingTime + " ms"), Font, Brushes.DimGray,
                    ClientSize.Width - 5, 5,
                    new StringFormat
                        {Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near});

                if (OutputConnector != null)
                {
                    // The output dot is 8 by 8, placed 10 px left of the output connector's
                    // location.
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
                        // Input dots sit 11 px right of each connector and are drawn only for
                        // inputs that have a LinkedConnector.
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
                        // Input titles are drawn for every input, whether or not showStatus is
                        // set.
                        graphics.DrawString(inputConnector.Title, Font, Brushes.Black, inputConnector.Location.X + 9,
                            inputConnector.Location.Y + 10,
                            new StringFormat
                                {Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near});
                    }
                }
            }

            // A subclass whose CanProcess returns false gets no index label, even when
            // ShowProcessingIndex is on.
            if (CanProcess())
            {
                if (showProcessingIndex)
                {
                    graphics.DrawString(processingIndex >= 0 ? processingIndex.ToString() : "-", Font, Brushes.DarkGray,
                        ClientSize.Width - 5, ClientSize.Height - 5,
                        new StringFormat
                            {Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far});
                }
            }

            if (Selected)
            {
                // The dotted outline runs along the control edge, outside the body rectangle.
                using (Pen pen = new Pen(Color.Gray, 1) {DashStyle = DashStyle.Dot})
                {
                    graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                }
            }
        }

        private Color ConnectorStatusToColor(Connector connector)
        {
            // ShowInternalStatus chooses InternalStatus over Status; any value other than Low or
            // High is drawn light gray.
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
        /// The base version changes nothing and returns true.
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
        /// Stores both references for subclasses; nothing in this class reads them.
        /// </summary>
        public void SetDebugIoControl(LogicDesignersOverview designersOverview, DigitalIoControl ioControl)
        {
            DebugDigitalIoControl = ioControl;
            LogicDesignersOverview = designersOverview;
        }

        /// <summary>
        /// Clears both shared maps, not only the get values, dropping every node's buffered entries
        /// at once.
        /// </summary>
        public static void ResetStoredGetValues()
        {
            StoredGetValues.Clear();
            StoredSetValues.Clear();
        }

        /// <summary>
        /// Sends every buffered write to mainForm in dictionary order. The map is not cleared here,
        /// so a second call without ResetStoredGetValues in between sends the same writes again.
        /// </summary>
        public static void ProcessStoredSetValues(MainForm mainForm)
        {
            foreach (KeyValuePair<string, object> item in StoredSetValues)
            {
                // A null value goes through SetEvent; any other value goes through SetValue as its
                // ToString text.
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
        /// Clears the maximum so the status label returns to '-'. The ProcessingTime setter
        /// repaints only if the time was not already 0.
        /// </summary>
        public virtual void Reset()
        {
            processingTimeMax = 0;
            ProcessingTime = 0;
        }

        /// <summary>
        /// Builds a label from Title, or from the short type name when Title is empty, followed by
        /// the trimmed Text and Comment; a LowNode with Text "A" and no comment gives "Low A".
        /// </summary>
        public override string ToString()
        {
            string text = $"{Text} {Comment}".Trim();
            if (string.IsNullOrEmpty(Title))
            {
                return $"{typeNameShort} {text}";
            }

            return $"{Title} {text}";
        }
    }
}
