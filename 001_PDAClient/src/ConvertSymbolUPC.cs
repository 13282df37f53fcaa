using Symbol.Barcode;

namespace PDAClient
{
	/// <summary>
	/// Turns a scanner read into the code used for lookup, based on the symbology named in the
	/// source string. An unmatched or too-short read leaves an empty or partial code. Exceptions
	/// are logged and the code stays empty.
	/// </summary>
	public class ConvertSymbolUPC
	{
		private string 	UPC = "";

		public ConvertSymbolUPC( ReaderData aReaderData )
		{
			try
			{
				string 	mSource = "";
				string 	szBarcode = "";
				string	szUPC = "";
		
				mSource = aReaderData.Source;
				szUPC = aReaderData.Text.Trim();
			
				// Convert UPCE codes to UPCA type codes upon decode
				if (mSource == "SCN1:UPCE0" || mSource == "SCN1:UPCE1")
				{
					szBarcode = HHSUtils.ConvertUPCEToUPCA( szUPC );
				}

				// 8 Digits
				// Send EAN code without check character for lookup
				else if ( mSource == "SCN1:EAN8" )
				{
					// The first 7 of the 8 digits, which drops the check digit.
					szBarcode = szUPC.Substring( 0, 7 );
				}

				// 13 Digits
				// Send EAN code without last character for checksum
				else if ( mSource == "SCN1:EAN13" )
				{
					// The first 12 of the 13 digits, which drops the check digit.
					szBarcode = szUPC.Substring( 0, 12 );
				}

				// 16 digit EAN 128 
				// Send EAN code without the first two and last character (checksum)
				else if ( mSource == "SCN1:EAN 128" )
				{
					// Check for valid EAN 128 code
					if ( szUPC.Length == 16 )
					{
						// Only 16-character reads are converted. Positions 2 to 14 are kept,
						// dropping 2 leading characters and the final check character. Any other
						// length gives an empty code.
						szBarcode = szUPC.Substring( 2, 13 );
					}
				}

				// Interleaved 25 Barcodes
				else if ( mSource.StartsWith( "SCN1:INTERLEAVED" ) )
				{
					// Reads over 12 characters keep 13. Shorter reads keep 11, which throws when
					// there are fewer than 11 characters.
					if ( szUPC.Length > 12 )
					{
						szBarcode = szUPC.Substring( 0, 13 );
					}
					else
					{
						szBarcode = szUPC.Substring( 0, 11 );
					}
				}

				else 
				{
					// Check for UPC that has a pack size of at least one (UPC + PackSize = 12 digits total);
					if ( szUPC.Length > 11 )
					{
						szBarcode = szUPC.Substring( 0, 11 );
					}
					else
					{
						szBarcode = szUPC;
					}
				}

				setUPC( szBarcode );

			}
			catch(System.Exception ex)
			{
				IXTALIA.ExceptionHandler( ex, "ConvertSymbolUPC.ConvertSymbolUPC" );
			}
		}

		public void setUPC( string tmpUPC )
		{
			UPC = tmpUPC;
		}

		public string getUPC()
		{
			return UPC;
		}

		public void Close()
		{
		}

	}

}
