using System.Windows.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// The control a logic node draws itself on, double buffered against flicker.
    /// </summary>
    public class BaseNode : UserControl
    {
        public BaseNode()
        {
            DoubleBuffered = true;
        }
    }

    public enum LogicNodeType
    {
        None,
        Low
    }

    // The kinds of the settings that LogicNodeConfig holds for node types of the designer.

    public enum SetValueType
    {
        None
    }

    public enum EdgeMode
    {
        None
    }

    public enum FlipFlopType
    {
        None
    }

    /// <summary>
    /// The overview of a program's logic designers, which a node reports to while debugging.
    /// </summary>
    public class LogicDesignersOverview : UserControl
    {
    }
}
