/*
 * Lets the user pick a Bluetooth printer to pair with, from a list saved under a prefix derived
 * from the belt printer setting, and optionally rediscover printers on a background thread.
 * Discover clears the saved list and starts DoDiscovery on frmCentral.BTDiscoveryThread;
 * AddDevice, callable from any thread, appends and saves each device and rebinds the list box on
 * the UI thread, and EndOfDiscovery restores the buttons afterwards. A close during discovery is
 * vetoed once and turned into frmCentral.CancelBTDiscoveryInProgress, so the form really closes
 * from EndOfDiscovery or from the next added device. When the close goes through, a printer chosen
 * with Pair is saved as the current setting.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using PDAClient.Printing;

namespace PDAClient
{
    public class frmBluetoothDiscovery : Form
    {
        /// <summary>
        /// Set by the Closing handler; from then on selection changes keep Pair hidden and
        /// EndOfDiscovery closes the form.
        /// </summary>
        private bool bClosing = false;

        private BluetoothPairingInfo DeviceInfo;
        /// <summary>
        /// Set only by cmdPair_Click and saved as the current printer when the close goes through;
        /// null means nothing is saved.
        /// </summary>
        private BluetoothPairingInfo PairingInfo;
        /// <summary>
        /// Bound to the list box; replaced wholesale on load and on discovery, appended to and
        /// re-saved by AddDevice.
        /// </summary>
        private List<BluetoothPairingInfo> SerialNumbers = new List<BluetoothPairingInfo>();
        public System.Windows.Forms.ListBox listboxSerialNumbers;
        /// <summary>
        /// Set in Load; every list and setting read or written through BluetoothUtils here is keyed
        /// by it.
        /// </summary>
        private string bthPrefix = "";

        private System.Windows.Forms.Label lblXactionList;
        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.Label labelDiscovering;
        private System.Windows.Forms.Button cmdDiscover;
        private System.Windows.Forms.Label labelCancelling;
        private System.Windows.Forms.Button cmdCancel;

        private System.Windows.Forms.Button cmdPair;

        /// <summary>
        /// Written on the discovery thread and read on the UI thread by Cancel and the Closing
        /// handler.
        /// </summary>
        private bool bDiscovering;

        private delegate void VoidCallback();


        /// <summary>
        /// Reused across discoveries once set; otherwise DoDiscovery creates it, handing it this
        /// form.
        /// </summary>
        public BluetoothPrinter BthPrinter;
        
        public frmBluetoothDiscovery()
        {
            // Paired with the EndAction call in the Closed handler.
            ExceptionLoggingService.Instance.BeginAction("frmBluetoothDiscovery");

            InitializeComponent();        
        }

        private void InitializeComponent()
        {

            this.listboxSerialNumbers = new System.Windows.Forms.ListBox();
            this.lblXactionList = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelDiscovering = new System.Windows.Forms.Label();
            this.cmdDiscover = new System.Windows.Forms.Button();
            this.labelCancelling = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdPair = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listboxSerialNumbers
            // 
            this.listboxSerialNumbers.Location = new System.Drawing.Point(9, 49);
            this.listboxSerialNumbers.Name = "listboxSerialNumbers";
            this.listboxSerialNumbers.Size = new System.Drawing.Size(304, 66);
            this.listboxSerialNumbers.TabIndex = 2;
            this.listboxSerialNumbers.SelectedIndexChanged += new System.EventHandler(this.listboxSerialNumbers_SelectedIndexChanged);
            // 
            // lblXactionList
            // 
            this.lblXactionList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.lblXactionList.ForeColor = System.Drawing.Color.Black;
            this.lblXactionList.Location = new System.Drawing.Point(9, 12);
            this.lblXactionList.Name = "lblXactionList";
            this.lblXactionList.Size = new System.Drawing.Size(304, 16);
            this.lblXactionList.Text = "Epson TM-P60";
            this.lblXactionList.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(9, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(304, 16);
            this.label1.Text = "Printers discovered:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(9, 119);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(304, 74);
            this.label2.Text = "This serial number should match the serial number found on the bottom of the prin" +
                "ter.\r\n\r\nDon\'t see your printer here? Be sure the printer is on and click \'Discover" +
                " Printers\'.";
            // 
            // labelDiscovering
            // 
            this.labelDiscovering.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelDiscovering.ForeColor = System.Drawing.Color.Black;
            this.labelDiscovering.Location = new System.Drawing.Point(9, 240);
            this.labelDiscovering.Name = "labelDiscovering";
            this.labelDiscovering.Size = new System.Drawing.Size(182, 16);
            this.labelDiscovering.Text = "Discovering printers...";
            this.labelDiscovering.Visible = false;
            // 
            // cmdDiscover
            // 
            this.cmdDiscover.Location = new System.Drawing.Point(9, 235);
            this.cmdDiscover.Name = "cmdDiscover";
            this.cmdDiscover.Size = new System.Drawing.Size(144, 24);
            this.cmdDiscover.TabIndex = 11;
            this.cmdDiscover.Text = "Discover Printers";
            this.cmdDiscover.Click += new System.EventHandler(this.cmdDiscover_Click);
            // 
            // labelCancelling
            // 
            this.labelCancelling.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelCancelling.ForeColor = System.Drawing.Color.Black;
            this.labelCancelling.Location = new System.Drawing.Point(9, 240);
            this.labelCancelling.Name = "labelCancelling";
            this.labelCancelling.Size = new System.Drawing.Size(255, 22);
            this.labelCancelling.Text = "Cancelling discovery, please wait...";
            this.labelCancelling.Visible = false;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(218, 235);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(95, 24);
            this.cmdCancel.TabIndex = 14;
            this.cmdCancel.Text = "Exit";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdPair
            // 
            this.cmdPair.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.cmdPair.Location = new System.Drawing.Point(41, 201);
            this.cmdPair.Name = "cmdPair";
            this.cmdPair.Size = new System.Drawing.Size(240, 24);
            this.cmdPair.TabIndex = 15;
            this.cmdPair.Text = "Pair with the selected printer";
            this.cmdPair.Visible = false;
            this.cmdPair.Click += new System.EventHandler(this.cmdPair_Click);
            // 
            // frmBluetoothDiscovery
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 271);
            this.Controls.Add(this.cmdPair);
            this.Controls.Add(this.cmdDiscover);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblXactionList);
            this.Controls.Add(this.listboxSerialNumbers);
            this.Controls.Add(this.labelDiscovering);
            this.Controls.Add(this.labelCancelling);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBluetoothDiscovery";
            this.Text = "Bluetooth Discovery and Pairing";
            this.Load += new System.EventHandler(this.frmBluetoothDiscovery_Load);
            this.Closed += new System.EventHandler(this.frmBluetoothDiscovery_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmBluetoothDiscovery_Closing);
            this.ResumeLayout(false);

        }

        private void frmBluetoothDiscovery_Load(object sender, EventArgs e)
        {
            string printerType = DBInstance.MainDB.GetSetting("beltPrinter");

            this.bthPrefix = PrintUtils.ReturnBluetoothPrefix( PrintUtils.ReturnBeltPrinterType(printerType));

            this.LoadSerialNumbers();
        }

        /// <summary>
        /// Setting DataSource to null first makes the list box re-read SerialNumbers even when it
        /// is the same list object AddDevice just appended to. Selection ends at -1, so callers
        /// restore it themselves.
        /// </summary>
        private void SetListBoxDataSource()
        {
            this.listboxSerialNumbers.DataSource = null;
            this.listboxSerialNumbers.Items.Clear();

            this.listboxSerialNumbers.DataSource = SerialNumbers;
            this.listboxSerialNumbers.DisplayMember = "Display";           
            this.listboxSerialNumbers.Refresh();
            this.listboxSerialNumbers.SelectedIndex = -1;
        }


        /// <summary>
        /// The address is stored as the decimal text of the long. The whole list is saved after
        /// each device, so devices found so far survive a cancelled discovery.
        /// </summary>
        public void AddDevice(long bthAddr, string name)
        {
            ExceptionLoggingService.Instance.WriteLog(4, "AddDevice>" + bthAddr.ToString() + " " + name);

            DeviceInfo = new BluetoothPairingInfo();

            DeviceInfo.Name = name;
            DeviceInfo.Address = bthAddr.ToString();            
            SerialNumbers.Add(DeviceInfo);

            BluetoothUtils.SaveBluetoothPairingList(SerialNumbers, this.bthPrefix);


            if (this.InvokeRequired)
            {
                ExceptionLoggingService.Instance.WriteLog(4, "AddDevice>Invoking AddDeviceInfo");
                this.Invoke(new VoidCallback(AddDeviceInfo));        
            }
            else
            {
                ExceptionLoggingService.Instance.WriteLog(4, "AddDevice>Calling AddDeviceInfo");
                AddDeviceInfo();
            }
        }

        /// <summary>
        /// Puts back the selection held before the rebind, or picks the first entry, which in turn
        /// shows Pair. If a cancel was requested, Cancel now closes the form; with the flag set,
        /// the Closing handler lets this close through even while discovery runs.
        /// </summary>
        private void AddDeviceInfo()
        {
            int selectedIndex = this.listboxSerialNumbers.SelectedIndex;
            
            SetListBoxDataSource();

            if (selectedIndex < 0 && this.listboxSerialNumbers.Items.Count > 0)
                this.listboxSerialNumbers.SelectedIndex = 0;
            else
                this.listboxSerialNumbers.SelectedIndex = selectedIndex;

            if (frmCentral.CancelBTDiscoveryInProgress)
            {
                Cancel();
            }       
        }

        /// <summary>
        /// After loading, selects the first entry whose SerialNo matches the saved current printer;
        /// with no saved serial or no match nothing is selected and Pair stays hidden.
        /// </summary>
        private void LoadSerialNumbers()
        {
            this.SerialNumbers = BluetoothUtils.GetBluetoothPairingList(this.bthPrefix);
            
            SetListBoxDataSource();
            
            if (this.SerialNumbers.Count > 0)
            {
                BluetoothPairingInfo savedPairingInfo = BluetoothUtils.GetCurrentBluetoothSettings(this.bthPrefix);

                if (!String.IsNullOrEmpty(savedPairingInfo.SerialNo))
                {
                    for (int i = 0; i < this.listboxSerialNumbers.Items.Count; i++)
                    {
                        BluetoothPairingInfo pi = (BluetoothPairingInfo) this.listboxSerialNumbers.Items[i];
                        
                        if (pi.SerialNo == savedPairingInfo.SerialNo)
                        {
                            this.listboxSerialNumbers.SelectedIndex = i;
                            return;
                        }
                        
                    }
                }
            }
        }
        
        /// <summary>
        /// Pair is shown only while an entry is selected and no close has begun.
        /// </summary>
        private void listboxSerialNumbers_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.bClosing)
            {
                this.cmdPair.Visible = false;
                return;
            }
            else
            {
                if (this.listboxSerialNumbers.SelectedIndex < 0)
                {
                    this.cmdPair.Visible = false;
                    return;             
                }
                else
                {
                    this.cmdPair.Visible = true;
                }           
            }
        }

        private void cmdDiscover_Click(object sender, System.EventArgs e)
        {                  
                        
            // Cleared so a cancel left from an earlier run does not end this one; the thread is
            // kept on frmCentral.
            frmCentral.CancelBTDiscoveryInProgress = false;
            frmCentral.BTDiscoveryThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DoDiscovery));
 
            this.cmdDiscover.Visible = false;
            this.cmdPair.Visible = false;
            this.cmdCancel.Text = "Cancel";
            this.labelDiscovering.Visible = true;

            
            // The saved list is cleared and the box emptied before the thread starts, so only
            // newly found devices appear.
            this.SerialNumbers = BluetoothUtils.ClearBluetoothPairingList(this.bthPrefix);
            
            SetListBoxDataSource();

            frmCentral.BTDiscoveryThread.Start();  
        }
        
        /// <summary>
        /// Runs on the UI thread. Its Close completes a close the Closing handler postponed: the
        /// cancel flag or bClosing shows one was asked for, and bDiscovering is already false, so
        /// it is not vetoed again.
        /// </summary>
        private void EndOfDiscovery()
        {
            this.labelDiscovering.Visible = false;
            this.labelCancelling.Visible = false;
            this.cmdCancel.Text = "Exit";
            this.cmdDiscover.Visible = true;

            if (frmCentral.CancelBTDiscoveryInProgress || bClosing)
            {
                this.Close();
            }

        }
        
        private void DoDiscovery()
        {
            ExceptionLoggingService.Instance.BeginAction("DoDiscovery");

            this.bDiscovering = true;

            try
            {
                if (BthPrinter == null)
                {
                    BthPrinter = new bthEpsonTMP60Printer(this);
                    if (BthPrinter.bDiscoveryStatus)
                    {
                    }
                }
                else
                {
                    BthPrinter.DiscoverPrinter(this);
                }               
                // Cleared before EndOfDiscovery so later Exit clicks and closes take the direct
                // path in Cancel and the Closing handler.
                bDiscovering = false;
                

                if (this.InvokeRequired)
                {
                    ExceptionLoggingService.Instance.WriteLog(4, "Invoking EndOfDiscovery");
                    this.Invoke(new VoidCallback(EndOfDiscovery));
                }
                else
                {
                    ExceptionLoggingService.Instance.WriteLog(4, "Calling EndOfDiscovery");
                    EndOfDiscovery();
                }
            }
            catch (ThreadAbortException)
            {
                // An abort is only logged: bDiscovering stays true and EndOfDiscovery is not run.
                ExceptionLoggingService.Instance.WriteLog(1, "DoDiscovery>AbortingWebOperation>true");
            }
            catch (Exception ex)
            {
                ExceptionLoggingService.Instance.WriteLog(1, "DoDiscovery>" + ex.Message);
                bDiscovering = false;

                // The form may already be gone, for example after a close at the last device.
                try
                {
                    if (this.InvokeRequired)
                        this.Invoke(new VoidCallback(EndOfDiscovery));
                    else
                        EndOfDiscovery();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                ExceptionLoggingService.Instance.EndAction("DoDiscovery");
            }
        }  
    
        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            this.Cancel();
        }
        
        /// <summary>
        /// During discovery the first Close is vetoed by the Closing handler, which raises the
        /// cancel flag; the cancelling message appears only on that first request, with Exit hidden
        /// so it cannot be pressed again.
        /// </summary>
        public void Cancel()
        {
            ExceptionLoggingService.Instance.WriteLog(4, "Cancel");
            
            if (bDiscovering)
            {
                ExceptionLoggingService.Instance.WriteLog(2, "Cancel>discovering");

                if (!frmCentral.CancelBTDiscoveryInProgress)
                {

                    ExceptionLoggingService.Instance.WriteLog(4, "Cancel>setting up to cancel discovery");

                    this.cmdCancel.Visible = false;
                    this.labelDiscovering.Visible = false;
                    this.labelCancelling.Visible = true;
                    this.labelDiscovering.Visible = false;
                }

                ExceptionLoggingService.Instance.WriteLog(2, "Cancel>Close");
                this.Close();
                
                return;
            }

            
            ExceptionLoggingService.Instance.WriteLog(2, "Cancel>Close");
            this.Close();
        }
        
        /// <summary>
        /// A close during discovery is refused once and turned into a cancel request; the form then
        /// closes from EndOfDiscovery or AddDeviceInfo, and only a close that goes through saves
        /// PairingInfo.
        /// </summary>
        private void frmBluetoothDiscovery_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bClosing = true;

            if (bDiscovering && !frmCentral.CancelBTDiscoveryInProgress)
            {
                e.Cancel = true;
                frmCentral.CancelBTDiscoveryInProgress = true;
                return;
            }

            if (PairingInfo != null)
                BluetoothUtils.SaveCurrentBluetoothSettings(PairingInfo, this.bthPrefix);

        }


        /// <summary>
        /// Stores the selection and hides every button before closing. While discovery runs, that
        /// Close only requests a cancel, so the cancelling label is reused to show a pairing wait
        /// until discovery stops and the choice is saved.
        /// </summary>
        private void cmdPair_Click(object sender, EventArgs e)
        {

            if (listboxSerialNumbers.SelectedItem != null)
            {
                PairingInfo = (BluetoothPairingInfo) this.listboxSerialNumbers.SelectedItem;

                cmdPair.Visible = false;
                cmdCancel.Visible = false;
                cmdDiscover.Visible = false;

                if (bDiscovering)
                {
                    labelDiscovering.Visible = false;
                    labelCancelling.Text = "Pairing, please wait...";
                    labelCancelling.Visible = true;                  
                }
                
                this.Close();
            }
            
        }

        private void frmBluetoothDiscovery_Closed(object sender, System.EventArgs e)
        {
            // Ends the logging action begun in the constructor.
            ExceptionLoggingService.Instance.EndAction("frmBluetoothDiscovery");
        }
                
    }
}
