using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBStringList;
using SBEncoding;
using SBSSPI;
namespace SBHTTPAuth
{
	using TSByteArray = System.Byte[];
	
	using DWordArray = IntPtr;
	
	/// <summary>
	/// Defines the HTTP Authentication package.
	/// </summary>
	/// <remarks>
	/// This unit holds all sorts of utility functions.
	/// </remarks>
	public static class __Global
	{
		public const string cAuth = "Authorization: ";
		public const string cAuth2 = "authorization: ";
		public const string cPAuth = "Proxy-Authorization: ";
		public const string cPAuth2 = "proxy-authorization: ";
		public const string cBasic = "basic";
		public const string cNTLM = "NTLM";
		public const string cDigest = "Digest";
		
		public const int SEC_WINNT_AUTH_IDENTITY_ANSI = 1;
		public const int SEC_WINNT_AUTH_IDENTITY_UNICODE = 2;
		public const int SECPKG_CRED_OUTBOUND = 2;
		public const int SECBUFFER_TOKEN = 2;
		public const string TOKEN_SOURCE_NAME = "InetSvcs";
		public const int SECURITY_NATIVE_DREP = 16;
		public const int SEC_I_CONTINUE_NEEDED = 0x90312;
		public const int SEC_I_COMPLETE_NEEDED = 0x90313;
		public const int SEC_I_COMPLETE_AND_CONTINUE = 0x90314;
		
		
		/// <summary>
		/// Initializes the SSPI authentication sequence structure.
		/// </summary>
		/// <param name="pAS">The authentication sequence structure to initialize.</param>
		public static void AuthInit(ref AUTH_SEQ pAS)
		{
			pAS.NewConversation = true;
			pAS.HaveCredHandle = false;
			pAS.HaveCtxtHandle = false;
			pAS.UUEncodeData = true;
			
			pAS.cNonce = "";
			pAS.cNonceCount = 0;
			pAS.sNonce = "";
		}
		
		/// <summary>
		/// Terminates the SSPI authentication sequence.
		/// </summary>
		/// <param name="pAS">The authentication sequence structure to terminate.</param>
		public static void AuthTerm(ref AUTH_SEQ pAS)
		{
			if (pAS.HaveCredHandle)
			{
				if (pAS.hCred.IsValidHandle())
				{
					SBSSPI.SecurityFunctions.FreeCredentialsHandle(ref pAS.hCred);
				}
			}

			if (pAS.HaveCtxtHandle)
			{
				if (pAS.hCtxt.IsValidHandle())
				{
					SBSSPI.SecurityFunctions.DeleteSecurityContext(ref pAS.hCtxt);
				}
			}

			pAS.HaveCredHandle = false;
			pAS.HaveCtxtHandle = false;
		}
		
		/// <summary>
		/// Clears the AUTH_SEQ structure.
		/// </summary>
		/// <param name="Rec">The structure to clear.</param>
		public static void ClearAuthSeq(ref AUTH_SEQ Rec)
		{
			Rec.NewConversation = false;
			Rec.HaveCredHandle = false;
			Rec.HaveCtxtHandle = false;
			Rec.UUEncodeData = false;
			Rec.MaxToken = 0;
		}
		
