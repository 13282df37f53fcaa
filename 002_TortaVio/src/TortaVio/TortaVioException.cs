/*
 * Defines an exception type whose message-only constructor shows that message in a dialog as soon
 * as the exception is built, before any handler catches it.
 */
using System;


namespace TortaVio
{
	public class TortaVioException : System.SystemException
	{


		public TortaVioException() : base() {
		
		}

		public TortaVioException(string Message) : base(Message) {
			showMessage( Message, "TortaVio Exception Handler" );
		}

		public TortaVioException(string Message, Exception inner) : base(Message, inner) {
		}
		

		//utility function for showing error messages
		public static void showMessage(string msg, string Caption) {

			// Modal, so the calling thread waits until the dialog is dismissed.
			System.Windows.Forms.MessageBox.Show( msg, Caption );
		}


	}
}
