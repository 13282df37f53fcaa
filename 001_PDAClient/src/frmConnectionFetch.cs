/*
 * Collects a handheld user's login, site, department range and server settings, then logs in and
 * queues an inventory query through a shared PendingCommands object. The constructor fills the
 * text boxes from the saved User record. A Fetch button on either tab, or Enter on it, runs
 * btnFetch_Click, which first saves the user, then checks the departments, then the site, and
 * returns at the first failure. Only after all three pass does it build the query, fill pc's
 * environment and the static login command, and attempt the login. cancelLogin tells the caller
 * whether login succeeded once the form has closed, and the key handlers filter characters and
 * turn Enter into Tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Data.SqlServerCe;
using Symbol.StandardForms;
using TortaVio;
using System.Threading;
using System.Resources;
using OpenNETCF.Win32;

namespace PDAClient
{
	public class frmConnectionFetch : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnInvoke;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnCancel2;
		private System.Windows.Forms.TextBox txtPassword;
		public System.Windows.Forms.TextBox txtuser;
		private System.Windows.Forms.TextBox txtSiteNbr;
		private System.Windows.Forms.TextBox txtSerial;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TabPage tabFetch;
		private System.Windows.Forms.TabPage tabConnection;
		private System.Windows.Forms.TextBox txtEndDept;
		private System.Windows.Forms.TextBox txtStartDept;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TabControl tabMain;
		private System.Windows.Forms.ListBox cmbIP;
		private System.Windows.Forms.TextBox txtIP;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button btnFetch;
		private System.Windows.Forms.Button btnFetch2;
		private System.Windows.Forms.Button btnTest;
		/// <summary>
		/// The caller's command object, used to log in and to queue the query.
		/// </summary>
		private PendingCommands pc;
		/// <summary>
		/// Text of the department boxes as typed; dsDept and deDept hold the parsed values, later
		/// formatted into the query.
		/// </summary>
		public string sDept = "";
		public string eDept = "";
		public double dsDept = 0;
		public double deDept = 0;
		public User person = null;
		/// <summary>
		/// Starts true and becomes false only when the login call in btnFetch_Click succeeds;
		/// Cancel sets it back to true.
		/// </summary>
		public bool cancelLogin = true;
		private Label S;
		private bool frmPickSiteflag = true;
		private frmPickSite afrmPickSite = null;

		public frmConnectionFetch(ref PendingCommands ppc)
		{
			try
			{
				InitializeComponent();

				// send focus to the starting department
				txtStartDept.Focus();

				//Setup the person object that will hold the login info
				person = new User();
				// The saved record must be loaded before the getters below read from it.
				person.getUserFromTable();

				//Setup the Login Screen
				txtuser.Text = person.getUserId();
				txtPassword.Text = person.getUserPassword();
				txtSerial.Text = person.getSerialNo();
				txtSiteNbr.Text = person.getSiteNo();
				txtIP.Text = person.getIP();
				txtPort.Text = person.getPort();

				pc = ppc;
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.frmConnectionFetch");
			}
		}


		protected override void Dispose( bool disposing )
		{
			// Closes the User opened in the constructor before the base form is disposed.
			person.Close();
			person = null;
			Cursor.Current = Cursors.Default;
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmConnectionFetch));
			this.btnInvoke = new System.Windows.Forms.Button();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtuser = new System.Windows.Forms.TextBox();
			this.txtEndDept = new System.Windows.Forms.TextBox();
			this.txtStartDept = new System.Windows.Forms.TextBox();
			this.txtSerial = new System.Windows.Forms.TextBox();
			this.txtSiteNbr = new System.Windows.Forms.TextBox();
			this.btnFetch = new System.Windows.Forms.Button();
			this.btnFetch2 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnCancel2 = new System.Windows.Forms.Button();
			this.btnTest = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.tabMain = new System.Windows.Forms.TabControl();
			this.tabFetch = new System.Windows.Forms.TabPage();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tabConnection = new System.Windows.Forms.TabPage();
			this.txtIP = new System.Windows.Forms.TextBox();
			this.S = new System.Windows.Forms.Label();
			this.cmbIP = new System.Windows.Forms.ListBox();
			this.txtPassword.Location = new System.Drawing.Point(96, 96);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(120, 22);
			this.txtPassword.Text = "";
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
			// 
			// txtuser
			// 
			this.txtuser.Location = new System.Drawing.Point(96, 72);
			this.txtuser.Size = new System.Drawing.Size(120, 22);
			this.txtuser.Text = "";
			this.txtuser.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtuser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
			// 
			// txtEndDept
			// 
			this.txtEndDept.Location = new System.Drawing.Point(96, 32);
			this.txtEndDept.Size = new System.Drawing.Size(120, 22);
			this.txtEndDept.Text = "99.99";
			this.txtEndDept.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtEndDept.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtEndDept_KeyPress);
			// 
			// txtStartDept
			// 
			this.txtStartDept.Location = new System.Drawing.Point(96, 8);
			this.txtStartDept.Size = new System.Drawing.Size(120, 22);
			this.txtStartDept.Text = "2.00";
			this.txtStartDept.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtStartDept.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtStartDept_KeyPress);
			// 
			// txtSerial
			// 
			this.txtSerial.Location = new System.Drawing.Point(96, 160);
			this.txtSerial.Size = new System.Drawing.Size(120, 22);
			this.txtSerial.Text = "";
			this.txtSerial.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtSerial.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSerial_KeyPress);
			// 
			// txtSiteNbr
			// 
			this.txtSiteNbr.Location = new System.Drawing.Point(96, 136);
			this.txtSiteNbr.Size = new System.Drawing.Size(120, 22);
			this.txtSiteNbr.Text = "1";
			this.txtSiteNbr.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtSiteNbr.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSiteNbr_KeyPress);
			// 
			// btnFetch
			// 
			this.btnFetch.Location = new System.Drawing.Point(96, 192);
			this.btnFetch.Size = new System.Drawing.Size(56, 24);
			this.btnFetch.Text = "Fetch";
			this.btnFetch.Click += new System.EventHandler(this.btnFetch_Click);
			this.btnFetch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnFetch_KeyDown);
			// 
			// btnFetch2
			// 
			this.btnFetch2.Location = new System.Drawing.Point(96, 192);
			this.btnFetch2.Size = new System.Drawing.Size(56, 24);
			this.btnFetch2.Text = "Fetch";
			this.btnFetch2.Click += new System.EventHandler(this.btnFetch_Click);
			this.btnFetch2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnFetch_KeyDown);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Maroon;
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Location = new System.Drawing.Point(8, 128);
			this.panel1.Size = new System.Drawing.Size(208, 2);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.Maroon;
			this.panel2.Location = new System.Drawing.Point(100, 200);
			this.panel2.Size = new System.Drawing.Size(208, 2);
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(144, 144);
			this.txtPort.Size = new System.Drawing.Size(64, 22);
			this.txtPort.Text = "7727";
			this.txtPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(104, 144);
			this.label6.Size = new System.Drawing.Size(32, 20);
			this.label6.Text = "Port";
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.Maroon;
			this.panel4.Controls.Add(this.panel5);
			this.panel4.Location = new System.Drawing.Point(8, 64);
			this.panel4.Size = new System.Drawing.Size(208, 2);
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.Maroon;
			this.panel5.Location = new System.Drawing.Point(100, 10);
			this.panel5.Size = new System.Drawing.Size(216, 10);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(160, 192);
			this.btnCancel.Size = new System.Drawing.Size(56, 24);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnCancel2
			// 
			this.btnCancel2.Location = new System.Drawing.Point(160, 192);
			this.btnCancel2.Size = new System.Drawing.Size(56, 24);
			this.btnCancel2.Text = "Cancel";
			this.btnCancel2.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnTest
			// 
			this.btnTest.Location = new System.Drawing.Point(30, 192);
			this.btnTest.Size = new System.Drawing.Size(56, 24);
			this.btnTest.Text = "Test";
			this.btnTest.Visible = false;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 160);
			this.label4.Size = new System.Drawing.Size(72, 20);
			this.label4.Text = "Serial #";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 72);
			this.label3.Size = new System.Drawing.Size(72, 20);
			this.label3.Text = "User Name";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 96);
			this.label7.Size = new System.Drawing.Size(72, 20);
			this.label7.Text = "Password";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 136);
			this.label8.Size = new System.Drawing.Size(72, 20);
			this.label8.Text = "Site #";
			// 
			// tabMain
			// 
			this.tabMain.Controls.Add(this.tabFetch);
			this.tabMain.Controls.Add(this.tabConnection);
			this.tabMain.Location = new System.Drawing.Point(8, 8);
			this.tabMain.SelectedIndex = 0;
			this.tabMain.Size = new System.Drawing.Size(232, 256);
			// 
			// tabFetch
			// 
			this.tabFetch.Controls.Add(this.txtStartDept);
			this.tabFetch.Controls.Add(this.txtEndDept);
			this.tabFetch.Controls.Add(this.txtuser);
			this.tabFetch.Controls.Add(this.txtPassword);
			this.tabFetch.Controls.Add(this.label2);
			this.tabFetch.Controls.Add(this.label1);
			this.tabFetch.Controls.Add(this.txtSiteNbr);
			this.tabFetch.Controls.Add(this.txtSerial);
			this.tabFetch.Controls.Add(this.label4);
			this.tabFetch.Controls.Add(this.label3);
			this.tabFetch.Controls.Add(this.label7);
			this.tabFetch.Controls.Add(this.label8);
			this.tabFetch.Controls.Add(this.panel1);
			this.tabFetch.Controls.Add(this.panel4);
			this.tabFetch.Controls.Add(this.btnFetch);
			this.tabFetch.Controls.Add(this.btnCancel);
			this.tabFetch.Location = new System.Drawing.Point(4, 22);
			this.tabFetch.Size = new System.Drawing.Size(224, 230);
			this.tabFetch.Text = "Fetch";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Size = new System.Drawing.Size(88, 20);
			this.label2.Text = "Ending Dept";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(88, 20);
			this.label1.Text = "Starting Dept";
			// 
			// tabConnection
			// 
			this.tabConnection.Controls.Add(this.txtIP);
			this.tabConnection.Controls.Add(this.S);
			this.tabConnection.Controls.Add(this.cmbIP);
			this.tabConnection.Controls.Add(this.txtPort);
			this.tabConnection.Controls.Add(this.label6);
			this.tabConnection.Controls.Add(this.btnFetch2);
			this.tabConnection.Controls.Add(this.btnTest);
			this.tabConnection.Controls.Add(this.btnCancel2);
			this.tabConnection.Location = new System.Drawing.Point(4, 22);
			this.tabConnection.Size = new System.Drawing.Size(224, 230);
			this.tabConnection.Text = "Connection";
			// 
			// txtIP
			// 
			this.txtIP.AcceptsReturn = true;
			this.txtIP.AcceptsTab = true;
			this.txtIP.Location = new System.Drawing.Point(32, 32);
			this.txtIP.MaxLength = 50;
			this.txtIP.Size = new System.Drawing.Size(176, 22);
			this.txtIP.Text = "";
			this.txtIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
			this.txtIP.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
			this.txtIP.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
			// 
			// S
			// 
			this.S.Location = new System.Drawing.Point(8, 8);
			this.S.Text = "Server";
			// 
			// cmbIP
			// 
			this.cmbIP.Items.Add("ppt.server.example");
			this.cmbIP.Items.Add("PPP_PEER");
			this.cmbIP.Location = new System.Drawing.Point(32, 56);
			this.cmbIP.Size = new System.Drawing.Size(176, 86);
			this.cmbIP.SelectedValueChanged += new System.EventHandler(this.cmbIP_SelectedValueChanged);
			// 
			// frmConnectionFetch
			// 
			this.ClientSize = new System.Drawing.Size(250, 271);
			this.Controls.Add(this.tabMain);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Reference Inventory";
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		}
		#endregion


		#region save user functions
		/// <summary>
		/// Only an empty string fails; whitespace passes. On failure it switches tabMain to index
		/// (0 Fetch, 1 Connection) so the focused box is visible.
		/// </summary>
		bool saveThisUser_Validate(ref TextBox tb, int index)
		{
			if (tb.Text != "")
			{
				return true;
			}
			else
			{
				MessageBox.Show("Not all required fields have been filled in", "IXTALIA");
				tb.Focus();
				tabMain.SelectedIndex = index;
				return false;
			}
		}

		/// <summary>
		/// Checks fields in screen order and stops at the first empty one, so the user is sent to
		/// one field at a time. The values are copied to person and saved only if all six are
		/// filled; any exception also yields false.
		/// </summary>
		bool saveThisUser()
		{
			try
			{
				if (false == saveThisUser_Validate(ref this.txtuser, 0))
				{
					return false;
				}
				else if (false == saveThisUser_Validate(ref this.txtPassword, 0))
				{
					return false;
				}
				else if (false == saveThisUser_Validate(ref this.txtSerial, 0))
				{
					return false;
				}
				else if (false == saveThisUser_Validate(ref this.txtSiteNbr, 0))
				{
					return false;
				}
				else if (false == saveThisUser_Validate(ref this.txtIP, 1))
				{
					return false;
				}
				else if (false == saveThisUser_Validate(ref this.txtPort, 1))
				{
					return false;
				}

				person.setUserId(this.txtuser.Text.ToString());
				person.setUserPassword(this.txtPassword.Text.ToString());
				person.setSerialNo(this.txtSerial.Text.ToString());
				person.setSiteNo(this.txtSiteNbr.Text.ToString());
				person.setIP(this.txtIP.Text.ToString());
				person.setPort(this.txtPort.Text.ToString());
				person.saveUser();
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.saveThisUser");
				return false;
			}
			return true;
		}
		#endregion


		#region fetch-number validation
		// if the user inputs a value outside the valid range for data file generation, show an error and return false
		private bool btnFetch_Click_CkDeptNumbers_InvalidRange()
		{
			MessageBox.Show("Departments must be\nin the range 2.00 to 99.99.", "IXTALIA HHS");
			return false;
		}

		private bool btnFetch_Click_CkDeptNumbers_InvalidDelimeter()
		{
			MessageBox.Show("Beginning department must be\nless than ending department.", "IXTALIA HHS");
			return false;
		}

		// return statement valid and set sDept and eDept accordingly and set range
		private bool btnFetch_Click_CkDeptNumbers()
		{
			sDept = this.txtStartDept.Text;
			eDept = this.txtEndDept.Text;

			// Text that does not parse as a number gets the same range message as an out-of-range
			// value.
			try
			{
				// convert start and end dept to doubles
				dsDept = Convert.ToDouble(sDept);
				deDept = Convert.ToDouble(eDept);
			}
			catch
			{
				return btnFetch_Click_CkDeptNumbers_InvalidRange();
			}

			// Only the start's lower bound and the end's upper bound are checked here; with the
			// start-not-greater-than-end check below, both values end up within 2 to 99.99. For
			// example, start 1.5 is rejected, and start 120 with end 150 fails on the end.
			if (
					(dsDept < 2) ||
					(deDept > 99.99)
				)
			{
				return btnFetch_Click_CkDeptNumbers_InvalidRange();
			}

			// Equal values pass, so a single department such as 5.00 to 5.00 is accepted.
			if (dsDept > deDept)
			{
				return btnFetch_Click_CkDeptNumbers_InvalidDelimeter();
			}

			// The strings are published to frmCentral exactly as typed, not as the formatted
			// doubles.
			frmCentral.eDept = eDept;
			frmCentral.sDept = sDept;

			return true;
		}

		private bool btnFetch_Click_CkSiteNumber()
		{
			try
			{
				string siteNbr1 = this.txtSiteNbr.Text;
				// Parses as a 16-bit integer; the 1 to 999 range is enforced below, so "0" or
				// "1000" shows the message.
				int siteNbr = Convert.ToInt16(siteNbr1);

				if (siteNbr < 1 || siteNbr > 999)
				{
					MessageBox.Show("Valid site range is between 1 and 999, please re-enter", "IXTALIA: Invalid site number");
					return false;
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.btnFetch.Click.ValidateSiteNumber");
			}

			// Publishes the site text for frmCentral once the range check has passed.
			frmCentral.sSite = this.txtSiteNbr.Text.ToString();
			// we now have a valid site number
			return true;
		}
		#endregion


		/// <summary>
		/// The save happens before the department and site checks, so the user record is stored
		/// even if those checks then fail.
		/// </summary>
		private void btnFetch_Click(object sender, System.EventArgs e)
		{
			try
			{
				// save this
				if (this.saveThisUser() == false)
				{
					return;
				}

				// if we couldn't get department numbers valid, return; user will correct
				if (this.btnFetch_Click_CkDeptNumbers() == false)
				{
					return;
				}

				// if the site number is not valid, return; user will correct
				if (this.btnFetch_Click_CkSiteNumber() == false)
				{
					return;
				}

				// create a busy hour glass
				Cursor.Current = Cursors.WaitCursor;

				InvFile invFile = new InvFile();

				// The id is set before setDBTable, which runs on this InvFile.
				invFile.id = this.txtSiteNbr.Text;
				invFile.setDBTable();

				// The "#0.00" format gives two decimals, so 2 becomes "2.00", 5.5 becomes "5.50"
				// and 99.99 stays "99.99".
				invFile.setINVQueryDept(String.Format("{0:#0.00}", dsDept), String.Format("{0:#0.00}", deDept));

				// setup pending commands object
				Assembly a = Assembly.GetExecutingAssembly();
				// save site number to pc
				pc.siteNumber = this.txtSiteNbr.Text;
				pc.tEnv.siteNumber = this.txtSiteNbr.Text;
				pc.tEnv.serverName = this.txtIP.Text;
				// A non-numeric port throws here; the catch below reports it and the form stays
				// open.
				pc.tEnv.pptPortNum = Convert.ToInt32(this.txtPort.Text);
				PendingCommands.rc.key = "LOGIN";
				PendingCommands.rc.command = "LOGIN|" + this.txtuser.Text + "|" + this.txtSiteNbr.Text + "|LOC_HOST|" + this.txtIP.Text + "|" + a.GetName().Version.ToString() + "|" + this.txtPassword.Text;
				// frmCentral keeps the same login string.
				frmCentral.loginRedirect = PendingCommands.rc.command;

				// log in, then queue the inventory query
				if ((cancelLogin = !pc.PendingCommandsExecute_LOGIN()) == false)
				{
					// Reached only when PendingCommandsExecute_LOGIN returned true; the assignment
					// above leaves cancelLogin false then and true otherwise.
					pc.AddCommandToQueue("QUERY", invFile.getINVQuery());
				}
				// Runs whether or not the login succeeded.
				invFile.setINVSiteNumber();

				// The form closes after any login attempt, so the caller must check cancelLogin.
				this.Close();
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.btnFetch.Click");
			}
		}

		private void btnFetch_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Enter runs the same handler as a tap, and other keys are left for the button.
				if (e.KeyCode == (Keys.Enter))
				{
					e.Handled = true;
					this.Invoke(new EventHandler(this.btnFetch_Click));
				}
				else
				{
					e.Handled = false;
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.btnFetch.KeyDown");
			}
		}

		private void CommandExecuteQuery_Invoke(object sender, System.EventArgs e)
		{
			// Invoke runs btnInvoke_Click on the form's own thread so that it can show a message
			// box.
			this.Invoke(new EventHandler(btnInvoke_Click));
		}

		private void btnInvoke_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Any result other than the exact string "Success" counts as a failure.
				if (pc.CheckResults("QUERY") != "Success")
				{
					MessageBox.Show("Unable to retrieve file");
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.frmConnectionFetch");
			}
		}

		private void txtSiteNbr_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				// Allows digits, Backspace (8), Delete (127) and Return (13); setting Handled to
				// true drops every other character.
				e.Handled = !(Char.IsDigit(e.KeyChar) ||
							   e.KeyChar == Convert.ToByte(Keys.Back) ||
							   e.KeyChar == (char)127 ||
							   e.KeyChar == Convert.ToByte(Keys.Return)
					);
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.txtSiteNbr.KeyPress");
			}
		}

		private void txtSerial_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				// Uses the same digit-only filter as txtSiteNbr_KeyPress.
				e.Handled = !(Char.IsDigit(e.KeyChar) ||
							   e.KeyChar == Convert.ToByte(Keys.Back) ||
							   e.KeyChar == (char)127 ||
							   e.KeyChar == Convert.ToByte(Keys.Return)
					);
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.txtSerial.KeyPress");
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Marks the login as not done so the caller can tell that Cancel was pressed.
			cancelLogin = true;
			this.Close();
		}

		private void txtStartDept_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				// Digits and '.' are accepted while the text is under 5 characters, or when a
				// selection exists that the key will replace. "99.99" fills the limit exactly, and
				// editing keys always pass. The number format is checked later by
				// btnFetch_Click_CkDeptNumbers.
				e.Handled = !(((Char.IsDigit(e.KeyChar) || e.KeyChar == '.') &&
					((this.txtStartDept.Text.Length < 5) || this.txtStartDept.SelectionLength > 0)) ||
							   e.KeyChar == Convert.ToByte(Keys.Back) ||
							   e.KeyChar == (char)127 ||
							   e.KeyChar == Convert.ToByte(Keys.Return)
					);
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.txtStartDept.KeyPress");
			}
		}

		private void txtIP_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				// IndexOf gives -1 for text that is not in the list, which clears the selection;
				// text that matches an entry highlights it.
				cmbIP.SelectedIndex = cmbIP.Items.IndexOf(this.txtIP.Text); //for IP
			}
			catch (System.Exception)
			{
				cmbIP.SelectedIndex = -1; // for IP -or COM port
			}
		}

		private void txtEndDept_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				// Same length and character rule as txtStartDept_KeyPress.
				e.Handled = !(((Char.IsDigit(e.KeyChar) || e.KeyChar == '.') &&
					(this.txtEndDept.Text.Length < 5 || this.txtEndDept.SelectionLength > 0)) ||
							   e.KeyChar == Convert.ToByte(Keys.Back) ||
							   e.KeyChar == (char)127 ||
							   e.KeyChar == Convert.ToByte(Keys.Return)
					);
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.txtEndDept.KeyPress");
			}
		}

		private void cmbIP_SelectedValueChanged(object sender, System.EventArgs e)
		{
			try
			{
				// When txtIP_TextChanged clears the selection, the index is -1, so this guard
				// keeps the typed text from being overwritten.
				if (this.cmbIP.SelectedIndex >= 0)
				{
					this.txtIP.Text = this.cmbIP.Text;
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.cmbIP.SelectedValueChanged");
			}
		}

		#region textbox keypress trapping
		private void TextBoxes_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == (Keys.Enter))
				{
					e.Handled = true;
					// Sends a Tab key to the device, so Enter moves focus to the next control.
					Core.SendKeyboardKey(Convert.ToByte('\t'));
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.TextBoxes.KeyDown");
			}
		}
		private void TextBoxes_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			try
			{
				// Swallows the Return character that follows the Enter handled in KeyDown.
				if (e.KeyChar == Convert.ToByte(Keys.Return))
				{
					e.Handled = true;
				}
			}
			catch (System.Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.TextBoxes.KeyPress");
			}
		}
		#endregion


		public void OnTimer()
		{
			// Waits 49 × 120 ms, about 5.9 seconds, while pumping messages so the UI stays
			// responsive.
			for (int i = 0; i < 49; i++)
			{
				Thread.Sleep(120);
				Application.DoEvents();
			}
			// Invoke makes the close run on the form's thread.
			this.Invoke(new EventHandler(OnTimerClose));
		}
		public void OnTimerClose(Object sender, EventArgs e)
		{
			afrmPickSite.Close();
		}

		private void txtSiteNbr_GotFocus(object sender, EventArgs e)
		{
		}

	}
}
