/*
 * Declares a sealed marker class whose private constructor blocks outside instantiation.
 */
namespace System.Runtime.CompilerServices
{
	public sealed class IsVolatile
	{
		private IsVolatile()
		{
		}

	}

}
