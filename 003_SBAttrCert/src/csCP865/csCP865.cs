/*
 * Defines charset classes and registers them: three single-byte charsets built on TPlASCII,
 * EUC-style and ISO-2022-style bases that spread characters over several component charsets, and a
 * Shift-JIS charset with three component slots. Each concrete class pairs with a nested MetaClass
 * singleton that reports the class's type and builds instances through @new. The registering
 * classes pass that singleton to SBChSConvBase.__Global.RegisterCharset from their static
 * constructors. The EUC base picks a component slot in FCharsets from a lead byte. The ISO-2022
 * base keeps designation and shift state in FActive, FNextActive, FActiveGroup and FGroups between
 * calls, so its encode and decode calls must run in stream order on one instance.
 */
namespace csCP865 {

/// <summary>
/// Code page 865 charset: all conversion comes unchanged from TPlASCII, and this class adds only
/// its names and its metaclass.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlCP865 : SBChSConvBase.TPlASCII
{
    /// <summary>
    /// A C# static constructor runs once, just before the first instance is created or a static
    /// member is used. Registration therefore happens only after something touches TPlCP865.
    /// Reading MetaClass.Instance first runs MetaClass's static constructor, so the singleton
    /// exists before it is handed to the registry.
    /// </summary>
    static TPlCP865()
    {
        SBChSConvBase.__Global.RegisterCharset(TPlCP865.MetaClass.Instance);
    }
    
    /// <summary>
    /// One comma-separated string with no spaces, holding every alternative name for this charset,
    /// a bare number among them.
    /// </summary>
    protected internal override string GetAliases()
    {
        string result;
        result = "dos-865,ibm865,csIBM865,cp865,865";
        return result;
    }
    
    public override string GetCategory()
    {
        string result;
        result = "North European";
        return result;
    }
    
    public override string GetDescription()
    {
        string result;
        result = "DOS Nordic (IBM-865)";
        return result;
    }
    
    /// <summary>
    /// Returns the same singleton the static constructor registered, so an instance and the
    /// registry refer to one metaclass object.
    /// </summary>
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlCP865.MetaClass.fInstance;
    }

    public TPlCP865()
    {
    }

    /// <summary>
    /// Shift and NoInit go straight to TPlASCII; this class keeps no state of its own, so these
    /// overloads only forward.
    /// </summary>
    public TPlCP865(int Shift) : 
            base(Shift)
    {
    }

    public TPlCP865(bool NoInit) : 
            base(NoInit)
    {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
    {
        static MetaClass()
        {
            // The only assignment of fInstance; the field is readonly, so every caller of Instance
            // gets this one object.
            fInstance =new TPlCP865.MetaClass();
        }
        
        internal static readonly TPlCP865.MetaClass fInstance;
        
        public static TPlCP865.MetaClass Instance
        {
            get
            {
                return fInstance;
            }
        }
        
        /// <summary>
        /// Lets code that holds only the metaclass find the concrete charset type.
        /// </summary>
        public override System.Type ActualType
        {
            get
            {
                return typeof(TPlCP865);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlCP865();
        }
        
        public override object @new(int Shift)
        {
            return new TPlCP865(Shift);
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlCP865(NoInit);
        }
    }
}

}


namespace csMacCentralEuropean {

/// <summary>
/// Mac Central European charset, following the same pattern as TPlCP865: TPlASCII conversion plus
/// its own names and metaclass.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlMacCentralEuropean : SBChSConvBase.TPlASCII
{
    /// <summary>
    /// Registers the singleton on first use of the type, as TPlCP865 does.
    /// </summary>
    static TPlMacCentralEuropean()
    {
        SBChSConvBase.__Global.RegisterCharset(TPlMacCentralEuropean.MetaClass.Instance);
    }
    
    protected internal override string GetAliases()
    {
        string result;
        // Aliases are comma-separated and include a bare numeric name.
        result = "x-mac-ce,mac-ce,x-mac-centeuro,cmac,macce,maccentraleurope,10029,x-mac-latin2";
        return result;
    }
    
    public override string GetCategory()
    {
        string result;
        result = "Central European";
        return result;
    }
    
    public override string GetDescription()
    {
        string result;
        result = "Central European (Mac)";
        return result;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlMacCentralEuropean.MetaClass.fInstance;
    }

    public TPlMacCentralEuropean()
    {
    }

    public TPlMacCentralEuropean(int Shift) : 
            base(Shift)
    {
    }

    public TPlMacCentralEuropean(bool NoInit) : 
            base(NoInit)
    {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlMacCentralEuropean.MetaClass();
        }
        
        internal static readonly TPlMacCentralEuropean.MetaClass fInstance;
        
        public static TPlMacCentralEuropean.MetaClass Instance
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
                return typeof(TPlMacCentralEuropean);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlMacCentralEuropean();
        }
        
        public override object @new(int Shift)
        {
            return new TPlMacCentralEuropean(Shift);
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlMacCentralEuropean(NoInit);
        }
    }
}

}


