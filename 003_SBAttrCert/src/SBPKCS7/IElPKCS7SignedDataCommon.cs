namespace SBPKCS7
{
	using SBCustomCertStorage;
	using SBCRLStorage;
	using SBOCSPStorage;

	/// <summary>
	/// What signed data and signed-and-enveloped data have in common: the content type, the signers,
	/// the certificate, CRL and OCSP stores and their cached encodings.
	/// </summary>
	public interface IElPKCS7SignedDataCommon
	{
		byte[] GetContentType();
		void SetContentType(byte[] V);
		TElMemoryCertStorage GetCertificates();
		TElMemoryCRLStorage GetCRLs();
		TElOCSPResponseStorage GetOCSPs();
		byte[] GetEncodedCertificates();
		byte[] GetEncodedCRLs();
		byte[] GetEnvelopedContentPrefix();
		byte[] GetEnvelopedContentPostfix();
		int GetSignerCount();
	}
}
