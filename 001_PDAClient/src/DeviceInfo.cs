using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PDAClient
{
	/// <summary>
	/// Lazily created single instance that reports the device vendor from the OEM info string.
	/// </summary>
	public class DeviceInfo
	{
		

		const int SPI_GETOEMINFO = 258;
		
		private DeviceInfo()
		{
			showKeyBoard = false;
			SymbolDevice = false;
		}

		#region Signleton

		private static DeviceInfo instance;

		public static DeviceInfo GetInstance()
		{
			try
			{
				if (instance == null)
				{
					instance = new DeviceInfo();
				}
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "DeviceInfo.GetInstance");
			}

			return instance;

		}

		#endregion



		#region Public Methods


		/// <summary>
		/// Fixed values, not read from the hardware.
		/// </summary>
		public int getScreenWidth()
		{
			return 246;
		}
		public int GetScreenHeight()
		{
			return 300;
		}
		
		

		


		//help fix the A1321 message on PSC Falcon
		// The OEM text is written into pvParam's own characters, as Windows CE passes strings
		// (UTF-16, in place); CharSet.Unicode keeps that on the desktop runtime, whose default
		// would hand the call a converted copy.
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		public static extern int SystemParametersInfo(int uiAction, int uiParam, string pvParam, int fWinIni);

		private static string GetOemInfo()
		{
			string infoBuffer = new string(' ', 100);
			try
			{
				
				SystemParametersInfo(SPI_GETOEMINFO, 200, infoBuffer, 0);

				//Now truncate it to only the valid data within
				// the buffer, The 0x00 termination character.
				infoBuffer = infoBuffer.Substring(0, infoBuffer.IndexOf('\0'));
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "DeviceInfo.GetOemInfo");
			}

			return infoBuffer;
		}

		private bool showKeyBoard;
		public bool isSymbol()
		{
			try
			{
				// Only a positive result is cached. A false answer reruns the OEM query on every
				// call.
				if (!SymbolDevice)
				{
					string strInfo = GetOemInfo().ToUpper();

					// Matches either vendor name regardless of case.
					SymbolDevice = (strInfo.IndexOf("SYMBOL") > -1 || strInfo.IndexOf("MOTOROLA") > -1);
				}
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "DeviceInfo.isSymbol");
			}

			return SymbolDevice;
		}

		public bool isPSC()
		{
			return false;
		}

		private bool SymbolDevice;

		public bool isEmulator()
		{
			try
			{
				// Unlike isSymbol, this match is case-sensitive.
				string strInfo = GetOemInfo();

				return (strInfo.IndexOf("CEPC") > -1);
			}
			catch (Exception ex)
			{
				IXTALIA.ExceptionHandler(ex, "DeviceInfo.isEmulator");
				return false;
			}
		}

		public bool isKeyboardShown()
		{
			return showKeyBoard;
		}

		public void Close()
		{
		}

		#endregion
	}
}