namespace csAtariST {

/// <summary>
/// Atari ST charset, following the same pattern as TPlCP865: TPlASCII conversion plus its own names
/// and metaclass.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlAtariST : SBChSConvBase.TPlASCII
{
    /// <summary>
    /// Registers the singleton on first use of the type, as TPlCP865 does.
    /// </summary>
    static TPlAtariST()
    {
        SBChSConvBase.__Global.RegisterCharset(TPlAtariST.MetaClass.Instance);
    }
    
    protected internal override string GetAliases()
    {
        string result;
        result = "atarist,atari,x-atarist";
        return result;
    }
    
    public override string GetCategory()
    {
        string result;
        result = "Western European";
        return result;
    }
    
    public override string GetDescription()
    {
        string result;
        result = "AtariST";
        return result;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlAtariST.MetaClass.fInstance;
    }

    public TPlAtariST()
    {
    }

    public TPlAtariST(int Shift) : 
            base(Shift)
    {
    }

    public TPlAtariST(bool NoInit) : 
            base(NoInit)
    {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlASCII.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlAtariST.MetaClass();
        }
        
        internal static readonly TPlAtariST.MetaClass fInstance;
        
        public static TPlAtariST.MetaClass Instance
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
                return typeof(TPlAtariST);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlAtariST();
        }
        
        public override object @new(int Shift)
        {
            return new TPlAtariST(Shift);
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlAtariST(NoInit);
        }
    }
}

}
namespace SBChSCJK {
    using System;
    using System.IO;

    /// <summary>
    /// Constants shared by the CJK charset classes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class __Global
    {
        /// <summary>
        /// Human-readable descriptions; TPlShiftJIS.GetDescription returns SShiftJIS.
        /// </summary>
        public const string SShiftJIS = "Japanese (Shift-JIS)";
        public const string SEUC_JP = "Japanese (EUC)";
        public const string SISO_2022_JP = "Japanese (ISO-2022-JP)";
        public const string SISO_2022_JP_1 = "Japanese (ISO-2022-JP-1)";
        public const string SISO_2022_JP_2 = "Japanese (ISO-2022-JP-2)";
        public const string SGBK = "Chinese Simplified (GBK/GB2312)";
        public const string SHZ_GB_2312 = "Chinese Simplified (HZ-GB2312)";
        public const string SGB_18030 = "Chinese Simplified (GB-18030)";
        public const string SISO_2022_CN = "Chinese Simplified (ISO-2022-CN)";
        public const string SISO_2022_CN_EXT = "Chinese Simplified (ISO-2022-CN-EXT)";
        public const string SBigFiveHKSCS = "Chinese Traditional (Big5 HKSCS)";
        public const string SCP950 = "Chinese Traditional (Windows-950)";
        public const string SEUC_TW = "Chinese Traditional (EUC-TW)";
        public const string SCP949 = "Korean (CP949)";
        public const string SJohab = "Korean (Johab)";
        public const string SEUC_KR = "Korean (EUC)";
        public const string SISO_2022_KR = "Korean (ISO-2022-KR)";
        /// <summary>
        /// readonly fixes only the array reference; any code with access can still change the
        /// element values.
        /// </summary>
        public readonly static int[] GB_18030_Bases = new int[] {
                129,
                48,
                129,
                48};
        public readonly static int[] GB_18030_Ranges = new int[] {
                99,
                16,
                126,
                16};
        internal static ushort[] GB_18030_Raw_Ranges;
        internal static ushort[] GB_18030_Uni_Ranges;
        public static void Initialize()
        {
        }
    }

    /// <summary>
    /// Adds no members; it exposes __Global's static members under the name Unit as well.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class Unit : __Global
    {
    }

}

