/*
 * Keeps an in-memory list of named users behind a shared read/write resource, and writes or reads
 * that list as a password-encrypted binary stream. TElUsers owns the list: lookups take the read
 * side and changes take the write side. A user that belongs to the list rejects password changes,
 * so callers detach it with LockUser, edit it, and re-add it with UnlockUser. On save, each user
 * serializes itself with GetData, and every blob is RC4-encrypted under a key derived from the
 * password and a random five-byte nonce. Loading reverses these steps and builds each user through
 * the OnCreateNewUser handler.
 */
namespace SBUsers
{
using SBRC4;
using SBUtils;
using SBStreams;
using SBStrUtils;
using SBMD;
using SBRandom;
using SBSharedResource;
using System.Runtime.InteropServices;

/// <summary>Contains string constants.</summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class __Global
{
	/// <summary>
	/// Message texts for EElUserStorageError; rsCannotCreateFile and rsCannotOpenFile hold a %s
	/// placeholder for a file name.
	/// </summary>
	public const string SUserExists = "User already exists";
	public const string SCannotCreateNewUser = "Can not create new user. Use OnCreateNewUser to create proper user class";
	public const string SCanNotLoadUsers = "Can not load users data. FilePassword not set";
	public const string SInvalidUserFile = "Invalid users file";
	public const string SCanNotSaveUsers = "Can not save users data. FilePassword not set";
	public const string rsCannotCreateFile = "Cannot create file \"%s\"";
	public const string rsCannotOpenFile = "Cannot open file \"%s\"";
	public const string SCannotEditUser = "Lock user with TElUsers.LockUser before editing";
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class Unit : __Global
{
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class TElUsers : TSBComponentBase
{
	/// <summary>Internal</summary>
	protected internal TElSharedResource FAccess;
	/// <summary>Internal</summary>
	protected internal bool FAutoSave;
	/// <summary>Internal</summary>
	protected internal System.Collections.ArrayList FList;
	/// <summary>Internal</summary>
	protected internal string FFileName;
	/// <summary>Internal</summary>
	protected internal string FFilePassword;
	/// <summary>Internal</summary>
	protected internal TSBOnCreateNewUserEvent FOnCreateNewUser;
	/// <summary>Internal</summary>
	protected internal byte[] FIntBuffer;
	
	/// <summary>Internal</summary>
	protected internal TElCustomUser GetUser(int Index)
	{
		TElCustomUser Result = default(TElCustomUser);
		FAccess.WaitToRead();
		try
		{
			// The index is not range-checked here, so an out-of-range value makes ArrayList throw;
			// the finally still releases the read lock.
			Result = FList[Index] as TElCustomUser;
		}
		finally
		{
			FAccess.Done();
		}
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal int GetCount()
	{
		int Result = 0;
		FAccess.WaitToRead();
		try
		{
			Result = FList.Count;
		}
		finally
		{
			FAccess.Done();
		}
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal byte[] DeriveKey(string Password, byte[] Nonce)
	{
		byte[] Result = null;
		// The key is SHA-1 over the password bytes followed by the nonce.
		SBTypes.TMessageDigest160 Hash = SBSHA.__Global.HashSHA1(SBUtils.__Global.SBConcatArrays(SBUtils.__Global.BytesOfString(Password), Nonce));
		SBUtils.__Global.SetLength(ref Result, 16);
		byte[] buf1 = SBUtils.__Global.DigestToByteArray160(Hash);
		// Only Result.Length bytes are copied, so the 20-byte digest is cut to a 16-byte RC4 key
		// and its last 4 bytes are dropped.
		SBUtils.__Global.SBMove(buf1, 0, Result, 0, (Result == null) ? 0 : ((System.Array)Result).Length);
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal void EncryptBlob(ref TRC4Context Context, byte[] Buffer, ref byte[] EncBuffer, int Size)
	{
		// EncBuffer only grows and never shrinks, so it can be longer than Size; only its first
		// Size bytes hold output.
		if (((EncBuffer == null) ? 0 : ((System.Array)EncBuffer).Length) < Size)
		{
			SBUtils.__Global.SetLength(ref EncBuffer, Size);
		}
		// The RC4 context advances with every call, so blobs have to be decrypted in the same
		// order they were encrypted.
		SBRC4.__Global.Encrypt(ref Context, Buffer, ref EncBuffer, (uint)Size);
	}
	
	/// <summary>Internal</summary>
	protected internal void DecryptBlob(ref TRC4Context Context, byte[] Buffer, ref byte[] EncBuffer, int Size)
	{
		if (((EncBuffer == null) ? 0 : ((System.Array)EncBuffer).Length) < Size)
		{
			SBUtils.__Global.SetLength(ref EncBuffer, Size);
		}
		SBRC4.__Global.Decrypt(ref Context, Buffer, ref EncBuffer, (uint)Size);
	}
	
	/// <summary>Internal</summary>
	protected internal virtual TElCustomUser DoCreateNewUser()
	{
		TElCustomUser Result = default(TElCustomUser);
		// Loading cannot build user objects without a handler. If several handlers are combined,
		// the user comes from the last one invoked.
		if (FOnCreateNewUser != null)
		{
			Result = FOnCreateNewUser();
		}
		else
		{
			throw new EElUserStorageError("Can not create new user. Use OnCreateNewUser to create proper user class");
		}
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal void StreamWriteInt(System.IO.Stream Stream, int Value)
	{
		// FIntBuffer is one four-byte scratch array that every call reuses.
		if (((FIntBuffer == null) ? 0 : ((System.Array)FIntBuffer).Length) != 4)
		{
			SBUtils.__Global.SetLength(ref FIntBuffer, 4);
		}
		// Bytes are written low byte first; for example, 0x01020304 is written as 04 03 02 01.
		FIntBuffer[0] = (byte)(Value & 0xFF);
		FIntBuffer[1] = (byte)((Value & 0xFF00) >> 8);
		FIntBuffer[2] = (byte)((Value & 0xFF0000) >> 16);
		FIntBuffer[3] = (byte)((Value & 0xFF000000) >> 24);
		SBStreams.__Global.StreamWrite(Stream, FIntBuffer);
	}
	
	public TElUsers(TSBComponentBase AOwner)
	{
		// FilePassword starts out null, so the parameterless Load, Save and stream methods throw
		// until it is set.
		FAccess = new TElSharedResource();
		FList = new System.Collections.ArrayList();
		// A relative name, so FileStream resolves it against the current directory.
		FFileName = "Users.dat";
	}
	
	/// <summary>Internal</summary>
	public override void Destroy()
	{
		// Users are freed through Clear while FList and FAccess still exist; Clear needs both, so
		// this has to come first.
		Clear();
		{
			object tmpRefParam = FList;
			SBUtils.__Global.FreeAndNil(ref tmpRefParam);
			FList = (System.Collections.ArrayList)tmpRefParam;
		}
		{
			object tmpRefParam2 = FAccess;
			SBUtils.__Global.FreeAndNil(ref tmpRefParam2);
			FAccess = (TElSharedResource)tmpRefParam2;
		}
		base.Destroy();
	}
	
	public void AddUser(TElCustomUser User)
	{
		// A user whose name is already in the list is rejected before it is changed or added.
		if (FindUser(User.Name) != null)
		{
			throw new EElUserStorageError("User already exists");
		}
		// Setting the owner puts the user in the locked state, so its Password setter throws until
		// LockUser detaches it.
		User.FOwner = this;
		FAccess.WaitToWrite();
		try
		{
			FList.Add(User);
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public void Clear()
	{
		FAccess.WaitToWrite();
		try
		{
			// Every user object is freed, not only removed, so any outside reference to one of
			// them then points to a disposed object.
			int i = 0;
			int stop = FList.Count - 1;
			if (i <= stop)
			{
				int stop_ = stop + 1;
				do
				{
					(FList[i] as TElCustomUser).Free();
					i++;
				} while (i != stop_);
			}
			FList.Clear();
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public void DeleteUser(string UserName)
	{
		FAccess.WaitToWrite();
		try
		{
			int i = 0;
			int stop = FList.Count - 1;
			if (i <= stop)
			{
				int stop_ = stop + 1;
				do
				{
					// Only the first user whose name matches is freed and removed; an unknown name
					// leaves the list unchanged.
					if (SBStrUtils.__Global.StringEquals((FList[i] as TElCustomUser).Name, UserName, true))
					{
						(FList[i] as TElCustomUser).Free();
						FList.Remove(FList[i]);
						// Leaving right after Remove means the shifted indexes after the removed
						// item are never read.
						break;
					}
					i++;
				} while (i != stop_);
			}
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public TElCustomUser FindUser(string UserName)
	{
		TElCustomUser Result = default(TElCustomUser);
		Result = null;
		FAccess.WaitToRead();
		try
		{
			int i = 0;
			int stop = FList.Count - 1;
			if (i <= stop)
			{
				int stop_ = stop + 1;
				do
				{
					// A linear scan; Result stays null when no name matches.
					if (SBStrUtils.__Global.StringEquals((FList[i] as TElCustomUser).Name, UserName, true))
					{
						Result = FList[i] as TElCustomUser;
						break;
					}
					i++;
				} while (i != stop_);
			}
		}
		finally
		{
			FAccess.Done();
		}
		return Result;
	}
	
	public bool IsValidPassword(string AUserName, string APassword)
	{
		bool Result = false;
		TElCustomUser User = default(TElCustomUser);
		Lock();
		try
		{
			User = FindUser(AUserName);
			// An unknown name gives false without calling any user's check.
			Result = (User != null) && User.IsValidPassword(APassword);
		}
		finally
		{
			Unlock();
		}
		return Result;
	}
	
	/// <summary>
	/// Lock only takes the read side; each Lock has to be paired with exactly one Unlock.
	/// </summary>
	public void Lock()
	{
		FAccess.WaitToRead();
	}
	
	public void Unlock()
	{
		FAccess.Done();
	}
	
	public void LockUser(TElCustomUser User)
	{
		FAccess.WaitToWrite();
		try
		{
			// Removing the user and clearing its owner is what lets CheckLocked pass. A user that
			// is not in the list is left as it is, because ArrayList.Remove ignores missing items.
			FList.Remove(User);
			User.FOwner = null;
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public void UnlockUser(TElCustomUser User)
	{
		// Re-adding goes through AddUser, so if another user with the same name was added in the
		// meantime this throws and the user stays detached.
		AddUser(User);
	}
	
	public void Load()
	{
		Load(FileName, FilePassword);
	}
	
	public void Load(string AFileName, string APassword)
	{
		// A missing file is not an error; the current list is left unchanged.
		if (!System.IO.File.Exists(AFileName))
		{
			return;
		}
		System.IO.FileStream F = new System.IO.FileStream(AFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
		try
		{
			LoadFromStream(F, APassword);
		}
		finally
		{
			// The stream is closed even when decoding throws.
			object tmpRefParam = F;
			SBUtils.__Global.FreeAndNil(ref tmpRefParam);
			F = (System.IO.FileStream)tmpRefParam;
		}
	}
	
	public void Save()
	{
		Save(FileName, FilePassword);
	}
	
	public void Save(string AFileName, string APassword)
	{
		// FileMode.Create truncates an existing file before any data is written.
		System.IO.FileStream F = new System.IO.FileStream(AFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
		try
		{
			SaveToStream(F, APassword);
		}
		finally
		{
			object tmpRefParam = F;
			SBUtils.__Global.FreeAndNil(ref tmpRefParam);
			F = (System.IO.FileStream)tmpRefParam;
		}
	}
	
	public void LoadFromStream(System.IO.Stream Stream)
	{
		LoadFromStream(Stream, FilePassword);
	}

	/// <summary>
	/// Reads the layout SaveToStream writes: a magic int, a five-byte nonce, a user count, and
	/// then, for each user, a size int followed by that many encrypted bytes. Ints are read back in
	/// the byte order StreamWriteInt writes.
	/// </summary>
	public void LoadFromStream(System.IO.Stream Stream, string APassword)
	{
		int CheckSum = 0;
		int Size = 0;
		TRC4Context Context = default(TRC4Context);
		byte[] Buffer = null;
		byte[] EncBuffer = null;
		
		TElCustomUser User = default(TElCustomUser);
		int i = 0;
		byte[] Nonce = null;
		if ((APassword == null) || (APassword.Length == 0))
			throw new EElUserStorageError("Can not load users data. FilePassword not set");
		// The magic value is checked before the lock and before Clear, so a stream that fails this
		// check leaves the existing users in place.
		if (StreamReadInt(Stream) != 131330305)
			throw new EElUserStorageError("Invalid users file");
		FAccess.WaitToWrite();
		try
		{
			// The old users are freed first. If a later read throws, the list holds only the users
			// read up to that point.
			Clear();
			// The buffer starts at 1024 bytes and grows to the largest blob size seen.
			SBUtils.__Global.SetLength(ref Buffer, 1024);
			SBUtils.__Global.SetLength(ref Nonce, 5);
			SBStreams.__Global.StreamRead(Stream, ref Nonce, 0, 5);
			// The key depends only on the password and the nonce stored in the stream, so it
			// matches the key used when the stream was saved.
			SBRC4.__Global.Initialize(ref Context, DeriveKey(APassword, Nonce));
			CheckSum = StreamReadInt(Stream);
			// The loop runs CheckSum times: a count of 3 visits i = 0, 1, 2, and a count of 0
			// skips the loop.
			int i_ = (CheckSum) - 1;
			i = 0;
			if (i <= i_)
			{
				do
				{
					Size = StreamReadInt(Stream);
					if (((System.Array)Buffer).Length < Size)
					{
						SBUtils.__Global.SetLength(ref Buffer, Size);
					}
					SBStreams.__Global.StreamRead(Stream, ref Buffer, 0, Size);
					User = DoCreateNewUser();
					// Blobs are decrypted in stream order because the RC4 keystream carries on
					// from one user to the next.
					DecryptBlob(ref Context, Buffer, ref EncBuffer, Size);
					// EncBuffer can be longer than Size; only its first Size bytes are this user's
					// data.
					User.SetData(EncBuffer, Size);
					FList.Add(User);
					i++;
				} while (i != i_ + 1);
			}
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public void SaveToStream(System.IO.Stream Stream)
	{
		SaveToStream(Stream, FilePassword);
	}
	
	public void SaveToStream(System.IO.Stream Stream, string APassword)
	{
		byte[] Buffer = null;
		byte[] EncBuffer = null;
		int Size = 0;
		TRC4Context Context = default(TRC4Context);
		byte[] Nonce = null;
		// The password is checked before anything is written to the stream.
		if ((APassword == null) || (APassword.Length == 0))
			throw new EElUserStorageError("Can not save users data. FilePassword not set");
		SBUtils.__Global.SetLength(ref Nonce, 5);
		// A new random nonce on every save gives a different key each time, so the same users and
		// password produce different bytes.
		SBRandom.__Global.SBRndGenerate(Nonce, 0, 5);
		SBRC4.__Global.Initialize(ref Context, DeriveKey(APassword, Nonce));
		// Only the read side is taken, because saving does not change the list.
		FAccess.WaitToRead();
		try
		{
			// The header goes out in exactly the order LoadFromStream reads it back.
			StreamWriteInt(Stream, 131330305);
			SBStreams.__Global.StreamWrite(Stream, Nonce);
			StreamWriteInt(Stream, FList.Count);
			SBUtils.__Global.SetLength(ref Buffer, 1024);
			SBUtils.__Global.SetLength(ref EncBuffer, 1024);
			Size = 0;
			int i = 0;
			int stop = FList.Count - 1;
			if (i <= stop)
			{
				int stop_ = stop + 1;
				do
				{
					(FList[i] as TElCustomUser).GetData(ref Buffer, ref Size);
					if (Size > ((System.Array)Buffer).Length)
					{
						SBUtils.__Global.SetLength(ref Buffer, Size);
						(FList[i] as TElCustomUser).GetData(ref Buffer, ref Size);
					}
					StreamWriteInt(Stream, Size);
					// EncryptBlob grows EncBuffer past its first 1024 bytes when Size is larger.
					EncryptBlob(ref Context, Buffer, ref EncBuffer, Size);
					// Only Size bytes are written, even when the buffers are longer.
					SBStreams.__Global.StreamWrite(Stream, EncBuffer, 0, Size);
					i++;
				} while (i != stop_);
			}
		}
		finally
		{
			FAccess.Done();
		}
	}
	
	public event TSBOnCreateNewUserEvent OnCreateNewUser
	{
		add
		{
			// Handlers are combined into one multicast delegate; DoCreateNewUser takes the result
			// of the last one.
			FOnCreateNewUser = System.Delegate.Combine((System.Delegate)FOnCreateNewUser, (System.Delegate)value) as TSBOnCreateNewUserEvent;
		}
		remove
		{
			FOnCreateNewUser = System.Delegate.Remove((System.Delegate)FOnCreateNewUser, (System.Delegate)value) as TSBOnCreateNewUserEvent;
		}
	}
	
	[System.Runtime.CompilerServices.IndexerName("Users")]
	public TElCustomUser this[int Index]
	{
		// Read-only access that goes through GetUser and so takes the read lock.
		get
		{
			TElCustomUser Result = default(TElCustomUser);
			Result = GetUser(Index);
			return Result;
		}
	}
	
	public int Count
	{
		// The count is read under the read lock, but it can change as soon as the lock is
		// released.
		get
		{
			int Result = 0;
			Result = GetCount();
			return Result;
		}
	}
	
	public string FileName
	{
		get
		{
			string Result = null;
			Result = FFileName;
			return Result;
		}
		set
		{
			FFileName = value;
		}
	}
	
	public string FilePassword
	{
		// The plain text password is kept in this field and used by every parameterless load and
		// save.
		get
		{
			string Result = null;
			Result = FFilePassword;
			return Result;
		}
		set
		{
			FFilePassword = value;
		}
	}
	
}

//-----------------------------------------------------------

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class EElUserStorageError : ESecureBlackboxError
{
	/// <summary>
	/// Each constructor only passes its arguments on to the base constructor with the same
	/// parameters.
	/// </summary>
	public EElUserStorageError(string AMessage) : 
			base(AMessage)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessage) : 
			base(AErrorCode, AMessage)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : 
			base(AErrorCode, ASupplErrorCode, AMessage)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : 
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, AMessageFormat, Param1)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
	}
	
	public EElUserStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}
	
	public EElUserStorageError(string Message, int Code, int Fake = 0) : 
			base(Message, Code, Fake)
	{
	}
	
	public EElUserStorageError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : 
			base(Message, Code, InsertCodeToErrorMessage, Fake)
	{
	}
}

//-----------------------------------------------------------
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class TElCustomUser : TSBDisposableBase
{
	/// <summary>Internal</summary>
	protected internal string FName;
	/// <summary>Internal</summary>
	protected internal TElUsers FOwner;
	/// <summary>Internal</summary>
	protected internal string FPassword;

	/// <summary>Internal</summary>
	protected internal void WriteInt(ref byte[] Buffer, ref int Offset, int Value)
	{
		// Writes four bytes low byte first at Offset and moves Offset past them; Buffer is never
		// grown, so the caller has to size it. For example, 300 becomes 2C 01 00 00.
		Buffer[Offset] = (byte)(Value & 0xFF);
		Offset = Offset + 1;
		Buffer[Offset] = (byte)((Value & 0xFF00) >> 8);
		Offset = Offset + 1;
		Buffer[Offset] = (byte)((Value & 0xFF0000) >> 16);
		Offset = Offset + 1;
		// The unchecked cast is needed because 0xFF000000 does not fit in an int. The shift
		// sign-extends, but the byte cast keeps only the low eight bits.
		Buffer[Offset] = (byte)((Value & unchecked((int)0xFF000000)) >> 24);
		Offset = Offset + 1;
	}
	
	/// <summary>Internal</summary>
	protected internal void WriteStr(ref byte[] Buffer, ref int Offset, string Str)
	{
		// Writes a four-byte length and then the UTF-8 bytes; for example, "Bob" adds 03 00 00 00
		// 42 6F 62 and moves Offset by 7.
		byte[] tmp = SBStrUtils.__Global.StrToUTF8(Str);
		WriteInt(ref Buffer, ref Offset, (tmp == null) ? 0 : ((System.Array)tmp).Length);
		SBUtils.__Global.SBMove(tmp, 0, Buffer, Offset, (tmp == null) ? 0 : ((System.Array)tmp).Length);
		Offset = Offset + ((tmp == null) ? 0 : ((System.Array)tmp).Length);
	}
	
	/// <summary>Internal</summary>
	protected internal string ReadStr(byte[] Buffer, ref int Offset)
	{
		string Result = null;
		int Len = 0;
		byte[] tmp = null;
		// The mirror of WriteStr: the length prefix gives the number of bytes to copy and decode,
		// and Offset moves past the length and the text.
		Len = ReadInt(Buffer, ref Offset);
		SBUtils.__Global.SetLength(ref tmp, Len);
		SBUtils.__Global.SBMove(Buffer, Offset, tmp, 0, Len);
		Result = SBStrUtils.__Global.UTF8ToStr(tmp);
		Offset = Offset + Len;
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal void SetPassword(string Value)
	{
		// Only a user detached from its list can change its password.
		CheckLocked();
		FPassword = ConvertPassword(Value);
	}
	
	/// <summary>Internal</summary>
	protected internal string ConvertPassword(string Value)
	{
		string Result = null;
		// An empty password is stored as ""; any other password is stored as the text form of its
		// MD5 digest, never as plain text.
		if (SBStrUtils.__Global.StringIsEmpty(Value))
		{
			Result = "";
		}
		else
		{
			Result = SBUtils.__Global.DigestToStr128(SBMD.__Global.HashMD5(SBUtils.__Global.BytesOfString(Value)), true);
		}
		return Result;
	}
	
	/// <summary>Internal</summary>
	protected internal void CheckLocked()
	{
		// A non-null owner means the user is still in a TElUsers list.
		if (FOwner != null)
		{
			throw new EElUserStorageError("Lock user with TElUsers.LockUser before editing");
		}
	}
	
	public TElCustomUser(string UserName)
	{
		FName = UserName;
	}
	
	public virtual void GetData(ref byte[] Buffer, ref int Size)
	{
		byte[] NameUtf8 = SBStrUtils.__Global.StrToUTF8(FName);
		byte[] PassUtf8 = SBStrUtils.__Global.StrToUTF8(FPassword);
		// Eight bytes cover the two length prefixes; for example, a two-byte name with an empty
		// password gives 8 + 2 + 0 = 10.
		Size = 8 + ((NameUtf8 == null) ? 0 : NameUtf8.Length) + ((PassUtf8 == null) ? 0 : PassUtf8.Length);
		// When the buffer is too small, only Size is returned and nothing is written; SaveToStream
		// relies on this to resize and call again.
		if (Size <= ((Buffer == null) ? 0 : ((System.Array)Buffer).Length))
		{
			int I = 0;
			WriteStr(ref Buffer, ref I, FName);
			WriteStr(ref Buffer, ref I, FPassword);
		}
	}
	
	public virtual void SetData(byte[] Value, int Size)
	{
		int I = 0;
		// Fields are read back in the order GetData wrote them. The password read here is already
		// the converted value and is not hashed again.
		FName = ReadStr(Value, ref I);
		FPassword = ReadStr(Value, ref I);
	}
	
	public bool IsValidPassword(string APassword)
	{
		bool Result = false;
		// The candidate is converted the same way as the stored value, so an empty candidate
		// matches only an empty stored password.
		Result = SBStrUtils.__Global.StringEquals(ConvertPassword(APassword), Password);
		return Result;
	}
	
	public string Name
	{
		get
		{
			string Result = null;
			Result = FName;
			return Result;
		}
	}
	
	/// <summary>
	/// The getter returns the converted value, so reading Password and assigning it back would hash
	/// it a second time.
	/// </summary>
	public string Password
	{
		get
		{
			string Result = null;
			Result = FPassword;
			return Result;
		}
		set
		{
			SetPassword(value);
		}
	}
	
	public virtual MetaClass GetMetaClass()
	{
		return TElCustomUser.MetaClass.Instance;
	}
	
	/// <summary>The MetaClass description for class TElCustomUser.</summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class MetaClass
	{
		public static MetaClass Instance
		{
			get
			{
				return fInstance;
			}
		}
		
		/// <summary>
		/// One shared instance, created once per process.
		/// </summary>
		internal static readonly MetaClass fInstance = new MetaClass();
		public virtual System.Type ActualType
		{
			get
			{
				return typeof(TElCustomUser);
			}
		}
		
		public virtual object @new(string UserName)
		{
			object Result = default(object);
			Result = new TElCustomUser(UserName);
			return Result;
		}
		
	}
	
}

}
