/*
 * Builds and queries a tree of nodes, where each node has a name, a string value, a list of
 * parameter strings and child nodes that it owns. The AddNode overloads turn integers, booleans,
 * string lists and relative distinguished names into strings and grandchildren. The Read methods
 * search a node's direct children by name and turn those strings back into typed values. Loading
 * and saving go through a TElDCEncoding object, either the one passed in or a global default. A
 * parent frees its children when they are removed, when it is cleared and when it is destroyed.
 */
using System;
using System.Text;
using SBUtils;
using SBRDN;
using SBStrUtils;
using System.Runtime.InteropServices;
using SBStringList;
using SBEncoding;
using System.Collections;
namespace SBDCEnc
{
#pragma warning disable 1591

    /// <summary>
    /// One node of the tree, usable both as a container of children and as a name/value leaf; the
    /// same instance can be both at once.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElDCNode : TSBDisposableBase
    {
		/// <summary>
		/// Child nodes in insertion order, owned by this node: RemoveNode, Clear and Destroy free
		/// them, so a child must not also be freed or shared elsewhere.
		/// </summary>
		protected ArrayList FNodes;

		protected string FName;

		protected string FValue;

		/// <summary>
		/// Free-form strings attached to the node; the RDN overload of AddNode writes them as
		/// "oid=..." and "tag=..." entries, and ReadRDN reads only those two names.
		/// </summary>
		protected TElStringList FParams;

        /// <summary>
        /// Counts only direct children, not the whole subtree.
        /// </summary>
        protected int GetNodeCount()
        {
            int Result = default(int);
            Result = FNodes.Count;
            return Result;
        }

        /// <summary>
        /// Can return null; LoadFromStream and SaveToStream check for that and throw instead of
        /// calling a missing encoder.
        /// </summary>
        protected TElDCEncoding GetDefaultEncoding()
        {
            TElDCEncoding Result = default(TElDCEncoding);
            Result = SBDCEnc.__Global.GetDefaultDCEncoding();
            return Result;
        }

        /// <summary>
        /// The `as` cast yields null for a non-node entry, but FNodes only ever receives nodes from
        /// AddNode; an index outside 0..NodeCount-1 makes ArrayList throw.
        /// </summary>
        protected TElDCNode GetNode(int Index)
        {
            TElDCNode Result = default(TElDCNode);
            Result = (FNodes[Index] as TElDCNode);
            return Result;
        }

        /// <summary>
        /// Name and Value start as the library's empty string, so a node that is never set still
        /// has non-null text for the Read methods to compare.
        /// </summary>
        public TElDCNode() : base()
        {
            FName = SBStrUtils.__Global.EmptyString;
            FNodes = new ArrayList();
            FParams = new TElStringList();
            FValue = SBStrUtils.__Global.EmptyString;
        }

        /// <summary>
        /// Children are freed through Clear before FNodes itself is released, because Clear walks
        /// FNodes and would fail once it has been set to null.
        /// </summary>
        public override void Destroy()
        {
            TElDCNode _;
            _ = this;
            SBUtils.__Global.ReleaseString(ref FName);
            SBUtils.__Global.ReleaseString(ref FValue);
            _.Clear();
            // FreeAndNil takes an object by reference, so the field goes through a temporary and
            // is copied back to leave it null after release.
            object TempObj = FNodes;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FNodes = (ArrayList)(TempObj);
            TempObj = FParams;
            SBUtils.__Global.FreeAndNil(ref TempObj);
            FParams = (TElStringList)(TempObj);
            base.Destroy();
        }

        /// <summary>
        /// Returns the index of the new empty child, which callers use with the indexer to fill it
        /// in.
        /// </summary>
        public int AddNode()
        {
            int Result = default(int);
            Result = FNodes.Add(new TElDCNode());
            return Result;
        }

        /// <summary>
        /// Duplicate names are accepted; the Read methods later return only the first child with a
        /// given name.
        /// </summary>
        public int AddNode(string Name, string Value)
        {
            int Result = default(int);
            TElDCNode _;
            _ = this;
            Result = _.AddNode();
            _[Result].Name = Name;
            _[Result].Value = Value;
            return Result;
        }

        public int AddNode(string Name, int Value)
        {
            int Result = default(int);
            TElDCNode _;
            _ = this;
            Result = _.AddNode();
            _[Result].Name = Name;
            // Stores the decimal text of the number, which ReadInteger converts back with
            // StrToInt.
            _[Result].Value = SBStrUtils.__Global.IntToStr(Value);
            return Result;
        }

        public int AddNode(string Name, bool Value)
        {
            int Result = default(int);
            TElDCNode _;
            _ = this;
            Result = _.AddNode();
            _[Result].Name = Name;
            // Stores the text form produced by BooleanToStr; ReadBoolean reverses it with
            // StrToBoolean.
            _[Result].Value = SBDCEnc.__Global.BooleanToStr(Value);
            return Result;
        }

        /// <summary>
        /// Adds one child named Name and gives it one grandchild named ElemName for each RDN entry.
        /// Each grandchild holds the binary value converted with BinaryToString and two params, oid
        /// and tag. The child is created before Value is read, so an exception while reading Value
        /// leaves a partly filled child in place.
        /// </summary>
        public int AddNode(string Name, TElRelativeDistinguishedName Value, string ElemName)
        {
            int Result = default(int);
            int I = 0, LIndex = 0;

            TElDCNode _;
            TElDCNode LElem;
            _ = this;
            Result = _.AddNode();
            _[Result].Name = Name;
            int stop = Value.Count - 1;
            I = 0;
            if (I <= stop)
            {
                stop++;
                do
                {
                    LIndex = _[Result].AddNode();
                    LElem = _[Result][LIndex];
                    LElem.Name = ElemName;
                    // The OID bytes are stored as text in a "name=value" param, which ReadRDN
                    // splits apart again and decodes with Base16DecodeString.
                    LElem.Params.Add("oid=" + SBUtils.__Global.BinaryToString(Value.get_OIDs(I)));
                    LElem.Params.Add("tag=" + SBStrUtils.__Global.IntToStr(Value.get_Tags(I)));
                    LElem.Value = SBUtils.__Global.BinaryToString(Value[I]);
                    I++;
                } while (I != stop);
            }
            return Result;
        }

        /// <summary>
        /// Same layout as the RDN overload, without params: one grandchild per list entry, each
        /// carrying one string as its Value.
        /// </summary>
        public int AddNode(string Name, TElStringList Value, string ElemName)
        {
            int Result = default(int);
            int I = 0, LIndex = 0;
            TElDCNode _;
            TElDCNode LElem;
            _ = this;
            Result = _.AddNode();
            _[Result].Name = Name;
            int stop = Value.Count - 1;
            I = 0;
            if (I <= stop)
            {
                stop++;
                do
                {
                    LIndex = _[Result].AddNode();
                    LElem = _[Result][LIndex];
                    LElem.Name = ElemName;
                    LElem.Value = Value[I];
                    I++;
                } while (I != stop);
            }
            return Result;
        }

        /// <summary>
        /// Frees the child before taking it out of the list, and the indexes of later children
        /// shift down by one.
        /// </summary>
        public void RemoveNode(int Index)
        {
            (FNodes[Index] as TElDCNode).Free();
            FNodes.RemoveAt(Index);
        }

        /// <summary>
        /// Frees each child, which in turn frees its own subtree through Destroy, then empties the
        /// list; params, name and value of this node are kept.
        /// </summary>
        public void Clear()
        {
            int I = 0;
            int stop = FNodes.Count - 1;
            I = 0;
            if (I <= stop)
            {
                stop++;
                do
                {
                    (FNodes[I] as TElDCNode).Free();
                    I++;
                } while (I != stop);
            }
            FNodes.Clear();
        }

        /// <summary>
        /// Looks only at direct children and returns the Value of the first one whose Name matches
        /// exactly (ordinal, case-sensitive). When none matches, it throws if
        /// RaiseExceptionIfNotFound is set, otherwise it returns Default.
        /// </summary>
        public string ReadString(string Name, string Default, bool RaiseExceptionIfNotFound)
        {
            string Result = default(string);
            TElDCNode _;
            int I = 0;
            bool LFound = false;
            _ = this;
            LFound = false;
            int stop = _.NodeCount - 1;
            I = 0;
            // Result starts as Default so it is already correct when the loop finds nothing or
            // does not run at all.
            Result = Default;
            if (I <= stop)
            {
                stop++;
                do
                {
                    if (_[I].Name == Name)
                    {
                        Result = _[I].Value;
                        LFound = true;
                        // Stops at the first match, so later children with the same name are
                        // ignored.
                        break;
                    }
                    I++;
                } while (I != stop);
            }
            if (!LFound)
            {
                if (RaiseExceptionIfNotFound)
                    throw new EElDCEncodingError("Required node not found");
                else
                    Result = Default;

            }
            return Result;
        }

        /// <summary>
        /// Default is sent through ReadString as text, so the same StrToInt conversion handles both
        /// a found value and the fallback; for Default 5 and no match, "5" comes back and is parsed
        /// to 5.
        /// </summary>
        public int ReadInteger(string Name, int Default, bool RaiseExceptionIfNotFound)
        {
            int Result = default(int);
            TElDCNode _;
            string TmpStr = "";
            _ = this;
            TmpStr = _.ReadString(Name, SBStrUtils.__Global.IntToStr(Default), RaiseExceptionIfNotFound);
            Result = SBStrUtils.__Global.StrToInt(TmpStr);
            return Result;
        }

        /// <summary>
        /// Uses the same round trip as ReadInteger, with BooleanToStr and StrToBoolean in place of
        /// the integer conversions.
        /// </summary>
        public bool ReadBoolean(string Name, bool Default, bool RaiseExceptionIfNotFound)
        {
            bool Result = default(bool);
            TElDCNode _;
            string TmpStr = "";
            _ = this;
            TmpStr = _.ReadString(Name, SBDCEnc.__Global.BooleanToStr(Default), RaiseExceptionIfNotFound);
            Result = SBDCEnc.__Global.StrToBoolean(TmpStr);
            return Result;
        }

        /// <summary>
        /// Finds the first child named Name and appends one entry to Rdn for each of its
        /// grandchildren. Entries already in Rdn are kept. A matching child with no grandchildren
        /// still counts as found and adds nothing.
        /// </summary>
        public void ReadRDN(string Name, TElRelativeDistinguishedName Rdn, bool RaiseExceptionIfNotFound)
        {
            int I = 0, J = 0, LTag = 0;

            bool LFound = false;
            byte[] LOID = { }, LValue = { };

            LOID = SBUtils.__Global.EmptyArray();
            LValue = SBUtils.__Global.EmptyArray();
			LFound = false;
            string LTagStr = "";
            TElDCNode LElem;
            string LParamName;
            string LParamValue;

            TElDCNode _;
            _ = this;
            int stop = _.NodeCount - 1;
            I = 0;
            if (I <= stop)
            {
                stop++;
                do
                {
                    if (_[I].Name == Name)
                    {
                        int stop1 = _[I].NodeCount - 1;
                        J = 0;
                        if (J <= stop1)
                        {
                            stop1++;
                            do
                            {
                                // OID and tag text are reset for each grandchild, so an element
                                // that lacks an oid param gets an empty OID and one that lacks a
                                // tag gets 0, rather than values left over from the previous
                                // element.
                                LOID = SBUtils.__Global.EmptyArray();
                                LTagStr = "";
                                LElem = _[I][J];
                                int stop2 = LElem.Params.Count - 1;
                                LTag = 0;
                                if (LTag <= stop2)
                                {
                                    stop2++;
                                    do
                                    {
                                        // Params other than oid and tag are skipped; if a name
                                        // appears twice, the later entry wins.
                                        SBStrUtils.__Global.StringSplitPV(LElem.Params[LTag], out LParamName, out LParamValue);
                                        if (LParamName == "oid")

                                            LOID = SBEncoding.__Global.Base16DecodeString(LParamValue);
                                        else if (LParamName == "tag")
                                            LTagStr = LParamValue;
                                        LTag++;
                                    } while (LTag != stop2);
                                }
                                // The element Value is decoded with Base16DecodeString, the same
                                // way as the oid param.
                                LValue = SBEncoding.__Global.Base16DecodeString(LElem.Value);
                                // StrToIntDef turns a missing or non-numeric tag into 0 before the
                                // byte cast.
                                Rdn.Add(LOID, LValue, (byte)SBStrUtils.__Global.StrToIntDef(LTagStr, 0));
                                J++;
                            } while (J != stop1);
                        }
                        // Set after the child is processed, so an exception while decoding leaves
                        // Rdn holding the entries added before it.
                        LFound = true;
                        break;
                    }
                    I++;
                } while (I != stop);
            }
            if (!LFound)
                if (RaiseExceptionIfNotFound)
                    throw new EElDCEncodingError("Required node not found");
        }

        /// <summary>
        /// Copies, in order, the Value of each grandchild under the first child named Name,
        /// appending to Lst without clearing it; grandchild names are not checked.
        /// </summary>
        public void ReadStringList(string Name, TElStringList Lst, bool RaiseExceptionIfNotFound)
        {
            TElDCNode _;
            bool LFound = false;
            int I = 0, J = 0;

            _ = this;
            LFound = false;
            int stop = _.NodeCount - 1;
            I = 0;
            if (I <= stop)
            {
                stop++;
                do
                {
                    if (_[I].Name == Name)
                    {
                        int stop1 = _[I].NodeCount - 1;
                        J = 0;
                        if (J <= stop1)
                        {
                            stop1++;
                            do
                            {
                                Lst.Add(_[I][J].Value);
                                J++;
                            } while (J != stop1);
                        }
                        LFound = true;
                        break;
                    }
                    I++;
                } while (I != stop);
            }
            if (!LFound)
                if (RaiseExceptionIfNotFound)
                    throw new EElDCEncodingError("Required node not found");


        }

        /// <summary>
        /// Fills this node from Stream through Encoding.Decode, passing Count on unchanged; a null
        /// Encoding falls back to the global default, and the method throws if none is set.
        /// </summary>
        public void LoadFromStream(System.IO.Stream Stream, int Count, TElDCEncoding Encoding)
        {
            TElDCNode _;
            _ = this;
            if (Encoding == null)
                Encoding = _.GetDefaultEncoding();
            if (Encoding == null)
                throw new EElDCEncodingError("Encoding object not found");
            Encoding.Decode(this, Stream, Count);
        }

        /// <summary>
        /// Writes this node and its subtree through Encoding.Encode, choosing the encoding the same
        /// way as LoadFromStream.
        /// </summary>
        public void SaveToStream(System.IO.Stream Stream, TElDCEncoding Encoding)
        {
            TElDCNode _;
            _ = this;
            if (Encoding == null)
                Encoding = _.GetDefaultEncoding();
            if (Encoding == null)
                throw new EElDCEncodingError("Encoding object not found");
            Encoding.Encode(this, Stream);
        }

        /// <summary>
        /// Exposes the children under the indexer name "Nodes"; the indexer is read-only, so
        /// children are added only through AddNode and removed only through RemoveNode or Clear.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Nodes")]
        public TElDCNode this[int Index]
        {
            get
            {
                TElDCNode Result = default(TElDCNode);
                TElDCNode _;
                _ = this;
                Result = _.GetNode(Index);
                return Result;
            }
        }

        public int NodeCount
        {
            get
            {
                int Result = default(int);
                TElDCNode _;
                _ = this;
                Result = _.GetNodeCount();
                return Result;
            }
        }

        public string Name
        {
            get
            {
                return FName;
            }
            set
            {
                FName = value;
            }
        }

        public string Value
        {
            get
            {
                return FValue;
            }
            set
            {
                FValue = value;
            }
        }

        /// <summary>
        /// Only a getter is provided, so callers change the existing list in place and this node
        /// keeps ownership of it.
        /// </summary>
        public TElStringList Params
        {
            get
            {
                return FParams;
            }
        }
    }
#pragma warning restore 1591

