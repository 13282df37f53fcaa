/*
 * Reads and writes Bluetooth pairing data per model prefix in the main database settings. The list
 * sits under keys "prefix:0", "prefix:1", and so on, each valued "address:name", and an empty
 * value ends it. The current device sits under "prefix:address" and "prefix:name". Loading the
 * list also sets the static PairedAddress, which Display reads, so Display reflects whichever list
 * was loaded last.
 */
using System;
using System.Collections.Generic;
using PDAClient.Models;
using PDAClient.REST;

namespace PDAClient.Printing
{
    public class BluetoothPairingInfo
    {
        public string        Name         { get; set; }
        public string        Address      { get; set; }
        /// <summary>
        /// Text after the last underscore of Name, e.g. "MX_1234" gives "1234", or all of Name if
        /// it has no underscore.
        /// </summary>
        public string        SerialNo     { get { string[] parts = Name.Split(new char[] { '_' }); return parts[parts.Length - 1]; } }
        public long          BthAddress   { get { return HHSUtils2.TryConvertToInt64(Address, 0L); } }
        /// <summary>
        /// Adds " (paired)" only when Address is non-empty and equals the shared PairedAddress.
        /// </summary>
        public string        Display      { get { return SerialNo + (String.IsNullOrEmpty(Address) || Address != PairedAddress ? "" : " (paired)"); } }
        public static string PairedAddress;
    }

    public class BluetoothUtils
    {
        public static List<BluetoothPairingInfo> GetBluetoothPairingList(string modelPrefix)
        {
            List<BluetoothPairingInfo> list = new List<BluetoothPairingInfo>();
            BluetoothPairingInfo       curr = GetCurrentBluetoothSettings(modelPrefix);

            // Reset first, so a match from an earlier load or another prefix does not carry over
            // when this list has none.
            BluetoothPairingInfo.PairedAddress = "";

            // Stops at the first index whose setting is empty, so entries after a gap are never
            // read.
            for (int i = 0;; i++)
            {
                string csv   = DBInstance.MainDB.GetSetting(modelPrefix + ":" + i);
                if (csv == "")
                    break;

                BluetoothPairingInfo info = new BluetoothPairingInfo();
                string[]            parts = csv.Split(new char[] { ':' });

                // A value with no colon is skipped, but the index still moves on.
                if (parts.Length > 1)
                {
                    string name;

                    // The address is the text before the first colon and the name is everything
                    // after it, e.g. "A1B2:Printer:X" gives Address "A1B2" and Name "Printer:X".
                    name = parts[1];
                    if (parts.Length > 2)
                        for (int j = 2; j < parts.Length; j++)
                            name = name + ":" + parts[j];

                    info.Name    = name;
                    info.Address = parts[0];  
                    if (info.Address == curr.Address)
                        BluetoothPairingInfo.PairedAddress = info.Address;
                    list.Add(info);
                }
            }
            return list;
        }

        public static List<BluetoothPairingInfo> ClearBluetoothPairingList(string modelPrefix)
        {
            for (int i = 0;; i++)
            {
                string key  = modelPrefix + ":" + i;
                string csv  = DBInstance.MainDB.GetSetting(key);

                // Blanks keys in order up to the first empty one, the same stopping rule the
                // loader uses.
                if (csv == "")
                    break;
                DBInstance.MainDB.SaveSetting(key, "");
            }
            return new List<BluetoothPairingInfo>();
        }

        public static List<BluetoothPairingInfo> SaveBluetoothPairingList(List<BluetoothPairingInfo> list, string modelPrefix)
        {
            if (list != null)
            {
                // Clearing first stops a shorter new list from leaving stale higher-index entries
                // behind.
                ClearBluetoothPairingList(modelPrefix);
                for (int i = 0; i < list.Count; i++)
                {
                    BluetoothPairingInfo info = list[i];
                    string key = modelPrefix + ":" + i;
                    string val = info.Address + ":" + info.Name;

                    DBInstance.MainDB.SaveSetting(key, val);
                }
                return list;
            }
            // A null list only clears the stored entries and returns an empty list.
            return ClearBluetoothPairingList(modelPrefix);
        }

        public static BluetoothPairingInfo GetCurrentBluetoothSettings(string modelPrefix)
        {
            BluetoothPairingInfo info = new BluetoothPairingInfo();

            info.Address = DBInstance.MainDB.GetSetting(modelPrefix + ":address");
            info.Name    = DBInstance.MainDB.GetSetting(modelPrefix + ":name");
            return info;
        }
        public static BluetoothPairingInfo SaveCurrentBluetoothSettings(BluetoothPairingInfo info, string modelPrefix)
        {
            // A null argument saves the Address and Name of a fresh, empty info object.
            if (info == null)
                info = new BluetoothPairingInfo();
            DBInstance.MainDB.SaveSetting(modelPrefix + ":address", info.Address);
            DBInstance.MainDB.SaveSetting(modelPrefix + ":name", info.Name);
            return info;
        }
    }
}
