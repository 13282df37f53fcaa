/*
 * Reads and writes the main handheld database's settings, user record, site mappings and per-site
 * inventory headers, and keeps in-memory lookups built from the site mappings. GetSiteMappings
 * loads the sitemapping table once into CachedSiteMappings, and the dictionary and sorted lists
 * are each built lazily from that list the first time they are asked for. SaveSiteMappingData
 * rewrites the table and resets every cache, so later lookups are rebuilt from the saved entries.
 * Most database methods open their own connection, report any exception through ReportException
 * and return a default value instead of throwing. Header helpers that take a connection let one
 * open connection serve a read followed by a delete.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Data;
using PDAClient.Models;

namespace PDAClient
{
    public class SQLCEHHSMainDB : SQLCEHHSDBUtils
    {
        /// <summary>
        /// Holds every site mapping loaded from the database or saved by SaveSiteMappingData. Once
        /// set, even to an empty list, the table is not re-read until SaveSiteMappingData replaces
        /// it.
        /// </summary>
        List<SiteMappingModel> CachedSiteMappings = null;
        /// <summary>
        /// Maps location_num to site_no. Because it is filled with SortedList.Add, a repeated
        /// location_num among the mappings throws while it is being built.
        /// </summary>
        SortedList<string, int> CachedSortedLocationSiteNumbers = null;
        /// <summary>
        /// Maps sortKey to mapping, with an extra placeholder entry under the empty key so that
        /// callers can offer a blank choice.
        /// </summary>
        SortedList<string, SiteMappingModel> CachedSortedLocationStations = null;
        /// <summary>
        /// Maps site_no_string to mapping. Dictionary.Add throws if two mappings share a site
        /// number string.
        /// </summary>
        Dictionary<string, SiteMappingModel> CachedSiteLocationDictionary = null;

        public SQLCEHHSMainDB()
            : base(0)
        {
        }
        public List<Models.WorkTableEntry> GetWorkTableEntries()
        {
            // Passes 0 to the overload, the same value this class gives its base constructor.
            return GetWorkTableEntries(0);
        }
        public void SetCurrentSiteNumber(string sitenoStr)
        {
            // The text is converted with HHSUtils2.TryConvertToInt32, and the resulting number is
            // what the main inventory table is recreated for.
            RecreateMainInventoryTable(HHSUtils2.TryConvertToInt32(sitenoStr));
        }
        public string GetCurrentSiteNumber()
        {
            ExceptionLoggingService.Instance.BeginAction("GetCurrentSiteNumber");
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    // Reads the ID column of the inventory table as the current site number. A
                    // null or empty result is turned into "" on the next line, so callers never
                    // get null.
                    string siteNo = (string)(ExecuteScalar(conn, "SELECT ID FROM inventory"));
                    siteNo = string.IsNullOrEmpty(siteNo) ? "" : siteNo;
                    ExceptionLoggingService.Instance.WriteLog(LoggingLevel.Verbose, "SQLCEHHSMainDB.GetCurrentSiteNumber<'" + siteNo + "'");
                    return siteNo;
                }
                catch (Exception e)
                {
                    // Any failure, including a value that cannot be cast to string, is reported
                    // and turns into an empty site number.
                    ReportException("GetCurrentSiteNumber", e, true);
                    return "";
                }
                finally
                {
                    conn.Close();
                    ExceptionLoggingService.Instance.EndAction("GetCurrentSiteNumber");
                }
            }
        }
        public void SaveSetting(string name, string val)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();
                try
                {
                    // The condition text has no operator between the column and the parameter, so
                    // the parameter's Comparator form has to complete it. The delete comes before
                    // the insert so each setting name is left with only the one new row.
                    ExecuteNonQuery(conn,
                        ReplaceParameters("DELETE FROM hhs_settings WHERE setting_name@setting_name",
                            new HHSParameter("@setting_name",name).Comparator()));
                    // The delete and the insert run without a transaction. If the insert fails,
                    // the old row is already gone and GetSetting will return "".
                    ExecuteNonQuery(conn,
                        ReplaceParameters("INSERT INTO hhs_settings (setting_name, setting_value) VALUES (@setting_name, @setting_value)",
                            new HHSParameter("@setting_name",name),
                            new HHSParameter("@setting_value",val)));
                }
                catch (Exception e)
                {
                    ReportException("SaveSetting", e);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        public string GetSetting(string name)
        {
            ExceptionLoggingService.Instance.BeginAction("SQLCEHHSMainDB.GetSetting>" + name);
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();
                try
                {
                    // A missing setting, an empty value and a failed read all come back as "", so
                    // callers cannot tell them apart.
                    string setting = (string)ExecuteScalar(conn,
                        ReplaceParameters("SELECT setting_value FROM hhs_settings WHERE setting_name@setting_name",
                            new HHSParameter("@setting_name",name).Comparator()));
                    ExceptionLoggingService.Instance.EndAction("SQLCEHHSMainDB.GetSetting<'" + (string.IsNullOrEmpty(setting) ? "" : setting) + "'");
                    return string.IsNullOrEmpty(setting) ? "" : setting;
                }
                catch (Exception e)
                {
                    ReportException("GetSetting", e, true);
                    ExceptionLoggingService.Instance.EndAction("SQLCEHHSMainDB.GetSetting<''");
                    return "";
                }
                finally
                {
                    conn.Close();
                }
            }

        }
        public string SiteLocationAndName(string siteno)
        {
            ExceptionLoggingService.Instance.Coverage("SQLCEHHSMainDB.SiteLocName");
            // Builds the site dictionary and its cache on the first call.
            Dictionary<string, SiteMappingModel> SiteLocationDictionary = GetSiteLocationDictionary();
            // Example: location_num "1234" with site_name "Main" gives "1234 - Main". With an
            // empty site_name the result is just "1234".
            if (SiteLocationDictionary.ContainsKey(siteno))
            {
                string locn = SiteLocationDictionary[siteno].location_num;
                string station = SiteLocationDictionary[siteno].site_name;
                if (string.IsNullOrEmpty(station))
                {
                    return locn;
                }
                else
                {
                    return locn + " - " + station;
                }
            }

            // Null means the site number is not in the mappings. It is not an empty string.
            return null;
        }
        public string SiteName(string siteno)
        {
            Dictionary<string, SiteMappingModel> SiteLocationDictionary = GetSiteLocationDictionary();
            if (SiteLocationDictionary.ContainsKey(siteno))
                return SiteLocationDictionary[siteno].site_name;

            return null;
        }
        public string SiteLocation(string siteno)
        {
            Dictionary<string, SiteMappingModel> SiteLocationDictionary = GetSiteLocationDictionary();
            if (SiteLocationDictionary.ContainsKey(siteno))
                return SiteLocationDictionary[siteno].location_num;

            return null;
        }
        /// <summary>
        /// The dictionary is built once, from the cached mapping list. After that it is returned as
        /// the same instance until SaveSiteMappingData clears it.
        /// </summary>
        public Dictionary<string, SiteMappingModel> GetSiteLocationDictionary()
        {
            if (CachedSiteLocationDictionary == null)
            {
                List<SiteMappingModel> sites = GetSiteMappings();

                CachedSiteLocationDictionary = new Dictionary<string, SiteMappingModel>();
                foreach (SiteMappingModel sm in sites)
                {
                    CachedSiteLocationDictionary.Add(sm.site_no_string, sm);
                }
            }
            return CachedSiteLocationDictionary;
        }
        public int LocationSiteNumber(string location)
        {
            // Returns 0 when the location is unknown, so a real site numbered 0 cannot be told
            // apart from a miss.
            int siteno = 0;
            SortedList<string, int> SortedLocationSiteNumbers = GetSortedLocationSiteNumbers();

            if (SortedLocationSiteNumbers.ContainsKey(location))
            {
                siteno = SortedLocationSiteNumbers[location];
            }

            return siteno;
        }
        /// <summary>
        /// Any rectype other than None only switches on the filter. The specific value is not
        /// otherwise used. With None, the caller gets the shared cached list itself.
        /// </summary>
        public SortedList<string, SiteMappingModel> GetSortedLocationStations(HHSConsts.RecordTypes rectype)
        {
            SortedList<string, SiteMappingModel> SortedLocationStations = GetSortedLocationStations();
            if (rectype != HHSConsts.RecordTypes.None)
            {
                // A new list is built so that filtering leaves the cached list untouched.
                SortedList<string, SiteMappingModel> listLocationStations = new SortedList<string, SiteMappingModel>();
                List<WorkTableEntry> worklist = GetWorkTableEntries();

                foreach (SiteMappingModel sm in SortedLocationStations.Values)
                {
                    int siteNo = sm.site_no;
                    // Entries numbered 0, such as the blank placeholder, are kept under the empty
                    // key without checking the work table. SortedList.Add throws if more than one
                    // such entry reaches this point.
                    if (siteNo == 0)
                    {
                        listLocationStations.Add("", sm);
                        continue;
                    }

                    // A site is kept if at least one work table entry has its number. The scan
                    // stops at the first match, so the cost is at most sites times entries.
                    foreach (WorkTableEntry wte in worklist)
                    {
                        if (wte.siteNo == siteNo)
                        {
                            listLocationStations.Add(sm.sortKey, sm);
                            break;
                        }
                    }
                }

                return listLocationStations;
            }
            else
            {
                return SortedLocationStations;
            }
        }
        public SortedList<string, SiteMappingModel> GetSortedLocationStations()
        {
            if (CachedSortedLocationStations == null)
            {
                List<SiteMappingModel> sites = GetSiteMappings();
                CachedSortedLocationStations = new SortedList<string, SiteMappingModel>();
                // The blank placeholder is added first under the empty key, so it sorts ahead of
                // every real site.
                CachedSortedLocationStations.Add("", new SiteMappingModel() { location_num = "", site_name = "", site_no_string = "" });

                // The two static maxima are reset and then recomputed over all mappings in a full
                // first pass. Only after that does the second pass read sortKey, so anything in
                // SiteMappingModel that uses these statics sees the totals for the whole list.
                SiteMappingModel.max_location_len = 0;
                SiteMappingModel.max_preceding_digits = 0;

                foreach (SiteMappingModel sm in sites)
                {
                    // Example: preceding-digit counts of 2, 4 and 3 leave max_preceding_digits at
                    // 4. Location lengths of 5 and 7 leave max_location_len at 7.
                    if (sm.precedingDigits > SiteMappingModel.max_preceding_digits)
                    {
                        SiteMappingModel.max_preceding_digits = sm.precedingDigits;
                    }
                    if (sm.location_num.Length > SiteMappingModel.max_location_len)
                    {
                        SiteMappingModel.max_location_len = sm.location_num.Length;
                    }
                }

                foreach (SiteMappingModel sm in sites)
                {
                    // SortedList.Add throws on a repeated sortKey, and also if a mapping's sortKey
                    // is the empty key already taken by the placeholder.
                    CachedSortedLocationStations.Add(sm.sortKey, sm);
                }
            }
            return CachedSortedLocationStations;
        }
        public SortedList<string, int> GetSortedLocationSiteNumbers()
        {
            // Built once from the cached mappings and keyed by location text. LocationSiteNumber
            // depends on this map.
            if (CachedSortedLocationSiteNumbers == null)
            {
                List<SiteMappingModel> sites = GetSiteMappings();
                CachedSortedLocationSiteNumbers = new SortedList<string, int>();

                foreach (SiteMappingModel sm in sites)
                {
                    CachedSortedLocationSiteNumbers.Add(sm.location_num, sm.site_no);
                }
            }
            return CachedSortedLocationSiteNumbers;
        }
        public List<SiteMappingModel> GetSiteMappings()
        {
            if (CachedSiteMappings == null)
            {
                // The list is assigned before the query runs. An empty or failed result is
                // therefore cached as an empty list and is not retried.
                CachedSiteMappings = new List<SiteMappingModel>();
                // Uses the base class overload that takes no connection, unlike most methods here,
                // which open their own.
                DataSet ds = ExecuteQuery("SELECT * FROM sitemapping");
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (DataRow rec in ds.Tables[0].Rows)
                    {
                        SiteMappingModel sm = new SiteMappingModel();
                        // Only these five columns are copied. Every value goes through ToString,
                        // so database nulls become empty strings.
                        sm.site_no_string = rec["site_no"].ToString();
                        sm.location_num = rec["location_num"].ToString();
                        sm.station_name = rec["station_name"].ToString();
                        sm.station_street = rec["station_street"].ToString();
                        sm.station_city = rec["station_city"].ToString();

                        this.CachedSiteMappings.Add(sm);
                    }
                }
            }
            return CachedSiteMappings;
        }
        public int SaveSiteMappingData(JsonSiteMappingModel siteMappings)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    int nRecCount = 0;
                    // The mapping list is replaced with a fresh list that is filled while saving,
                    // so afterwards it matches the saved entries without re-reading the table. The
                    // derived caches are cleared so they are rebuilt lazily from it.
                    CachedSiteMappings = new List<SiteMappingModel>();
                    CachedSortedLocationSiteNumbers = null;
                    CachedSortedLocationStations = null;
                    CachedSiteLocationDictionary = null;

                    // The record count is announced before the subrange is set, and the loop
                    // reports its position after each insert.
                    DBInstance.ProgressRecordCount(siteMappings.EntryCount, "items", "Saving...");
                    DBInstance.ProgressSubrange(0.2, 1.0);
                    // Every existing mapping is removed before the new entries are inserted, so
                    // the table ends up holding only this download.
                    ExecuteNonQuery(conn, "DELETE FROM sitemapping");
                    
                    for (int i = 0; i < siteMappings.EntryCount; i++)
                    {
                        // Each entry is added to the cache before its insert. If an insert throws,
                        // the cache keeps the entries up to and including the failing one.
                        SiteMappingModel model = siteMappings.GetEntry(i, false);
                        CachedSiteMappings.Add(model);

                        ExecuteNonQuery(conn,
                            ReplaceParameters(@"INSERT INTO sitemapping (site_no,location_num,station_name,station_street,station_city) VALUES (@site_no,@location_num,@station_name,@station_street,@station_city)",
                        new HHSParameter("@site_no", model.site_no), 
                        new HHSParameter("@location_num", model.location_num),
                        new HHSParameter("@station_name", model.station_name),
                        new HHSParameter("@station_street", model.station_street),
                        new HHSParameter("@station_city", model.station_city)));
                        
                        // The result of each per-row Progress call is ignored. Only the final call
                        // after the loop decides whether the save is reported as cancelled.
                        DBInstance.Progress(++nRecCount);
                        
                    }

                    // When Progress returns false, the method returns -1 without calling
                    // ProgressDone. The rows already inserted stay in the table.
                    if (!DBInstance.Progress(nRecCount))
                    {
                        return -1;
                    }

                    DBInstance.ProgressDone();
                    // On success the result is the number of entries received, which equals the
                    // number of rows inserted.
                    return siteMappings.EntryCount;
                }
                catch (Exception e)
                {
                    ReportException("SaveSiteMappingData", e, true);
                    // Errors return -1 after being reported both to the log and to the progress
                    // display.
                    DBInstance.ProgressError(0, e.Message);
                    return -1;
                }
                finally
                {
                    conn.Close();
                    // CloseCache is called on the source model whether the save succeeded, was
                    // cancelled or failed.
                    siteMappings.CloseCache();
                }
            }
        }
        public UserSite GetUserSite()
        {
            ExceptionLoggingService.Instance.BeginAction("GetUserSite");
            // An empty UserSite is created first. If the table is empty or the read fails, the
            // caller gets this object with its defaults rather than null.
            UserSite user = new UserSite();

            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    DataSet ds = ExecuteQuery(conn, "SELECT * FROM user_site");
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Only the first row is read, because SaveUserSite keeps the table at a
                        // single row.
                        DataRow row = ds.Tables[0].Rows[0];
                        user.ID = row["ID"].ToString();
                        user.pword = row["pword"].ToString();
                        user.site_no = row["site_no"].ToString();
                        user.serial_no = row["serial_no"].ToString();
                        user.IP = row["IP"].ToString();
                        user.Port_no = row["Port_no"].ToString();
                        // These two columns are read into the _str properties, while SaveUserSite
                        // writes the change_list and trackRedem properties.
                        user.change_list_str = row["change_list"].ToString();
                        user.trackRedem_str = row["trackRedem"].ToString();
                        user.location_guess = row["location_guess"].ToString();
                        user.ig_guess = row["ig_guess"].ToString();
                    }
                }
                catch (Exception e)
                {
                    ReportException("GetUserSite", e, true);
                }
                finally
                {
                    conn.Close();
                    ExceptionLoggingService.Instance.EndAction("GetUserSite<" + user.site_no_int.ToString());

                }
            }

            return user;
        }
        public void SaveUserSite(UserSite usersite)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();
                try
                {
                    // Clearing the table before inserting keeps user_site at exactly one row. As
                    // with SaveSetting, a failed insert leaves the table empty.
                    ExecuteNonQuery(conn, "DELETE FROM user_site");
                    ExecuteNonQuery(conn,
                        ReplaceParameters(
                            @"INSERT INTO user_site (ID,pword,site_no,serial_no,IP,Port_no,change_list,trackRedem,location_guess,ig_guess) VALUES (@ID,@pword,@site_no,@serial_no,@IP,@Port_no,@change_list,@trackRedem,@location_guess, @ig_guess)",
                            new HHSParameter("@ID",usersite.ID),
                                new HHSParameter("@pword",usersite.pword),
                                new HHSParameter("@site_no",usersite.site_no),
                                new HHSParameter("@serial_no",usersite.serial_no),
                                new HHSParameter("@IP",usersite.IP),
                                new HHSParameter("@Port_no",usersite.Port_no),
                                new HHSParameter("@change_list",usersite.change_list),
                                new HHSParameter("@trackRedem",usersite.trackRedem),
                                 new HHSParameter("@location_guess", usersite.location_guess),
                                new HHSParameter("@ig_guess", usersite.ig_guess)));
                }
                catch (Exception e)
                {
                    ReportException("SaveUserSite", e);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        public void SetSiteDataFetched(int siteNo, bool bFetched)
        {
            // Opens no connection here and relies on the base class overload. The flag is stored
            // as 1 or 0, the same values the fetched checks elsewhere compare with '0'.
            this.ExecuteNonQuery( ReplaceParameters("UPDATE invHeader SET fetched=@fetched WHERE siteno@siteno",
                new HHSParameter("@fetched", bFetched ? 1 : 0),
                    new HHSParameter("@siteno", siteNo.ToString()).Comparator()));
        }
        public void SaveSiteQueryInfo(SiteQueryInfo sqinfo)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    // The old header for this site is deleted first, and its fetched flag is
                    // copied into sqinfo. Re-saving a site's query therefore keeps its fetched
                    // status, and the caller's object is changed.
                    sqinfo.fetched_bool = DeleteSiteQueryInfo(conn, sqinfo.siteno_int);
                    // The ID column is filled from the @version parameter with the fixed value
                    // "4". The filename column is always written as an empty string.
                    ExecuteNonQuery(conn,
                        ReplaceParameters("INSERT INTO invHeader (ID, filename, sDept, eDept, siteno, ItemGroupID, useItemGroupID, fetched) VALUES (@version, '', @sdept, @edept, @siteno, @ItemGroupID, @useItemGroupID, @fetched)",
                                new HHSParameter("@version",(4).ToString()),
                                new HHSParameter("@sdept",sqinfo.sDept),
                                new HHSParameter("@edept",sqinfo.eDept),
                                new HHSParameter("@siteno",sqinfo.siteno),
                                new HHSParameter("@ItemGroupID",sqinfo.ItemGroupID),
                                new HHSParameter("@useItemGroupID",sqinfo.useItemGroupID),
                                new HHSParameter("@fetched",sqinfo.fetched)
                            )
                        );
                    ExceptionLoggingService.Instance.WriteLog(LoggingLevel.Verbose,
                        "SQLCEHHSMainDB.SaveSiteQueryInfo sDept,eDept,siteno,ItemGroupID,useItemGroupID,fetched=" +
                        sqinfo.sDept + "," + sqinfo.eDept + "," + sqinfo.siteno + ",'" + sqinfo.ItemGroupID + "'," +
                        sqinfo.useItemGroupID.ToString() + "," + sqinfo.fetched.ToString());
                }
                catch (Exception e)
                {
                    ReportException("SQLCEHHSMainDB.SaveSiteQueryInfo", e);
                }
                finally
                {
                    conn.Close();
                }
            }
        }
        public SiteQueryInfo GetSiteQueryInfo(int siteNo)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    // Returning inside try still runs the finally block, so the connection is
                    // closed before the caller receives the result.
                    return GetSiteQueryInfo(conn, siteNo);
                }
                catch (Exception e)
                {
                    ReportException("SQLCEHHSMainDB.GetSiteQueryInfo", e, true);
                }
                finally
                {
                    conn.Close();
                }
            }
            // Reached only after an exception. It gives the same default a site with no header row
            // would get: the site number, with fetched set to false.
            return new SiteQueryInfo()
                {
                    siteno = siteNo.ToString(),
                    fetched_bool = false
                };
        }

        SiteQueryInfo GetSiteQueryInfo(SqlCeConnection conn, int siteNo)
        {
            // Defaults are set first, so a site with no header row yields fetched false and empty
            // department and group fields.
            SiteQueryInfo sqinfo = new SiteQueryInfo()
                {
                    siteno = siteNo.ToString(),
                    fetched_bool = false
                };

            DataSet ds = 
                        ExecuteQuery(conn, 
                        ReplaceParameters("SELECT * FROM invHeader WHERE siteno@siteno",
                            new HHSParameter("@siteno", siteNo.ToString()).Comparator()));
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // If several headers share the site number, only the first row is used.
                DataRow row = ds.Tables[0].Rows[0];
                sqinfo.sDept = row["sDept"].ToString();
                sqinfo.eDept = row["eDept"].ToString();
                sqinfo.ItemGroupID = row["ItemGroupID"].ToString();
                sqinfo.useItemGroupID_str = row["useItemGroupID"].ToString();
                sqinfo.fetched_str = row["fetched"].ToString();
            }

            return sqinfo;
        }
        public bool DeleteSiteQueryInfo(int siteNo)
        {
            using (SqlCeConnection conn = new SqlCeConnection(connectionString))
            {
                conn.Open();

                try
                {
                    // Wraps the connection overload. Any failure is reported and gives false, the
                    // same result as a site that had no fetched header.
                    return DeleteSiteQueryInfo(conn, siteNo);
                }
                catch (Exception e)
                {
                    ReportException("SQLCEHHSMainDB.DeleteSiteQueryInfo", e, true);
                }
                finally
                {
                    conn.Close();
                }
            }

            return false;
       }

        bool DeleteSiteQueryInfo(SqlCeConnection conn, int siteNo)
        {
            // The header is read before deleting so that its fetched flag can be returned. Callers
            // like SaveSiteQueryInfo use that flag to carry the status over to a new row.
            SiteQueryInfo sqinfo = GetSiteQueryInfo(conn, siteNo);

            string where = "WHERE siteno@siteno";
            where = ReplaceParameters(where,
                new HHSParameter("@siteno", siteNo.ToString()).Comparator());
            

            // Removes every header row for the site, not only the one read above.
            ExecuteNonQuery(conn, "DELETE FROM invHeader " + where);
            // Reflects the first row's fetched value from before the delete, or false if the site
            // had no header.
            return sqinfo.fetched_bool;
        }

        public List<string> SiteNumberStrings(bool bWithInventory)
        {
            List<string> numbers = new List<string>();
            DataSet ds = ExecuteQuery("SELECT siteno, fetched FROM invHeader");
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow rec in ds.Tables[0].Rows)
                {
                    string siteno = rec["siteno"].ToString();
                    string bfetched = rec["fetched"].ToString();
                    // Site "0" and sites whose own database does not exist are always left out.
                    if (siteno != "0" && SQLCEHHSDBUtils.SiteDBExists(siteno))
                    {
                        // if check for fetched inventory, make sure that the
                        // fetched flag is NOT false and that the database
                        // exists with inventory.
                        //
                        // When we are about to save inventory, we don't
                        // care about the fetched flag and just want to
                        // make sure the DB exists and has entries.
                        if (!bWithInventory || bfetched != "0")
                        {
                            numbers.Add(siteno);
                        }
                    }
                }
            }

            return numbers;
        }
        public bool SiteHasInventory(string siteno)
        {
            if (SQLCEHHSDBUtils.SiteDBExists(siteno))
            {
                // True only when the site's database exists and at least one of its header rows
                // has fetched other than '0'. COUNT(*) is cast straight to int for the comparison.
                return ((int)this.ExecuteScalar(
                    ReplaceParameters(
                        "SELECT COUNT(*) FROM invHeader WHERE siteno@siteno AND fetched <> '0'",
                            new HHSParameter("@siteno", siteno).Comparator())
                        ) != 0);
            }

            return false;
        }
        public SortedList<string, SiteMappingModel> GetSortedSitesWithInventory()
        {
            ExceptionLoggingService.Instance.BeginAction("GetSortedSitesWithInventory");
            // Starts from the shared cached sorted list, which includes the blank placeholder, and
            // builds a new filtered list without changing the cache.
            SortedList<string, SiteMappingModel> SortedLocationStations = GetSortedLocationStations();
            SortedList<string, SiteMappingModel> listLocationStations = new SortedList<string, SiteMappingModel>();

            try
            {
                foreach (SiteMappingModel sm in SortedLocationStations.Values)
                {
                    // As in the filtered GetSortedLocationStations, entries numbered 0 are kept
                    // under the empty key, and Add would throw on a second one.
                    int siteNo = sm.site_no;
                    if (siteNo == 0)
                    {
                        listLocationStations.Add("", sm);
                        continue;
                    }

                    // is there inventory?
                    if (SiteHasInventory(sm.site_no_string))
                    {
                        listLocationStations.Add(sm.sortKey, sm);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // EndAction runs even when an exception propagates. The count is logged only on
                // success.
                ExceptionLoggingService.Instance.EndAction("GetSortedSitesWithInventory");
            }
            ExceptionLoggingService.Instance.WriteLog(LoggingLevel.Info, "SQLCEHHSMainDB.GetSortedSitesWithInventory # of sites=<" + listLocationStations.Count.ToString());
            return listLocationStations;
        }
    }
}
