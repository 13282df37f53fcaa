/*
 * Login dialog that prefills user name, password, serial number, site number, host and port from
 * the stored User record, lets the operator edit them on two tabs, and on Login saves them back
 * and runs a LOGIN pending command. The PendingCommands object comes from frmCentral.pc, so the
 * site number, server name and port written here reach the rest of the client. Callers read
 * cancelLogin after the form closes. It stays true on Cancel or failure and becomes false only
 * when PendingCommandsExecute_LOGIN succeeds. Enter in the text fields is turned into a Tab
 * keystroke to move between fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
    using System.Reflection;
    
using OpenNETCF.Win32;
using TortaVio;
using PDAClient;

namespace PDAClient
{
    /// <summary>
    /// Summary description for frmLogin.
    /// </summary>
    public class frmLogin : System.Windows.Forms.Form
    {
    private System.Windows.Forms.TabControl tabMain;
    private System.Windows.Forms.TabPage tabLogIn;
    public System.Windows.Forms.TextBox txtuser;
    private System.Windows.Forms.TextBox txtPassword;
    private System.Windows.Forms.TextBox txtSerial;
    private System.Windows.Forms.TextBox txtSiteNbr;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.TabPage tabConnection;
    private System.Windows.Forms.TextBox txtIP;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.ComboBox cmbIP;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Button btnLogin;
    private System.Windows.Forms.Button btnTest;
    private System.Windows.Forms.TextBox txtPort;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// Command executor taken from frmCentral.pc in the constructor; btnLogin_Click writes site and
    /// connection settings into it before running the login.
    /// </summary>
    public PendingCommands pc;
    private frmPickSite afrmPickSite;

    /// <summary>
    /// Stored user record: loaded in the constructor, updated by saveThisUser and closed in
    /// Dispose.
    /// </summary>
    public User person = null;
    /// <summary>
    /// Starts true, so closing by Cancel or after a failed login reports a cancelled login;
    /// btnLogin_Click sets it from the login result.
    /// </summary>
    public bool cancelLogin = true;
    private bool frmPickSiteflag = true;

    /// <summary>
    /// Loading runs after InitializeComponent so the text boxes exist, and the stored values
    /// replace designer defaults such as site 1 and port 7727. An exception goes to the shared
    /// handler and leaves the fields filled only up to the failing step.
    /// </summary>
    public frmLogin()
    {
        try
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //get user info
            person = new User();
            person.getUserFromTable();
            txtuser.Text = person.getUserId();
            txtPassword.Text = person.getUserPassword();
            txtSerial.Text = person.getSerialNo();
            txtSiteNbr.Text = person.getSiteNo();
            txtIP.Text = person.getIP();
            txtPort.Text = person.getPort();

            pc = frmCentral.pc;
        }
        catch(Exception e)
        {
            IXTALIA.ExceptionHandler(e, "frmLogin.frmLogin");
        }
    }

    /// <summary>
    /// Releases the User record opened in the constructor before the standard form disposal; errors
    /// go to the shared handler.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
        try
        {
            person.Close();
            person = null;
            base.Dispose( disposing );
        }
        catch(Exception e)
        {
            IXTALIA.ExceptionHandler(e, "frmLogin.Dispose");
        }
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.tabMain = new System.Windows.Forms.TabControl();
        this.tabLogIn = new System.Windows.Forms.TabPage();
        this.txtuser = new System.Windows.Forms.TextBox();
        this.txtPassword = new System.Windows.Forms.TextBox();
        this.txtSiteNbr = new System.Windows.Forms.TextBox();
        this.txtSerial = new System.Windows.Forms.TextBox();
        this.label4 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.label8 = new System.Windows.Forms.Label();
        this.panel1 = new System.Windows.Forms.Panel();
        this.panel2 = new System.Windows.Forms.Panel();
        this.label7 = new System.Windows.Forms.Label();
        this.tabConnection = new System.Windows.Forms.TabPage();
        this.txtIP = new System.Windows.Forms.TextBox();
        this.label9 = new System.Windows.Forms.Label();
        this.cmbIP = new System.Windows.Forms.ComboBox();
        this.label5 = new System.Windows.Forms.Label();
        this.txtPort = new System.Windows.Forms.TextBox();
        this.label6 = new System.Windows.Forms.Label();
        this.btnTest = new System.Windows.Forms.Button();
        this.btnLogin = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        // 
        // tabMain
        // 
        this.tabMain.Controls.Add(this.tabLogIn);
        this.tabMain.Controls.Add(this.tabConnection);
        this.tabMain.Location = new System.Drawing.Point(8, 8);
        this.tabMain.SelectedIndex = 0;
        this.tabMain.Size = new System.Drawing.Size(216, 152);
        // 
        // tabLogIn
        // 
        this.tabLogIn.Controls.Add(this.txtuser);
        this.tabLogIn.Controls.Add(this.txtPassword);
        this.tabLogIn.Controls.Add(this.txtSiteNbr);
        this.tabLogIn.Controls.Add(this.txtSerial);
        this.tabLogIn.Controls.Add(this.label4);
        this.tabLogIn.Controls.Add(this.label3);
        this.tabLogIn.Controls.Add(this.label8);
        this.tabLogIn.Controls.Add(this.panel1);
        this.tabLogIn.Controls.Add(this.label7);
        this.tabLogIn.Location = new System.Drawing.Point(4, 22);
        this.tabLogIn.Size = new System.Drawing.Size(208, 126);
        this.tabLogIn.Text = "Log In";
        // 
        // txtuser
        // 
        this.txtuser.Location = new System.Drawing.Point(80, 8);
        this.txtuser.Size = new System.Drawing.Size(120, 22);
        this.txtuser.Text = "";
        this.txtuser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
        this.txtuser.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // txtPassword
        // 
        this.txtPassword.Location = new System.Drawing.Point(80, 32);
        this.txtPassword.PasswordChar = '*';
        this.txtPassword.Size = new System.Drawing.Size(120, 22);
        this.txtPassword.Text = "";
        this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
        this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // txtSiteNbr
        // 
        this.txtSiteNbr.Location = new System.Drawing.Point(80, 64);
        this.txtSiteNbr.Size = new System.Drawing.Size(120, 22);
        this.txtSiteNbr.Text = "1";
        this.txtSiteNbr.GotFocus += new System.EventHandler(this.txtSiteNbr_GotFocus);
        this.txtSiteNbr.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSiteNbr_KeyPress);
        this.txtSiteNbr.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // txtSerial
        // 
        this.txtSerial.Location = new System.Drawing.Point(80, 88);
        this.txtSerial.Size = new System.Drawing.Size(120, 22);
        this.txtSerial.Text = "9999";
        this.txtSerial.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSerial_KeyPress);
        this.txtSerial.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // label4
        // 
        this.label4.Location = new System.Drawing.Point(8, 96);
        this.label4.Size = new System.Drawing.Size(72, 20);
        this.label4.Text = "Serial #";
        // 
        // label3
        // 
        this.label3.Location = new System.Drawing.Point(8, 8);
        this.label3.Size = new System.Drawing.Size(72, 20);
        this.label3.Text = "User Name";
        // 
        // label8
        // 
        this.label8.Location = new System.Drawing.Point(8, 64);
        this.label8.Size = new System.Drawing.Size(72, 20);
        this.label8.Text = "Site #";
        // 
        // panel1
        // 
        this.panel1.BackColor = System.Drawing.Color.Maroon;
        this.panel1.Controls.Add(this.panel2);
        this.panel1.Location = new System.Drawing.Point(8, 56);
        this.panel1.Size = new System.Drawing.Size(192, 2);
        // 
        // panel2
        // 
        this.panel2.BackColor = System.Drawing.Color.Maroon;
        this.panel2.Location = new System.Drawing.Point(100, 200);
        this.panel2.Size = new System.Drawing.Size(208, 2);
        // 
        // label7
        // 
        this.label7.Location = new System.Drawing.Point(8, 40);
        this.label7.Size = new System.Drawing.Size(72, 16);
        this.label7.Text = "Password";
        // 
        // tabConnection
        // 
        this.tabConnection.Controls.Add(this.txtIP);
        this.tabConnection.Controls.Add(this.label9);
        this.tabConnection.Controls.Add(this.cmbIP);
        this.tabConnection.Controls.Add(this.label5);
        this.tabConnection.Controls.Add(this.txtPort);
        this.tabConnection.Controls.Add(this.label6);
        this.tabConnection.Controls.Add(this.btnTest);
        this.tabConnection.Location = new System.Drawing.Point(4, 22);
        this.tabConnection.Size = new System.Drawing.Size(208, 126);
        this.tabConnection.Text = "Connection";
        // 
        // txtIP
        // 
        this.txtIP.AcceptsReturn = true;
        this.txtIP.AcceptsTab = true;
        this.txtIP.Location = new System.Drawing.Point(32, 32);
        this.txtIP.MaxLength = 50;
        this.txtIP.Size = new System.Drawing.Size(150, 22);
        this.txtIP.Text = "";
        this.txtIP.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
        this.txtIP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // label9
        // 
        this.label9.Location = new System.Drawing.Point(8, 8);
        this.label9.Text = "Host Information";
        // 
        // cmbIP
        // 
        this.cmbIP.Items.Add("localhost");
        this.cmbIP.Items.Add("offline");
        this.cmbIP.Location = new System.Drawing.Point(32, 32);
        this.cmbIP.Size = new System.Drawing.Size(168, 22);
        // 
        // label5
        // 
        this.label5.Location = new System.Drawing.Point(8, 32);
        this.label5.Size = new System.Drawing.Size(24, 20);
        this.label5.Text = "IP";
        // 
        // txtPort
        // 
        this.txtPort.Location = new System.Drawing.Point(136, 56);
        this.txtPort.Size = new System.Drawing.Size(64, 22);
        this.txtPort.Text = "7727";
        this.txtPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBoxes_KeyPress);
        this.txtPort.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxes_KeyDown);
        // 
        // label6
        // 
        this.label6.Location = new System.Drawing.Point(96, 56);
        this.label6.Size = new System.Drawing.Size(32, 20);
        this.label6.Text = "Port";
        // 
        // btnTest
        // 
        this.btnTest.Location = new System.Drawing.Point(144, 88);
        this.btnTest.Size = new System.Drawing.Size(56, 24);
        this.btnTest.Text = "Test";
        this.btnTest.Visible = false;
        // 
        // btnLogin
        // 
        this.btnLogin.Location = new System.Drawing.Point(104, 240);
        this.btnLogin.Size = new System.Drawing.Size(56, 24);
        this.btnLogin.Text = "Login";
        this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.Location = new System.Drawing.Point(168, 240);
        this.btnCancel.Size = new System.Drawing.Size(56, 24);
        this.btnCancel.Text = "Cancel";
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // frmLogin
        // 
        this.ClientSize = new System.Drawing.Size(234, 271);
        this.Controls.Add(this.tabMain);
        this.Controls.Add(this.btnLogin);
        this.Controls.Add(this.btnCancel);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Text = "Log In";

    }
    #endregion

        /// <summary>
        /// Returns false for an empty text box after showing a message, focusing it and switching
        /// tabMain to the page at index (0 Log In, 1 Connection) so the operator sees the field.
        /// </summary>
        private bool saveThisUser_Validate(ref TextBox tb, int index)
        {
            if (tb.Text == "")
            {
                System.Windows.Forms.MessageBox.Show("Not all required fields have been filled in", "IXTALIA");
                tb.Focus();
                tabMain.SelectedIndex = index;
                return false;
            }
            return true;
    }

    /// <summary>
    /// Checks the six fields in order and stops at the first empty one, then copies them into
    /// person and persists them with saveUser. It returns false on a missing field or any
    /// exception, and btnLogin_Click then skips the login.
    /// </summary>
    private bool saveThisUser()
        {
            try
            {
                // validation
                if (!saveThisUser_Validate(ref txtuser, 0)) return false;
                if (!saveThisUser_Validate(ref txtPassword, 0)) return false;
                if (!saveThisUser_Validate(ref txtSerial, 0)) return false;
                if (!saveThisUser_Validate(ref txtSiteNbr, 0)) return false;
                if (!saveThisUser_Validate(ref txtIP, 1)) return false;
                if (!saveThisUser_Validate(ref txtPort, 1)) return false;

                // save into database
                person.setUserId(txtuser.Text.ToString());
                person.setUserPassword(txtPassword.Text.ToString());
                person.setSerialNo(txtSerial.Text.ToString());
                person.setSiteNo(txtSiteNbr.Text.ToString());
                person.setIP(txtIP.Text.ToString());
                person.setPort(txtPort.Text.ToString());
                person.saveUser();
            }
            catch(Exception e)
            {
                IXTALIA.ExceptionHandler(e, "frmLogin.saveThisUser");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Outside an update process, frmCentral.chkTables must first find workfiles for the typed
        /// site. Then the handler saves the user, pushes site and connection values into pc, builds
        /// and runs the LOGIN command, and closes the form whatever the result.
        /// </summary>
        private void btnLogin_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (frmCentral.UpdateProcess == false && frmCentral.chkTables(frmCentral.typeRecord, txtSiteNbr.Text) == false)
                {
                    MessageBox.Show("There are no workfiles to send for the site number requested", "IXTALIA: No workfiles");
                    return;
                }
                else if (saveThisUser() == false)
                    return;

                int site;

                Cursor.Current = Cursors.WaitCursor;

                site = Convert.ToInt32(txtSiteNbr.Text);
                
                Assembly clientAssy = Assembly.GetExecutingAssembly();

                // The site is zero-padded to seven digits, e.g. site text 42 becomes 0000042, and
                // the same padded value goes into the command below.
                pc.siteNumber = site.ToString("0000000");
                pc.tEnv.siteNumber = site.ToString("0000000");
                pc.tEnv.serverName = txtIP.Text;
                pc.tEnv.pptPortNum = Convert.ToInt32(txtPort.Text);
                
                // Fill up pc structure that will be called by PendingCommandsExecute_LOGIN
                // command parameters: userid/site/location/host/version/password
                PendingCommands.rc.key = "LOGIN";
                // Pipe-delimited fields in this order: LOGIN, user, padded site, literal LOC_HOST,
                // host, the executing assembly's version, password. For example, user u1 at site
                // 42 on host localhost gives LOGIN|u1|0000042|LOC_HOST|localhost| followed by the
                // version, a pipe and the password.
                PendingCommands.rc.command = "LOGIN|" + txtuser.Text + "|" + site.ToString("0000000")
                    + "|LOC_HOST|" + txtIP.Text + "|" 
                    + clientAssy.GetName().Version.ToString()
                    + "|" + txtPassword.Text;

                // The same command text is kept in frmCentral.loginRedirect for use outside this
                // form.
                frmCentral.loginRedirect = PendingCommands.rc.command;

                // Success clears cancelLogin. The form closes either way, so a failed login
                // returns to the caller with cancelLogin still true.
                cancelLogin = !pc.PendingCommandsExecute_LOGIN();
                base.Close();
            }
            catch(Exception excp)
            {
                IXTALIA.ExceptionHandler(excp, "frmLogin.btnLogin.Click");
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Digits-only filter. Setting Handled suppresses every other character except Backspace,
        /// character 127 and Return, which stay allowed for editing and Enter navigation.
        /// </summary>
        private void txtSiteNbr_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            try
            {
                e.Handled = (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back && e.KeyChar != (char)127 && e.KeyChar != (char)Keys.Return);
            }
            catch(Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmLogin.txtSiteNbr.KeyPress");
            }
        }

        /// <summary>
        /// Same digits-only filter as the site number field.
        /// </summary>
        private void txtSerial_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            {
                try
                {
                    e.Handled = (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)Keys.Back && e.KeyChar != (char)127 && e.KeyChar != (char)Keys.Return);
                }
                catch(Exception ex)
                {
                    IXTALIA.ExceptionHandler(ex, "frmLogin.txtSerial.KeyPress");
                }
            }
        }

        /// <summary>
        /// Shared by all text boxes: Enter is marked handled and replaced by a synthesized Tab key,
        /// so focus moves to the next control.
        /// </summary>
        private void TextBoxes_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if(e.KeyCode == Keys.Return)
                {
                    e.Handled = true;
                    Core.SendKeyboardKey(Convert.ToByte('\t'));
                }
            }
            catch(Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.TextBoxes.KeyDown");
            }
        }

        /// <summary>
        /// Swallows the carriage-return character that Enter produces in KeyPress, so the text box
        /// does not act on it after KeyDown has sent the Tab.
        /// </summary>
        private void TextBoxes_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            try
            {
                if(e.KeyChar == Convert.ToByte('\r'))
                {
                    e.Handled = true;
                }
            }
            catch(Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmConnectionFetch.TextBoxes.KeyPress");
            }
        }

        /// <summary>
        /// Waits about 49 × 120 ms = 5.88 s while pumping messages with DoEvents, then uses Invoke
        /// to run OnTimerClose on the form's thread, which closes afrmPickSite.
        /// </summary>
        public void OnTimer()
        {
            for (int i = 0; i < 49; ++i)
            {
                Thread.Sleep(120);
                Application.DoEvents();
            }

            this.Invoke(new EventHandler(OnTimerClose));
        }

        public void OnTimerClose(object sender, EventArgs e)
        {
            afrmPickSite.Close();
        }

        private void txtSiteNbr_GotFocus(object sender, EventArgs e)
        {

        }

    }
}
