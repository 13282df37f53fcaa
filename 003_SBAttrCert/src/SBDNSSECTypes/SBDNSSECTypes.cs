/*
 * Reads and writes seven kinds of DNS resource record (host info, mail info, mail exchange, text
 * strings, IPv6 address, service location and the EDNS options record), each a subclass of
 * TElDNSResourceRecord. Most Read overrides first call base.Read, which fills the shared header
 * fields and FData with the RDATA, and then decode their own fields from FData or, for mail info
 * and mail exchange names, from the whole message Buffer. For output, CalcRData gives the RDATA
 * size and SaveRData writes the fields at Index in the same order Read decodes them. The
 * extensions record instead overrides Write and lays out its whole header itself. Each class has a
 * nested singleton MetaClass whose @new builds a fresh record, so a record can be created from its
 * metaclass alone.
 */
namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds a CPU string and an OS string, each stored in RDATA as one length byte followed by that
  /// many bytes.
  /// </summary>
  public class TElDNSHostInfoRecord : TElDNSResourceRecord
  {
    protected internal string FCPU;
    
    protected internal string FOS;
    
    protected internal override int CalcRData()
    {
      // Counts one length byte plus the characters of each string: CPU "x86" and OS "Linux" give
      // 1+3+1+5 = 10. A null string counts as zero characters.
      int Result = (int)1 + (FCPU != null ? FCPU.Length : 0) + 1 + (FOS != null ? FOS.Length : 0);
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      // CPU is written before OS, the order in which Read expects them.
      SBDNSSECUtils.__Global.WriteString(FCPU, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteString(FOS, ref Buffer, ref Index);
    }
    
    public TElDNSHostInfoRecord()
      : base()
    {
      FCPU = SBStrUtils.__Global.EmptyString;
      FOS = SBStrUtils.__Global.EmptyString;
      ResourceType = TSBDNSResourceType.dnsHostInfo;
    }
    
    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FCPU);
      SBUtils.__Global.ReleaseString(ref FOS);
      base.Destroy();
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      // Only a source of this same class supplies CPU and OS; any other record type copies just
      // the base fields and leaves these two unchanged.
      if ((Source as TElDNSHostInfoRecord != null))
      {
        FCPU = ((TElDNSHostInfoRecord)Source).FCPU;
        FOS = ((TElDNSHostInfoRecord)Source).FOS;
      }
    }
    
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      ushort Tmp = 0;
      base.Read(Buffer, ref Offset);
      // FData holds the RDATA alone (base.Read takes its length off), so the CPU string starts at 0
      if ((FData != null ? FData.Length : 0) > 0)
      {
        // Each length byte is bounds-checked before it is indexed directly.
        SBDNSSECUtils.__Global.CheckBufferBounds(FData, Tmp);
        // A zero length byte leaves FCPU at its earlier value, which is the empty string for a new
        // record.
        if (FData[Tmp] > 0)
        {
          // For FData = [3,'x','8','6',5,'L','i','n','u','x'], CPU takes 3 bytes from index 1, and
          // Tmp moves to 4, where the OS length byte sits.
          FCPU = SBUtils.__Global.StringOfBytes(FData, (int)Tmp + 1, FData[Tmp]);
          Tmp = (ushort)(Tmp + FData[Tmp] + 1);
        }
        SBDNSSECUtils.__Global.CheckBufferBounds(FData, Tmp);
        if (FData[Tmp] > 0)
        {
          FOS = SBUtils.__Global.StringOfBytes(FData, (int)Tmp + 1, FData[Tmp]);
        }
      }
    }
    public string CPU
    {
      get
      {
        return FCPU;
      }
      set
      {
        FCPU = value;
      }
    }

    public string OS
    {
      get
      {
        return FOS;
      }
      set
      {
        FOS = value;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSHostInfoRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSHostInfoRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds two domain names, stored in RDATA one after the other.
  /// </summary>
  public class TElDNSMailInfoRecord : TElDNSResourceRecord
  {
    protected internal string FMailboxForErrors;
    
    protected internal string FResponsibleMailbox;
    
    protected internal override int CalcRData()
    {
      // Each name counts its text length plus two, which is the size of a name sent as
      // length-prefixed labels with a closing zero byte: "a.example" (9 chars) takes 11 bytes, so
      // two such names give 22.
      int Result = (int)(FMailboxForErrors != null ? FMailboxForErrors.Length : 0) + 2 + (FResponsibleMailbox != null ? FResponsibleMailbox.Length : 0) + 2;
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      // The error mailbox is written first, then the responsible mailbox, matching the order Read
      // uses.
      SBDNSSECUtils.__Global.WriteDomainName(FMailboxForErrors, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(FResponsibleMailbox, ref Buffer, ref Index);
    }
    
    public TElDNSMailInfoRecord()
      : base()
    {
      FMailboxForErrors = SBStrUtils.__Global.EmptyString;
      FResponsibleMailbox = SBStrUtils.__Global.EmptyString;
      ResourceType = TSBDNSResourceType.dnsMailInfo;
    }
    
    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FMailboxForErrors);
      SBUtils.__Global.ReleaseString(ref FResponsibleMailbox);
      base.Destroy();
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSMailInfoRecord != null))
      {
        FMailboxForErrors = ((TElDNSMailInfoRecord)Source).FMailboxForErrors;
        FResponsibleMailbox = ((TElDNSMailInfoRecord)Source).FResponsibleMailbox;
      }
    }
    
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      // The entry offset is kept because base.Read receives Offset by ref and may move it.
      ushort StartOffset = Offset;
      base.Read(Buffer, ref Offset);
      // Skips two bytes from the entry offset to land on the RDATA start. This assumes the
      // caller's offset points at the two-byte RDATA length, and the mail exchange record makes
      // the same assumption.
      StartOffset += 2;
      if ((FData != null ? FData.Length : 0) > 0)
      {
        // Names are read from the full message Buffer rather than from FData, so the name reader
        // can see the whole message. The second name starts where ReadDomainName left StartOffset
        // after the first.
        FMailboxForErrors = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref StartOffset);
        FResponsibleMailbox = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref StartOffset);
      }
    }
    public string MailboxForErrors
    {
      get
      {
        return FMailboxForErrors;
      }
      set
      {
        FMailboxForErrors = value;
      }
    }

    public string ResponsibleMailbox
    {
      get
      {
        return FResponsibleMailbox;
      }
      set
      {
        FResponsibleMailbox = value;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSMailInfoRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSMailInfoRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds a 16-bit preference followed by the exchange host's domain name.
  /// </summary>
  public class TElDNSMailExchangeRecord : TElDNSResourceRecord
  {
    protected internal string FExchange;
    
    protected internal ushort FPreference;
    
    protected internal override int CalcRData()
    {
      // Two bytes for the preference, plus the name's text length plus two: exchange "mx.example"
      // (10 chars) gives 2+12 = 14.
      int Result = (int)2 + (FExchange != null ? FExchange.Length : 0) + 2;
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      // The preference goes first and the name second, the same order Read decodes.
      SBUtils.__Global.SwapUInt16(FPreference, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(FExchange, ref Buffer, ref Index);
    }
    
    public TElDNSMailExchangeRecord()
      : base()
    {
      FExchange = SBStrUtils.__Global.EmptyString;
      FPreference = 0;
      ResourceType = TSBDNSResourceType.dnsMailExchange;
    }
    
    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FExchange);
      base.Destroy();
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSMailExchangeRecord != null))
      {
        FExchange = ((TElDNSMailExchangeRecord)Source).FExchange;
        FPreference = ((TElDNSMailExchangeRecord)Source).FPreference;
      }
    }
    
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      ushort StartOffset = Offset;
      base.Read(Buffer, ref Offset);
      StartOffset += 2;
      if ((FData != null ? FData.Length : 0) > 0)
      {
        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, StartOffset);
        // The preference is read as a 16-bit value from Buffer at the RDATA start. StartOffset
        // then moves two bytes on to the name.
        FPreference = SBUtils.__Global.SwapUInt16(Buffer, StartOffset);
        StartOffset += 2;
        SBDNSSECUtils.__Global.CheckBufferBounds(Buffer, StartOffset);
        FExchange = SBDNSSECUtils.__Global.ReadDomainName(Buffer, ref StartOffset);
      }
    }
    public string Exchange
    {
      get
      {
        return FExchange;
      }
      set
      {
        FExchange = value;
      }
    }

    public ushort Preference
    {
      get
      {
        return FPreference;
      }
      set
      {
        FPreference = value;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSMailExchangeRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSMailExchangeRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds a list of text strings, each stored in RDATA as a one-byte length and its bytes.
  /// </summary>
  public class TElDNSTextStringsRecord : TElDNSResourceRecord
  {
    protected internal SBStringList.TElStringList FLines;
    
    protected internal override int CalcRData()
    {
      int I = 0;
      int Result = (int)0;
      {
        // LastIndex is -1 for an empty list, so the do-while body never runs and the size stays 0.
        int LastIndex = FLines.Count-1;
        I = 0;
        if (I <= LastIndex)
          do
          {
            Result++;
            // Each line costs a length byte plus its characters: lines "ab" and "cde" give 3+4 =
            // 7.
            Result += (FLines[I] != null ? FLines[I].Length : 0);
            I++;
          }
          while (!(I > LastIndex));
      }
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      int I = 0;
      {
        int LastIndex = FLines.Count-1;
        I = 0;
        if (I <= LastIndex)
          do
          {
            // Lines are written in list order, each with its own length byte, matching what
            // CalcRData counts.
            SBDNSSECUtils.__Global.WriteString(FLines[I], ref Buffer, ref Index);
            I++;
          }
          while (!(I > LastIndex));
      }
    }
    
    protected internal int GetCount()
    {
      int Result = FLines.Count;
      return Result;
    }
    
    /// <summary>
    /// Index is passed to FLines unchecked, unlike in Delete.
    /// </summary>
    protected internal string GetLine(int Index)
    {
      string Result = FLines[Index];
      return Result;
    }
    
    protected internal void SetLine(int Index, string Value)
    {
      FLines[Index] = Value;
    }
    
    public TElDNSTextStringsRecord()
      : base()
    {
      FLines = new SBStringList.TElStringList();
      ResourceType = TSBDNSResourceType.dnsTextStrings;
    }
    
    public override void Destroy()
    {
      object LinesObject = FLines;
      // FreeAndNil takes an object by ref, so the list passes through an object local and the
      // result is stored back into FLines.
      SBUtils.__Global.FreeAndNil(ref LinesObject);
      FLines = (SBStringList.TElStringList)LinesObject;
      base.Destroy();
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSTextStringsRecord != null))
      {
        // Copies the source's lines into this record's own list. The two records never share the
        // list object.
        FLines.Assign(((TElDNSTextStringsRecord)Source).FLines);
      }
    }
    
    /// <summary>
    /// Parsed strings are appended to FLines without clearing it first, so any lines already
    /// present stay ahead of them.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      int I = 0;
      string S = null;
      base.Read(Buffer, ref Offset);
      I = 0;
      while (I < (FData != null ? FData.Length : 0))
      {
        if (FData[I] > 0)
        {
          // A length that runs past the end throws error code 42807 before any bytes are copied,
          // for example length 5 at I=0 with only 4 bytes of data.
          if (I + 1 + FData[I] > FData.Length)
          {
            throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid TXT record data: string of {0} bytes at offset {1} exceeds record data size {2}", new object[]{FData[I], I, FData.Length}), 42807, 0);
          }
          S = SBUtils.__Global.StringOfBytes(FData, I + 1, FData[I]);
          FLines.Add(S);
          SBUtils.__Global.ReleaseString(ref S);
          I += FData[I];
        }
        I++;
      }
      // FData is emptied once parsed, so afterwards only FLines holds the text.
      SBUtils.__Global.SetLength(ref FData, 0);
    }
    
    public int Add(string S)
    {
      int Result = FLines.Add(S);
      return Result;
    }
    
    public void Clear()
    {
      FLines.Clear();
    }
    
    public void Delete(int Index)
    {
      // Out-of-range indexes, including negative ones, are ignored silently. The cast relies on
      // TElStringList being an ArrayList.
      if ((Index >= 0) && (Index < FLines.Count))
        ((System.Collections.ArrayList)FLines).RemoveAt(Index);
    }
    public int Count
    {
      get
      {
        int Result = GetCount();
        return Result;
      }
    }

    /// <summary>
    /// The indexer's metadata name is Lines, the name other .NET languages see.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("Lines")]
    public new string this[int Index]
    {
      get
      {
        string Result = GetLine(Index);
        return Result;
      }
      set
      {
        SetLine(Index, value);
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSTextStringsRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSTextStringsRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds one IPv6 address as text and stores it in RDATA as 16 raw bytes.
  /// </summary>
  public class TElDNSIPv6AddressRecord : TElDNSResourceRecord
  {
    protected internal string FAddress;
    
    protected internal override int CalcRData()
    {
      // Always 16 bytes, the size of an IPv6 address, whatever FAddress holds.
      int Result = (int)16;
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      SBDNSSECUtils.__Global.WriteIPv6Address(FAddress, ref Buffer, ref Index);
    }
    
    public TElDNSIPv6AddressRecord()
      : base()
    {
      FAddress = SBStrUtils.__Global.EmptyString;
      ResourceType = TSBDNSResourceType.dnsIPv6Address;
    }
    
    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FAddress);
      base.Destroy();
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSIPv6AddressRecord != null))
      {
        FAddress = ((TElDNSIPv6AddressRecord)Source).FAddress;
      }
    }
    
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      base.Read(Buffer, ref Offset);
      // Any RDATA size other than 16, including empty, throws error 42807 and leaves FAddress
      // unchanged.
      if ((FData != null ? FData.Length : 0) != 16)
      {
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid IPv6 (AAAA) record data size: {0} (expected 16 bytes)", new object[]{(FData != null ? FData.Length : 0)}), 42807, 0);
      }
      FAddress = SBDNSSECUtils.__Global.IPv6ToString(FData);
    }
    public string Address
    {
      get
      {
        return FAddress;
      }
      set
      {
        FAddress = value;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSIPv6AddressRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSIPv6AddressRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds the priority, weight, port and target of a service record, plus the service, protocol
  /// and domain parsed from the owner name.
  /// </summary>
  public class TElDNSServiceLocationRecord : TElDNSResourceRecord
  {
    protected internal string FDomain;
    
    protected internal ushort FPort;
    
    protected internal ushort FPriority;
    
    protected internal string FProtocol;
    
    protected internal string FService;
    
    protected internal string FTarget;
    
    protected internal ushort FWeight;
    
    protected internal override int CalcRData()
    {
      // Priority, weight and port take 2 bytes each (6 in all), then the target counts its text
      // length plus two: target "sip.example" (11 chars) gives 6+13 = 19.
      int Result = (int)6 + (FTarget != null ? FTarget.Length : 0) + 2;
      return Result;
    }
    
    protected internal override void SaveRData(ref byte[] Buffer, ref int Index)
    {
      // Priority, weight and port are written as 16-bit values in that order, followed by the
      // target name. Read decodes them in the same sequence.
      SBUtils.__Global.SwapUInt16(FPriority, ref Buffer, ref Index);
      SBUtils.__Global.SwapUInt16(FWeight, ref Buffer, ref Index);
      SBUtils.__Global.SwapUInt16(FPort, ref Buffer, ref Index);
      SBDNSSECUtils.__Global.WriteDomainName(FTarget, ref Buffer, ref Index);
    }
    
    public TElDNSServiceLocationRecord()
      : base()
    {
      FDomain = "";
      FPort = 0;
      FPriority = 0;
      FProtocol = "";
      FService = "";
      FTarget = "";
      FWeight = 0;
      ResourceType = TSBDNSResourceType.dnsServiceLocation;
    }
    
    public override void Destroy()
    {
      SBUtils.__Global.ReleaseString(ref FDomain);
      SBUtils.__Global.ReleaseString(ref FProtocol);
      SBUtils.__Global.ReleaseString(ref FService);
      SBUtils.__Global.ReleaseString(ref FTarget);
    }
    
    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSServiceLocationRecord != null))
      {
        FDomain = ((TElDNSServiceLocationRecord)Source).FDomain;
        FPort = ((TElDNSServiceLocationRecord)Source).FPort;
        FPriority = ((TElDNSServiceLocationRecord)Source).FPriority;
        FProtocol = ((TElDNSServiceLocationRecord)Source).FProtocol;
        FService = ((TElDNSServiceLocationRecord)Source).FService;
        FTarget = ((TElDNSServiceLocationRecord)Source).FTarget;
        FWeight = ((TElDNSServiceLocationRecord)Source).FWeight;
      }
    }
    
    /// <summary>
    /// Splits the owner name FName into service, protocol and domain, and only then decodes the
    /// RDATA.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      int FirstPointIndex = 0;
      int SecondPointIndex = 0;
      string Temp = null;
      ushort Off = 0;
      base.Read(Buffer, ref Offset);
      FDomain = "";
      FProtocol = "";
      FService = "";
      // Names shorter than two characters, or not starting with an underscore, throw error 42813
      // before anything else is parsed.
      if (((FName != null ? FName.Length : 0) < 2) || (FName[0] != '_'))
      {
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Service Location name format: {0} (expected _SERVICE._PROTOCOL.DOMAIN.NAME)", new object[]{FName}), 42813, 0);
      }
      Temp = FName;
      // For "_sip._tcp.example.com" the first dot is at 4, so FService takes 3 characters from
      // index 1 ("sip"). Temp then drops its first 5 characters, leaving "_tcp.example.com".
      FirstPointIndex = SBStrUtils.__Global.StringIndexOf(Temp, '.');
      // With no dot, the whole name, underscore included, becomes FService. The method then
      // returns without reading protocol, domain or RDATA, so Priority, Weight, Port and Target
      // keep their earlier values.
      if (FirstPointIndex < 0)
      {
        FService = Temp;
        return;
      }
      else
      {
        FService = SBStrUtils.__Global.StringSubstring(Temp, 1, FirstPointIndex - 1);
        Temp = SBStrUtils.__Global.StringRemove(Temp, 0, FirstPointIndex + 1);
      }
      // The rest of the name must again start with an underscore. The error message still quotes
      // the full FName.
      if (((Temp != null ? Temp.Length : 0) < 2) || (Temp[0] != '_'))
      {
        throw new SBDNSSECUtils.EElDNSSECError(string.Format("Invalid Service Location name format: {0} (expected _SERVICE._PROTOCOL.DOMAIN.NAME)", new object[]{FName}), 42813, 0);
      }
      SecondPointIndex = SBStrUtils.__Global.StringIndexOf(Temp, '.');
      // Same early return as for the service: FProtocol keeps its underscore and the RDATA is left
      // unread.
      if (SecondPointIndex < 0)
      {
        FProtocol = Temp;
        return;
      }
      else
      {
        // Continuing the example, the dot at 4 gives FProtocol "tcp" and leaves "example.com" as
        // the domain.
        FProtocol = SBStrUtils.__Global.StringSubstring(Temp, 1, SecondPointIndex - 1);
        Temp = SBStrUtils.__Global.StringRemove(Temp, 0, SecondPointIndex + 1);
      }
      FDomain = Temp;
      SBUtils.__Global.ReleaseString(ref Temp);
      // RDATA fields come from FData starting at 0: priority at 0, weight at 2 and port at 4. The
      // target name is read from offset 6 out of FData alone.
      Off = 0;
      FPriority = SBUtils.__Global.SwapUInt16(FData, Off);
      Off += 2;
      FWeight = SBUtils.__Global.SwapUInt16(FData, Off);
      Off += 2;
      FPort = SBUtils.__Global.SwapUInt16(FData, Off);
      Off += 2;
      FTarget = SBDNSSECUtils.__Global.ReadDomainName(FData, ref Off);
    }
    public string Domain
    {
      get
      {
        return FDomain;
      }
      set
      {
        FDomain = value;
      }
    }

    public ushort Port
    {
      get
      {
        return FPort;
      }
      set
      {
        FPort = value;
      }
    }

    public ushort Priority
    {
      get
      {
        return FPriority;
      }
      set
      {
        FPriority = value;
      }
    }

    public string Protocol
    {
      get
      {
        return FProtocol;
      }
      set
      {
        FProtocol = value;
      }
    }

    public string Service
    {
      get
      {
        return FService;
      }
      set
      {
        FService = value;
      }
    }

    public string Target
    {
      get
      {
        return FTarget;
      }
      set
      {
        FTarget = value;
      }
    }

    public ushort Weight
    {
      get
      {
        return FWeight;
      }
      set
      {
        FWeight = value;
      }
    }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSServiceLocationRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSServiceLocationRecord();
      }
    }
  }
}

