/*
 * Implements the ChaCha20 stream cipher and a ChaCha20-Poly1305 authenticated encryption built on
 * it. ChaCha20Block turns a 32-byte key, 12-byte nonce and 32-bit counter into 64 keystream bytes,
 * and ChaCha20Encrypt XORs the message with successive blocks. For authentication, Poly1305KeyGen
 * takes its one-time key from block 0, so message encryption starts at counter 1. AEADEncrypt and
 * AEADDecrypt build the same Poly1305 input from the AAD and ciphertext in one of three layouts
 * chosen by Mode. Decryption checks the tag before any plaintext is produced.
 */
using System.Runtime.InteropServices;

using SBUtils;
using SBPoly1305;

namespace SBChaCha20
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Key length in bytes; the public entry points reject any other length, treating null as
		/// length 0.
		/// </summary>
		public const int TChaCha20KeySize = 32;

		/// <summary>
		/// Nonce length in bytes; it fills the last three 32-bit words of the state.
		/// </summary>
		public const int TChaCha20NonceSize = 12;

		/// <summary>
		/// Number of 32-bit words in the state; the padded AEAD layout also reuses it as its
		/// 16-byte padding unit.
		/// </summary>
		public const int TChaCha20StateSize = 16;

		internal const int ChaCha = 1634760805;

		internal const int ChaCha1 = 857760878;

		internal const int ChaCha2 = 2036477234;

		internal const int ChaCha3 = 1797285236;

		/// <summary>
		/// Applies QuarterRound first to the four columns of the 4x4 word state (0,4,8,12 and so
		/// on), then to the four diagonals (0,5,10,15 and so on), which makes two rounds per call.
		/// </summary>
		public static void InnerBlock(ref uint[] State)
		{
			QuarterRound(0, 4, 8, 12, ref State);
			QuarterRound(1, 5, 9, 13, ref State);
			QuarterRound(2, 6, 10, 14, ref State);
			QuarterRound(3, 7, 11, 15, ref State);
			QuarterRound(0, 5, 10, 15, ref State);
			QuarterRound(1, 6, 11, 12, ref State);
			QuarterRound(2, 7, 8, 13, ref State);
			QuarterRound(3, 4, 9, 14, ref State);
		}

		/// <summary>
		/// Builds the 16-word input state, scrambles a copy, and adds the original back in. Key and
		/// nonce lengths are not checked here, so callers must pass 32 and 12 bytes.
		/// </summary>
		public static byte[] ChaCha20Block(byte[] Key, byte[] Nonce, uint Counter)
		{
            int i;
            uint[] State = new uint[TChaCha20StateSize];
			uint[] WorkingState = new uint[TChaCha20StateSize];

			// Fixed constant words that occupy the first row of the state.
			State[0] = 0x61707865;
			State[1] = 0x3320646e;
			State[2] = 0x79622d32;
			State[3] = 0x6b206574;

			State[4] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 0);
			State[5] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 4);
			State[6] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 8);
			State[7] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 12);
			State[8] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 16);
			State[9] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 20);
			State[10] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 24);
			State[11] = SBUtils.__Global.GetDWordLEFromByteArray(Key, 28);

			// The counter is the only word that changes between consecutive blocks of one message.
			State[12] = Counter;

			State[13] = SBUtils.__Global.GetDWordLEFromByteArray(Nonce, 0);
			State[14] = SBUtils.__Global.GetDWordLEFromByteArray(Nonce, 4);
			State[15] = SBUtils.__Global.GetDWordLEFromByteArray(Nonce, 8);

			// The rounds work on a copy because the untouched input is needed for the final
			// addition.
			for (i = 0; i <= 15; i++)
				WorkingState[i] = State[i];

			// Ten passes of InnerBlock at two rounds each give 20 rounds.
			for (i = 1; i <= 10; i++)
				InnerBlock(ref WorkingState);

			// Word-wise addition wraps modulo 2^32 in the default unchecked context.
			for (i = 0; i <= 15; i++)
				State[i] = State[i] + WorkingState[i];

            byte[] Keys = null;
			SBUtils.__Global.SetLength(ref Keys, 64);

			// Each word is serialized little-endian, so word i lands at bytes 4i to 4i+3 of the
			// 64-byte result.
			for (i = 0; i <= 15; i++)
				SBUtils.__Global.GetByteArrayFromDWordLE(State[i], Keys, i * 4);

			return Keys;
		}

		/// <summary>
		/// Encryption and decryption are the same XOR with keystream. A null or empty Msg yields an
		/// empty array, and the output always has the same length as Msg.
		/// </summary>
		public static byte[] ChaCha20Encrypt(byte[] Key, byte[] Nonce, uint Counter, byte[] Msg)
		{
			int j, n, i;
			byte[] Keys;
            byte[] Block = null;
			byte[] EMsg = null;
			uint r;

			if (((Key != null) ? Key.Length : 0) != TChaCha20KeySize)
				throw new ESecureBlackboxError("Wrong ChaCha20 key size");

			if (((Nonce != null) ? Nonce.Length : 0) != TChaCha20NonceSize)
				throw new ESecureBlackboxError("Wrong ChaCha20 nonce size");

			// Number of whole 64-byte blocks. For a 150-byte message n is 2, using counters
			// Counter and Counter+1, and the 22-byte tail uses Counter+2.
			n = ((Msg != null) ? Msg.Length : 0) / 64;
			SBUtils.__Global.SetLength(ref Block, 64);
			SBUtils.__Global.SetLength(ref EMsg, ((Msg != null) ? Msg.Length : 0));

			for (i = 0; i <= n - 1; i++)
			{
				// Counter + i is unchecked uint arithmetic, so a counter near 2^32 wraps to 0
				// instead of failing.
				Keys = ChaCha20Block(Key, Nonce, Counter + (uint)(i));
				SBUtils.__Global.SBMove(Msg, i * 64, Block, 0, 64);
				for (j = 0; j <= 63; j++)
					EMsg[i * 64 + j] = (byte)(Keys[j] ^ Block[j]);
			}

			if (((Msg != null) ? Msg.Length : 0) % 64 != 0)
			{
				Keys = ChaCha20Block(Key, Nonce, Counter + (uint)(n));
				// r is the tail length, between 1 and 63 here, and only the first r keystream
				// bytes are used.
				r = (uint)(((Msg != null) ? Msg.Length : 0) - n * 64);
				SBUtils.__Global.SetLength(ref Block, (int)r);
				SBUtils.__Global.SBMove(Msg, n * 64, Block, 0, (int)(r));
				for (j = 0; j <= (int)(r - 1); j++)
					EMsg[n * 64 + j] = (byte)(Keys[j] ^ Block[j]);
			}

			return EMsg;
		}

		/// <summary>
		/// The same XOR recovers the plaintext when given the same key, nonce and counter.
		/// </summary>
		public static byte[] ChaCha20Decrypt(byte[] Key, byte[] Nonce, uint Counter, byte[] Msg)
		{
			byte[] result = ChaCha20Encrypt(Key, Nonce, Counter, Msg);
			return result;
		}

        public static byte[] Poly1305KeyGen(byte[] Key, byte[] Nonce)
		{
			if (((Key != null) ? Key.Length : 0) != TChaCha20KeySize)
				throw new ESecureBlackboxError("Wrong ChaCha20 key size");

			if (((Nonce != null) ? Nonce.Length : 0) != TChaCha20NonceSize)
				throw new ESecureBlackboxError("Wrong ChaCha20 nonce size");

			// Block 0 is spent on the Poly1305 key, and only its first 32 bytes are kept.
			byte[] Block = ChaCha20Block(Key, Nonce, 0);
			byte[] result = null;
			SBUtils.__Global.SetLength(ref result, TChaCha20KeySize);
			for (int i = 0; i <= 31; i++)
				result[i] = Block[i];

			return result;
		}

		/// <summary>
		/// Returns the ciphertext and writes the 16-byte Poly1305 tag into Tag. The MAC input
		/// depends on Mode, and AEADDecrypt must rebuild it with the same Mode for tags to match.
		/// </summary>
		public static byte[] AEADEncrypt(byte[] Key, byte[] Nonce, byte[] Msg, byte[] AAD, SBPoly1305.TSBPoly1305Mode Mode, ref byte[] Tag)
		{
			byte[] t;
            byte[] TagData = null;

			t = Poly1305KeyGen(Key, Nonce);
			int l;
			uint APos, EPos;
			// Counter 1 keeps the message keystream from overlapping the block used for the
			// Poly1305 key.
			byte[] EMsg = ChaCha20Encrypt(Key, Nonce, 1, Msg);

			// Raw layout: the AAD followed directly by the ciphertext, with no lengths or padding.
			if (Mode == SBPoly1305.TSBPoly1305Mode.pmRaw)
			{
				SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
				SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos + ((EMsg != null) ? EMsg.Length : 0)));
				SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
			}

			else if (Mode == SBPoly1305.TSBPoly1305Mode.pmRFC8439)
			{
				// Layout: AAD, the AAD length as 8 little-endian bytes, the ciphertext, then the
				// ciphertext length as 8 bytes, with no padding between them.
				SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
				SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos + 8));
				SBUtils.__Global.GetByteArrayFromInt64LE((((AAD != null) ? AAD.Length : 0)), TagData, (int)(APos));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0) + 8);
				SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos + 8), ((EMsg != null) ? EMsg.Length : 0));
				EPos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(EPos + 8));
				SBUtils.__Global.GetByteArrayFromInt64LE((((EMsg != null) ? EMsg.Length : 0)), TagData, (int)(EPos));
			}

			else
			{
				// Padded layout: the AAD and the ciphertext are each zero-padded to a multiple of
				// 16. For example, 20 bytes of AAD gives l = 12 and a 32-byte section, while an
				// empty AAD adds nothing.
				if ((((AAD != null) ? AAD.Length : 0) % TChaCha20StateSize) != 0)
				{
					l = TChaCha20StateSize - (((AAD != null) ? AAD.Length : 0) % TChaCha20StateSize);
					SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0) + l);
					SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
					SBUtils.__Global.FillByteArray(TagData, ((AAD != null) ? AAD.Length : 0), l, 0);
				}

                else
                {
                    SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
                    SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
                }

				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				if ((((EMsg != null) ? EMsg.Length : 0) % TChaCha20StateSize) != 0)
				{
					l = TChaCha20StateSize - (((EMsg != null) ? EMsg.Length : 0) % TChaCha20StateSize);
					SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0) + l);
					SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
					SBUtils.__Global.FillByteArray(TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0), l, 0);
				}

                else
                {
                    SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0));
                    SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
                }

				// Both lengths are unpadded byte counts, written as two 8-byte little-endian
				// values in the final 16 bytes.
				EPos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(EPos) + 16);
				SBUtils.__Global.GetByteArrayFromInt64LE((((AAD != null) ? AAD.Length : 0)), TagData, (int)(EPos));
				SBUtils.__Global.GetByteArrayFromInt64LE((((EMsg != null) ? EMsg.Length : 0)), TagData, (int)(EPos + 8));
			}

			// The one-time key t authenticates the assembled buffer.
			Tag = SBPoly1305.__Global.GeneratePoly1305(t, TagData);

			return EMsg;
		}

        /// <summary>
        /// Returns true and sets DMsg to the plaintext only if the recomputed tag matches Tag;
        /// otherwise DMsg becomes empty. Tag must have at least 16 bytes, or the comparison indexes
        /// past its end.
        /// </summary>
        public static bool AEADDecrypt(byte[] Key, byte[] Nonce, byte[] EMsg, byte[] AAD, byte[] Tag, SBPoly1305.TSBPoly1305Mode Mode, ref byte[] DMsg)
		{
			byte[] t;
            byte[] TagData = null;
			int i;
            bool result;
			byte[] GenTag = new byte[TChaCha20StateSize];
			uint APos, EPos;
			int l;

			// The key is derived exactly as in AEADEncrypt, and the ciphertext is authenticated as
			// received, before any decryption.
			t = Poly1305KeyGen(Key, Nonce);

			if (Mode == SBPoly1305.TSBPoly1305Mode.pmRaw)
			{
				SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
				SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos + ((EMsg != null) ? EMsg.Length : 0)));
				SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
			}

			else if (Mode == SBPoly1305.TSBPoly1305Mode.pmRFC8439)
			{
				SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
				SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos + 8));
				SBUtils.__Global.GetByteArrayFromInt64LE((((AAD != null) ? AAD.Length : 0)), TagData, (int)(APos));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0) + 8);
				SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos + 8), ((EMsg != null) ? EMsg.Length : 0));
				// APos is reused here as the offset of the trailing ciphertext length field.
				APos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(APos + 8));
				SBUtils.__Global.GetByteArrayFromInt64LE((((EMsg != null) ? EMsg.Length : 0)), TagData, (int)(APos));
			}

			else
			{
				if ((((AAD != null) ? AAD.Length : 0) % TChaCha20StateSize) != 0)
				{
					l = TChaCha20StateSize - (((AAD != null) ? AAD.Length : 0) % TChaCha20StateSize);
					SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0) + l);
					SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
					SBUtils.__Global.FillByteArray(TagData, ((AAD != null) ? AAD.Length : 0), l, 0);
				}

                else
                {
                    SBUtils.__Global.SetLength(ref TagData, ((AAD != null) ? AAD.Length : 0));
                    SBUtils.__Global.SBMove(AAD, 0, TagData, 0, ((AAD != null) ? AAD.Length : 0));
                }

				APos = (uint)(((TagData != null) ? TagData.Length : 0));

				if ((((EMsg != null) ? EMsg.Length : 0) % TChaCha20StateSize) != 0)
				{
					l = TChaCha20StateSize - (((EMsg != null) ? EMsg.Length : 0) % TChaCha20StateSize);
					SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0) + l);
					SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
					SBUtils.__Global.FillByteArray(TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0), l, 0);
				}

                else
                {
                    SBUtils.__Global.SetLength(ref TagData, (int)(APos) + ((EMsg != null) ? EMsg.Length : 0));
                    SBUtils.__Global.SBMove(EMsg, 0, TagData, (int)(APos), ((EMsg != null) ? EMsg.Length : 0));
                }

				EPos = (uint)(((TagData != null) ? TagData.Length : 0));
				SBUtils.__Global.SetLength(ref TagData, (int)(EPos) + 16);
				SBUtils.__Global.GetByteArrayFromInt64LE((((AAD != null) ? AAD.Length : 0)), TagData, (int)(EPos));
				SBUtils.__Global.GetByteArrayFromInt64LE((((EMsg != null) ? EMsg.Length : 0)), TagData, (int)(EPos + 8));
			}

			GenTag = SBPoly1305.__Global.GeneratePoly1305(t, TagData);

			// The loop visits all 16 bytes without an early exit, so its running time does not
			// depend on where a mismatch occurs.
			result = true;
			for (i = 0; i <= 15; i++)
				if (GenTag[i] != Tag[i])
					result = false;

			// Decryption uses counter 1, matching AEADEncrypt, and runs only after the tag has
			// been accepted.
			if (result)
				DMsg = ChaCha20Decrypt(Key, Nonce, 1, EMsg);
			else
				SBUtils.__Global.SetLength(ref DMsg, 0);

			return result;
		}
	} // __Global

	/// <summary>
	/// Unit inherits every member of __Global without adding any.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global {}
}
