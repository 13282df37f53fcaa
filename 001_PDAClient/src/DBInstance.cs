/*
 * Keeps one shared main database and a cache of per-site database objects keyed by site number,
 * and routes progress reporting to an optional progress bar. Reading MainDB the first time creates
 * the main database and loads the device serial number if none is set. It then opens every listed
 * site through SiteDB. Every site lookup and every work-table factory records its site as the
 * current site, which CurrentSiteDB reads back. The work-table factories replace the cached entry
 * for their site with the new table, so later SiteDB calls for that site return the work table.
 */
using System;
using System.Collections.Generic;
using PDAClient.Models;

namespace PDAClient
{
    public static class DBInstance
    {
        /// <summary>
        /// Created on the first read of MainDB and kept for the rest of the process.
        /// </summary>
        private static SQLCEHHSMainDB _mainDB = null;
        public static SQLCEHHSMainDB MainDB
        {
            get
            {
                if (_mainDB == null)
                {
                    // Assigned before the site loop, so the same instance is kept and returned
                    // even when some sites fail to open below.
                    _mainDB = new SQLCEHHSMainDB();
                    List<string> sitestrs = _mainDB.SiteNumberStrings(false);
                    // The serial number is read from the user-site record only when no positive
                    // value is set yet; a null serial_no gives 0.
                    if (HHSConsts.currentSerialNumber <= 0)
                    {
                        UserSite userinfo = _mainDB.GetUserSite();
                        HHSConsts.currentSerialNumber = userinfo.serial_no == null ? 0 : userinfo.serial_no_int;
                    }

                    // Opens each site so it is cached. SiteDB also sets the current site, so after
                    // this loop the current site is the last one in the list.
                    foreach (String sitestr in sitestrs)
                    {
                        try
                        {
                            SiteDB(sitestr);
                        }
                        catch (Exception ex)
                        {
                            IXTALIA.ExceptionHandler(ex, "\nAccessing site database " + sitestr + "\n(" + _mainDB.SiteLocationAndName(sitestr) + ")\n");
                        }
                    }
                }
                return _mainDB;
            }
        }

        public static SQLCEHHSDBUtils SiteDB(string sitestr)
        {
            // Text that does not convert falls back to site 1. For example, "12" gives 12 and
            // "abc" gives 1.
            int siteno = 1;
            try
            {
                siteno = Convert.ToInt32(sitestr);
            }
            catch
            {
            }

            return SiteDB(siteno);
        }

        public static SQLCEHHSDBUtils SiteDB(int siteno)
        {
            // Zero or negative numbers return null and leave the current site unchanged.
            if (siteno < 1)
            {
                return null;
            }
            // Set even when the site is already cached, so each lookup moves the current site.
            _currentSiteNo = siteno;
            if (!_dictSiteDBs.ContainsKey(siteno))
            {
                _dictSiteDBs[siteno] = new SQLCEHHSDBUtils(siteno);
            }
            return _dictSiteDBs[siteno];
        }

        public static SQLCEHHSDBUtils CurrentSiteDB
        {
            get
            {
                // Returns null while the current site is still 0 or has never been opened through
                // SiteDB or a work-table factory.
                if (_dictSiteDBs.ContainsKey(_currentSiteNo))
                {
                    return _dictSiteDBs[_currentSiteNo];
                }
                return null;
            }

        }

        private static SQLCEWorkTable _workTable = null;
        private static SQLCEDeliveryWorkTable _delworkTable = null;
        private static SQLCEInventoryWorkTable _invworkTable = null;
        /// <summary>
        /// Holds plain site databases and work tables side by side. Each work-table factory
        /// overwrites its site's entry.
        /// </summary>
        private static Dictionary<int, SQLCEHHSDBUtils> _dictSiteDBs = new Dictionary<int, SQLCEHHSDBUtils>();

        public static SQLCEWorkTable WorkTable(String name, bool allowNew, String rectype, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            // Records whether the site had an entry before it is replaced two lines below. The
            // flag goes to the new table's constructor.
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);
            _workTable = new SQLCEWorkTable(MainDB, (rectype == "DSD" ? HHSConsts.RecordTypes.DSD : HHSConsts.RecordTypes.OTHER), name, allowNew, siteno, inAlready);
            _dictSiteDBs[siteno] = _workTable;
            _currentSiteNo = siteno;
            return _workTable;
        }