namespace SBChSCJK {

using System;
using System.IO;

/// <summary>
/// Base for EUC-style charsets made of FCount component slots. On decoding, bytes below 0x80 go to
/// slot 0, 0x8E selects slot 2, 0x8F selects slot 3, and other high bytes go to slot 1. On
/// encoding, slot 2 output is prefixed with 0x8E and output from slot 3 or above with 0x8F.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlCustomEUCCharset : SBChSConvBase.TPlMixedCharset
{
    /// <summary>
    /// Virtual per-slot dispatchers used by the conversion methods below. A subclass can override
    /// one to change a single slot's handling without touching the lead-byte logic.
    /// </summary>
    protected internal virtual int ConvertFromUCSBy(int Index, uint Char)
    {
        int ConvertFromUCSByRet = 0;
        ConvertFromUCSByRet = FCharsets[Index].ConvertFromUCS(Char);
        return ConvertFromUCSByRet;
    }
    
    protected internal virtual int ConvertToUCSBy(int Index, System.IO.Stream Stream, out uint Char)
    {
        int ConvertToUCSByRet = 0;
        ConvertToUCSByRet = FCharsets[Index].ConvertToUCS(Stream, out Char);
        return ConvertToUCSByRet;
    }

    protected internal virtual int ConvertBufferToUCSBy(int Index, byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
    {
        int ConvertBufferToUCSByRet = 0;
        ConvertBufferToUCSByRet = FCharsets[Index].ConvertBufferToUCS(Buffer, Offset, Count, IsLastChunk, out Char);
        return ConvertBufferToUCSByRet;
    }
    
    /// <summary>
    /// Slot 0 uses no offset; slots 1 and above add 128 so their bytes have the high bit set.
    /// </summary>
    protected internal override int GetCharsetShift(int Index)
    {
        int GetCharsetShiftRet = 0;
        if (Index < 1)
        {
            GetCharsetShiftRet = 0;
        }
        else
        {
            GetCharsetShiftRet = 128;
        }
        return GetCharsetShiftRet;
    }

    public TPlCustomEUCCharset() : 
            base()
    {
    }

    public TPlCustomEUCCharset(bool NoInit) : 
            base(NoInit)
    {
    }

    public TPlCustomEUCCharset(int Shift) : 
            base(Shift)
    {
    }
    
    /// <summary>
    /// Writes one character and returns the number of bytes written, prefix included, or -1 when no
    /// slot can convert it.
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
        int ConvertFromUCSRet = 0;
        TPlCustomEUCCharset self = this;
        int i = 0;
        byte[] Designation = new byte[1];
        int Bytes = 0;
        
        i = 0;
        Bytes = -1;
        // Slots are tried in order and the first that can convert wins, so slot order sets
        // priority when several slots cover one character.
        while (i < FCount)
        {
            if (FCharsets[i].CanConvert(Char))
            {
                // An ASCII-derived slot (TPlASCII or any subclass) is passed over for characters
                // above 127. Those characters then go to a later multibyte slot.
                if ((Char > 127) && (FCharsets[i] is SBChSConvBase.TPlASCII))
                {
                    i++;
                    continue;
                }
                Bytes = 0;
                
                // Example: a character that only slot 2 can convert, and whose converter writes
                // one byte, gets 0x8E first. Bytes becomes 1 and then 2. A slot-4 character gets
                // the 0x8F prefix, the same as slot 3.
                if (i == 2)
                {
                    Designation[0] = 0x8e;
                }
                else if (i > 2)
                {
                    Designation[0] = 0x8F;
                }
                else
                {
                    Designation[0] = 0x00;
                }
                
                // Slots 0 and 1 write no prefix; their bytes are told apart by the high bit alone.
                if (Designation[0] != 0x00)
                {
                    self.Buffer.Put(Designation, 0, 1);
                    Bytes++;
                }
                
                // The slot writes its own bytes after the prefix, and its count is added to the
                // one prefix byte already counted.
                Bytes += ConvertFromUCSBy(i, Char);
                break;
            }
            
            i++;
        }
        
        ConvertFromUCSRet = Bytes;
        return ConvertFromUCSRet;
    }
    
    /// <summary>
    /// Reads one character from Stream. Returns the bytes consumed, prefix included; when no byte
    /// is available it returns 0 with Char set to U+FFFD.
    /// </summary>
    public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
    {
        int ConvertToUCSRet = 0;
        TPlCustomEUCCharset self = this;
        bool ExactlyThat = false;
        int FirstByte = 0;

        // ExactlyThat reports whether a byte was actually obtained; the lead byte is read first to
        // choose the slot.
        FirstByte = self.Buffer.GetByte(Stream, ref ExactlyThat);

        if (ExactlyThat)
        {
            // The byte is handed back so that slot 0 reads it as its own first byte. Slots 0 and 1
            // are each given the whole code, lead byte included.
            if (FirstByte < 128)
            {
                self.Buffer.ReturnByte();
                ConvertToUCSRet = ConvertToUCSBy(0, Stream, out Char);
            }
            else if (FCount > 3 && FirstByte == 0x8F)
            {
                // The 0x8F prefix is consumed here and slot 3 reads only the bytes after it. On
                // success the prefix byte is added to the count. Example: slot 3 returns 2, so the
                // result is 3.
                ConvertToUCSRet = ConvertToUCSBy(3, Stream, out Char);

                if (ConvertToUCSRet > 0)
                {
                    ConvertToUCSRet++;
                }
                else
                {
                    // On failure the prefix is handed back, so nothing counts as consumed. The
                    // returned value (0 or below) comes from slot 3 unchanged.
                    self.Buffer.ReturnByte();
                }
            }
            else if (FCount > 2 && FirstByte == 0x8E)
            {
                // Same as the 0x8F branch, but with slot 2. This branch needs FCount above 2, just
                // as the 0x8F branch needs FCount above 3.
                ConvertToUCSRet = ConvertToUCSBy(2, Stream, out Char);

                if (ConvertToUCSRet > 0)
                {
                    ConvertToUCSRet++;
                }
                else
                {
                    self.Buffer.ReturnByte();
                }
            }
            else
            {
				// Any other high byte reaches this branch, and so does 0x8E or 0x8F when the
				// matching slot does not exist. The byte goes back to Buffer and slot 1 decodes it
				// as the first byte of its code.
				self.Buffer.ReturnByte();
                ConvertToUCSRet = ConvertToUCSBy(1, Stream, out Char);
            }
        }
        else
        {
            Char = 0xFFFD;
            ConvertToUCSRet = 0;
        }
        
        return ConvertToUCSRet;
    }
    
    /// <summary>
    /// Array form of ConvertToUCS: it looks at Buffer[Offset] without consuming anything, so
    /// failure needs no hand-back.
    /// </summary>
    public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
    {
        int ConvertBufferToUCSRet = 0;
        byte FirstByte = 0;

        // With Count 0 there is no lead byte to inspect, so the result is 0 with Char set to
        // U+FFFD.
        if (Count > 0)
        {
            FirstByte = Buffer[Offset];
            
            if (FirstByte < 0x80)
            {
                ConvertBufferToUCSRet = ConvertBufferToUCSBy(0, Buffer, Offset, Count, IsLastChunk, out Char);
            }
            else if (FCount > 3 && FirstByte == 0x8F)
            {
                // Offset and Count move past the one prefix byte, and a positive slot result is
                // raised by 1 to cover it. Example: 8F plus two bytes decoded by slot 3 gives 2 +
                // 1 = 3.
                ConvertBufferToUCSRet = ConvertBufferToUCSBy(3, Buffer, Offset + 1, Count - 1, IsLastChunk, out Char);
                
                if (ConvertBufferToUCSRet > 0)
                {
                    ConvertBufferToUCSRet++;
                }
            }
            else if (FCount > 2 && FirstByte == 0x8E)
            {
                ConvertBufferToUCSRet = ConvertBufferToUCSBy(2, Buffer, Offset + 1, Count - 1, IsLastChunk, out Char);

                if (ConvertBufferToUCSRet > 0)
                {
                    ConvertBufferToUCSRet++;
                }
            }
            else
            {				
                // Slot 1 is given the buffer from the lead byte itself, matching the stream
                // version's handing back of that byte.
                ConvertBufferToUCSRet = ConvertBufferToUCSBy(1, Buffer, Offset, Count, IsLastChunk, out Char);
            }
        }
        else
        {
            Char = 0xFFFD;
            ConvertBufferToUCSRet = 0;
        }
        
        return ConvertBufferToUCSRet;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlCustomEUCCharset.MetaClass.fInstance;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlCustomEUCCharset.MetaClass();
        }
        
        internal static readonly TPlCustomEUCCharset.MetaClass fInstance;
        
        public static TPlCustomEUCCharset.MetaClass Instance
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
                return typeof(TPlCustomEUCCharset);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlCustomEUCCharset();
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlCustomEUCCharset(NoInit);
        }
        
