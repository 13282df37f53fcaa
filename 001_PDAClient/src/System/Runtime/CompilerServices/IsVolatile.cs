namespace System.Runtime.CompilerServices
{
	using System;
	using System.Runtime.CompilerServices;
		
	/// <summary>
	///		This class is not instantiable.
	/// </summary>
	[CLSCompliant(false)]
	public sealed class IsVolatile
	{
		/// <summary>
		///		Prevents an instance of this class from being created.
		/// </summary>
		private IsVolatile() 
		{
		}
	}
}
