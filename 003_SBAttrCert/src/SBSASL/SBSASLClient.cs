/*
 * Implements client-side SASL mechanisms (PLAIN, LOGIN, CRAM-MD5, ANONYMOUS, EXTERNAL) on top of
 * an abstract base that keeps a list of name=value credentials and two events. A caller passes
 * each server challenge to ProcessChallenge, sends back the Response bytes, and checks Complete to
 * see when the mechanism has nothing more to send. Each subclass tracks its own progress in an
 * FStep counter or FComplete flag, so one instance serves exactly one exchange and is never reset.
 * Credentials are read through RequestValue, which prefers stored values and falls back to the
 * OnGetValue event. Each class exposes a singleton MetaClass that reports its type and can create
 * new instances of it.
 */
using System;
using System.Runtime.InteropServices;


using SBUtils;
using SBTypes;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBStringList;


namespace SBSASL
{
	/// <summary>
	/// Forwards every overload unchanged to ESecureBlackboxError; in this file it is raised only by
	/// CRAM-MD5 when the server challenge is empty.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class EElSASLError : SBUtils.ESecureBlackboxError
	{
		public EElSASLError(string AMessage) : base(AMessage)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		
		public EElSASLError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		
		public EElSASLError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}
		
		public EElSASLError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
	
	/// <summary>
	/// Subclasses supply GetComplete, GetMechanismName and ProcessChallenge; the base supplies the
	/// value store, the events and pass-through WrapData/UnwrapData with no security layer.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElSASLClient : TSBDisposableBase
	{
		/// <summary>
		/// Holds "name=value" lines, created in the constructor and released in Destroy; lookups
		/// always pass the invariant-lowercased name to the list.
		/// </summary>
		internal TElStringList FValues;
		
		internal TSBSASLChallengeEvent FOnChallenge;
		
		internal TSBSASLGetValueEvent FOnGetValue;
		
		protected internal abstract bool GetComplete();
		
		protected internal abstract string GetMechanismName();
		
		public abstract void ProcessChallenge(byte[] Challenge, out byte[] Response);
		
		/// <summary>
		/// Rejects null or empty names before the lookup, so the indexer getter and the credential
		/// property getters throw ArgumentException for an empty name.
		/// </summary>
		internal string GetValue(string Name)
		{
			string Result;
			if (Name == null)
			{
				throw new ArgumentNullException();
			}
			
			if (Name.Length == 0)
			{
				throw new ArgumentException("Value name cannot be empty");
			}
			
			Result = FValues.Value(Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
			return Result;
		}
		
		/// <summary>
		/// Removes any entry the list finds for the lowercased name before appending, so a later
		/// set replaces an earlier one instead of adding a second line; the new line keeps the
		/// caller's casing, e.g. this["UserName"] = "bob" appends "UserName=bob".
		/// </summary>
		internal void SetValue(string Name, string NewValue)
		{
			int idx;
			if (Name == null)
			{
				throw new ArgumentNullException();
			}
			
			if (Name.Length == 0)
			{
				throw new ArgumentException("Value name cannot be empty");
			}
			
			idx = FValues.IndexOfName(Name.ToLower(System.Globalization.CultureInfo.InvariantCulture));
			if (idx != -1)
			{
				FValues.RemoveAt(idx);
			}
			
			FValues.Add(Name + "=" + NewValue);
		}
		
		/// <summary>
		/// Passes Options to the OnChallenge handlers; with no handler attached it does nothing.
		/// </summary>
		protected internal virtual void DoChallenge(TElStringList Options)
		{
			if (FOnChallenge != null)
			{
				FOnChallenge(Options);
			}
		}
		
		/// <summary>
		/// None of the mechanisms below override this, so all of them report saslAuthOnly.
		/// </summary>
		protected internal virtual TSBSASLSecurityLevel GetSecurityLevel()
		{
			TSBSASLSecurityLevel Result = TSBSASLSecurityLevel.saslAuthOnly;
			return Result;
		}
		
		/// <summary>
		/// Returns false and leaves OutValue as "" when no OnGetValue handler is attached;
		/// otherwise the handler decides OutValue and the result is true even if it sets nothing.
		/// The name is passed unchanged, not lowercased.
		/// </summary>
		protected internal virtual bool RequestValue(string Name, out string OutValue)
		{
			bool Result;
			OutValue = "";
			Result = FOnGetValue != null;
			if (Result)
			{
				FOnGetValue(Name, out OutValue);
			}
			
			return Result;
		}
		
		/// <summary>
		/// Reads the stored values first and raises OnGetValue only for a missing name; with no
		/// handler a missing name yields an empty string rather than an error.
		/// </summary>
		protected internal virtual string RequestValue(string Name)
		{
			string Result;
			Result = SBStrUtils.__Global.EmptyString;
			// ValueExists throws for a null or empty name, so such names never reach the event
			// handler.
			if (ValueExists(Name))
			{
				Result = FValues.Value(SBStrUtils.__Global.LowerCase(Name));
			}
			else
			{
				// When nothing is stored and no handler is attached, Result is set to "" by the
				// out call, which is how a missing credential becomes an empty string.
				RequestValue(Name, out Result);
			}
			
			return Result;
		}
		
		public TElSASLClient() : base()
		{
			FValues = new TElStringList();
		}
		
		/// <summary>
		/// FreeAndNil takes a ref object, so the list goes through a local object variable and the
		/// cleared reference is copied back before the base class is torn down.
		/// </summary>
		public override void Destroy()
		{
			object o;
			o = FValues;
			SBUtils.__Global.FreeAndNil(ref o);
			FValues = (TElStringList)o;
			base.Destroy();
		}
		
		public virtual bool ValueExists(string Name)
		{
			bool Result;
			if (Name == null)
			{
				throw new ArgumentNullException();
			}
			
			if (Name.Length == 0)
			{
				throw new ArgumentException("Value name cannot be empty");
			}
			
			Result = FValues.IndexOfName(Name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) != -1;
			return Result;
		}
		
		/// <summary>
		/// Copies the input unchanged. Succeeds only when the caller's OutSize is at least InSize
		/// and OutStartIndex + OutSize fits in OutData; OutSize is set to InSize either way, so a
		/// failed call tells the caller how much room is needed. Example: InSize 10, OutSize 8
		/// returns false with OutSize 10.
		/// </summary>
		public virtual bool WrapData(byte[] InData, int InStartIndex, int InSize, ref byte[] OutData, int OutStartIndex, ref int OutSize)
		{
			bool Result;
			Result = OutSize >= InSize && OutStartIndex + OutSize <= (OutData != null ? OutData.Length : 0);
			if (Result)
			{
				SBUtils.__Global.SBMove(InData, InStartIndex, OutData, OutStartIndex, InSize);
			}
			
			OutSize = InSize;
			return Result;
		}
		
		/// <summary>
		/// Same identity copy and size rules as WrapData, so a mechanism that overrides only one of
		/// the two keeps the other as a plain copy.
		/// </summary>
		public virtual bool UnwrapData(byte[] InData, int InStartIndex, int InSize, ref byte[] OutData, int OutStartIndex, ref int OutSize)
		{
			bool Result;
			Result = OutSize >= InSize && OutStartIndex + OutSize <= (OutData != null ? OutData.Length : 0);
			if (Result)
			{
				SBUtils.__Global.SBMove(InData, InStartIndex, OutData, OutStartIndex, InSize);
			}
			
			OutSize = InSize;
			return Result;
		}
		
		public bool Complete
		{
			get
			{
				bool Result;
				Result = GetComplete();
				return Result;
			}
		}
		
		public string MechanismName
		{
			get
			{
				string Result;
				Result = GetMechanismName();
				return Result;
			}
		}
		
		public TSBSASLSecurityLevel SecurityLevel
		{
			get
			{
				TSBSASLSecurityLevel Result;
				Result = GetSecurityLevel();
				return Result;
			}
		}
		
		/// <summary>
		/// IndexerName makes this indexer appear as "Value" to other .NET languages; both accessors
		/// apply the same null and empty-name checks as GetValue and SetValue.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Value")]
		public string this[string Name]
		{
			get
			{
				string Result;
				Result = GetValue(Name);
				return Result;
			}
			set
			{
				SetValue(Name, value);
			}
		}
		
		/// <summary>
		/// Handlers are combined into one multicast delegate, so every attached handler receives
		/// the same options list.
		/// </summary>
		public event TSBSASLChallengeEvent OnChallenge
		{
			add
			{
				FOnChallenge = (TSBSASLChallengeEvent)Delegate.Combine(FOnChallenge, value);
			}
			remove
			{
				FOnChallenge = (TSBSASLChallengeEvent)Delegate.Remove(FOnChallenge, value);
			}
		}
		
		/// <summary>
		/// With several handlers attached, each runs in order and the out value from the last one
		/// is what RequestValue returns.
		/// </summary>
		public event TSBSASLGetValueEvent OnGetValue
		{
			add
			{
				FOnGetValue = (TSBSASLGetValueEvent)Delegate.Combine(FOnGetValue, value);
			}
			remove
			{
				FOnGetValue = (TSBSASLGetValueEvent)Delegate.Remove(FOnGetValue, value);
			}
		}
		
		/// <summary>
		/// Each subclass overrides this to return its own MetaClass singleton, so the descriptor
		/// matches the runtime type.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public virtual Type ActualType
			{
				get
				{
					return typeof(TElSASLClient);
				}
			}
			
			/// <summary>
			/// The base class is abstract, so creating it through its descriptor always throws;
			/// each subclass descriptor returns a new instance.
			/// </summary>
			public virtual object @new()
			{
				throw new Exception("abstract method");
			}
		}
	}
	