        public override object @new(int Shift)
        {
            return new TPlCustomEUCCharset(Shift);
        }
    }
}

}

namespace SBChSCJK {

using System;
using System.IO;

/// <summary>
/// Base for ISO-2022-style stateful charsets. Each component charset belongs to a group. It is made
/// current in that group by a designation escape, and the group is invoked by a locking shift or
/// for one character by a single shift. Subclasses supply the escape strings, the group mapping and
/// the group count.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlCustomISO_2022Charset : SBChSConvBase.TPlMixedCharset
{
    /// <summary>
    /// Charset whose bytes are currently being read or written; WriteLineEnd sets it to null.
    /// </summary>
    protected internal SBChSConvBase.TPlCharset FActive;
    /// <summary>
    /// Index in FCharsets of FActive, used to fetch its designation string; the parameterless
    /// constructor starts it at -1.
    /// </summary>
    protected internal int FActiveIndex;
    /// <summary>
    /// Group currently invoked for output; -1 means a designation was written but the group still
    /// needs its shift sequence.
    /// </summary>
    protected internal int FActiveGroup;
    /// <summary>
    /// Charset currently designated into each group. There are 16 fixed slots, of which only the
    /// first FGroupsCount are cleared by InitGroups.
    /// </summary>
    protected internal SBChSConvBase.TPlCharset[] FGroups= new SBChSConvBase.TPlCharset[16];
    protected internal int FGroupsCount;
    /// <summary>
    /// Charset used for the next decoded character. It differs from FActive only right after a
    /// single shift and is set back after one character.
    /// </summary>
    protected internal SBChSConvBase.TPlCharset FNextActive;
    
    /// <summary>
    /// Escape bytes that designate charset Index. The default is empty, meaning the charset needs
    /// no escape; InitGroups makes such charsets current in their group.
    /// </summary>
    protected internal virtual byte[] GetCharsetDesignationString(int Index)
    {
        byte[] Result = SBUtils.__Global.EmptyArray();
        return Result;
    }

    /// <summary>
    /// Must be overridden. The base reports an abstract call through AbstractError and, if that
    /// returns, gives -1.
    /// </summary>
    protected internal virtual int GetCharsetGroup(int Index)
    {
        int Result = 0;
        TPlCustomISO_2022Charset self = this;
        SBChSConvBase.__Global.AbstractError(self.GetType().Name, "GetCharsetGroup");
        Result = -1;
        return Result;
    }

    /// <summary>
    /// Number of groups in use; the default is 0, so no shift strings are checked when decoding.
    /// </summary>
    protected internal virtual int GetGroupsCount()
    {
        int Result = 0;
        Result = 0;
        return Result;
    }
    
    /// <summary>
    /// Locking-shift bytes that invoke a group until the next shift. Must be overridden; the base
    /// reports an abstract call.
    /// </summary>
    protected internal virtual byte[] GetGroupShiftString(int GroupIndex)
    {
        byte[] Result = SBUtils.__Global.EmptyArray();
        TPlCustomISO_2022Charset self = this;
        SBChSConvBase.__Global.AbstractError(self.GetType().Name, "GetGroupShiftString");
        return Result;
    }

    /// <summary>
    /// Single-shift bytes that invoke a group for one character only; the default is empty.
    /// </summary>
    protected internal virtual byte[] GetGroupSingleShiftString(int GroupIndex)
    {
        byte[] Result = SBUtils.__Global.EmptyArray();
        return Result;
    }
    
    /// <summary>
    /// Restores the starting designations. All used group slots are cleared, then each charset with
    /// an empty designation string fills its group if that group is still empty. The lowest-index
    /// charset wins a group.
    /// </summary>
    protected internal void InitGroups()
    {
        int i = 0;
        int _2 = FGroupsCount - 1;

        i = 0;
        // The guarded do-while is a 0 to FGroupsCount-1 loop; with FGroupsCount 0 the guard skips
        // it.
        if (i<=_2)
            do
            {
            	FGroups[i] = null;
            	i++;
            }
        	while(i != _2 + 1);
        
        _2 = FCount - 1;
        i = 0;
        if (i<=_2)
            do
            {
                byte[] DesigString = GetCharsetDesignationString(i);
                if (((DesigString != null) ? ((Array)DesigString).Length:0) == 0 && FGroups[GetCharsetGroup(i)] == null)
                {
                    FGroups[GetCharsetGroup(i)] = FCharsets[i];
                }

            	i++;
            }
        	while(i != _2 + 1);
    }
    
    /// <summary>
    /// Makes slot 0 the active and next-active charset after the base reset. Group designations and
    /// FActiveGroup are left unchanged.
    /// </summary>
    protected internal override void Reset()
    {
        base.Reset();
        FActive = FCharsets[0];
        FNextActive = FActive;
    }
    
    /// <summary>
    /// InitGroups runs before the base line start, so each output line begins from the default
    /// designations and not those left by the previous line.
    /// </summary>
    protected internal override uint WriteLineBegin()
    {
        TPlCustomISO_2022Charset self = this;
        self.InitGroups();
        uint WriteLineBeginRet = 0;
        WriteLineBeginRet = base.WriteLineBegin();
        return WriteLineBeginRet;
    }

    /// <summary>
    /// Before the line ends, output is shifted back to group 0. FActive is cleared, so the next
    /// ConvertFromUCS searches from slot 0 and writes any escapes it needs again.
    /// </summary>
    protected internal override uint WriteLineEnd()
    {
        uint WriteLineEndRet = 0;
        byte[] LSString = null;
        
        // This also fires when FActiveGroup is -1, a designation still waiting for its shift.
        if (FActiveGroup != 0)
        {
            LSString = GetGroupShiftString(0);
            WriteString(SBUtils.__Global.AnsiStringOfBytes(LSString));
            FActiveGroup = 0;
            FActiveIndex = 0;
            FActive = null;
        }
        
        WriteLineEndRet = base.WriteLineEnd();
        SBUtils.__Global.ReleaseArray(ref LSString);
        return WriteLineEndRet;
    }
    
    /// <summary>
    /// FGroupsCount is read from a virtual method while the constructor runs. An override therefore
    /// runs before the derived constructor body, and must not rely on derived instance fields.
    /// </summary>
    public TPlCustomISO_2022Charset()
    {
        TPlCustomISO_2022Charset self = this;
        FGroupsCount = GetGroupsCount();
        self.InitGroups();
        FActiveGroup = 0;
        FActiveIndex = -1;
        FActive = FCharsets[0];
        FNextActive = FActive;
    }
    
    /// <summary>
    /// Unlike the parameterless constructor, this one sets none of FGroupsCount, the group table or
    /// FActive itself; Reset sets FActive and FNextActive.
    /// </summary>
    public TPlCustomISO_2022Charset(bool NoInit) : 
            base(NoInit)
    {
    }

    public TPlCustomISO_2022Charset(int Shift)
            : base(Shift)
    {
    }

    /// <summary>
    /// Writes one character, first emitting any designation or shift escapes it needs. Returns the
    /// total bytes written, escapes included, or -1 when no charset can convert the character.
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
        int ConvertFromUCSRet = 0;
        byte[] Designation = null;
        byte[] Shift = null;
        int Bytes = 0;
        SBChSConvBase.TPlCharset Charset = null;
        int ActiveGroup = 0;
        ActiveGroup = FActiveGroup;
        int CharsetIndex = 0;
        CharsetIndex = FActiveIndex;
        
        // Staying with the current charset avoids escape output. In that case ActiveGroup and
        // CharsetIndex keep the values FActiveGroup and FActiveIndex loaded above.
        if (FActive != null && FActive.CanConvert(Char))
        {
            Charset = FActive;
        }
        else
        {
            // Otherwise charsets are searched in slot order, and the first able to convert decides
            // both the charset and its group.
            CharsetIndex = 0;
            Charset = null;
            
            while (CharsetIndex < FCount)
            {
                if (FCharsets[CharsetIndex].CanConvert(Char))
                {
                    ActiveGroup = GetCharsetGroup(CharsetIndex);
                    Charset = FCharsets[CharsetIndex];
                    break;
                }
                
                CharsetIndex++;
            }
        }

        if (Charset != null)
        {
            Bytes = 0;
            
            // The charset is not yet designated into its group, so its designation escape comes
            // first.
            if (FGroups[ActiveGroup] != Charset)
            {
                Designation = GetCharsetDesignationString(CharsetIndex);
                WriteString(SBUtils.__Global.AnsiStringOfBytes(Designation));
                FActive = Charset;
                
                // A group with neither a locking nor a single shift string needs no invocation, so
                // it becomes active at once. Setting -1 makes the test below write the group's
                // shift.
                if (GetLength(GetGroupShiftString(ActiveGroup)) == 0 && GetLength(GetGroupSingleShiftString(ActiveGroup)) == 0)
                {
                    FActiveGroup = ActiveGroup;
                }
                else
                {
                    FActiveGroup = -1;
                }
                
                FActiveIndex = CharsetIndex;
                FGroups[ActiveGroup] = Charset;
                Bytes += GetLength(Designation);
            }
            
            // Example: a designation of 3 bytes plus a 1-byte locking shift plus 2 character bytes
            // returns 6.
            if (ActiveGroup != FActiveGroup)
            {
                Shift = GetGroupSingleShiftString(ActiveGroup);
                Designation = GetGroupShiftString(ActiveGroup);
                
                // A group with only a single-shift string is invoked for this one character, and
                // FActiveGroup stays unchanged. A group with a locking shift becomes the active
                // group for later characters.
                if (GetLength(Designation) == 0 && GetLength(Shift) > 0)
                {
                    WriteString(SBUtils.__Global.AnsiStringOfBytes(Shift));
                    Bytes += GetLength(Shift);
                }
                else
                {
                    WriteString(SBUtils.__Global.AnsiStringOfBytes(Designation));
                    FActive = Charset;
                    FActiveGroup = ActiveGroup;
                    FActiveIndex = CharsetIndex;
                    FGroups[ActiveGroup] = Charset;
                    Bytes += GetLength(Designation);
                }
            }
            
            // The charset's own byte count is added to the escape bytes counted so far.
            Bytes = Bytes + Charset.ConvertFromUCS(Char);
        }
        else
        {
            Bytes = -1;
        }
        
        ConvertFromUCSRet = Bytes;
        SBUtils.__Global.ReleaseArrays(ref Designation, ref Shift);
        return ConvertFromUCSRet;
    }
    
