using System.Drawing.Printing;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace PDAClient
{
    /// <summary>
    /// An empty form with no controls.
    /// </summary>
    public class frmConnection : System.Windows.Forms.Form
    {
        public frmConnection()
        {
        }
    }
}
