/*
 * Holds the filter for a site query as strings: a site number capped at 20 characters, a
 * department range that starts as "2.00" to "99999.99", an item group ID capped at 16 characters,
 * and two 0/1 flags. Each stored value has companion properties that read and write it as int,
 * bool, float or "0"/"1" text. All views of a value share one backing field, so setting any view
 * changes the others.
 */
namespace PDAClient.Models
{
   public class SiteQueryInfo
   {
      private string _sDept = "2.00";
      private string _eDept = "99999.99";
      private string _ItemGroupID = "";
      private string _siteno = "";

      public string siteno
      {
         set
         {
            // Null passes through unchanged, and a 21-character value keeps only its first 20
            // characters.
            _siteno = value != null && value.Length > 20 ? value.Substring( 0, 20 ) : value;
         }
         get
         {
            return _siteno;
         }
      }

      public int siteno_int
      {
         get
         {
            // Parses the current text through the helper on every read, so it always reflects the
            // latest siteno.
            return HHSUtils2.TryConvertToInt32( siteno );
         }
         set
         {
            siteno = value.ToString();
         }
      }

      public int fetched // {0|1}
      {
         set;
         get;
      }

      public bool fetched_bool
      {
         set
         {
            fetched = ( value ? 1 : 0 );
         }

         get
         {
            return ( fetched != 0 );
         }
      }

      public string fetched_str
      {
         set
         {
            fetched = HHSUtils2.TryConvertToInt32( value );
         }

         get
         {
            // Any nonzero flag reads back as "1", so a stored 5 becomes "1" here while fetched
            // still holds 5.
            return ( fetched_bool ) ? "1" : "0";
         }
      }

      public int useItemGroupID // {0|1}
      {
         set;
         get;
      }

      public bool useItemGroupID_bool
      {
         set
         {
            useItemGroupID = ( value ? 1 : 0 );
         }
         get
         { return ( useItemGroupID != 0 ); }
      }

      public string useItemGroupID_str
      {
         set
         {
            useItemGroupID = HHSUtils2.TryConvertToInt32( value );
         }

         get
         {
            return ( useItemGroupID_bool ) ? "1" : "0";
         }
      }

      public string sDept
      {
         set
         {
            _sDept = value;
         }
         get
         {
            return _sDept;
         }
      }

      public float sDept_float
      {
         set
         {
            // Formats with two decimals in the current culture, so 2.5 is stored as "2.50", the
            // same shape as the default.
            _sDept = string.Format( "{0:0.00}", value );
         }
         get
         {
            return HHSUtils2.TryConvertToSingle( _sDept );
         }
      }

      public string eDept
      {
         set
         {
            _eDept = value;
         }
         get
         {
            return _eDept;
         }
      }

      public float eDept_float
      {
         set
         {
            _eDept = string.Format( "{0:0.00}", value );
         }
         get
         {
            return HHSUtils2.TryConvertToSingle( _eDept );
         }
      }

      public string ItemGroupID
      {
         set
         {
            // Null is stored as null, and a 20-character value keeps its first 16 characters.
            _ItemGroupID = value != null && value.Length > 16 ? value.Substring( 0, 16 ) : value;
         }
         get
         {
            return _ItemGroupID;
         }
      }
   }
}