		/// <summary>
		/// Main SSPI authentication function: performs one iteration of the authentication.
		/// </summary>
		/// <param name="pAS">The authentication sequence structure to work with.</param>
		/// <param name="BuffIn">Data received from server.</param>
		/// <param name="BuffOut">Data to be sent to server.</param>
		/// <param name="NeedMoreData">Returns <code>true</code> if more data is needed for authentication to complete, or <code>false</code> otherwise.</param>
		/// <param name="Package">SSPI security package to use (e.g. NTLM).</param>
		/// <param name="User">User name to authenticate with.</param>
		/// <param name="Password">Password to use for authentication.</param>
		/// <returns>The function returns <code>true</code> if successful, or <code>false</code> otherwise.</returns>
		public static bool AuthConverse(ref AUTH_SEQ pAS, byte[] BuffIn, out byte[] BuffOut, ref bool NeedMoreData, string Package, string User, string Password)
		{
			string Domain;
			long lifetime = 0;
			uint contextAttr = 0;
			byte[] NewBuf;
			IntPtr psp, ppsp;
			ppsp = new IntPtr();
			psp = ppsp;
			int sspires;
			SecurityWinNTAuthIdentity ai;
			SecurityPackageInfo sp, ir;
			ir = new SecurityPackageInfo();
			sp = ir;
			SecurityBufferDescriptor outbound, inbound;
			SBSASL.TElSASLDigestMD5Client digestClient;
			string s;
			
			bool result = false;
			BuffOut = null;
			
			// The package name is compared case-insensitively. NTLM runs the SSPI handshake,
			// Digest goes through the SASL Digest-MD5 client, and any other package leaves the
			// result false.
			if (Package.ToLower(System.Globalization.CultureInfo.InvariantCulture) == SBHTTPAuth.__Global.cNTLM.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				// With UUEncodeData set, the server token arrives as Base64 text and is decoded
				// before SSPI sees it. An empty input buffer is passed through unchanged.
				if ((pAS.UUEncodeData) && (SBUtils.__Global.ArrayLength(BuffIn) != 0))
				{
					s = SBUtils.__Global.StringOfBytes(BuffIn);
					BuffIn = SBEncoding.__Global.Base64DecodeArray(s);
					SBUtils.__Global.ReleaseString(ref s);
				}
				if (pAS.NewConversation)
				{
					// Any handles left from an earlier conversation are released before new
					// credentials are acquired, so a restart does not leak them.
					SBHTTPAuth.__Global.AuthTerm(ref pAS);
					Domain = "";
					if (!SBStrUtils.__Global.StringIsEmpty(User))
					{
						SBHTTPAuth.__Global.CrackUserAndDomain(User, ref User, ref Domain);
					}
					ai = new SBSSPI.SecurityWinNTAuthIdentity(User, Domain, Password);
					Domain = "";
					
					sspires = SBSSPI.SecurityFunctions.AcquireCredentialsHandle(null, Package, SECPKG_CRED_OUTBOUND, new IntPtr(), ref ai, new IntPtr(), new IntPtr(), ref pAS.hCred, ref lifetime);
					
					if (sspires == 0)
					{
						pAS.HaveCredHandle = true;
						sspires = SBSSPI.SecurityFunctions.QuerySecurityPackageInfo(Package, ref psp);
						sp = (SBSSPI.SecurityPackageInfo) System.Runtime.InteropServices.Marshal.PtrToStructure(psp, typeof(SBSSPI.SecurityPackageInfo));
					}
					
					// This catches a failure from either AcquireCredentialsHandle or
					// QuerySecurityPackageInfo. The credential handle may already be held and is
					// freed by a later AuthTerm.
					if (sspires != 0)
						return result;
					
					// The output token buffer is sized from the package's maximum token size. The
					// package info buffer is freed right after that value is read.
					pAS.MaxToken = sp.cbMaxToken;
					
					
					SBSSPI.SecurityFunctions.FreeContextBuffer(psp);
				}
				
				outbound = new SBSSPI.SecurityBufferDescriptor((int) pAS.MaxToken);
				
				
				// The first round has no server token and no prior context. Later rounds feed the
				// server's challenge into the existing context.
				if (pAS.NewConversation)
					sspires = SecurityFunctions.InitializeSecurityContext(ref pAS.hCred, new System.IntPtr(0), TOKEN_SOURCE_NAME, 2048, 0, SECURITY_NATIVE_DREP, new IntPtr(0), 0, ref pAS.hCtxt, ref outbound, ref contextAttr, ref lifetime);
				else
				{
					inbound = new SBSSPI.SecurityBufferDescriptor(BuffIn);
					sspires = SBSSPI.SecurityFunctions.InitializeSecurityContext(ref pAS.hCred, ref pAS.hCtxt, TOKEN_SOURCE_NAME, 2048, 0, SECURITY_NATIVE_DREP, ref inbound, 0, ref pAS.hCtxt, ref outbound, ref contextAttr, ref lifetime);
					inbound.Dispose();
				}
				// The flag is set before the status check, so AuthTerm also releases a context
				// that failed partway.
				pAS.HaveCtxtHandle = true;

				if (!SBSSPI.__Global.SEC_SUCCESS(sspires))
				{
					outbound.Dispose();
					return result;
				}
				
				
				// These are SEC_I_COMPLETE_NEEDED and SEC_I_COMPLETE_AND_CONTINUE: the token must
				// be finished with CompleteAuthToken before it is sent.
				if ((sspires == 0x90313) || (sspires == 0x90314))
				{
					sspires = SBSSPI.SecurityFunctions.CompleteAuthToken(ref pAS.hCtxt, ref outbound);
					if (!SBSSPI.__Global.SEC_SUCCESS(sspires))
					{
						outbound.Dispose();
						return result;
					}
				}
				
				NewBuf = outbound.GetBuffer();
				outbound.Dispose();
				
				if (pAS.UUEncodeData)
					BuffOut = SBUtils.__Global.BytesOfString(SBEncoding.__Global.Base64EncodeArray(NewBuf, false));
				else
				{
					BuffOut = SBStrUtils.__Global.SBCopy(NewBuf);
				}
				SBUtils.__Global.ReleaseArray(ref NewBuf);
				
				if (pAS.NewConversation)
				{
					pAS.NewConversation = false;
				}
				
				// More rounds are expected only when SSPI asked to continue. A plain success ends
				// the handshake.
				NeedMoreData = (sspires == SEC_I_CONTINUE_NEEDED || sspires == SEC_I_COMPLETE_AND_CONTINUE);
				
				result = true;
			}
			else if (Package.ToLower(System.Globalization.CultureInfo.InvariantCulture) == SBHTTPAuth.__Global.cDigest.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				digestClient = new SBSASL.TElSASLDigestMD5Client();
				try
				{
					digestClient.UserName = User;
					digestClient.Password = Password;
					digestClient.RequestURI = pAS.RequestURI;
					digestClient.RequestMethod = pAS.RequestMethod;
					digestClient.CustomRequestMethod = pAS.cRequest;
					// The Digest client is rebuilt on every call, so each challenge is handled
					// without state from earlier rounds; AUTH_SEQ supplies only the URI and
					// method.
					digestClient.ProcessChallenge(BuffIn, out BuffOut);
					NeedMoreData = !digestClient.Complete;
					
					result = true;
				}
				finally
				{
					object freedClient = digestClient;
					SBUtils.__Global.FreeAndNil(ref freedClient);
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Adds an "Authorization:" or "Proxy-Authorization:" header to the specified string or resumes authentication if started after MOVED or UNAUTHORIZED HTTP server responses
		/// </summary>
		/// <param name="Str">String to modify</param>
		/// <param name="Scheme">The authorization scheme (e.g. NTLM)</param>
		/// <param name="AuthData">The string containing the scheme data</param>
		/// <param name="UserName">User name to authenticate with</param>
		/// <param name="Password">Password to use when authenticating</param>
		/// <param name="NeedMoreData">Indicates if more data is necessary to complete the authentication (e.g. when switching proxies)</param>
		/// <param name="ForProxy">Indicates if the authentication is for proxy</param>
		/// <param name="aSeq">Authentication sequence record</param>
		/// <returns>The function returns <code>true</code> on success or <code>false</code> on error</returns>
		public static bool AddAuthorizationHeader(ref string Str, string Scheme, string AuthData, string UserName, string Password, ref bool NeedMoreData, bool ForProxy, ref AUTH_SEQ aSeq)
		{
			byte[] data;
			byte[] nBuf = null;
			
			bool result = false;
			
			// A fresh sequence starts whenever the caller is not in the middle of a handshake.
			// Passing NeedMoreData=true resumes with the existing handles.
			if (!NeedMoreData)
				SBHTTPAuth.__Global.AuthInit(ref aSeq);
			
			if (Scheme.ToLower(System.Globalization.CultureInfo.InvariantCulture) == SBHTTPAuth.__Global.cDigest.ToLower(System.Globalization.CultureInfo.InvariantCulture))
			{
				// The Digest challenge and response are plain text, so the Base64 wrapping used
				// for NTLM tokens is turned off.
				aSeq.UUEncodeData = false;
			}
			data = SBUtils.__Global.BytesOfString(AuthData);
			SBUtils.__Global.SetLength(ref nBuf, 0);

			if (!SBHTTPAuth.__Global.AuthConverse(ref aSeq, data, out nBuf, ref NeedMoreData, Scheme, UserName, Password))
			{
				return result;
			}
			
			// The produced line has the form "Authorization: NTLM <token>"; for a proxy it has the
			// form "Proxy-Authorization: NTLM <token>".
			if (ForProxy)
				Str = SBHTTPAuth.__Global.cPAuth + Scheme + " " + SBUtils.__Global.StringOfBytes(nBuf);
			else Str = SBHTTPAuth.__Global.cAuth + Scheme + " " + SBUtils.__Global.StringOfBytes(nBuf);
			SBUtils.__Global.ReleaseArrays(ref data, ref nBuf);
			
			result = true;
			
			return result;
		}
		
		/// <summary>
		/// Keeps only the Basic, NTLM and Digest schemes, compared case-insensitively. The list is
		/// walked backwards so RemoveAt does not shift entries that have not been checked yet.
		/// </summary>
		public static void ValidateSecPacks(SBStringList.TElStringList ls)
		{
			int i;
			
			for (i = ls.Count; i > 0; i--)
			{
				if ((ls[i - 1].ToLower(System.Globalization.CultureInfo.InvariantCulture) != SBHTTPAuth.__Global.cBasic.ToLower(System.Globalization.CultureInfo.InvariantCulture)) && (ls[i - 1].ToLower() != SBHTTPAuth.__Global.cNTLM.ToLower(System.Globalization.CultureInfo.InvariantCulture)) && (ls[i - 1].ToLower(System.Globalization.CultureInfo.InvariantCulture) != SBHTTPAuth.__Global.cDigest.ToLower(System.Globalization.CultureInfo.InvariantCulture)))
				{
					ls.RemoveAt(i - 1);
				}
			}
		}
		
		public static void InitAuthLib()
		{
			secInit = true;
		}
		
		internal static void CrackUserAndDomain(string DomainAndUser, ref string User, ref string Domain)
		{
			string localHostName;
			int Pos;
			bool EmailFormatted = false;
			
			localHostName = "";
			
			// The separator is searched in the order '/', then '\\', then '@'. Only '@' puts the
			// user before the separator.
			Pos = SBStrUtils.__Global.StringIndexOf(DomainAndUser, '/');
			if (Pos < 0)
				Pos = SBStrUtils.__Global.StringIndexOf(DomainAndUser, '\\');
			if (Pos < 0)
			{
				Pos = SBStrUtils.__Global.StringIndexOf(DomainAndUser, '@');
				EmailFormatted = true;
			}
			
			if (Pos < 0)
			{
				// With no separator at all, the domain is taken from the "Name" value of the HKLM
				// "Ident" key. If that key is absent, the domain is left empty.
				if (SBStrUtils.__Global.StringIsEmpty(localHostName))
				{
					Microsoft.Win32.RegistryKey os = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Ident");
					if (os != null)
					{
						localHostName = os.GetValue("Name").ToString();
						os.Close();
					}
				}
				Domain = localHostName;
				User = DomainAndUser;
			}
			else
			{
				if (EmailFormatted)
				{
					User = SBStrUtils.__Global.StringSubstring(DomainAndUser, 0, Pos - 0);
					Domain = SBStrUtils.__Global.StringSubstring(DomainAndUser, Pos + 1, DomainAndUser.Length - Pos - 1);
				}
				else
				{
					Domain = SBStrUtils.__Global.StringSubstring(DomainAndUser, 0, Pos - 0);
					User = SBStrUtils.__Global.StringSubstring(DomainAndUser, Pos + 1, DomainAndUser.Length - Pos - 1);
				}
			}
			
			localHostName = "";
		}
		
		internal static void TermAuthLib()
		{
		}
		
		public static bool secInit = false;
	}
}
