using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace PDAClient
{
	/// <summary>
	/// Summary description for frmQS.
	/// </summary>
	public class frmQS : System.Windows.Forms.Form
	{
		/// <summary>
		/// Empty form; nothing is built, so it shows no controls.
		/// </summary>
		public frmQS()
		{
		}
	}
}
