namespace SBCryptoProvBuiltInSym
{
	public partial class TElBuiltInGOST28147SymmetricCrypto
	{
		// The CryptoPro key meshing constant (RFC 4357, 2.3.2).
		private static readonly byte[] KeyMeshingC = new byte[]
		{
			0x69, 0x00, 0x72, 0x22, 0x64, 0xC9, 0x04, 0x23, 0x8D, 0x3A, 0xDB, 0x96, 0x46, 0xE9, 0x2A, 0xC4,
			0x18, 0xFE, 0xAC, 0x94, 0x00, 0xED, 0x07, 0x12, 0xC0, 0x86, 0xDC, 0xC2, 0xEF, 0x4C, 0xA9, 0x2B
		};

		/// <summary>
		/// CryptoPro key meshing (RFC 4357, 2.3.2): the new key is the constant C decrypted with
		/// the current key, and the feedback block B0:B1 is encrypted with the new key.
		/// </summary>
		protected void DoKeyMeshing(ref uint B0, ref uint B1)
		{
			byte[] NewKey = new byte[32];
			for (int i = 0; i < 32; i += 8)
			{
				uint X0 = SBUtils.__Global.GetDWordLEFromByteArray(KeyMeshingC, i);
				uint X1 = SBUtils.__Global.GetDWordLEFromByteArray(KeyMeshingC, i + 4);
				fGOST.DecryptBlock(ref X0, ref X1);
				SBUtils.__Global.GetByteArrayFromDWordLE(X0, NewKey, i);
				SBUtils.__Global.GetByteArrayFromDWordLE(X1, NewKey, i + 4);
			}
			fGOST.Key = NewKey;
			fGOST.EncryptBlock(ref B0, ref B1);
		}
	}
}
