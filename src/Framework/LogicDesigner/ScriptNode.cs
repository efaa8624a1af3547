using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// A node whose output a script function sets from its inputs; the script engine writes such
    /// a function for it. An input reads true when it works with High, and the output shows
    /// High for true.
    /// </summary>
    public class Script1Node : LogicNode
    {
        public Script1Node(MainForm mainForm) : this(mainForm, 1)
        {
        }

        protected Script1Node(MainForm mainForm, int inputs) : base(mainForm)
        {
            Title = TypeNameShort;
            InputConnectors = new InputConnector[inputs];
            for (int i = 0; i < inputs; i++)
            {
                InputConnectors[i] = new InputConnector { Location = new Point(0, 30 + i * 15), ParentLogicNode = this };
            }
            OutputConnector = new OutputConnector { Location = new Point(50, 45), ParentLogicNode = this };
            Controls.AddRange(InputConnectors);
            Controls.Add(OutputConnector);
        }

        protected bool Input(int index)
        {
            return InputConnectors[index].InternalStatus == ConnectorStatus.High;
        }

        public bool Input1 => Input(0);

        public bool Output
        {
            get { return OutputConnector.InternalStatus == ConnectorStatus.High; }
            set { OutputConnector.InternalStatus = OutputConnector.Status = value ? ConnectorStatus.High : ConnectorStatus.Low; }
        }
    }

    public class Script2Node : Script1Node
    {
        public Script2Node(MainForm mainForm) : this(mainForm, 2)
        {
        }

        protected Script2Node(MainForm mainForm, int inputs) : base(mainForm, inputs)
        {
        }

        public bool Input2 => Input(1);
    }

    public class Script4Node : Script2Node
    {
        public Script4Node(MainForm mainForm) : base(mainForm, 4)
        {
        }

        public bool Input3 => Input(2);
        public bool Input4 => Input(3);
    }
}
