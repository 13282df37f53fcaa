/*
 * Builds a JSON array as text, starting with "[", for subclasses to append to; StringField escapes
 * backslashes before quotes and then quotes the value.
 */
using System.Text;

namespace PDAClient.Models
{
   public class clsJsonBuilder
   {
      protected System.Text.StringBuilder JsonStringBuilder = new StringBuilder( "[" );

      protected void StringField( string field )
      {
         field = field.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" );
         JsonStringBuilder.Append( "\"" + field + "\"" );
      }

      public string JsonString()
      {
         return JsonStringBuilder.ToString();
      }
   }
}
