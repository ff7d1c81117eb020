using System.Windows.Forms;
using pelrevan;

namespace BriteFen
{
    /// <summary>The entry window of the DX/DY sub type; TouchPanel only creates, owns and hides it.</summary>
    public class DxDyEntry : Form
    {
        public DxDyEntry(SelsatiaDevice p_SelsatiaDevice)
        {
            Text = "DX/DY Entry";
        }
    }
}
