using System;
using System.Runtime.InteropServices;

namespace SBSSPI
{
	/// <summary>
	/// The Windows Security Support Provider Interface (secur32.dll) as the HTTP authentication
	/// unit calls it. Host-bound: it works on Windows only; elsewhere the first call throws
	/// DllNotFoundException.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// SSPI status codes are HRESULT-style, so any non-negative value counts as success,
		/// including informational ones such as "continue needed".
		/// </summary>
		public static bool SEC_SUCCESS(int Status)
		{
			return Status >= 0;
		}
	}

	/// <summary>
	/// A credential or context handle (SecHandle).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SecHandle
	{
		public IntPtr dwLower;
		public IntPtr dwUpper;

		/// <summary>
		/// An all-zero handle is the unset state; a handle counts as valid when either half is
		/// non-zero.
		/// </summary>
		public bool IsValidHandle()
		{
			return dwLower != IntPtr.Zero || dwUpper != IntPtr.Zero;
		}
	}

	/// <summary>
	/// SEC_WINNT_AUTH_IDENTITY in its Unicode form.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SecurityWinNTAuthIdentity
	{
		public string User;
		public int UserLength;
		public string Domain;
		public int DomainLength;
		public string Password;
		public int PasswordLength;
		public int Flags;

		/// <summary>
		/// The lengths are in characters, not bytes, to match the Unicode flag; a null string gives
		/// length 0.
		/// </summary>
		public SecurityWinNTAuthIdentity(string AUser, string ADomain, string APassword)
		{
			User = AUser;
			UserLength = AUser == null ? 0 : AUser.Length;
			Domain = ADomain;
			DomainLength = ADomain == null ? 0 : ADomain.Length;
			Password = APassword;
			PasswordLength = APassword == null ? 0 : APassword.Length;
			Flags = 2; // SEC_WINNT_AUTH_IDENTITY_UNICODE
		}
	}

	/// <summary>
	/// SecPkgInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SecurityPackageInfo
	{
		public uint fCapabilities;
		public ushort wVersion;
		public ushort wRPCID;
		public uint cbMaxToken;
		public IntPtr Name;
		public IntPtr Comment;
	}

	/// <summary>
	/// SecBufferDesc with one token SecBuffer, both kept in unmanaged memory until Dispose.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SecurityBufferDescriptor : IDisposable
	{
		public int ulVersion;
		public int cBuffers;
		public IntPtr pBuffers;

		public SecurityBufferDescriptor(int BufferSize)
		{
			ulVersion = 0;
			cBuffers = 1;
			// SecBuffer is cbBuffer (4 bytes), BufferType (4 bytes), then pvBuffer (a pointer): 12
			// bytes on 32-bit, 16 on 64-bit, with the pointer at offset 8 either way.
			pBuffers = Marshal.AllocHGlobal(IntPtr.Size == 8 ? 16 : 12);
			// cbBuffer starts as the room allocated; the call overwrites it with the length it
			// wrote, and GetBuffer reads that length.
			Marshal.WriteInt32(pBuffers, 0, BufferSize);
			Marshal.WriteInt32(pBuffers, 4, 2); // SECBUFFER_TOKEN
			Marshal.WriteIntPtr(pBuffers, 8, Marshal.AllocHGlobal(BufferSize));
		}

		public SecurityBufferDescriptor(byte[] Buffer)
			: this(Buffer == null ? 0 : Buffer.Length)
		{
			if (Buffer != null && Buffer.Length > 0)
				Marshal.Copy(Buffer, 0, Marshal.ReadIntPtr(pBuffers, 8), Buffer.Length);
		}

		/// <summary>
		/// The token the last call wrote (cbBuffer bytes).
		/// </summary>
		public byte[] GetBuffer()
		{
			int size = Marshal.ReadInt32(pBuffers, 0);
			byte[] result = new byte[size];
			if (size > 0)
				Marshal.Copy(Marshal.ReadIntPtr(pBuffers, 8), result, 0, size);
			return result;
		}

		/// <summary>
		/// The token memory is freed first because its pointer is read from the header, which goes
		/// second. Zeroing pBuffers makes a second Dispose do nothing, but only on this copy;
		/// copies of the struct share the same memory.
		/// </summary>
		public void Dispose()
		{
			if (pBuffers != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Marshal.ReadIntPtr(pBuffers, 8));
				Marshal.FreeHGlobal(pBuffers);
				pBuffers = IntPtr.Zero;
			}
		}
	}

	public class SecurityFunctions
	{
		[DllImport("secur32.dll", EntryPoint = "AcquireCredentialsHandleW", CharSet = CharSet.Unicode)]
		public static extern int AcquireCredentialsHandle(string pszPrincipal, string pszPackage, int fCredentialUse, IntPtr pvLogonId, ref SecurityWinNTAuthIdentity pAuthData, IntPtr pGetKeyFn, IntPtr pvGetKeyArgument, ref SecHandle phCredential, ref long ptsExpiry);

		[DllImport("secur32.dll", EntryPoint = "QuerySecurityPackageInfoW", CharSet = CharSet.Unicode)]
		public static extern int QuerySecurityPackageInfo(string pszPackageName, ref IntPtr ppPackageInfo);

		[DllImport("secur32.dll")]
		public static extern int FreeContextBuffer(IntPtr pvContextBuffer);

		/// <summary>
		/// This form takes IntPtr for the context and input so the first call can pass IntPtr.Zero
		/// before a context exists.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
		public static extern int InitializeSecurityContext(ref SecHandle phCredential, IntPtr phContext, string pszTargetName, int fContextReq, int Reserved1, int TargetDataRep, IntPtr pInput, int Reserved2, ref SecHandle phNewContext, ref SecurityBufferDescriptor pOutput, ref uint pfContextAttr, ref long ptsExpiry);

		/// <summary>
		/// This form continues an existing context with the server's token as input.
		/// </summary>
		[DllImport("secur32.dll", EntryPoint = "InitializeSecurityContextW", CharSet = CharSet.Unicode)]
		public static extern int InitializeSecurityContext(ref SecHandle phCredential, ref SecHandle phContext, string pszTargetName, int fContextReq, int Reserved1, int TargetDataRep, ref SecurityBufferDescriptor pInput, int Reserved2, ref SecHandle phNewContext, ref SecurityBufferDescriptor pOutput, ref uint pfContextAttr, ref long ptsExpiry);

		[DllImport("secur32.dll")]
		public static extern int CompleteAuthToken(ref SecHandle phContext, ref SecurityBufferDescriptor pToken);

		[DllImport("secur32.dll")]
		public static extern int FreeCredentialsHandle(ref SecHandle phCredential);

		[DllImport("secur32.dll")]
		public static extern int DeleteSecurityContext(ref SecHandle phContext);
	}
}
