using System.Windows.Forms;

namespace Siteminder_communicator
{
    /// <summary>
    /// The window that opens when the program is started with no command and no console.
    /// </summary>
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }
    }
}