	/// <summary>
	/// PLAIN needs a single response, so the first ProcessChallenge call does all the work whatever
	/// the server sent.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSASLPlainClient : TElSASLClient
	{
		/// <summary>
		/// Set by the first ProcessChallenge call and never cleared.
		/// </summary>
		internal bool FComplete;
		
		internal string GetPassword()
		{
			string Result;
			Result = this["Password"];
			return Result;
		}
		
		internal string GetUserName()
		{
			string Result;
			Result = this["UserName"];
			return Result;
		}
		
		internal void SetPassword(string AValue)
		{
			this["Password"] = AValue;
		}
		
		internal void SetUserName(string AValue)
		{
			this["UserName"] = AValue;
		}
		
		protected internal override bool GetComplete()
		{
			bool Result;
			Result = FComplete;
			return Result;
		}
		
		protected internal override string GetMechanismName()
		{
			string Result;
			Result = "PLAIN";
			return Result;
		}
		
		public TElSASLPlainClient() : base()
		{
			FComplete = false;
		}
		
		/// <summary>
		/// Ignores Challenge. The first call builds NUL, user name, NUL, password, which is the
		/// PLAIN layout with an empty authorization identity; every later call returns an empty
		/// array.
		/// </summary>
		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			byte[] Username;
			byte[] Password;
			int I;
			int i;
			Response = SBUtils.__Global.EmptyArray();
			Username = SBUtils.__Global.EmptyArray();
			Password = SBUtils.__Global.EmptyArray();
			if (!FComplete)
			{
				Username = SBUtils.__Global.BytesOfString(RequestValue("UserName"));
				Password = SBUtils.__Global.BytesOfString(RequestValue("Password"));
				// Two extra bytes for the two zero separators; e.g. a 3-byte user name and 2-byte
				// password give a 7-byte response.
				SBUtils.__Global.SetLength(ref Response, (Username != null ? Username.Length : 0) + (Password != null ? Password.Length : 0) + 2);
				I = 0;
				Response[0] = 0;
				I++;
				i = Username != null ? Username.Length : 0;
				if (i > 0)
				{
					SBUtils.__Global.SBMove(Username, 0, Response, I, i);
					I += i;
				}
				
				// The separator is written even when the user name is empty, so the layout stays
				// NUL NUL password.
				Response[I] = 0;
				I++;
				i = Password != null ? Password.Length : 0;
				if (i > 0)
				{
					SBUtils.__Global.SBMove(Password, 0, Response, I, i);
				}
				
				// Marked complete as soon as the response is built; the server's verdict is not
				// seen here.
				FComplete = true;
			}
			else
			{
				SBUtils.__Global.SetLength(ref Response, 0);
			}
		}
		