    /// <summary>
    /// Reads one unit from Stream. A designation or shift escape is consumed on its own: Char is
    /// set to 0xFFFF, a Unicode noncharacter, and the escape length is returned. Otherwise one
    /// character is decoded with FNextActive. U+FFFD is the starting Char.
    /// </summary>
    public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
    {
        int ConvertToUCSRet = 0;
        int i = 0;
        byte[] Designation = null;
        TPlCustomISO_2022Charset self = this;
        ConvertToUCSRet = 0;
        Char = 0xFFFD;
        
        // Designations are matched in slot order, so the first charset whose escape matches at the
        // stream position wins.
        for (i = 0; i < FCount; i++)
        {
            Designation = GetCharsetDesignationString(i);
            
            if (self.Buffer.CheckString(Stream, SBUtils.__Global.AnsiStringOfBytes(Designation), 0))
            {
                // Records the designation and makes that charset current for every following
                // character.
                FGroups[GetCharsetGroup(i)] = FCharsets[i];
                FActive = FCharsets[i];
                FNextActive = FActive;
                Char = 0xFFFF;
                ConvertToUCSRet = GetLength(Designation);
                break;
            }
        }

        if (ConvertToUCSRet == 0)
        {
            // Per group, the locking shift is tested before the single shift. A locking shift
            // changes FActive, while a single shift changes only FNextActive.
            for (i = 0; i < FGroupsCount; i++)
            {
                Designation = GetGroupShiftString(i);
                
                if (self.Buffer.CheckString(Stream, SBUtils.__Global.AnsiStringOfBytes(Designation), 0))
                {
                    Char = 0xFFFF;
                    FActive = FGroups[i];
                    FNextActive = FActive;
                    ConvertToUCSRet = GetLength(Designation);
                    break;
                }
                
                Designation = GetGroupSingleShiftString(i);
                
                if (self.Buffer.CheckString(Stream, SBUtils.__Global.AnsiStringOfBytes(Designation), 0))
                {
                    Char = 0xFFFF;
                    FNextActive = FGroups[i];
                    ConvertToUCSRet = GetLength(Designation);
                    break;
                }
            }
        }

        if (ConvertToUCSRet == 0)
        {
            // No escape matched, so the bytes belong to a character of the charset in FNextActive.
            ConvertToUCSRet = FNextActive.ConvertToUCS(Stream, out Char);
            
            // Ends a single shift after exactly one character. Example: after a single shift to
            // group 2, one character decodes with group 2's charset, and the next uses FActive
            // again.
            if (FNextActive != FActive)
            {
                FNextActive = FActive;
            }
        }

        SBUtils.__Global.ReleaseArray(ref Designation);
        return ConvertToUCSRet;
    }
    
