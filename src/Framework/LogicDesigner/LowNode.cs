/*
 * A source node whose single output is held Low: every ProcessCycle writes Low to both statuses
 * and returns true, and ToConfig tags the saved type as Low. It has no inputs, so ToConfig saves
 * an empty input list.
 */
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    public class LowNode : LogicNode
    {
        public override LogicNodeConfig ToConfig()
        {
            LogicNodeConfig config = base.ToConfig();
            config.Type = LogicNodeType.Low;
            return config;
        }

        public override bool ProcessCycle()
        {
            // Both values are set so the dot is blue whichever status ShowInternalStatus selects.
            OutputConnector.InternalStatus = ConnectorStatus.Low;
            OutputConnector.Status = ConnectorStatus.Low;

            if (ShowStatus)
            {
                Invalidate();
            }

            return true;
        }

        public LowNode(MainForm mainForm) : base(mainForm)
        {
            Title = "Low";
            FillColor = Color.FromArgb(224, 224, 224);

            // Connector output
            OutputConnector = new OutputConnector {Location = new Point(50, 45), ParentLogicNode = this, Status = ConnectorStatus.Low};
            Controls.Add(OutputConnector);
        }
    }
}