namespace SBDNSSECTypes
{
  /// <summary>
  /// Holds the EDNS options record, which reuses the header's class and TTL slots for payload size,
  /// extended response code, version and flags.
  /// </summary>
  public class TElDNSExtensionsRecord : TElDNSResourceRecord
  {
    protected internal ushort FFlags;
    
    protected internal ushort FPayloadSize;
    
    protected internal ushort FResponseCode;
    
    protected internal byte FVersion;
    
    protected internal bool GetDNSSECOK()
    {
      // Bit 15 (0x8000) of the flags is the DNSSEC OK bit, so flags 0x8001 read as true.
      bool Result = (FFlags & 32768) != 0;
      return Result;
    }
    
    protected internal void SetDNSSECOK(bool Value)
    {
      // Setting ORs in 0x8000. Clearing ANDs with 0x7FFF, so 0x8001 becomes 0x0001 and the other
      // bits stay as they were.
      if (Value)
        FFlags |= 32768;
      else
        FFlags &= 32767;
    }
    
    public TElDNSExtensionsRecord()
      : base()
    {
      FFlags = 0;
      FPayloadSize = 0;
      FResponseCode = 0;
      FVersion = 0;
      ResourceType = TSBDNSResourceType.dnsExtensions;
    }

    public override void Assign(TElDNSResourceRecord Source)
    {
      base.Assign(Source);
      if ((Source as TElDNSExtensionsRecord != null))
      {
        FFlags = ((TElDNSExtensionsRecord)Source).FFlags;
        FPayloadSize = ((TElDNSExtensionsRecord)Source).FPayloadSize;
        FResponseCode = ((TElDNSExtensionsRecord)Source).FResponseCode;
        FVersion = ((TElDNSExtensionsRecord)Source).FVersion;
      }
    }
    
