/*
 * Models DNS resource records, with one subclass per record kind: address, name server, canonical
 * name, start of authority, well-known service and domain name pointer. The base class keeps the
 * record's header fields and a single byte buffer, FData. Prepare fills that buffer with a full
 * record by asking the subclass for its data length (CalcRData) and then its data bytes
 * (SaveRData). Read instead fills it with only the record data found after a length field, and
 * each subclass then parses its own fields from it. Write copies out whichever of the two layouts
 * FData currently holds, and each class's MetaClass singleton creates instances of that exact
 * class.
 */
using System;
using SBUtils;
using static SBUtils.__Global;


namespace SBDNSSECTypes
{
    // TElDNSResourceRecord
    public class TElDNSResourceRecord : TSBDisposableBase
    {
        /// <summary>
        /// Numeric class code, written by Prepare right after the type code.
        /// </summary>
        protected internal ushort                         FClass             ;
        /// <summary>
        /// Holds the full prepared record after Prepare, or only the record data after Read; Write
        /// outputs it as it stands.
        /// </summary>
        protected internal byte[]                         FData              ;
        protected internal string                         FName              ;
        protected internal uint                           FTimeToLive        ;
        /// <summary>
        /// FType and FTypeCode are kept in step by SetCode and SetType, so change them through
        /// those setters.
        /// </summary>
        protected internal TSBDNSResourceType             FType              ;
        protected internal ushort                         FTypeCode          ;
        /// <summary>
        /// Subclasses return the number of bytes SaveRData will write; Prepare sizes FData with it
        /// before writing, so the two must agree.
        /// </summary>
        protected internal virtual int CalcRData() { throw new NotSupportedException("Method CalcRData is abstract"); }
        /// <summary>
        /// Subclasses write their record data at Index and move Index past it; it is called last in
        /// Prepare, into the space CalcRData reserved.
        /// </summary>
        protected internal virtual void SaveRData(ref byte[] Buffer, ref int Index) { throw new NotSupportedException("Method SaveRData is abstract"); }

        /// <summary>
        /// Only acts when the code changes, and then derives the enum from it, so the two fields
        /// never disagree.
        /// </summary>
        protected internal void SetCode(ushort Value)
        {
            if (FTypeCode != Value)
            {
                FTypeCode = Value;
                FType = SBDNSSECUtils.__Global.ResourceCodeToType(Value);
            }
        }

        /// <summary>
        /// Unknown type maps to code 0 rather than being looked up; any other type takes its code
        /// from ResourceTypeToCode.
        /// </summary>
        protected internal void SetType(TSBDNSResourceType Value)
        {
            if (FType != Value)
            {
                FType = Value;
                if (Value == TSBDNSResourceType.dnsUnknownResource)
                    FTypeCode = 0;
                else
                    FTypeCode = SBDNSSECUtils.__Global.ResourceTypeToCode(Value);
            }
        }
        public TElDNSResourceRecord()
            : base()
        {
            FClass = 0;
            SetLength(ref FData, 0);
            FName = "";
            FTimeToLive = 0;
            // Starting at the unknown type lets a subclass constructor's ResourceType assignment
            // count as a change, so SetType also fills in the code.
            FType = TSBDNSResourceType.dnsUnknownResource;
            FTypeCode = 0;
        }


        /// <summary>
        /// Frees the buffer and name, then lets the base class finish its own teardown.
        /// </summary>
        public override void Destroy()
        {
            ReleaseArray(ref FData);
            ReleaseString(ref FName);
            base.Destroy();
        }


        /// <summary>
        /// Copies the header fields only; FData is not copied, so the target keeps its own buffer
        /// until it is prepared or read again.
        /// </summary>
        public virtual void Assign(TElDNSResourceRecord Source)
        {
            FName = Source.FName;
            FTimeToLive = Source.FTimeToLive;
            FType = Source.FType;
            FTypeCode = Source.FTypeCode;
            FClass = Source.FClass;
        }


