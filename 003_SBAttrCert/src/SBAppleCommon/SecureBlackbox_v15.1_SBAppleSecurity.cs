using System;
using System.Runtime.CompilerServices;


namespace SBAppleCommon
{
	/// <summary>
	/// Flag values are single bits that can be OR-ed together; NoData sits at bit 20, well above
	/// the others.
	/// </summary>
	public enum SB_AuthorizationFlags : int
	{
		/// <summary>
		/// Defaults, no interaction allowed.
		/// </summary>
		SB_kAuthorizationFlagDefaults = 0,
		/// <summary>
		/// User interaction allowed.
		/// </summary>
		SB_kAuthorizationFlagInteractionAllowed = 1 << 0,
		/// <summary>
		/// Extend the rights in the authorization if the rights are acquired.
		/// </summary>
		SB_kAuthorizationFlagExtendRights = 1 << 1,
		/// <summary>
		/// Authorize partially. This flag should not be used in conjuction with kAuthorizationFlagExtendRights .
		/// </summary>
		SB_kAuthorizationFlagPartialRights = 1 << 2,
		/// <summary>
		/// Destroy an authorization rights if the authorization gets destroyed.
		/// </summary>
		SB_kAuthorizationFlagDestroyRights = 1 << 3,
		/// <summary>
		/// Perform pre-authorization.
		/// </summary>
		SB_kAuthorizationFlagPreAuthorize = 1 << 4,
		/// <summary>
		/// Do not return authorization item data.
		/// </summary>
		SB_kAuthorizationFlagNoData = 1 << 20
	};

	/// <summary>
	/// The fields must stay in this order to match the native layout; name points to a native
	/// string.
	/// </summary>
	public struct SB_AuthorizationItem
	{
		/// <summary>
		/// Authorization item name or type.
		/// </summary>
		public IntPtr name;
		/// <summary>
		/// Length of value pointed to or 0.
		/// </summary>
		public UInt32 valueLength;
		/// <summary>
		/// Pointer to authorization item value or NULL.
		/// </summary>
		public IntPtr value;
		/// <summary>
		/// Flags describing usage. No flags are defined as yet.
		/// </summary>
		public UInt32 flags;
	};

	/// <summary>
	/// items points to unmanaged memory holding count consecutive SB_AuthorizationItem structs.
	/// </summary>
	public struct SB_AuthorizationItemSet
	{
		/// <summary>
		/// Number of items in items array.
		/// </summary>
		public UInt32 count;
		/// <summary>
		/// Pointer to array of count authorization items.
		/// </summary>
		public IntPtr items;
	};
}
