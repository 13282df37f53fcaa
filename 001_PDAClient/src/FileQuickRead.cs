using System;
using System.IO;

namespace PDAClient
{
	/// <summary>
	/// Reads a text file line by line.
	/// </summary>
	public class FileQuickRead
	{
		private StreamReader SR;
		private String aLine;
		
		/// <summary>
		/// If opening fails, SR stays null and later reads are reported through the exception
		/// handler.
		/// </summary>
		public FileQuickRead(string filename)
		{
			try
			{
			SR = File.OpenText(filename);
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "FileQuickRead.FileQuickRead");
			}
		}

		/// <summary>
		/// Returns null at end of file; after a read error it returns the previous line again.
		/// </summary>
		public String FileReadLn()
		{
			try
			{
				aLine = SR.ReadLine();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "FileQuickRead.FileReadLn");
			}
			return aLine;
		}

		public void FileClose()
		{
			try
			{
				SR.Close();
			}
			catch (Exception err)
			{
				IXTALIA.ExceptionHandler(err, "FileQuickRead.FileClose");
			}
		}
	}//end of class
}//end of namespace
