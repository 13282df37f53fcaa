/*
 * Declares the members clsComboHandler's type-ahead search calls on each subclass: counting and
 * indexing the data, recording and applying the selection, reading an entry's ID and display text,
 * and reacting to a change.
 */
using System.Windows.Forms;


namespace PDAClient
{
	/// <summary>
	/// Summary description for clsComboHandlerInterface.
	/// </summary>
	public abstract class clsComboHandlerInterface
	{
		public abstract int GetDataSourceCount() ;
		public abstract void NoEntries() ;

		public abstract void ResetSelected() ;
		public abstract void SetSelected() ;
		public abstract void SetSelectedValue() ;
		public abstract void ResetSelectedValue( string ctext ) ;
		public abstract void SetCurrent( int index ) ;

		public abstract string CurrentDisplayedID() ;
		public abstract string CurrentDisplay() ;

		public abstract void ProcessComboChange( int index ) ;
	}
}
