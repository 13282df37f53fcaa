/*
 * Holds one user's login and site data as strings, with typed views over the same values. The int
 * and enum properties convert to and from the underlying string or int field on every access, so
 * the views and the raw fields can never disagree. The constructor sets the strings to empty and
 * both enum codes to None, while location_guess and ig_guess start as null.
 */
using System;

namespace PDAClient.Models
{
	public class UserSite
	{
		private string _IP = "";
		private string _Port_no = "";

		public UserSite()
		{
			ID = "";
			pword = "";
			site_no = "";
			serial_no = "";
			change_list_enum = DSDHeaderModel.ChangeListTypes.None;
			trackRedem_enum = DSDHeaderModel.TrackRedemptionTypes.None;
			IP = "";
			Port_no = "";
		}

		public string ID { get; set; }
		public string pword { get; set; }
		public string site_no { get; set; }
		public string serial_no { get; set; }
		public int change_list { get; set; }
		public int trackRedem { get; set; }
		public string location_guess { get; set; }
		public string ig_guess { get; set; }

		public string IP
		{
			get { return _IP; }
			set { _IP = value; }
		}

		public string Port_no
		{
			get { return _Port_no; }
			set { _Port_no = value; }
		}

		/// <summary>
		/// Writing 42 stores "42" in site_no; reading converts the stored string back.
		/// </summary>
		public int site_no_int
		{
			get { return HHSUtils2.TryConvertToInt32(site_no); }
			set { site_no = value.ToString(); }
		}

		public int serial_no_int
		{
			get { return HHSUtils2.TryConvertToInt32(serial_no); }
			set { serial_no = value.ToString(); }
		}

		public DSDHeaderModel.ChangeListTypes change_list_enum
		{
			// The cast accepts any int, so a code with no matching enum member is still returned
			// as that number.
			get { return (DSDHeaderModel.ChangeListTypes)change_list; }
			set { change_list = (int)value; }
		}

		public string change_list_str
		{
			get { return change_list.ToString(); }
			set
			{
				// Reset first so that input Convert.ToInt32 rejects, such as "abc", leaves 0
				// instead of the previous value; a null string also converts to 0.
				change_list = 0;
				try
				{
					change_list = Convert.ToInt32(value);
				}
				catch (Exception)
				{
				}
			}
		}

		public DSDHeaderModel.TrackRedemptionTypes trackRedem_enum
		{
			get { return (DSDHeaderModel.TrackRedemptionTypes)trackRedem; }
			set { trackRedem = (int)value; }
		}

		public string trackRedem_str
		{
			get { return trackRedem.ToString(); }
			set
			{
				trackRedem = 0;
				try
				{
					trackRedem = Convert.ToInt32(value);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
