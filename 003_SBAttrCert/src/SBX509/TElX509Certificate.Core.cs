using System;

namespace SBX509
{
	/// <summary>
	/// The other part of TElX509Certificate: construction and the certificate's encoded bytes
	/// (FPData, FAllSize), which the first part's CertificateBinary and CertificateSize read;
	/// TElX509Certificate.Fields.cs holds the rest.
	/// </summary>
	public partial class TElX509Certificate : SBUtils.TSBControlBase
	{
		private byte[] FPData;
		private int FAllSize;

		public TElX509Certificate(SBUtils.TSBComponentBase Owner) : base()
		{
			FPData = new byte[0];
			FAllSize = 0;
		}

		/// <summary>
		/// Takes the DER bytes of a certificate that a connection presented; when they parse, the
		/// fields are read as well.
		/// </summary>
		internal void AssignEncoded(byte[] Data)
		{
			try
			{
				LoadFromBuffer(Data);
			}
			catch (EElCertificateError)
			{
			}
			FPData = (Data != null) ? (byte[])Data.Clone() : new byte[0];
			FAllSize = FPData.Length;
		}
	}
}
