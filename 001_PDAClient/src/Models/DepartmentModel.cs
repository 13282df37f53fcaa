/*
 * Holds a department's account id and name, with null-safe, integer and fixed-width display views
 * of them.
 */
using System;

namespace PDAClient.Models {
	public class DepartmentModel {
		public string account_id { get; set; }
		public string name { get; set; }
		public string name_non_null {
			get {
				if(name != null) {
					return name;
				} else {
					return "";
				}
			}
		}
		
		public int account_id_int
		{
			get
			{
				return HHSUtils2.TryConvertToInt32(this.account_id, 0);
			}
			set
			{
				this.account_id = value.ToString();
			}
		}

		public string display_dept
		{
			get
			{
				// Pads or cuts the id to six characters, so id "12" with name "Bakery " gives "12
				// Bakery".
				return (this.account_id + "      ").Substring(0,6) + (string.IsNullOrEmpty(this.name) ? "" : this.name).Trim();
			}
		}
		
	}
}
