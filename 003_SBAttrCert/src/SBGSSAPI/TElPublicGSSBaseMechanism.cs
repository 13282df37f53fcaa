/*
 * Abstract base for a GSS security mechanism. Subclasses implement the credential, context, name
 * and MIC operations, each returning a status code. The base keeps the supported mechanism OIDs
 * and, at matching indices, their MD5 hashes. The hash list is rebuilt lazily whenever its count
 * differs from the OID list, so hash lookups also see OIDs added after construction. Errors go out
 * through the OnError event via DoError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;
using SBGSSAPIBase;

namespace SBGSSAPI
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract class TElGSSBaseMechanism
    {
    /// <summary>
    /// Nothing in the base writes these, so GetLastMajorStatus and GetLastMinorStatus return
    /// whatever a subclass stored, or zero.
    /// </summary>
    protected internal uint FMajorStatus;
    protected internal uint FMinorStatus;
    protected internal TElByteArrayList FMechOIDs;
    /// <summary>
    /// Entry i is the digest of FMechOIDs entry i, and GetMechOIDByHash relies on this index
    /// pairing.
    /// </summary>
    protected internal TElByteArrayList FMechHashes;
    protected internal unsafe void* FData;
    protected internal TSBGSSErrorEvent FOnError;


    public abstract bool Initialize();
    public abstract uint AcquireCred(byte[] MechOID, ref TElGSSCustomContext Ctx);
    public abstract uint AcceptSecContext
        ( TElGSSCustomContext Ctx,  TElGSSCustomName SourceName, byte[] InputToken,
                                    ref byte[] OutputToken);

    public abstract uint InitSecContext 
        (TElGSSCustomContext Ctx, TElGSSCustomName TargetName, bool DelegateCred,
                            byte[] InputToken, ref byte[] OutputToken);
    public abstract uint ReleaseContext(ref TElGSSCustomContext Ctx);

    public abstract uint ImportName(byte[] MechOID, string InputName,  
                                    ref TElGSSCustomName OutputName);

    public abstract uint ReleaseName(ref TElGSSCustomName Name);
    public abstract uint GetMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer,            
                                ref byte[] MessageToken);

    public abstract uint VerifyMIC(TElGSSCustomContext Ctx, byte[] MessageBuffer,
                                        byte[] MessageToken);

    protected virtual System.Int32 GetCount()
    {
        System.Int32 result = FMechOIDs.Count;
        return result;
    }

    protected virtual byte[] GetMechs(System.Int32 Index)
    {
        byte[] result = SBUtils.__Global.CloneArray(FMechOIDs[Index]);
        return result;
    }

    public TElGSSBaseMechanism()
    {
	    FMechOIDs = new TElByteArrayList();
        FMechHashes = new TElByteArrayList();
    }

    public uint GetLastMajorStatus()
    {
        uint result = FMajorStatus;
        return result;
    }

    public uint GetLastMinorStatus()
    {
        uint result = FMinorStatus;
        return result;
    }

    /// <summary>
    /// Accepts either a raw OID or its 16-byte MD5 hash. Raw entries are compared first, then the
    /// hash list, which is rebuilt beforehand if its count is out of step.
    /// </summary>
    public virtual bool IsMechSupported(byte[] OID)
    {
        bool result = false;
        System.Int32 i = 0;
        System.Int32 last = FMechOIDs.Count - 1;
        // The do/while visits indices 0 through last inclusive. For example, with 3 OIDs last is
        // 2, the body runs for i = 0, 1, 2, and the check 2 != 2 ends it. An empty list gives last
        // = -1, so the guard skips the loop.
        if (i <= last)
            do {
                if (SBUtils.__Global.CompareContent(OID, FMechOIDs[i])) {
                    result = true;
                    return result;
                }
            } while (i++ != last);
        if (FMechHashes.Count != FMechOIDs.Count)
            RecalculateMechHashes();
        i = 0;
        last = FMechHashes.Count - 1;
        if (i <= last)
            do {
                if (SBUtils.__Global.CompareContent(OID, FMechHashes[i])) {
                    result = true;
                    return result;
                }
            } while (i++ != last);
        return result;
    }

    public virtual bool IsIntegrityAvailable(TElGSSCustomContext Ctx)
    {
        // A null context counts as unavailable; otherwise the integrity bit in ResponseFlags
        // decides.
        bool result = ((Ctx != null) && (Ctx.ResponseFlags & (uint)GssContextFlag.GSS_C_INTEG_FLAG) != 0);
        return result;
    }

    public virtual bool IsMutualAvailable(TElGSSCustomContext Ctx)
    {
        bool result = ((Ctx != null) && (Ctx.ResponseFlags & (uint)GssContextFlag.GSS_C_MUTUAL_FLAG) != 0);
        return result;
    }

    /// <summary>
    /// Returns an empty array, not null, when no hash matches. On a match it returns the OID at the
    /// same index and stops searching.
    /// </summary>
    public byte[] GetMechOIDByHash(byte[] Hash)
    {
        byte[] result = default(byte[]);
        SBUtils.__Global.SetLength(ref result, 0);
        if (FMechHashes.Count != FMechOIDs.Count)
            RecalculateMechHashes();
        System.Int32 last = FMechHashes.Count - 1;
        System.Int32 i = 0;
        if (i <= last)
            do {
                if (SBUtils.__Global.CompareContent(Hash, FMechHashes[i])) {
                    result = SBUtils.__Global.CloneArray(FMechOIDs[i]);
                    break;
                }
            } while (i++ != last);
        return result;
    }

    public System.Int32 Count
    { 
        
        get { return GetCount(); }

    }

    [IndexerName("Mechs")]
    public byte[]  this[System.Int32 Index]
    { 
        
        get { return GetMechs(Index); }

    }

    public event TSBGSSErrorEvent OnError
    { 
        // Combine and Remove allow several handlers, and removing the last one leaves FOnError
        // null, which DoError checks before invoking.
        add { FOnError = (TSBGSSErrorEvent)Delegate.Combine(FOnError, value); }
        remove { FOnError = (TSBGSSErrorEvent)Delegate.Remove(FOnError, value); }
    }

    /// <summary>
    /// Each hash is MD5 over the encoded form from EncodeMechOID, not over the raw OID bytes, so a
    /// caller's hash matches only if it was taken over that same encoding.
    /// </summary>
    protected void RecalculateMechHashes()
    {
        // Clearing first keeps the two lists index-aligned after a rebuild.
        FMechHashes.Clear();
	    System.Int32 i = 0;
        System.Int32 last = FMechOIDs.Count - 1;
        if (i <= last)
            do {
			    SBTypes.TMessageDigest128 Dig = SBMD.__Global.HashMD5(SBGSSAPIBase.__Global.EncodeMechOID(FMechOIDs[i]));
                FMechHashes.Add(SBUtils.__Global.DigestToByteArray128(Dig));
            } while (i++ != last);
    }


    /// <summary>
    /// This overload does not pass MechOID to handlers and sends empty message strings; overriding
    /// it lets a subclass supply text. With no handler attached nothing happens.
    /// </summary>
    protected virtual void DoError(System.String Operation, uint MajorStatus, uint MinorStatus, byte[] MechOID)
    {
        if (FOnError != null)
            FOnError(this, Operation, MajorStatus, MinorStatus, "", "");
    }

    protected void DoError(System.String Operation, uint MajorStatus, uint MinorStatus,System.String MajorErrorMsg, System.String MinorErrorMsg)
    {
        if (FOnError != null)
            FOnError(this, Operation, MajorStatus, MinorStatus, MajorErrorMsg, MinorErrorMsg);
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public static MetaClass Instance
        {
            get { return fInstance; }
        }

        public virtual Type ActualType
        {
            get { return typeof(TElGSSBaseMechanism); }
        }

        public MetaClass() { }
        public virtual object @new()
        {
            throw new Exception("abstract method");
        }
    }

    public virtual MetaClass GetMetaClass()
    {
        return MetaClass.fInstance;
    }
    }
}