    /// <summary>
    /// Runs before base.Read and uses FClass and FTimeToLive as they stand on entry, so those
    /// fields must already hold this record's header values.
    /// </summary>
    public override void Read(byte[] Buffer, ref ushort Offset)
    {
      FName = "";
      FPayloadSize = FClass;
      FClass = 0;
      // The top 8 bits of the TTL become bits 4 to 11 of FResponseCode. TTL 0x01008000 gives 0x010
      // & 0xff0 = 16, version 0 and flags 0x8000.
      FResponseCode = (ushort)((FTimeToLive >> 20) & 0xff0);
      FVersion = (byte)(FTimeToLive >> 16);
      FFlags = (ushort)FTimeToLive;
      // Class and TTL are zeroed because their values now live in the dedicated fields.
      FTimeToLive = 0;
      base.Read(Buffer, ref Offset);
    }
    
    /// <summary>
    /// Writes the whole record itself instead of using the base layout: an empty root name, the
    /// type, the payload size in the class slot, the response-code byte and version in the TTL's
    /// high half, the flags in its low half, then the RDATA length and data.
    /// </summary>
    public override void Write(System.IO.Stream Stream)
    {
      byte[] Buff = null;
      SBUtils.__Global.SetLength(ref Buff, 2);
      Buff[0] = 0;
      Stream.WriteByte(0);
      // Each SwapUInt16 call fills the two-byte Buff, which is written out straight after. The
      // same Buff is reused for every field.
      SBUtils.__Global.SwapUInt16(FTypeCode, ref Buff);
      Stream.Write(Buff, 0, (int)2);
      SBUtils.__Global.SwapUInt16(FPayloadSize, ref Buff);
      Stream.Write(Buff, 0, (int)2);
      // Shifting right by 4 undoes Read's packing, so FResponseCode 16 goes out as byte 1, and its
      // low 4 bits are dropped.
      Buff[0] = (byte)(FResponseCode >> 4);
      Buff[1] = FVersion;
      Stream.Write(Buff, 0, 2);
      SBUtils.__Global.SwapUInt16(FFlags, ref Buff);
      Stream.Write(Buff, 0, (int)2);
      // The data length is cast to ushort to fill the 16-bit RDATA length field.
      SBUtils.__Global.SwapUInt16((ushort)(FData != null ? FData.Length : 0), ref Buff);
      Stream.Write(Buff, 0, (int)2);
      if ((FData != null ? FData.Length : 0) > 0)
        Stream.Write(FData, 0, FData.Length);
      SBUtils.__Global.ReleaseArray(ref Buff);
    }
  public bool DNSSECOK
  {
    get
    {
      bool Result = GetDNSSECOK();
      return Result;
    }
    set
    {
      SetDNSSECOK(value);
    }
  }

  public ushort Flags
  {
    get
    {
      return FFlags;
    }
    set
    {
      FFlags = value;
    }
  }

  public ushort PayloadSize
  {
    get
    {
      return FPayloadSize;
    }
    set
    {
      FPayloadSize = value;
    }
  }

  /// <summary>
  /// Holds the extended code in bits 4 to 11, as Read packs it. Write sends only ResponseCode
  /// &gt;&gt; 4.
  /// </summary>
  public ushort ResponseCode
  {
    get
    {
      return FResponseCode;
    }
    set
    {
      FResponseCode = value;
    }
  }

  public byte Version
  {
    get
    {
      return FVersion;
    }
    set
    {
      FVersion = value;
    }
  }

    public override TElDNSResourceRecord.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    public class MetaClass : TElDNSResourceRecord.MetaClass
    {
      internal static readonly MetaClass fInstance;

      public static MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElDNSExtensionsRecord);
        }
      }

      static MetaClass()
      {
        fInstance = new MetaClass();
      }

      public override object @new()
      {
        return new TElDNSExtensionsRecord();
      }
    }
  }
}