        public static SQLCEWorkTable WorkTable(string tablename, HHSConsts.RecordTypes rectype, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);
            _workTable = new SQLCEWorkTable(MainDB, rectype, tablename, siteno, inAlready);
            _dictSiteDBs[siteno] = _workTable;
            _currentSiteNo = siteno;
            return _workTable;
        }
        public static SQLCEDeliveryWorkTable DeliveryWorkTable(String name, bool allowNew, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);

            _delworkTable = new SQLCEDeliveryWorkTable(MainDB, name, allowNew, siteno, inAlready);
            // A delivery table also becomes the general current work table.
            _workTable = _delworkTable;
            _dictSiteDBs[siteno] = _delworkTable;
            _currentSiteNo = siteno;

            // The main form's message list is refreshed only when a main form is set.
            if (HHSConsts.MainForm != null)
            {
                HHSConsts.MainForm.RefreshMessageListBox(false, false);
            }
            return _delworkTable;
        }
        public static SQLCEDeliveryWorkTable DeliveryWorkTable(string tablename, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);
            _delworkTable = new SQLCEDeliveryWorkTable(MainDB, tablename, siteno, inAlready);
            _workTable = _delworkTable;
            _dictSiteDBs[siteno] = _delworkTable;
            _currentSiteNo = siteno;
            return _delworkTable;
        }

        public static SQLCEInventoryWorkTable InventoryWorkTable(String name, bool allowNew, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);

            _invworkTable = new SQLCEInventoryWorkTable(MainDB, name, allowNew, siteno, inAlready);
            _workTable = _invworkTable;
            _dictSiteDBs[siteno] = _invworkTable;
            _currentSiteNo = siteno;
            if (HHSConsts.MainForm != null)
            {
                HHSConsts.MainForm.RefreshMessageListBox(false, false);
            }
            return _invworkTable;
        }
        public static SQLCEInventoryWorkTable InventoryWorkTable(string tablename, String SiteNo)
        {
            int siteno = HHSUtils2.TryConvertToInt32(SiteNo);
            bool inAlready = _dictSiteDBs.ContainsKey(siteno);
            _invworkTable = new SQLCEInventoryWorkTable(MainDB, tablename, siteno, inAlready);
            _workTable = _invworkTable;
            _dictSiteDBs[siteno] = _invworkTable;
            _currentSiteNo = siteno;
            return _invworkTable;
        }

        /// <summary>
        /// Returns the most recent delivery table from either DeliveryWorkTable overload, or null
        /// before the first call.
        /// </summary>
        public static SQLCEWorkTable CurrentDeliveryWorkTable
        {
            get
            {
                return _delworkTable;
            }
        }
        public static SQLCEWorkTable CurrentInventoryWorkTable
        {
            get
            {
                return _invworkTable;
            }
        }

        private static clsProgressBar _progressBar = null;
        /// <summary>
        /// Stays 0, which CurrentSiteDB treats as no site, until a site is looked up.
        /// </summary>
        private static int _currentSiteNo = 0;

        public static clsProgressBar ProgressBar
        {
            get
            {
                return _progressBar;
            }
            set
            {
                _progressBar = value;
            }
        }

        /// <summary>
        /// All progress helpers do nothing, or return true, when no progress bar is assigned, so
        /// data code can call them unconditionally.
        /// </summary>
        public static void ProgressRecordCount(long reccnt, String unitType, String msg)
        {
            if (_progressBar != null)
            {
                _progressBar.SetResponseInfo(msg, unitType, reccnt);
            }
        }
        public static void ProgressError(int code, String desc)
        {
            // Records the error and cancels the bar, so a pending CheckContinue can see that the
            // operation stopped.
            if (_progressBar != null)
            {
                _progressBar.SetErrorMessage(code, desc);
                _progressBar.Cancel();
            }
        }
      
        public static void ProgressInc()
        {
            if (_progressBar != null)
            {
                // A false result from the bar's ProgressInc is turned into a ProgressException,
                // which unwinds the caller's loop.
                if (!_progressBar.ProgressInc())
                {
                    throw new ProgressException();
                }
            }
        }
      
        public static bool Progress(int recsSoFar)
        {
            if (_progressBar != null)
            {
                // Callers stop when this is false. Without a bar it is always true.
                return _progressBar.Progress(recsSoFar);
            }
            return true;
        }
       
        public static void IgnoreProgress(bool ignore)
        {
            if (_progressBar != null)
            {
                _progressBar.IgnoreDone = ignore;
            }
        }
        public static bool ProgressDone()
        {
            if (_progressBar != null)
            {
                // Marks the bar done before asking whether to continue, and returns that answer.
                _progressBar.Done();
                return _progressBar.CheckContinue();
            }
            return true;
        }
       
        public static void ProgressSubrange(double start, double end)
        {
            if (_progressBar != null)
            {
                _progressBar.SetSubrange(start, end);
            }
        }
    }
}