	/// <summary>
	/// Exception thrown by the node tree when a required child is missing or no encoding is
	/// available. Each constructor only forwards its arguments to the matching constructor of
	/// ESecureBlackboxError.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElDCEncodingError : ESecureBlackboxError
    {
        public EElDCEncodingError(string AMessage) : base(AMessage)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElDCEncodingError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElDCEncodingError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        /// <summary>
        /// Fake only serves to give this overload a distinct signature from the others taking a
        /// message and code; it is passed to the base unchanged.
        /// </summary>
        public EElDCEncodingError(string Message, int Code, int Fake = 0) :
            base(Message, Code, Fake)
        {
        }

        public EElDCEncodingError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) :
            base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }

}

namespace SBDCPKIConstants
{
#pragma warning disable 1591

    /// <summary>
    /// Read-only byte-array constants, each built by converting a fixed text identifier to
    /// TByteArrayConst; the shown code only declares them.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
        public __Global() : base()
        {
        }

        public static readonly SBConstants.TByteArrayConst SB_OID_DC_CERTIFICATE = (SBConstants.TByteArrayConst)"certificate@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_SIGNING_CERTIFICATE = (SBConstants.TByteArrayConst)"signing-certificate@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_SIGNING_CERT_INFO = (SBConstants.TByteArrayConst)"signing-cert-info@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_REQUESTED_CERTIFICATES = (SBConstants.TByteArrayConst)"requested-certificates@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_SIGNING_TIME = (SBConstants.TByteArrayConst)"dcp7signingtime@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_CONTENT_TYPE = (SBConstants.TByteArrayConst)"dcp7contenttype@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INCLUDE_CERTIFICATES = (SBConstants.TByteArrayConst)"dcp7includecerts@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INCLUDE_CHAIN = (SBConstants.TByteArrayConst)"dcp7includechain@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_TIMESTAMP = (SBConstants.TByteArrayConst)"dcp7timestamp@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_USE_GENERALIZED_TIME_FORMAT = (SBConstants.TByteArrayConst)"dcp7usegentimeformat@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_USE_UNDEF_SIZE = (SBConstants.TByteArrayConst)"dcp7useundefsize@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_SIGNED_ATTRIBUTES = (SBConstants.TByteArrayConst)"dcp7signedattrs@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_UNSIGNED_ATTRIBUTES = (SBConstants.TByteArrayConst)"dcp7unsignedattrs@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INSERT_MESSAGE_DIGESTS = (SBConstants.TByteArrayConst)"dcp7insertmd@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INSERT_CONTENT_TYPE = (SBConstants.TByteArrayConst)"dcp7insertct@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INSERT_SIGNINGCERT_ATTR = (SBConstants.TByteArrayConst)"dcp7insertsigningcert@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_FORCE_SIGNINGCERT_V2 = (SBConstants.TByteArrayConst)"dcp7forcesigningcertv2@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INCLUDE_CRLS = (SBConstants.TByteArrayConst)"dcp7includecrls@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INCLUDE_REVINFO_TO_ATTRS = (SBConstants.TByteArrayConst)"dcp7includerevinfotoattrs@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_IGNORE_TIMESTAMP_FAILURE = (SBConstants.TByteArrayConst)"dcp7ignoretsfailure@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_NO_OUTER_CONTENT_INFO = (SBConstants.TByteArrayConst)"dcp7noouterci@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_INSERT_SIGNING_TIME = (SBConstants.TByteArrayConst)"dcp7insertsigningtime@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_USE_IMPLICIT_CONTENT = (SBConstants.TByteArrayConst)"dcp7useimplcontent@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_TIMESTAMP_SERVICE_ID = (SBConstants.TByteArrayConst)"dcp7tssid@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_TIMESTAMP_HASH_ALGORITHM = (SBConstants.TByteArrayConst)"dcp7tshashalg@mivazo.com";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_SGNDATA_VERSION = (SBConstants.TByteArrayConst)"dcp7sgndataversion@mivazo.com";
        /// <summary>
        /// This identifier ends with a hyphen, unlike the others, so it reads as a prefix to which
        /// more text is appended.
        /// </summary>
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_P7_CUSTOMOP_PFX = (SBConstants.TByteArrayConst)"dcp7customop@mivazo.com-";
        public static readonly SBConstants.TByteArrayConst SB_OID_DC_REQ_DATA = (SBConstants.TByteArrayConst)"dcrd@mivazo.com";
    }

    /// <summary>
    /// Derives from __Global so that the same constants can also be reached through the name Unit.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class Unit : __Global
    {
        public Unit() : base()
        {
        }
    }
#pragma warning restore 1591
}