        /// <summary>
        /// Builds the whole record in FData: the given name, the type code, the class, the given
        /// TTL rather than FTimeToLive, the data length, and then the data. FName is not used here.
        /// </summary>
        public virtual void Prepare(string CanonicalName, uint OriginalTTL)
        {
            int RecordDataLen = CalcRData();
            // Size is the name length plus 2 bytes for the name, then 2 for type, 2 for class, 4
            // for TTL and 2 for data length, plus the data. For a 3-character name and an address
            // record: 3+2+10+4 = 19 bytes.
            SetLength(ref FData, ( (CanonicalName != null) ? CanonicalName.Length : 0) + 2 + 2 + 2 + 4 + 2 + RecordDataLen);
            int PreparedIndex = 0;
            // Each write advances PreparedIndex, so the order of these calls sets the byte layout.
            SBDNSSECUtils.__Global.WriteDomainName(CanonicalName, ref FData, ref PreparedIndex);
            SwapUInt16(FTypeCode, ref FData, ref PreparedIndex);
            SwapUInt16(FClass, ref FData, ref PreparedIndex);
            SwapUInt32(OriginalTTL, ref FData, ref PreparedIndex);
            // The data length is cut to 16 bits to fit its field.
            SwapUInt16((ushort)RecordDataLen, ref FData, ref PreparedIndex);
            // The subclass writes its data into the tail that CalcRData sized.
            SaveRData(ref FData, ref PreparedIndex);
        }


        /// <summary>
        /// Expects Offset to point at the 16-bit data length field; it copies the data that follows
        /// into FData and leaves Offset just past that data. The name, type, class and TTL are not
        /// read here.
        /// </summary>
        public virtual void Read(byte[] Buffer, ref ushort Offset)
        {
            int RecordDataLen;

            // Clears any earlier contents first, so a record with zero-length data ends up with an
            // empty FData.
            SetLength(ref FData, 0);
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);

            // Reads the data length field, then steps past its 2 bytes.
            RecordDataLen = (int)SwapUInt16(Buffer, Offset);
            Offset += 2;
            // With a zero length nothing more is read and Offset stays just after the length
            // field.
            if (RecordDataLen > 0)
            {
                SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Offset);