    /// <summary>
    /// Array form of ConvertToUCS, with the same escape priority and state changes. Escapes are
    /// matched at Buffer[Offset] with BytesMatch.
    /// </summary>
    public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
    {
        int ConvertBufferToUCSRet = 0;
        int i = 0;
        byte[] Designation = null;
        TPlCustomISO_2022Charset self = this;
        ConvertBufferToUCSRet = 0;
        Char = 0xFFFD;
        
        for (i = 0; i < FCount; i++)
        {
            Designation = GetCharsetDesignationString(i);
            
            // The length check keeps BytesMatch inside Offset..Offset+Count-1. An escape longer
            // than the bytes remaining is not matched and falls through to character decoding.
            if (GetLength(Designation) <= Count && self.BytesMatch(Designation, Buffer, Offset))
            {
                FGroups[GetCharsetGroup(i)] = FCharsets[i];
                FActive = FCharsets[i];
                FNextActive = FActive;
                Char = 0xFFFF;
                ConvertBufferToUCSRet = GetLength(Designation);
                break;
            }
        }
        
        if (ConvertBufferToUCSRet == 0)
        {
            for (i = 0; i < FGroupsCount; i++)
            {
                Designation = GetGroupShiftString(i);
                
                if (GetLength(Designation) <= Count && self.BytesMatch(Designation, Buffer, Offset))
                {
                    Char = 0xFFFF;
                    FActive = FGroups[i];
                    FNextActive = FActive;
                    ConvertBufferToUCSRet = GetLength(Designation);
                    break;
                }

                Designation = GetGroupSingleShiftString(i);
                
                if (GetLength(Designation) <= Count && self.BytesMatch(Designation, Buffer, Offset))
                {
                    Char = 0xFFFF;
                    // A single shift only sets the charset for the next character; FActive stays
                    // as it was.
                    FNextActive = FGroups[i];
                    ConvertBufferToUCSRet = GetLength(Designation);
                    break;
                }
            }
        }
        
        if (ConvertBufferToUCSRet == 0)
        {
            // The character is decoded from the same Offset and Count, since no escape bytes were
            // consumed.
            ConvertBufferToUCSRet = FNextActive.ConvertBufferToUCS(Buffer, Offset, Count, IsLastChunk, out Char);
            
            if (FNextActive != FActive)
            {
                FNextActive = FActive;
            }
        }

        SBUtils.__Global.ReleaseArray(ref Designation);
        return ConvertBufferToUCSRet;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlCustomISO_2022Charset.MetaClass.fInstance;
    }
    
