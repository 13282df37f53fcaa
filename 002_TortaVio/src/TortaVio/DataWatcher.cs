using System;
using System.Threading;

namespace TortaVio
{
	/// <summary>
	/// DataWatcher sits in its own thread and watches the serial stream
	/// for incoming data, the app can then read the incoming data using
	/// the get command.
	/// </summary>
	public class DataWatcher
	{
		public DataWatcher()
		{
			// set starting data status 
			Util.dW_CloseRequested = false;
			Util.dW_Running = false;

			
		}

		//
		// below is our polling function, we repeatedly look for incoming data
		// using this approach to avoid tying up the serial port, doing it this was it
		// will not block out other calls to that port - devolves into multitasking
		// between calls and all calls will be serviced by the application when they are required.
		public static void dataWatcher( ) {
			// runs in its own thread

			try {
			
				// The stream can go null from another thread, so each loop and inner check
				// re-tests it rather than trusting the outer test.
				while( (!Util.dW_CloseRequested) && (Util.theN_Stream != null) ) {
					//                             ^^^this must != null
					// or the alert status flag has been lowered
					Util.dW_Running = true;

					// make sure the socket exists and it is still connected
					if( ( Util.dW_CloseRequested ) || (Util.theN_Stream == null)  || (!Util.theN_Stream.CanRead) ) {
						break;
					}

					// if close is pending, STOP checking the socket status!
					if( ( !Util.dW_CloseRequested ) && (Util.theN_Stream != null) && ( (Util.Status & 128) == 0 ) ) {
						// check for data
						Util.DataAvailable = Util.theN_Stream.DataAvailable;
					}

					// Waits until data arrives (the DataAvailable getter reads the stream's flag each
					// time), a close is requested or the stream is dropped.
					while( (!Util.dW_CloseRequested) && (Util.theN_Stream != null) && (!Util.DataAvailable) ) {
						
						// reduce cpu load
						Thread.Sleep( 30 );
					}

				} // main while
		
				// if we are here.. the loop closed on its own 
				// due to an abort or error, tell outsiders we are
				// not running.
				Util.dW_Running = false;
			} // try
			catch( Exception e ) {
				// tell our watcher we are not running
				Util.dW_Running = false;

				// make sure listeners are released
				if( Util.dWStatEvent != null ) {
					
					// Releases listeners right away on failure; the common release after the catch
					// fires as well, so listeners must tolerate a second Set.
					Util.dWStatEvent.Set( );
				}
				
				// show the error type
				TortaVioException.showMessage( e.GetType().ToString( ), "DataWatcher : ");

			} // catch .. last step is to set status and close thread..


			// The event is set only when its handle is neither zero nor -1, so a closed or invalid
			// handle is skipped.
			System.Threading.Thread.Sleep( 20 );
			// if the event handle is valid, release the event
			if( (Util.dWStatEvent != null ) &&
				( Util.dWStatEvent.Handle != System.IntPtr.Zero  ) &&
				( Util.dWStatEvent.Handle != (System.IntPtr)(-1) ) ) {
				
				// release any hold we have on it
				Util.dWStatEvent.Set( );
			}

			
		} // thread function

	} // class
} // namespace
