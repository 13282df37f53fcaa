/*
 * Shows a list of sites with their database files and closes as soon as the user picks one,
 * leaving the picked line in Selected. The constructor collects site numbers, skipping "0", and
 * uses each site's location text where one exists. It sorts them with SiteComparer and adds one
 * line per site with the creation time and size of that site's database file. Logging starts in
 * the constructor and ends when the form closes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

namespace PDAClient
{
    public class frmPickSite : System.Windows.Forms.Form
	{
        public string Selected { get; private set; }

        public System.Windows.Forms.ListBox lstPackSize;
        public long freq = 1000;

        public frmPickSite()
		{
			// Paired with EndAction in the Closing handler.
			ExceptionLoggingService.Instance.BeginAction("frmPickSite");
			try
			{
				InitializeComponent();

                List<String> sitestrs = DBInstance.MainDB.SiteNumberStrings(true);
                ArrayList sitestrsnew = new ArrayList();
                ArrayList sitestrsnew2 = new ArrayList();
                for (int i = 0; i < sitestrs.Count; i++)
                {
                    if (sitestrs[i] != "0")
                    {
                        // The location text replaces the number when it is not empty, so the list
                        // can mix locations and bare numbers.
                        if (!String.IsNullOrEmpty(DBInstance.MainDB.SiteLocation(sitestrs[i])))
                        {
                            sitestrsnew2.Add(DBInstance.MainDB.SiteLocation(sitestrs[i]));
                        }
                        else
                        {
                            sitestrsnew2.Add(sitestrs[i]);
                        }

                    }
                }

                sitestrsnew = sitestrsnew2;

                IComparer site = new SiteComparer();
                sitestrsnew.Sort(site);
                foreach (String sitestr in sitestrsnew)
                {
                    string itemname = sitestr;
                    if (sitestr != "0")
                    {
                        // The number is padded to three digits, for example 7 becomes "007" and
                        // the file HHSDB007.SDF, while 1234 stays "1234".
                        string formattedSite = String.Format("{0:#000}", Convert.ToInt32(frmCentral.GetSiteNumberFromLocation(sitestr)));
                        FileInfo fi = new FileInfo(HHSUtils.GetDataPath() + "HHSDB" + formattedSite + ".SDF");
                        // Whole kilobytes by integer division, for example 2560 bytes shows as 2K.
                        Int64 filesize = fi.Length/1024;
                        itemname = "S# " + sitestr;
                        itemname += " - " + fi.CreationTime.ToString("MM/dd/yy hh:mm tt");
                        itemname += " - " + filesize.ToString() + "K";
                        lstPackSize.Items.Add(itemname);
                    }
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmPickSite.frmPickSite");
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lstPackSize = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lstPackSize
            // 
            this.lstPackSize.Location = new System.Drawing.Point(5, 5);
            this.lstPackSize.Name = "lstPackSize";
            this.lstPackSize.Size = new System.Drawing.Size(304, 66);
            this.lstPackSize.TabIndex = 0;
            this.lstPackSize.SelectedIndexChanged += new System.EventHandler(this.lstPackSize_SelectedValueChanged);
            // 
            // frmPickSite
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(316, 80);
            this.Controls.Add(this.lstPackSize);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPickSite";
            this.Text = "Site Selection";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmPickPackSize_Closing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Picking any line stores its full trimmed text, not just the site number, and closes the
        /// form at once.
        /// </summary>
        private void lstPackSize_SelectedValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (this.lstPackSize.SelectedIndex >= 0)
                {
                    Selected = lstPackSize.Text.Trim();
                    this.Close();
                }
            }
            catch (System.Exception ex)
            {
                IXTALIA.ExceptionHandler(ex, "frmPickSite.lstPackSize.SelectedValueChanged");
            }
        }

        private void frmPickPackSize_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ExceptionLoggingService.Instance.EndAction("frmPickSite");
        }
    }


    /// <summary>
    /// Orders site strings so that non-numeric text comes first and numbers follow in numeric
    /// order.
    /// </summary>
    public class SiteComparer : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {
            string xs = (string)x;
            string ys = (string)y;
            long xl;
            long yl;
            // Text that does not convert counts as 0, so non-numeric strings and "0" are treated
            // the same.
            try { xl = Convert.ToInt64(xs); }
            catch { xl = 0; }
            try { yl = Convert.ToInt64(ys); }
            catch { yl = 0; }
            if ((xl == 0) && (yl == 0))
            {
                // When both are 0, plain string comparison decides.
                return xs.CompareTo(ys);
            }
            // For example, "Main St" against "5" returns -1, so the text sorts first.
            if ((xl == 0) && (yl != 0))
            {
                return (-1);
            }
            if ((yl == 0) && (xl != 0))
            {
                return (1);
            }
            // Numeric order puts "9" before "12", unlike string order.
            if (xl > yl)
            {
                return (1);
            }
            else if (xl == yl)
            {
                return (0);
            }
            else
            {
                return (-1);
            }
        }
    }

}
