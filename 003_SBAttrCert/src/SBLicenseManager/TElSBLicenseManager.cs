/*
 * Keeps one license key and forwards each new, non-empty key to SBUtils.Unit.SetLicenseKey. The
 * key can be set directly, read from a file, or read from a registry key's default value. The file
 * and registry setters both end in SetLicenseKey, so LicenseKey returns whatever key any of the
 * three routes set last. LicenseKeyFile and RegistryKey each keep the last value that was set
 * through them.
 */
namespace SBLicenseManager
{
	using SBUtils;
	using Microsoft.Win32;
	using System.IO;


	
	public class TElSBLicenseManager : TSBControlBase  
	{
		private string FLicenseKey;
		private string FLicenseKeyFile;
		private RegistryKey FRegistryKey;

		void SetLicenseKey(string Value)
		{
			

			// Setting the same key again does nothing; a null or empty key is stored but not
			// forwarded.
			if (SBUtils.Unit.CompareStr(Value, FLicenseKey) != 0)
			{
				if ((Value != null ? Value.Length : 0) > 0)
					SBUtils.Unit.SetLicenseKey(Value);
				FLicenseKey = Value;
			}
		}

		void SetLicenseKeyFile(string Value)
		{
			byte[] buf;
			FileStream fileStr;
			
			

			buf = null;
			if (SBUtils.Unit.CompareStr(Value, FLicenseKeyFile) != 0)
			{
				if ((Value != null ? Value.Length : 0) > 0)
				{
					// The file is opened before FLicenseKeyFile changes, so a missing file throws
					// and leaves the stored path as it was.
					fileStr = new FileStream(Value, FileMode.Open, FileAccess.Read);
					try
					{
						SBUtils.Unit.SetLength(ref buf, (int)(fileStr.Length));
						fileStr.Read(buf, 0, (buf != null ? buf.Length : 0));
					}
					finally
					{
						fileStr.Close();
					}
					// The file's entire contents, turned into a string by StringOfBytes, become
					// the key.
					SetLicenseKey(SBUtils.Unit.StringOfBytes(buf));
					buf = null;
				}
				FLicenseKeyFile = Value;
			}
		}

		void SetRegistryKey(RegistryKey Value)
		{
			string key;
			bool complete;
			
			

			if (Value != FRegistryKey)
			{
				// Read the license key here.
				complete = false;
				// Reads the key's unnamed default value; a null Value or a missing default value
				// throws here, before FRegistryKey is changed.
				key = Value.GetValue("").ToString();
				SetLicenseKey(key);
				complete = true;
				if (complete)
					FRegistryKey = Value;
				else
					throw new ESecureBlackboxError("Failed to read license key");
			}
		}

		public TElSBLicenseManager() : base()
		{
			FLicenseKey = "";
			FLicenseKeyFile = "";
			FRegistryKey = null;
		}

		public RegistryKey RegistryKey
		{
			get
			{
				return FRegistryKey;
			}
			set
			{
				SetRegistryKey(value);
			}
		}
    
		public string LicenseKey
		{
			get
			{
				return FLicenseKey;
			}
			set
			{
				SetLicenseKey(value);
			}
		}
		public string LicenseKeyFile
		{
			get
			{
				return FLicenseKeyFile;
			}
			set
			{
				SetLicenseKeyFile(value);
			}
		}
	}
}