                // Sizes FData to exactly the stated length and copies that many bytes from the
                // input.
                SetLength(ref FData, RecordDataLen);
                SBMove(Buffer, Offset, FData, 0, RecordDataLen);
                Offset += (ushort)RecordDataLen;
            }
        }


        /// <summary>
        /// Writes FData only when it is non-empty. After Read it holds only the record data, so
        /// call Prepare first to output a full record.
        /// </summary>
        public virtual void Write(System.IO.Stream Stream)
        {
            if ((FData != null ? FData.Length : 0) > 0)
                Stream.Write(FData, 0, FData.Length);
        }


        /// <summary>
        /// Returns the internal array itself, so changes made by a caller show up in the record.
        /// </summary>
        public byte[] Data
        {
            get { return FData; }
        }


        public string Name
        {
            get { return FName; }
            set { FName = value; }
        }


        public ushort ResourceClass
        {
            get { return FClass; }
            set { FClass = value; }
        }


        public ushort ResourceCode
        {
            get { return FTypeCode; }
            // Goes through SetCode so the enum type follows the new code.
            set { SetCode(value); }
        }


        public TSBDNSResourceType ResourceType
        {
            get { return FType; }
            // Goes through SetType so the numeric code follows the new type.
            set { SetType(value); }
        }


        public uint TimeToLive
        {
            get { return FTimeToLive; }
            set { FTimeToLive = value; }
        }


        /// <exclude/>
        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSResourceRecord.
        /// <exclude/>
        public class MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static MetaClass Instance { get { return fInstance; } }
            public virtual Type ActualType { get { return typeof(TElDNSResourceRecord);} }

            public virtual Object @new()
            {
                return new TElDNSResourceRecord();
            }
        }
        // TElDNSResourceRecord.
    }

    // TElDNSIPv4AddressRecord
    public class TElDNSIPv4AddressRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Dotted-decimal text of the address; filled by Read and written by SaveRData.
        /// </summary>
        protected internal string                         FAddress           ;
        /// <summary>
        /// Address data is always 4 bytes.
        /// </summary>
        protected internal override int CalcRData()
        {
            int Result = 4;
            return Result;
        }
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            SBDNSSECUtils.__Global.WriteIPv4Address(FAddress, ref Buffer, ref Index);
        }
        public TElDNSIPv4AddressRecord()
            : base()
        {
            FAddress = "";
            // Sets the type through the property, so the matching code is filled in as well.
            ResourceType = TSBDNSResourceType.dnsIPv4Address;
        }


        public override void Destroy()
        {
            ReleaseString(ref FAddress);
            base.Destroy();
        }


        /// <summary>
        /// Copies the address only when the source is also an address record; for any other source
        /// just the header fields are taken.
        /// </summary>
        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSIPv4AddressRecord)
                FAddress = ((TElDNSIPv4AddressRecord)Source).FAddress;
        }


        /// <summary>
        /// Takes the record data through the base Read, then insists on exactly 4 bytes.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            base.Read(Buffer, ref Offset);
            if ((FData != null ? FData.Length : 0) != 4)
                throw new SBDNSSECUtils.EElDNSSECError(String.Format("Invalid IPv4 (A) record data size: {0} (expected 4 bytes)", (FData != null ? FData.Length : 0)), 42806, 0);
            FAddress = String.Format(@"{0}.{1}.{2}.{3}", FData[0], FData[1], FData[2], FData[3]);
        }


        public string Address
        {
            get { return FAddress; }
            set { FAddress = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSIPv4AddressRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSIPv4AddressRecord);} }

            public override Object @new()
            {
                return new TElDNSIPv4AddressRecord();
            }
        }
        // TElDNSIPv4AddressRecord.
    }

    // TElDNSNameServerRecord
    public class TElDNSNameServerRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Host name, written into the record data as a domain name.
        /// </summary>
        protected internal string                         FHostName          ;
        protected internal override int CalcRData()
        {
            // Allots the name length plus 2 bytes, the same allowance Prepare makes for the owner
            // name.
            int Result = ((FHostName != null) ? FHostName.Length : 0) + 2;
            return Result;
        }
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            SBDNSSECUtils.__Global.WriteDomainName(FHostName, ref Buffer, ref Index);
        }
        public TElDNSNameServerRecord()
            : base()
        {
            FHostName = "";
            ResourceType = TSBDNSResourceType.dnsNameServer;
        }


        public override void Destroy()
        {
            ReleaseString(ref FHostName);
            base.Destroy();
        }


        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSNameServerRecord)
                FHostName = ((TElDNSNameServerRecord)Source).FHostName;
        }


        /// <summary>
        /// Index saves the position of the length field before base.Read moves Offset past the
        /// data. The name is then read from the original Buffer at the start of the data, not from
        /// FData.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            ushort Index = Offset;
            base.Read(Buffer, ref Offset);
            // Skips the 2-byte length field so Index points at the first data byte.
            Index += 2;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            // ReadDomainName advances only the local Index; the caller's Offset was already moved
            // by base.Read.
            FHostName = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Index);
        }


        public string HostName
        {
            get { return FHostName; }
            set { FHostName = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSNameServerRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSNameServerRecord);} }

            public override Object @new()
            {
                return new TElDNSNameServerRecord();
            }
        }
        // TElDNSNameServerRecord.
    }

    // TElDNSCanonicalNameRecord
    public class TElDNSCanonicalNameRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Target domain of the alias record.
        /// </summary>
        protected internal string                         FDomain            ;
        protected internal override int CalcRData()
        {
            // Name length plus 2 bytes, matching the allowance used throughout for names.
            int Result = ((FDomain != null) ? FDomain.Length : 0) + 2;
            return Result;
        }
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            SBDNSSECUtils.__Global.WriteDomainName(FDomain, ref Buffer, ref Index);
        }
        public TElDNSCanonicalNameRecord()
            : base()
        {
            FDomain = "";
            ResourceType = TSBDNSResourceType.dnsCanonicalName;
        }


        public override void Destroy()
        {
            ReleaseString(ref FDomain);
            base.Destroy();
        }


        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSCanonicalNameRecord)
                FDomain = ((TElDNSCanonicalNameRecord)Source).FDomain;
        }


        /// <summary>
        /// Same pattern as the name server record: keep the start, let base.Read move Offset past
        /// the data, then parse the name from the original Buffer.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            ushort Index = Offset;
            base.Read(Buffer, ref Offset);
            Index += 2;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FDomain = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Index);
        }


        public string Domain
        {
            get { return FDomain; }
            set { FDomain = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSCanonicalNameRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSCanonicalNameRecord);} }

            public override Object @new()
            {
                return new TElDNSCanonicalNameRecord();
            }
        }
        // TElDNSCanonicalNameRecord.
    }

    // TElDNSStartOfAuthorityRecord
    public class TElDNSStartOfAuthorityRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Record fields, kept in the data in this order: server name, person name, then serial,
        /// refresh, retry, expire and minimum TTL as 32-bit values.
        /// </summary>
        protected internal uint                           FExpire            ;
        protected internal uint                           FMinimumTTL        ;
        protected internal string                         FPerson            ;
        protected internal uint                           FRefresh           ;
        protected internal uint                           FRefreshRetry      ;
        protected internal uint                           FSerial            ;
        protected internal string                         FServer            ;
        protected internal override int CalcRData()
        {
            // Two names, each its length plus 2 bytes, plus 20 bytes for five 32-bit values. Names
            // of 10 and 12 characters give 12+14+20 = 46 bytes.
            int Result = ((FServer != null) ? FServer.Length : 0) + 2 + ((FPerson != null) ? FPerson.Length : 0) + 2 + 20;
            return Result;
        }
        /// <summary>
        /// The write order must match the read order in Read, or the numbers would land in the
        /// wrong fields.
        /// </summary>
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            SBDNSSECUtils.__Global.WriteDomainName(FServer, ref Buffer, ref Index);
            SBDNSSECUtils.__Global.WriteDomainName(FPerson, ref Buffer, ref Index);
            SwapUInt32(FSerial, ref Buffer, ref Index);
            SwapUInt32(FRefresh, ref Buffer, ref Index);
            SwapUInt32(FRefreshRetry, ref Buffer, ref Index);
            SwapUInt32(FExpire, ref Buffer, ref Index);
            SwapUInt32(FMinimumTTL, ref Buffer, ref Index);
        }
        public TElDNSStartOfAuthorityRecord()
            : base()
        {
            FExpire = 0;
            FMinimumTTL = 0;
            FPerson = "";
            FRefresh = 0;
            FRefreshRetry = 0;
            FSerial = 0;
            FServer = "";
            ResourceType = TSBDNSResourceType.dnsStartOfAuthority;
        }


        public override void Destroy()
        {
            ReleaseString(ref FPerson);
            ReleaseString(ref FServer);
            base.Destroy();
        }


        /// <summary>
        /// The SOA fields are copied only from another SOA record; otherwise just the header is
        /// taken.
        /// </summary>
        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSStartOfAuthorityRecord)
            {
                FExpire = ((TElDNSStartOfAuthorityRecord)Source).FExpire;
                FMinimumTTL = ((TElDNSStartOfAuthorityRecord)Source).FMinimumTTL;
                FRefresh = ((TElDNSStartOfAuthorityRecord)Source).FRefresh;
                FRefreshRetry = ((TElDNSStartOfAuthorityRecord)Source).FRefreshRetry;
                FPerson = ((TElDNSStartOfAuthorityRecord)Source).FPerson;
                FSerial = ((TElDNSStartOfAuthorityRecord)Source).FSerial;
                FServer = ((TElDNSStartOfAuthorityRecord)Source).FServer;
            }
        }


        /// <summary>
        /// Parses from the original Buffer starting just past the length field. Offset has already
        /// been moved past the data by base.Read, so only the local Index advances here.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            ushort Index = Offset;
            base.Read(Buffer, ref Offset);
            Index += 2;
            // Bounds are checked before each field so a short buffer fails at the field where it
            // runs out.
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FServer = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Index);
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FPerson = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Index);
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            // Each 32-bit value is read at Index, then Index moves by 4 by hand because this read
            // does not advance it.
            FSerial = SwapUInt32(Buffer, Index);
            Index += 4;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FRefresh = SwapUInt32(Buffer, Index);
            Index += 4;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FRefreshRetry = SwapUInt32(Buffer, Index);
            Index += 4;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FExpire = SwapUInt32(Buffer, Index);
            Index += 4;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FMinimumTTL = SwapUInt32(Buffer, Index);
            Index += 4;
        }


        public uint Expire
        {
            get { return FExpire; }
            set { FExpire = value; }
        }


        public uint MinimumTTL
        {
            get { return FMinimumTTL; }
            set { FMinimumTTL = value; }
        }


        public string Person
        {
            get { return FPerson; }
            set { FPerson = value; }
        }


        public uint Refresh
        {
            get { return FRefresh; }
            set { FRefresh = value; }
        }


        public uint RefreshRetry
        {
            get { return FRefreshRetry; }
            set { FRefreshRetry = value; }
        }


        public uint Serial
        {
            get { return FSerial; }
            set { FSerial = value; }
        }


        public string Server
        {
            get { return FServer; }
            set { FServer = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSStartOfAuthorityRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSStartOfAuthorityRecord);} }

            public override Object @new()
            {
                return new TElDNSStartOfAuthorityRecord();
            }
        }
        // TElDNSStartOfAuthorityRecord.
    }

    // TElDNSWellKnownServiceRecord
    public partial class TElDNSWellKnownServiceRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Data layout: 4 address bytes, 1 protocol byte, then the bitmap in FBits.
        /// </summary>
        protected internal string                         FAddress           ;
        /// <summary>
        /// Bitmap kept apart from FData; bit N is the Nth bit counting from the high bit of the
        /// first byte.
        /// </summary>
        protected internal byte[]                         FBits              ;
        protected internal byte                           FProtocol          ;
        protected internal override int CalcRData()
        {
            // 4 address bytes and 1 protocol byte, plus the bitmap length.
            int Result = 5 + ((FBits != null) ? FBits.Length : 0);
            return Result;
        }
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            int BitsLength;

            SBDNSSECUtils.__Global.WriteIPv4Address(FAddress, ref Buffer, ref Index);
            Buffer[Index] = FProtocol;
            Index++;
            // An empty bitmap adds nothing after the protocol byte.
            BitsLength = (FBits != null) ? FBits.Length : 0;
            if (BitsLength > 0)
            {
                SBMove(FBits, 0, Buffer, Index, BitsLength);
                Index += BitsLength;
            }
        }
        /// <summary>
        /// Out-of-range indexes past the end of the bitmap read as false; only negative ones throw.
        /// </summary>
        protected internal bool GetBit(int Index)
        {
            bool Result;
            int Byte_Index; byte Bit_Index;
            int I;

            if (Index < 0)
                throw new SBDNSSECUtils.EElDNSSECError(String.Format("Invalid index value: {0}", Index), 42808, 0);

            // Byte is Index/8 and the bit counts down from the high bit, e.g. Index 10 gives byte
            // 1, bit 5 (mask 0x20).
            Byte_Index = (Index >> 3);
            Bit_Index = (byte)(7 - (Index % 8));
            I = Byte_Index;
            // The unsigned compare turns any index past the array, including a null array (length
            // 0), into a false result.
            if ((uint)I >= ((( FBits!=null) ? FBits.Length : 0)))
                Result = false;
            else
                Result = (FBits[Byte_Index] & (1 << Bit_Index)) != 0;
            return Result;
        }
        /// <summary>
        /// Grows the bitmap to reach the byte it needs, and may shrink it again after clearing a
        /// bit.
        /// </summary>
        protected internal void SetBit(int Index, bool Value)
        {
            int Byte_Index; byte Bit_Index;
            int I;

            if (Index < 0)
                throw new SBDNSSECUtils.EElDNSSECError(String.Format("Invalid index value: {0}", Index), 42808, 0);

            Byte_Index = (Index >> 3);
            Bit_Index = (byte)(7 - (Index % 8));
            I = Byte_Index;
            // Grows the array so that Byte_Index is its last byte.
            if ((uint)I >= ((( FBits!=null) ? FBits.Length : 0)))
                SetLength(ref FBits, Byte_Index + 1);

            if (Value)
                FBits[Byte_Index] |= (byte)(1 << Bit_Index);
            else
            {
                FBits[Byte_Index] &= (byte)~(1 << Bit_Index);
                // If clearing leaves the last byte zero, the array shrinks by that one byte. Zero
                // bytes before it stay, e.g. length 3 with bytes 1 and 2 becoming zero ends at
                // length 2.
                if (FBits[Byte_Index] == 0 && ((( FBits!=null) ? FBits.Length : 0)) == Byte_Index + 1)
                    SetLength(ref FBits, Byte_Index);
            }
        }
        public TElDNSWellKnownServiceRecord()
            : base()
        {
            FAddress = "";
            SetLength(ref FBits, 0);
            FProtocol = 0;
            // Assigning through the property also sets the matching numeric code.
            ResourceType = TSBDNSResourceType.dnsWellKnownService;
        }


        public override void Destroy()
        {
            ReleaseString(ref FAddress);
            ReleaseArray(ref FBits);
            base.Destroy();
        }


        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSWellKnownServiceRecord)
            {
                FAddress = ((TElDNSWellKnownServiceRecord)Source).FAddress;
                FProtocol = ((TElDNSWellKnownServiceRecord)Source).FProtocol;
                // The bitmap is cloned, so later SetBit calls on either record do not affect the
                // other.
                FBits = CloneArray(((TElDNSWellKnownServiceRecord)Source).FBits);
            }
        }


        /// <summary>
        /// Empties the bitmap, so every bit then reads as false.
        /// </summary>
        public void Clear()
        {
            SetLength(ref FBits, 0);
        }


        /// <summary>
        /// Splits the record data into address, protocol and bitmap, then empties FData. After
        /// this, Data is empty and Write outputs nothing until Prepare is called.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            int DataSize;

            base.Read(Buffer, ref Offset);
            DataSize = 0;
            if (FData != null)
                DataSize = FData.Length;
            else
                DataSize = 0;
            // Needs at least the 4 address bytes and the protocol byte; the bitmap may be empty.
            if (DataSize < 5)
                throw new SBDNSSECUtils.EElDNSSECError(String.Format("Invalid Well-Known-Service (WKS) record data size: {0} (expected at least 5 bytes)", (FData != null) ? FData.Length : 0), 42809, 0);
            FAddress = String.Format(@"{0}.{1}.{2}.{3}", FData[0], FData[1], FData[2], FData[3]);
            FProtocol = FData[4];
            // The bitmap is everything after byte 5; with exactly 5 bytes it ends up empty.
            SetLength(ref FBits, ( FData!=null ? FData.Length : 0) - 5);
            if (((( FBits!=null) ? FBits.Length : 0)) > 0)
                SBMove(FData, 5, FBits, 0, ((( FBits!=null) ? FBits.Length : 0)));
            SetLength(ref FData, 0);
        }


        public string Address
        {
            get { return FAddress; }
            set { FAddress = value; }
        }


        public int Count
        {
            get { return GetCount(); }
        }


        /// <summary>
        /// Exposed as the indexer named Bits; it reads through GetBit and writes through SetBit.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Bits")]
        public bool this[int Index]
        {
            get { return GetBit(Index); }
            set { SetBit(Index, value); }
        }


        public byte Protocol
        {
            get { return FProtocol; }
            set { FProtocol = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSWellKnownServiceRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSWellKnownServiceRecord);} }

            public override Object @new()
            {
                return new TElDNSWellKnownServiceRecord();
            }
        }
        // TElDNSWellKnownServiceRecord.
    }

    // TElDNSDomainNamePointerRecord
    public class TElDNSDomainNamePointerRecord : TElDNSResourceRecord
    {
        /// <summary>
        /// Target domain of the pointer record.
        /// </summary>
        protected internal string                         FDomain            ;
        protected internal override int CalcRData()
        {
            // Name length plus 2 bytes, the same size rule as the other name-holding records.
            int Result = ((FDomain != null) ? FDomain.Length : 0) + 2;
            return Result;
        }
        protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
        {
            SBDNSSECUtils.__Global.WriteDomainName(FDomain, ref Buffer, ref Index);
        }
        public TElDNSDomainNamePointerRecord()
            : base()
        {
            FDomain = "";
            ResourceType = TSBDNSResourceType.dnsDomainNamePointer;
        }


        public override void Destroy()
        {
            ReleaseString(ref FDomain);
            base.Destroy();
        }


        public override void Assign(TElDNSResourceRecord Source)
        {
            base.Assign(Source);
            if (Source is TElDNSDomainNamePointerRecord)
                FDomain = ((TElDNSDomainNamePointerRecord)Source).FDomain;
        }


        /// <summary>
        /// Keeps the start of the length field, lets base.Read move Offset past the data, then
        /// reads the name from the original Buffer just after the length field.
        /// </summary>
        public override void Read(byte[] Buffer, ref ushort Offset)
        {
            ushort Index = Offset;
            base.Read(Buffer, ref Offset);
            Index += 2;
            SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, Index);
            FDomain = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref Index);
        }


        public string Domain
        {
            get { return FDomain; }
            set { FDomain = value; }
        }


        /// <exclude/>
        public override TElDNSResourceRecord.MetaClass GetMetaClass()
        {
            return MetaClass.Instance;
        }
        // class TElDNSDomainNamePointerRecord.
        /// <exclude/>
        public new class MetaClass : TElDNSResourceRecord.MetaClass
        {
            internal static readonly MetaClass fInstance = new MetaClass();
            public static new MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElDNSDomainNamePointerRecord);} }

            public override Object @new()
            {
                return new TElDNSDomainNamePointerRecord();
            }
        }
        // TElDNSDomainNamePointerRecord.
    }
}