    /// <summary>
    /// Length that treats null as empty, so a missing escape string counts as 0 bytes.
    /// </summary>
    private static int GetLength(byte[] Data)
    {
        return (Data != null) ? ((Array)Data).Length : 0;
    }
    
    /// <summary>
    /// True only when every byte of a non-empty Str equals Buffer from Offset on. The caller must
    /// make sure Offset plus Str's length fits in Buffer.
    /// </summary>
    private bool BytesMatch(byte[] Str, byte[] Buffer, int Offset)
    {
        int i = 0;
        bool Result = false;
        
        // An empty or null escape never matches, so charsets without designation strings are never
        // selected by input bytes.
        if (GetLength(Str) <= 0)
        {
            return Result;
        }

        // The loop stops at the first differing byte. Example: a 3-byte Str that differs at index
        // 1 leaves i at 1, not 3, so the result is false.
        for (i = 0; i <= GetLength(Str) - 1 && Str[i] == Buffer[Offset + i]; i++)
        {
        }
        
        if (i == GetLength(Str))
        {
            Result = true;
        }
        
        return Result;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlCustomISO_2022Charset.MetaClass();
        }
        
        internal static readonly TPlCustomISO_2022Charset.MetaClass fInstance;
        
        public static TPlCustomISO_2022Charset.MetaClass Instance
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
                return typeof(TPlCustomISO_2022Charset);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlCustomISO_2022Charset();
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlCustomISO_2022Charset(NoInit);
        }
        
        public override object @new(int Shift)
        {
            return new TPlCustomISO_2022Charset(Shift);
        }
    }
}
}

