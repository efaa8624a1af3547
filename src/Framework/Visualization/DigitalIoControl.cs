using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// The display of digital inputs and outputs that a node reports to while debugging.
    /// </summary>
    public class DigitalIoControl : UserControl
    {
    }
}
