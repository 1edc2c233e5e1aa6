// Stand-in for the maker's themed form (Sage.Common.Controls, not to be had): a plain Form.
using System.Windows.Forms;

namespace Sage.Common.Controls
{
    public class ThemedForm : Form
    {
    }
}
