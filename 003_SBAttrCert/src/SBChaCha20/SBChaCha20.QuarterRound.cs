namespace SBChaCha20
{
	public partial class __Global
	{
		/// <summary>
		/// The ChaCha quarter round (RFC 8439, 2.1) on words A, B, C, D of State.
		/// </summary>
		public static void QuarterRound(int A, int B, int C, int D, ref uint[] State)
		{
			State[A] += State[B]; State[D] ^= State[A]; State[D] = (State[D] << 16) | (State[D] >> 16);
			State[C] += State[D]; State[B] ^= State[C]; State[B] = (State[B] << 12) | (State[B] >> 20);
			State[A] += State[B]; State[D] ^= State[A]; State[D] = (State[D] << 8) | (State[D] >> 24);
			State[C] += State[D]; State[B] ^= State[C]; State[B] = (State[B] << 7) | (State[B] >> 25);
		}
	}
}
