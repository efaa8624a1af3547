/*
 * Holds the persisted settings for a logic designer: grid and layout of the design surface, how
 * the run loop behaves, what is drawn beside each node, and the list of per-node configurations.
 * Every property is a DataMember, so all of them travel with the DataContract form of the object.
 * The constructor assigns the starting values, and most of them repeat a DefaultValue attribute.
 */
using System.Collections.Generic;
using LORREVEX.Framework.Options;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Derives from OptionsBase. Its properties are plain auto-properties with no validation, so
    /// any value, including a negative size or interval, is stored as given.
    /// </summary>
    [Description("The configuration information for all LogicNodesContainers.")]
    [DataContract()]
    public class LogicDesignerConfig : OptionsBase
    {
        [Description("The size of the grids on the design surface.")]
        [DataMember()]
        [DefaultValue(20)]
        public int GridSize
        {
            get;
            set;
        }

        [Description("Whether to draw the grids.")]
        [DataMember()]
        [DefaultValue(true)]
        public bool DrawGrid
        {
            get;
            set;
        }

        [Description("The configuration of all LogicNodes in this LogicNodesContainer.")]
        [DataMember()]
        public List<LogicNodeConfig> LogicNodeConfigs
        {
            get;
            set;
        }

        /// <summary>
        /// Grid settings are independent flags, so nodes can snap to the grid while the grid lines
        /// are hidden.
        /// </summary>
        [Description("Whether the LogicNodes snap to the grids automatically.")]
        [DataMember()]
        [DefaultValue(true)]
        public bool SnapToGrid
        {
            get;
            set;
        }

        /// <summary>
        /// The string "0, 0" in the attribute is turned into an empty Size by Size's type
        /// converter. This matches the constructor's new Size(0, 0).
        /// </summary>
        [Description("The size of the layout.")]
        [DataMember()]
        [DefaultValue(typeof(Size), "0, 0")]
        public Size LayoutSize
        {
            get;
            set;
        }

        [Description("The name of this LogicDesigner.")]
        [DataMember()]
        public string Name
        {
            get;
            set;
        }

        [Description("Whether to automatically start run on load.")]
        [DataMember()]
        public bool AutoStart
        {
            get;
            set;
        }

        [Description("Whether to halt when error occurs.")]
        [DataMember()]
        [DefaultValue(true)]
        public bool HaltOnError
        {
            get;
            set;
        }

        /// <summary>
        /// A value of 1000 gives one loop per second, and a value of 250 gives four loops per
        /// second.
        /// </summary>
        [Description("The Interval in miliseconds of each loop.")]
        [DataMember()]
        [DefaultValue(1000)]
        public int Interval
        {
            get;
            set;
        }

        [Description("Whether to show the status of each LogicNode.")]
        [DataMember()]
        [DefaultValue(false)]
        public bool ShowStatus
        {
            get;
            set;
        }

        [Description("Whether to show the process index of each LogicNode.")]
        [DataMember()]
        [DefaultValue(false)]
        public bool ShowProcessingIndex
        {
            get;
            set;
        }
        [Description("The font size of the text in LogicDesigner.")]
        [DataMember()]
        public float FontSize
        {
            get;
            set;
        }

        [Description("Whether to show the status of LogicNode running inside the LogicNode.")]
        [DataMember()]
        [DefaultValue(true)]
        public bool ShowInternalStatus
        {
            get;
            set;
        }

        [Description("Whether to show the comments of each LogicNode.")]
        [DataMember()]
        [DefaultValue(true)]
        public bool ShowComments
        {
            get;
            set;
        }

        [Description("The width of comments.")]
        [DataMember()]
        [DefaultValue(100)]
        public int CommentsWidth
        {
            get;
            set;
        }

        /// <summary>
        /// The DefaultValue names the colour as the string "DimGray". The constructor instead
        /// copies DimGray's R, G and B values one by one into a new ColorHelper.
        /// </summary>
        [Description("The foreground color of comments.")]
        [DataMember()]
        [DefaultValue(typeof(ColorHelper), "DimGray")]
        public ColorHelper CommentsForeColorHelper
        {
            get;
            set;
        }

        /// <summary>
        /// A DefaultValue attribute does not assign anything, so these assignments are what
        /// actually give a new instance its values. When you change a default, change both places.
        /// Name and AutoStart have no assignment here and start as null and false.
        /// </summary>
        public LogicDesignerConfig()
        {
            this.GridSize = 20;
            this.DrawGrid = true;
            this.SnapToGrid = true;
            this.LayoutSize = new Size(0, 0);
            this.Interval = 1000;
            this.ShowStatus = false;
            this.ShowProcessingIndex = false;
            this.ShowComments = true;
            this.CommentsWidth = 100;
            this.CommentsForeColorHelper = new ColorHelper { R = Color.DimGray.R, B = Color.DimGray.B, G = Color.DimGray.G };
            // The list starts empty instead of null, so node configurations can be added right
            // away.
            this.LogicNodeConfigs = new List<LogicNodeConfig>();
            this.FontSize = 8.0F;
            this.HaltOnError = true;
            this.ShowInternalStatus = true;
        }
    }
}