namespace SBChSCJK {

using System;

/// <summary>
/// Converting charset that rewrites JIS row/cell byte pairs into Shift-JIS byte pairs.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlShiftJISCode : SBChSConvBase.TPlConvertingCharset
{
    /// <summary>
    /// Two JIS rows share one Shift-JIS lead byte. The even row fills cells 0 to 93 and the odd row
    /// cells 94 to 187.
    /// </summary>
    protected internal override void ConvertFrom(ref int C1, ref int C2)
    {
        // Example: C1 0x21, C2 0x21 gives Row 0 and Cell 0. The result is C1 129 (0x81) and C2 64
        // (0x40). For C1 0x22, C2 0x21, Row is 1 and Cell 94, giving 129 and 159 (0x9F).
        int Row = C1 - 0x21;
        int Cell = ((Row & 1) * 94 + (C2 - 0x21));
        Row = Row >> 1;
        
        // Lead bytes run from 129 for rows 0 to 30. From row 31 on they start at 193 + 31 = 224
        // (0xE0), which skips 160 to 223.
        if (Row < 31)
        {
            C1 = Row + 129;
        }
        else
        {
            C1 = Row + 193;
        }
        
        // Cells 0 to 62 map to 64 to 126 and cells 63 and above to 128 upward, so byte 127 (0x7F)
        // is never produced.
        if (Cell < 63)
        {
            C2 = Cell + 64;
        }
        else
        {
            C2 = Cell + 65;
        }
    }
    
    /// <summary>
    /// Names the JIS 0208 charset metaclass as this converting charset's base.
    /// </summary>
    protected internal override SBChSConvBase.TPlCharset.MetaClass GetBaseCharsetClass()
    {
        SBChSConvBase.TPlCharset.MetaClass GetBaseCharsetClassRet = null;
        GetBaseCharsetClassRet = csJIS_0208.TPlJIS_0208.MetaClass.Instance;
        return GetBaseCharsetClassRet;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlShiftJISCode.MetaClass.fInstance;
    }

    public TPlShiftJISCode()
    {
    }

    public TPlShiftJISCode(int Shift)
            : base(Shift)
    {
    }

    public TPlShiftJISCode(bool NoInit)
            : base(NoInit)
    {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlConvertingCharset.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlShiftJISCode.MetaClass();
        }
        
        internal static readonly TPlShiftJISCode.MetaClass fInstance;
        
        public static TPlShiftJISCode.MetaClass Instance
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
                return typeof(TPlShiftJISCode);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlShiftJISCode();
        }
        
        public override object @new(int Shift)
        {
            return new TPlShiftJISCode(Shift);
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlShiftJISCode(NoInit);
        }
    }
}

}

namespace SBChSCJK {

using System;

/// <summary>
/// Registered Shift-JIS charset built from three slots: Shift-JIS data, the JIS-to-Shift-JIS code
/// converter and ISO 8859-1. All three slots use shift 0.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
public class TPlShiftJIS : SBChSConvBase.TPlMixedCharset
{
    /// <summary>
    /// Registration happens once, when the type is first used, as with the single-byte charsets.
    /// </summary>
    static TPlShiftJIS()
    {
        SBChSConvBase.__Global.RegisterCharset(TPlShiftJIS.MetaClass.Instance);
    }

    /// <summary>
    /// Slot order used by the mixed-charset base. GetCharsetsCount must stay equal to this array's
    /// length.
    /// </summary>
    private static readonly SBChSConvBase.TPlCharset.MetaClass[] CharsetClasses = new SBChSConvBase.TPlCharset.MetaClass[3]
    {
        csShiftJIS.TPlShiftJISData.MetaClass.Instance,
            TPlShiftJISCode.MetaClass.Instance,
            SBChSConvBase.TPlISO_8859_1.MetaClass.Instance
    };
    
    /// <summary>
    /// Index must be 0 to 2; any other value throws IndexOutOfRangeException on the array access.
    /// </summary>
    protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
    {
        SBChSConvBase.TPlCharset.MetaClass GetCharsetClassRet = null;
        GetCharsetClassRet = CharsetClasses[Index];
        return GetCharsetClassRet;
    }

    protected internal override int GetCharsetsCount()
    {
        int GetCharsetsCountRet = 0;
        GetCharsetsCountRet = 3;
        return GetCharsetsCountRet;
    }

    /// <summary>
    /// Unlike TPlCustomEUCCharset, no slot gets a 128 offset.
    /// </summary>
    protected internal override int GetCharsetShift(int Index)
    {
        int GetCharsetShiftRet = 0;
        GetCharsetShiftRet = 0x00;
        return GetCharsetShiftRet;
    }
    
    protected internal override string GetAliases()
    {
        string GetAliasesRet = null;
        // Comma-separated aliases without spaces, including bare numeric names.
        GetAliasesRet = "shift_jis,csShiftJIS,csWindows31J,ms_Kanji,shift-jis,x-ms-cp932,x-sjis,cp932,932";
        return GetAliasesRet;
    }

    public override string GetCategory()
    {
        string GetCategoryRet = null;
        GetCategoryRet = "Japanese";
        return GetCategoryRet;
    }
    
    public override string GetDescription()
    {
        string GetDescriptionRet = null;
        // Uses the shared constant from __Global, so the description is kept in one place.
        GetDescriptionRet = __Global.SShiftJIS;
        return GetDescriptionRet;
    }
    
    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
    {
        return TPlShiftJIS.MetaClass.fInstance;
    }

    public TPlShiftJIS() : 
            base()
    {
    }

    public TPlShiftJIS(int Shift) : 
            base(Shift)
    {
    }

    public TPlShiftJIS(bool NoInit) : 
            base(NoInit)
    {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
    {
        static MetaClass()
        {
            fInstance =new TPlShiftJIS.MetaClass();
        }
        
        internal static readonly TPlShiftJIS.MetaClass fInstance;
        
        public static TPlShiftJIS.MetaClass Instance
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
                return typeof(TPlShiftJIS);
            }
        }
        
        public MetaClass() : base()
        {
        }
        
        public override object @new()
        {
            return new TPlShiftJIS();
        }
        
        public override object @new(int Shift)
        {
            return new TPlShiftJIS(Shift);
        }
        
        public override object @new(bool NoInit)
        {
            return new TPlShiftJIS(NoInit);
        }
    }
}

}
