/*
 * Describes a subdepartment by account and id, with string views that parse into the ints and a
 * display label built from a zero-padded id and the name.
 */
namespace PDAClient.Models
{
   public class SubdepartmentModel
   {
      public int account_id
      {
         get;
         set;
      }

      public int id
      {
         get;
         set;
      }

      public string name
      {
         get;
         set;
      }

      public string name_non_null
      {
         get
         {
            return (name != null) ? name : "";
         }
      }

      public string sAccountId
      {
         get
         {
            return account_id.ToString();
         }
         set
         {
            account_id = HHSUtils2.TryConvertToInt32(value);
         }
      }

      public string sId
      {
         get
         {
            // Pads to at least two digits: 5 gives "05", and 123 stays "123".
            return id.ToString("00");
         }
         set
         {
            id = HHSUtils2.TryConvertToInt32(value);
         }
      }

      public string display_subdept
      {
         get
         {
            // With id 5 and name "Bakery" this yields "05 Bakery"; a null or empty name yields
            // just "05".
            return sId + ((name_non_null.Length > 0) ?
                (" " + name) :
                "");
         }
      }
   }
}
