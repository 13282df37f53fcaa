/*
 * Lets the user pick a belt printer type and a label sense mode, stored as the beltPrinter and
 * labelType settings. Load fills the list from the BeltPrinterType enum and restores the saved
 * choices; each selection change shows or hides the options that apply to that type. OK saves both
 * settings, then sends setup commands to a ZebraQLn220 or opens Bluetooth discovery for the
 * Bluetooth types. BeginAction in the constructor is matched by EndAction when the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Windows.Forms;



namespace PDAClient
{
	/// <summary>
	/// Summary description for PrinterPickerForm.
	/// </summary>
	public class PrinterPickerForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSaveSelectedVal;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label labelConnectPrinter;
        private System.Windows.Forms.Panel panelLableType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox ckbxPreventPrinterShutoff;
        private System.Windows.Forms.RadioButton radbtnBar;
        private System.Windows.Forms.RadioButton radbtnGap;
        private System.Windows.Forms.ListBox listBoxBeltPrinters;

		/// <summary>
		/// Last bar choice made while a Zebra type was selected, restored when the user returns to
		/// a Zebra type.
		/// </summary>
		private bool bZebraBarChecked ;
		private PrintUtils.BeltPrinterType currentBeltPrinterType ;
		public PrinterPickerForm()
		{
            ExceptionLoggingService.Instance.BeginAction("PrinterPickerForm");
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// Clean up any resources being used.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.listBoxBeltPrinters = new System.Windows.Forms.ListBox();
            this.btnSaveSelectedVal = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.labelConnectPrinter = new System.Windows.Forms.Label();
            this.panelLableType = new System.Windows.Forms.Panel();
            this.radbtnGap = new System.Windows.Forms.RadioButton();
            this.radbtnBar = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.ckbxPreventPrinterShutoff = new System.Windows.Forms.CheckBox();
            this.panelLableType.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(9, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(424, 20);
            this.label1.Text = "Select your Printer";
            // 
            // listBoxBeltPrinters
            // 
            this.listBoxBeltPrinters.Location = new System.Drawing.Point(12, 32);
            this.listBoxBeltPrinters.Name = "listBoxBeltPrinters";
            this.listBoxBeltPrinters.Size = new System.Drawing.Size(213, 50);
            this.listBoxBeltPrinters.TabIndex = 5;
            this.listBoxBeltPrinters.SelectedIndexChanged += new System.EventHandler(this.listBoxBeltPrinters_SelectedIndexChanged);
            // 
            // btnSaveSelectedVal
            // 
            this.btnSaveSelectedVal.Location = new System.Drawing.Point(19, 236);
            this.btnSaveSelectedVal.Name = "btnSaveSelectedVal";
            this.btnSaveSelectedVal.Size = new System.Drawing.Size(63, 23);
            this.btnSaveSelectedVal.TabIndex = 4;
            this.btnSaveSelectedVal.Text = "OK";
            this.btnSaveSelectedVal.Click += new System.EventHandler(this.btnSaveSelectedVal_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(159, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // labelConnectPrinter
            // 
            this.labelConnectPrinter.ForeColor = System.Drawing.Color.DarkRed;
            this.labelConnectPrinter.Location = new System.Drawing.Point(15, 97);
            this.labelConnectPrinter.Name = "labelConnectPrinter";
            this.labelConnectPrinter.Size = new System.Drawing.Size(208, 33);
            this.labelConnectPrinter.Text = "Connect the device to the printer for the options below to take effect";
            // 
            // panelLableType
            // 
            this.panelLableType.Controls.Add(this.radbtnGap);
            this.panelLableType.Controls.Add(this.radbtnBar);
            this.panelLableType.Controls.Add(this.label3);
            this.panelLableType.Location = new System.Drawing.Point(14, 132);
            this.panelLableType.Name = "panelLableType";
            this.panelLableType.Size = new System.Drawing.Size(216, 70);
            // 
            // radbtnGap
            // 
            this.radbtnGap.Checked = true;
            this.radbtnGap.Location = new System.Drawing.Point(8, 48);
            this.radbtnGap.Name = "radbtnGap";
            this.radbtnGap.Size = new System.Drawing.Size(192, 20);
            this.radbtnGap.TabIndex = 0;
            this.radbtnGap.Text = "Using plain labels (\"gap\")";
            // 
            // radbtnBar
            // 
            this.radbtnBar.Location = new System.Drawing.Point(8, 24);
            this.radbtnBar.Name = "radbtnBar";
            this.radbtnBar.Size = new System.Drawing.Size(192, 20);
            this.radbtnBar.TabIndex = 1;
            this.radbtnBar.Text = "Using labels with strip (\"bar\")";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(6, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 20);
            this.label3.Text = "Label Type";
            // 
            // ckbxPreventPrinterShutoff
            // 
            this.ckbxPreventPrinterShutoff.Checked = true;
            this.ckbxPreventPrinterShutoff.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbxPreventPrinterShutoff.Enabled = false;
            this.ckbxPreventPrinterShutoff.Location = new System.Drawing.Point(21, 209);
            this.ckbxPreventPrinterShutoff.Name = "ckbxPreventPrinterShutoff";
            this.ckbxPreventPrinterShutoff.Size = new System.Drawing.Size(184, 20);
            this.ckbxPreventPrinterShutoff.TabIndex = 0;
            this.ckbxPreventPrinterShutoff.Text = "Prevent Printer Shutoff";
            // 
            // PrinterPickerForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(242, 264);
            this.Controls.Add(this.ckbxPreventPrinterShutoff);
            this.Controls.Add(this.panelLableType);
            this.Controls.Add(this.labelConnectPrinter);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSaveSelectedVal);
            this.Controls.Add(this.listBoxBeltPrinters);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "PrinterPickerForm";
            this.Text = "HHS Settings";
            this.Load += new System.EventHandler(this.PrinterPickerForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PrinterPickerForm_Closing);
            this.panelLableType.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		private void PrinterPickerForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				//Populate the ddl with values of BeltPrinterType enum
				Type x = typeof(PrintUtils.BeltPrinterType);
				// Each public static field of an enum is one of its members, so this visits every
				// BeltPrinterType value; values named "" stay out of the list.
				foreach (FieldInfo fi in x.GetFields(BindingFlags.Static | BindingFlags.Public))
				{
					PrintUtils.BeltPrinterType p = (PrintUtils.BeltPrinterType)fi.GetValue(null);
					string sValue = PrintUtils.ReturnBeltPrinterTypeName(p);

					if (sValue!="")
					{
                        listBoxBeltPrinters.Items.Add(sValue);
					}
				}

				//Now, try to get the user Printer Selection from the settings table, if there is a value and select it in the ddl
				//if there is no value yet, then select the "None" option
				string sSelectedPrinter = DBInstance.MainDB.GetSetting("beltPrinter");
				PrintUtils.BeltPrinterType userSelPrinter = PrintUtils.ReturnBeltPrinterType(sSelectedPrinter);
				string sPrinterName = PrintUtils.ReturnBeltPrinterTypeName(userSelPrinter);
                // Mapping the stored text through the enum and back turns an empty or unknown
                // setting into "None"; text not in the list gives -1 and no selection. Setting the
                // index raises SelectedIndexChanged, which lays out the options.
                listBoxBeltPrinters.SelectedIndex = listBoxBeltPrinters.Items.IndexOf(sPrinterName == "" ? "None" : sPrinterName);

				{
					string labelType = DBInstance.MainDB.GetSetting("labelType");
					radbtnBar.Checked = labelType.Equals("bar");
					// Seeds the remembered Zebra choice from the saved setting.
					bZebraBarChecked = radbtnBar.Checked;
				}

			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex,"SettingsForm.Load()");
			}
		}

		private void SaveZebraSettings()
		{
			
			// Each {0} becomes a double quote, so the bar command reads ! U1 setvar
			// "media.sense_mode" "bar" and ends with CR LF; the power-off command goes out before
			// either sense mode command.
			string preventpowerOffCmd_holdingFormat = string.Format("! U1 setvar {0}power.dtr_power_off{0} {0}off{0}\r\n", "\"");
			string barPrintCmd_holdingFormat = string.Format("! U1 setvar {0}media.sense_mode{0} {0}bar{0}\r\n", "\"");
			string gapPrintCmd_holdingFormat = string.Format("! U1 setvar {0}media.sense_mode{0} {0}gap{0}\r\n", "\"");

			PrintUtils.SendCommandToPrinter( preventpowerOffCmd_holdingFormat );

			if (radbtnBar.Checked)
			{
                MessageBox.Show("Printer is now set to print bar (black strip) type labels");
                PrintUtils.SendCommandToPrinter( barPrintCmd_holdingFormat ) ;
            }
			else if (radbtnGap.Checked)
            {
                MessageBox.Show("Printer is now set to print gap type labels");
                PrintUtils.SendCommandToPrinter( gapPrintCmd_holdingFormat ) ;
            }
		}

		private void ShowDiscoveryForm()
		{
			//Display the bluetooth discovery form
			frmBluetoothDiscovery frmBlueDisco = new frmBluetoothDiscovery();
			HHSUtils2.ShowDialog(frmBlueDisco);
		}

		private void btnSaveSelectedVal_Click(object sender, System.EventArgs e)
		{
			try
			{ 
                // Saved as the item's display text, the same form Load maps back through
                // ReturnBeltPrinterType.
                string sValue = listBoxBeltPrinters.SelectedItem.ToString();

				DBInstance.MainDB.SaveSetting("beltPrinter",sValue);
				// Runs after the save and before the switch below reads PrintUtils.printerChoice.
				PrintUtils.SetCurrentPrinterEnumVal();

				// Disabled while settings are saved and commands sent; the finally block
				// re-enables it even if a step throws, and then Close is not reached.
				btnSaveSelectedVal.Enabled = false;

				if (radbtnBar.Checked)
				{
					DBInstance.MainDB.SaveSetting("labelType","bar");
				}
				else if (radbtnGap.Checked)
				{
					DBInstance.MainDB.SaveSetting("labelType","gap");
				}

				// Only ZebraQLn220 gets setup commands; the two Bluetooth types open discovery,
				// and other types just keep the saved settings.
				switch (PrintUtils.printerChoice)
				{
					case PrintUtils.BeltPrinterType.ZebraQLn220:
						SaveZebraSettings() ;
						break ;

					case PrintUtils.BeltPrinterType.EpsonTM_P60_Bluetooth:
					case PrintUtils.BeltPrinterType.ZebraQLn200_Bluetooth:
						ShowDiscoveryForm();
						break;
				}



			}
			finally
			{
				btnSaveSelectedVal.Enabled = true;
			}

			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void PrinterPickerForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (HHSConsts.FORM_MITIGATION)
            {
                // With FORM_MITIGATION on, the main form's simulated dialog is closed together
                // with this form.
                HHSUtils2.CloseSimulatedDialog(HHSConsts.MainForm);
            }
			ExceptionLoggingService.Instance.EndAction("PrinterPickerForm");
		}

		private void listBoxBeltPrinters_SelectedIndexChanged(object sender, EventArgs e)
		{
            PrintUtils.BeltPrinterType selPrinter = PrintUtils.ReturnBeltPrinterType(listBoxBeltPrinters.SelectedItem.ToString());

			// Saves the Zebra bar choice before this change can overwrite it, so going Zebra,
			// Epson, Zebra restores the user's choice rather than Epson's forced bar.
			if ( ( currentBeltPrinterType == PrintUtils.BeltPrinterType.ZebraQLn220 )
			  || ( currentBeltPrinterType == PrintUtils.BeltPrinterType.ZebraQLn200_Bluetooth ) 
      			)
			{
				bZebraBarChecked = radbtnBar.Checked ;
			}

			switch (selPrinter)
			{
				case PrintUtils.BeltPrinterType.ZebraQLn220:
					labelConnectPrinter.Visible = true;
					ckbxPreventPrinterShutoff.Visible = true;
					radbtnGap.Enabled = true ;
					radbtnBar.Checked = bZebraBarChecked ;
					radbtnGap.Checked = ! bZebraBarChecked ;
					panelLableType.Visible = true ;
					break;

				case PrintUtils.BeltPrinterType.EpsonTM_P60_Bluetooth:
					labelConnectPrinter.Visible = false;
					ckbxPreventPrinterShutoff.Visible = false;
					// The Epson printer only allows strip labels, so "gap" is disabled. The Zebra
					// case and the Bluetooth Zebra case enable it again.
					radbtnBar.Checked = true ;
					radbtnGap.Enabled = false ;
					panelLableType.Visible = true ;
					break;

				case PrintUtils.BeltPrinterType.ZebraQLn200_Bluetooth:
					labelConnectPrinter.Visible = false;
					ckbxPreventPrinterShutoff.Visible = false;
					radbtnGap.Enabled = true ;
					radbtnBar.Checked = bZebraBarChecked ;
					radbtnGap.Checked = ! bZebraBarChecked ;
					panelLableType.Visible = true ;
					break;

				// Any other type hides every option.
				default:
					labelConnectPrinter.Visible = false;
					ckbxPreventPrinterShutoff.Visible = false;
					panelLableType.Visible = false ;
					break;

			}

			// Next change uses this to decide whether to save bZebraBarChecked.
			currentBeltPrinterType = selPrinter ;
		}

	}
}