		public string Password
		{
			get
			{
				string Result;
				Result = GetPassword();
				return Result;
			}
			set
			{
				SetPassword(value);
			}
		}
		
		public string UserName
		{
			get
			{
				string Result;
				Result = GetUserName();
				return Result;
			}
			set
			{
				SetUserName(value);
			}
		}
		
		public override TElSASLClient.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSASLClient.MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSASLPlainClient);
				}
			}
			
			public override object @new()
			{
				return new TElSASLPlainClient();
			}
		}
	}
	
	/// <summary>
	/// LOGIN sends the user name and the password as two separate responses, after an initial empty
	/// one.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSASLLoginClient : TElSASLClient
	{
		/// <summary>
		/// 0 before the first call, then 1, 2 and 3 as the empty response, the user name and the
		/// password go out; Complete is true only at 3.
		/// </summary>
		internal int FStep;
		
		internal string GetPassword()
		{
			string Result;
			Result = this["Password"];
			return Result;
		}
		
		internal string GetUserName()
		{
			string Result;
			Result = this["UserName"];
			return Result;
		}
		
		internal void SetPassword(string AValue)
		{
			this["Password"] = AValue;
		}
		
		internal void SetUserName(string AValue)
		{
			this["UserName"] = AValue;
		}
		
		protected internal override bool GetComplete()
		{
			bool Result;
			Result = FStep > 2;
			return Result;
		}
		
		protected internal override string GetMechanismName()
		{
			string Result;
			Result = "LOGIN";
			return Result;
		}
		
		public TElSASLLoginClient() : base()
		{
			FStep = 0;
		}
		
		/// <summary>
		/// Challenge content is ignored; only the call count picks the reply. After step 2 the
		/// switch matches nothing, so later calls return an empty array and FStep stays at 3.
		/// </summary>
		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			Response = SBUtils.__Global.EmptyArray();
			switch(FStep)
			{
				case 0:
					
					FStep++;
					break;
				case 1:
					
					Response = SBUtils.__Global.BytesOfString(RequestValue("UserName"));
					FStep++;
					break;
				case 2:
					
					Response = SBUtils.__Global.BytesOfString(RequestValue("Password"));
					FStep++;
					break;
			}
		}
		
		public string Password
		{
			get
			{
				string Result;
				Result = GetPassword();
				return Result;
			}
			set
			{
				SetPassword(value);
			}
		}
		
		public string UserName
		{
			get
			{
				string Result;
				Result = GetUserName();
				return Result;
			}
			set
			{
				SetUserName(value);
			}
		}
		
		public override TElSASLClient.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSASLClient.MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSASLLoginClient);
				}
			}
			
			public override object @new()
			{
				return new TElSASLLoginClient();
			}
		}
	}
	
	/// <summary>
	/// CRAM-MD5 answers the server's challenge with the user name and a keyed digest of that
	/// challenge.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSASLCRAMMD5Client : TElSASLClient
	{
		/// <summary>
		/// 0 before the first call, 1 after the empty initial response, 2 once the digest reply is
		/// built; Complete is true at 2.
		/// </summary>
		internal int FStep;
		
		internal string GetPassword()
		{
			string Result;
			Result = this["Password"];
			return Result;
		}
		
		internal string GetUserName()
		{
			string Result;
			Result = this["UserName"];
			return Result;
		}
		
		internal void SetPassword(string AValue)
		{
			this["Password"] = AValue;
		}
		
		internal void SetUserName(string AValue)
		{
			this["UserName"] = AValue;
		}
		
		protected internal override bool GetComplete()
		{
			bool Result;
			Result = FStep > 1;
			return Result;
		}
		
		protected internal override string GetMechanismName()
		{
			string Result;
			Result = "CRAM-MD5";
			return Result;
		}
		
		public TElSASLCRAMMD5Client() : base()
		{
			FStep = 0;
		}
		
		/// <summary>
		/// The first call only advances the step; the second call computes HMAC-MD5 over the
		/// challenge with the password as key. Calls after that return an empty array and leave
		/// FStep at 2.
		/// </summary>
		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			byte[] Password;
			int I;
			int i;
			TMessageDigest128 Digest;
			byte[] buf = null;
			Response = SBUtils.__Global.EmptyArray();
			buf = SBUtils.__Global.EmptyArray();
			if (FStep == 0)
			{
				FStep++;
			}
			else if (FStep == 1)
			{
				// Checked before any credential is requested, so no OnGetValue handler runs for an
				// empty challenge.
				if ((Challenge != null ? Challenge.Length : 0) == 0)
				{
					throw new EElSASLError("Server challenge cannot be empty", 47697);
				}
				
				Password = SBUtils.__Global.BytesOfString(RequestValue("Password"));
				Digest = SBHMAC.__Global.HashMACMD5(Challenge, (uint)(Challenge != null ? Challenge.Length : 0), Password);
				buf = SBUtils.__Global.BytesOfString(RequestValue("UserName"));
				// 33 is one space plus the 32 characters of the 16-byte digest's text form; e.g. a
				// 5-byte user name gives a 38-byte response.
				SBUtils.__Global.SetLength(ref Response, (buf != null ? buf.Length : 0) + 33);
				I = 0;
				i = buf != null ? buf.Length : 0;
				if (i > 0)
				{
					SBUtils.__Global.SBMove(buf, 0, Response, I, i);
					I += i;
				}
				
				// 32 is the space separating the user name from the digest text.
				Response[I] = 32;
				I++;
				buf = SBUtils.__Global.BytesOfString(SBUtils.__Global.DigestToStr128(Digest, true));
				// Copies the digest text right after the space, filling the last 32 bytes of the
				// response.
				Buffer.BlockCopy(buf, 0, Response, I, buf.Length);
				FStep++;
			}
			
		}
		
		public string Password
		{
			get
			{
				string Result;
				Result = GetPassword();
				return Result;
			}
			set
			{
				SetPassword(value);
			}
		}
		
		public string UserName
		{
			get
			{
				string Result;
				Result = GetUserName();
				return Result;
			}
			set
			{
				SetUserName(value);
			}
		}
		
		public override TElSASLClient.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSASLClient.MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSASLCRAMMD5Client);
				}
			}
			
			public override object @new()
			{
				return new TElSASLCRAMMD5Client();
			}
		}
	}
	
	/// <summary>
	/// ANONYMOUS sends one response carrying the AuthID trace text, after an initial empty one.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSASLAnonymousClient : TElSASLClient
	{
		/// <summary>
		/// 0 before the first call, 1 after the empty initial response, 2 after the AuthID;
		/// Complete is true at 2.
		/// </summary>
		internal int FStep;
		
		internal string GetAuthID()
		{
			string Result;
			Result = this["AuthID"];
			return Result;
		}
		
		internal void SetAuthID(string AValue)
		{
			this["AuthID"] = AValue;
		}
		
		protected internal override bool GetComplete()
		{
			bool Result;
			Result = FStep > 1;
			return Result;
		}
		
		protected internal override string GetMechanismName()
		{
			string Result;
			Result = "ANONYMOUS";
			return Result;
		}
		
		public TElSASLAnonymousClient() : base()
		{
			FStep = 0;
		}
		
		/// <summary>
		/// The AuthID is UTF-8 encoded; an empty AuthID still advances the step and sends an empty
		/// response. Later calls return an empty array.
		/// </summary>
		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			byte[] buf;
			int size;
			Response = SBUtils.__Global.EmptyArray();
			if (FStep == 0)
			{
				FStep++;
			}
			else if (FStep == 1)
			{
				buf = SBStrUtils.__Global.StrToUTF8(RequestValue("AuthID"));
				size = buf != null ? buf.Length : 0;
				if (size > 0)
				{
					SBUtils.__Global.SetLength(ref Response, size);
					SBUtils.__Global.SBMove(buf, 0, Response, 0, size);
				}
				
				FStep++;
			}
			
		}
		
		public string AuthID
		{
			get
			{
				string Result;
				Result = GetAuthID();
				return Result;
			}
			set
			{
				SetAuthID(value);
			}
		}
		
		public override TElSASLClient.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSASLClient.MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSASLAnonymousClient);
				}
			}
			
			public override object @new()
			{
				return new TElSASLAnonymousClient();
			}
		}
	}
	
	/// <summary>
	/// EXTERNAL sends an optional AuthID and leaves authentication to credentials outside SASL.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElSASLExternalClient : TElSASLClient
	{
		/// <summary>
		/// True either after a non-empty AuthID is sent on the first call or after the second call.
		/// </summary>
		internal bool FComplete;
		
		/// <summary>
		/// Counts calls up to 2; calls after that neither change it nor send anything.
		/// </summary>
		internal int FStep;
		
		internal string GetAuthID()
		{
			string Result;
			Result = this["AuthID"];
			return Result;
		}
		
		internal void SetAuthID(string AValue)
		{
			this["AuthID"] = AValue;
		}
		
		protected internal override bool GetComplete()
		{
			bool Result;
			Result = FComplete;
			return Result;
		}
		
		protected internal override string GetMechanismName()
		{
			string Result;
			Result = "EXTERNAL";
			return Result;
		}
		
		public TElSASLExternalClient() : base()
		{
			FComplete = false;
			FStep = 0;
		}
		
		/// <summary>
		/// With a non-empty AuthID the first call sends it as UTF-8 and is complete at once. With
		/// an empty AuthID the first call sends nothing and stays incomplete, and the second call
		/// completes with an empty response.
		/// </summary>
		public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
		{
			string AuthID;
			byte[] buf;
			int size;
			Response = SBUtils.__Global.EmptyArray();
			if (FStep == 0)
			{
				AuthID = RequestValue("AuthID");
				if ((AuthID != null ? AuthID.Length : 0) > 0)
				{
					buf = SBStrUtils.__Global.StrToUTF8(AuthID);
					size = buf != null ? buf.Length : 0;
					if (size > 0)
					{
						SBUtils.__Global.SetLength(ref Response, size);
						SBUtils.__Global.SBMove(buf, 0, Response, 0, size);
					}
					
					FComplete = true;
				}
				
				FStep++;
			}
			else if (FStep == 1)
			{
				FStep++;
				FComplete = true;
			}
		}
		
		public string AuthID
		{
			get
			{
				string Result;
				Result = GetAuthID();
				return Result;
			}
			set
			{
				SetAuthID(value);
			}
		}
		
		public override TElSASLClient.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}
		
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElSASLClient.MetaClass
		{
			internal readonly static MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public MetaClass() : base()
			{
			}
			
			public new static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElSASLExternalClient);
				}
			}
			
			public override object @new()
			{
				return new TElSASLExternalClient();
			}
		}
	}
}
