/*
 * Implements Unicode charsets for a charset-conversion framework: UTF-32 and UTF-16 in both byte
 * orders, UTF-8, and two UTF-7 variants, plus the byte buffer they read and write through. Every
 * class here except TPlCustomUTF, TPlCustomUTF7 and TPlConvBuffer passes its nested MetaClass
 * singleton to RegisterCharset from its static constructor, and that metaclass creates instances
 * through its @new overloads. Encoders take one code point per ConvertFromUCS call, append its
 * bytes to Buffer, and return the byte count or -1. The big-endian classes reuse their
 * little-endian parents and swap each unit in WriteChar. The UTF-7 classes share state in
 * TPlCustomUTF7 and differ only in their metaclass's alphabet, direct set and shift bytes.
 */
using System;
using System.IO;
using SBUtils;
using SBConstants;
using SBChSConvBase;

namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  class TPlCustomUTF : TPlCharset
{

    /// <summary>
    /// Decoding byte order. ConvertToUCS sets it from a byte-order mark it reads, and while it is
    /// true each later 32-bit value is swapped before it is returned.
    /// </summary>
    internal bool fByteOrderBE;
    /// <summary>
    /// Calls the base reset first, then restores the little-endian default, so a reused instance
    /// does not keep the order detected from an earlier mark.
    /// </summary>
    protected internal override void Reset()
    {
        base.Reset();
        fByteOrderBE = false;
    }

    public override string GetCategory()
    {
        string result = default;
        result = "Unicode";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCharset.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlCustomUTF);
            }
        }

        public override object @new()
        {
            return new TPlCustomUTF();
        }

        public override object @new(int Shift)
        {
            return new TPlCustomUTF(Shift);
        }

        public override object @new(bool NoInit)
        {
            return new TPlCustomUTF(NoInit);
        }
    }


    #endregion
    /// <summary>
    /// Each class overrides this, so a charset reached through a TPlCharset reference still yields
    /// the factory of its actual type.
    /// </summary>
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    public TPlCustomUTF()
    {
    }

    public TPlCustomUTF(int Shift) : base(Shift)
    {
    }

    public TPlCustomUTF(bool NoInit) : base(NoInit)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  partial class TPlUTF32 : TPlCustomUTF
{

    /// <summary>
    /// Splits the value into four bytes, least significant first; 0x1F600 becomes 00 F6 01 00.
    /// TPlUTF32BE swaps the value before calling this, so every UTF-32 write ends here.
    /// </summary>
    protected internal virtual void WriteChar(uint Char)
{
    TPlUTF32 self = this;
    byte[] xData = new byte[4];
    xData[0] = (byte)(Char & 0xFF);
    xData[1] = (byte)((Char >> 8) & 0xFF);
    xData[2] = (byte)((Char >> 16) & 0xFF);
    xData[3] = (byte)((Char >> 24) & 0xFF);
    self.Buffer.Put(xData, 0, 4);
}

    /// <summary>
    /// Writes U+FEFF through the virtual WriteChar, giving FF FE 00 00 here and 00 00 FE FF in the
    /// big-endian subclass. The return value is the number of bytes written.
    /// </summary>
    protected internal override uint WriteFileHeader()
    {
        uint result = 0;
        WriteChar(0xFEFF);
        result = 4;
        return result;
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-32,utf-32LE,utf32";
        return result;
    }

    /// <summary>
    /// Returns -1 and writes nothing for values above 0x10FFFF, the highest Unicode code point. Any
    /// other value is written as exactly 4 bytes.
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
        int result = 0;
        if (Char > 0x10FFFF)
        {
            result = -1;
        }
        else
        {
            WriteChar(Char);
            result = 4;
        }

        return result;
    }

    /// <summary>
    /// Reads one 32-bit value through Buffer.GetLong and returns 4 on success. When GetLong reports
    /// no data, it returns 0 and sets Char to 0xFFFD, the replacement character. A byte-order mark
    /// in either order is consumed, records the order in fByteOrderBE, and is reported as 0xFFFF
    /// rather than as a character.
    /// </summary>
    public override int ConvertToUCS(Stream Stream, out uint Char)
    {
        int result = 0;
        bool exists = false;
        uint c = Buffer.GetLong(Stream, ref exists);
        if (exists)
        {
            result = 4;
            uint Code = c;
            // bom is 0xFEFF and therefore non-negative, so the mask leaves it unchanged and isBom
            // reduces to Code == 0xFEFF.
            int bom = (int)(0xFEFF);
            int bomValue = bom & 0x7FFFFFFF;
            bool isBom;
            if (bom >= 0)
                isBom = (int)(Code) == (int)(bomValue);
            else
                isBom = false;
            if (isBom)
            {
                fByteOrderBE = false;
                c = 0xFFFF;
            }
            else
                if (c == 0xFFFE0000)
            {
                fByteOrderBE = true;
                c = 0xFFFF;
            }
            else
                    if (fByteOrderBE)
            {
                c = __Global.SwapLong(c);
            }

            Char = c;
        }
        else
        {
            Char = 0xFFFD;
            result = 0;
        }

        return result;
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-32)";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCustomUTF.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF32);
            }
        }

        public override object @new()
        {
            return new TPlUTF32();
        }

        public override object @new(int Shift)
        {
            return new TPlUTF32(Shift);
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF32(NoInit);
        }
    }


    #endregion
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    /// <summary>
    /// Accessing MetaClass.Instance first runs the nested class's static constructor, so fInstance
    /// exists before it is registered.
    /// </summary>
    static TPlUTF32()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }

    public TPlUTF32()
    {
    }

    public TPlUTF32(int Shift) : base(Shift)
    {
    }

    public TPlUTF32(bool NoInit) : base(NoInit)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  class TPlUTF32BE : TPlUTF32
{

    /// <summary>
    /// The order of these steps matters: base.Reset clears fByteOrderBE, so it must run before the
    /// flag is set back to true.
    /// </summary>
    protected internal override void Reset()
    {
        base.Reset();
        fByteOrderBE = true;
    }

    /// <summary>
    /// Swaps the value, then lets the little-endian writer emit it, so the bytes come out most
    /// significant first; 0x1F600 becomes 00 01 F6 00.
    /// </summary>
    protected internal override void WriteChar(uint Char)
    {
        base.WriteChar(__Global.SwapLong(Char));
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-32BE,utf32BE";
        return result;
    }

    /// <summary>
    /// Presets big-endian decoding for an instance built with the parameterless constructor.
    /// </summary>
    public TPlUTF32BE()
    {
        fByteOrderBE = true;
    }

    public TPlUTF32BE(bool NoInit) : base(NoInit)
    {
    }

    public TPlUTF32BE(int Shift) : base(Shift)
    {
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-32 Big Endian)";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlUTF32.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF32BE);
            }
        }

        public override object @new()
        {
            return new TPlUTF32BE();
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF32BE(NoInit);
        }

        public override object @new(int Shift)
        {
            return new TPlUTF32BE(Shift);
        }
    }


    #endregion
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF32BE()
    {
        // Registers the big-endian type with its own metaclass, separately from the TPlUTF32
        // registration.
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  partial class TPlUTF16 : TPlCustomUTF
{

    /// <summary>
    /// Writes one 16-bit unit least significant byte first through PutWordLE. TPlUTF16BE swaps the
    /// unit before calling this.
    /// </summary>
    protected internal virtual void WriteChar(ushort Char)
    {
        TPlUTF16 self = this;
        self.Buffer.PutWordLE(Char);
    }

    /// <summary>
    /// The mark comes out as FF FE here and as FE FF in the big-endian subclass; the return value
    /// is the byte count.
    /// </summary>
    protected internal override uint WriteFileHeader()
    {
        uint result = 0;
        WriteChar(0xFEFF);
        result = 2;
        return result;
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-16,,utf-16LE,unicode,iso-10646-utf-16,utf16,1200";
        return result;
    }

    /// <summary>
    /// Values above 0x10FFFF return -1 and write nothing. Values above 0xFFFF become a surrogate
    /// pair of two units (4 bytes). Any other value is a single unit (2 bytes).
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
        int result = 0;
        if (Char > 0x10FFFF)
        {
            result = -1;
        }
        else
            if (Char > 0xFFFF)
        {
            // Example with U+1F600: subtracting 0x10000 gives 0xF600. Its upper ten bits are 0x3D,
            // giving 0xD83D; its lower ten bits are 0x200, giving 0xDE00.
            Char -= 0x10000;
            WriteChar((ushort)((Char >> 10) & 1023 | 0xD800));
            WriteChar((ushort)((Char) & 1023 | 0xDC00));
            result = 4;
        }
        else
        {
            WriteChar((ushort)Char);
            result = 2;
        }

        return result;
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-16)";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCustomUTF.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF16);
            }
        }

        public override object @new()
        {
            return new TPlUTF16();
        }

        public override object @new(int Shift)
        {
            return new TPlUTF16(Shift);
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF16(NoInit);
        }
    }


    #endregion
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF16()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }

    public TPlUTF16()
    {
    }

    public TPlUTF16(int Shift) : base(Shift)
    {
    }

    public TPlUTF16(bool NoInit) : base(NoInit)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  class TPlUTF16BE : TPlUTF16
{

    protected internal override void Reset()
    {
        fByteOrderBE = true;
    }

    /// <summary>
    /// Swaps the two bytes so that PutWordLE's little-endian write produces big-endian output;
    /// 0xFEFF is written as FE FF.
    /// </summary>
    protected internal override void WriteChar(ushort Char)
    {
        base.WriteChar(__Global.SwapWord(Char));
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-16BE,unicodeFFFE,1201";
        return result;
    }

    public TPlUTF16BE()
    {
        fByteOrderBE = true;
    }

    public TPlUTF16BE(bool NoInit) : base(NoInit)
    {
    }

    public TPlUTF16BE(int Shift) : base(Shift)
    {
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-16 Big Endian)";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlUTF16.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF16BE);
            }
        }

        public override object @new()
        {
            return new TPlUTF16BE();
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF16BE(NoInit);
        }

        public override object @new(int Shift)
        {
            return new TPlUTF16BE(Shift);
        }
    }


    #endregion
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF16BE()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  partial class TPlUTF8 : TPlCharset
{

    /// <summary>
    /// The UTF-8 encoding of U+FEFF, written by WriteFileHeader as the file's byte-order mark.
    /// </summary>
    static readonly byte[] xdata_BOM = new byte[]{0xEF, 0xBB, 0xBF};
    protected internal override uint WriteFileHeader()
{
    TPlUTF8 self = this;
    self.Buffer.Put(xdata_BOM, 0, 3);
    return 3;
}

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-8,iso-10646-utf-8,utf8,unicode-1-1-utf-8,unicode-2-0-utf-8,x-unicode-2-0-utf-8,65001";
        return result;
    }

    /// <summary>
    /// Accepts values up to 0x7FFFFFFF, which allows sequences of up to six bytes. It returns the
    /// number of bytes written, or -1 with nothing written.
    /// </summary>
    public override int ConvertFromUCS(uint Char)
    {
        TPlUTF8 self = this;
        byte b;
        uint i;
        byte[] bytes = new byte[7];
        int Count;
        if (Char > 0x7FFFFFFF)
        {
            Count = -1;
        }
        else
        {
            // Scans down from 6 until Char reaches __Global.UTF8Ranges[Count]. The index found is
            // used both as the sequence length and as the index into the lead-byte table.
            Count = 6;
            while (true)
            {
                if (Char >= __Global.UTF8Ranges[Count])
                    break;
                Count --;
            }

            // Fills the sequence from its last byte back to its first. Each byte other than the
            // first takes the low six bits marked as a continuation byte, then Char shifts right
            // by six. For U+00E9 with Count 2, bytes[1] = 0x29 | 0x80 = 0xA9, and bytes[0]
            // combines the remaining 3 with the lead byte.
            i = (uint)(Count - 1);
            while (true)
            {
                b = (byte)Char;
                Char >>= 6;
                if (i == 0)
                {
                    b |= __Global.UT8LeadBytes[Count];
                }
                else
                {
                    b = (byte)(b & 0x3F | 0x80);
                }

                bytes[i] = b;
                if (i == 0)
                    break;
                i --;
            }

            // Only the first Count of the seven slots are copied to the buffer.
            self.Buffer.Put(bytes, 0, Count);
        }

        return Count;
    }

    public override string GetCategory()
    {
        string result = default;
        result = "Unicode";
        return result;
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-8)";
        return result;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCharset.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF8);
            }
        }

        public override object @new()
        {
            return new TPlUTF8();
        }

        public override object @new(int Shift)
        {
            return new TPlUTF8(Shift);
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF8(NoInit);
        }
    }


    #endregion
    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF8()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }

    public TPlUTF8()
    {
    }

    public TPlUTF8(int Shift) : base(Shift)
    {
    }

    public TPlUTF8(bool NoInit) : base(NoInit)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  partial class TPlCustomUTF7 : TPlCharset
{

    /// <summary>
    /// The shown code uses fState to tell direct output (usDirect) from an open Base64 run
    /// (usEncoding). fTail holds leftover bits not yet emitted, and fTailBits is how many of its
    /// low bits are pending.
    /// </summary>
    TPlUTF7State fState;
    int fTail;
    int fTailBits;
    /// <summary>
    /// Bytes that open and close a Base64 run. They are assigned only in the parameterless
    /// constructors of TPlUTF7 and TPlUTF7_IMAP.
    /// </summary>
    protected internal byte fShiftIn;
    protected internal byte fShiftOut;
    static TPlCustomUTF7()
    {
    }

    /// <summary>
    /// These static helpers go to TPlCustomUTF7.MetaClass, whose methods throw; each subclass hides
    /// them with helpers bound to its own metaclass. Code that must follow the actual instance goes
    /// through GetMetaClass, as WriteLineEnd does.
    /// </summary>
    protected internal static bool IsInDirectSet(uint Char)
    {
        return MetaClass.fInstance.IsInDirectSet(Char);
    }

    protected internal static int GetBase64(byte Char)
    {
        return MetaClass.fInstance.GetBase64(Char);
    }

    protected internal static byte GetBase64Char(int Index)
    {
        return MetaClass.fInstance.GetBase64Char(Index);
    }

    /// <summary>
    /// Closes an open Base64 run before a line end. Any leftover bits are padded with zero bits
    /// into one more Base64 character, then '-' is written and the state returns to direct. It
    /// returns the number of bytes written: 0, 1 or 2.
    /// </summary>
    protected internal override uint WriteLineEnd()
    {
        TPlCustomUTF7 self = this;
        uint result = 0;
        if (fState == TPlUTF7State.usEncoding)
        {
            if (fTailBits > 0)
            {
                result = 1;
                // Shift binds tighter than &, so this is (fTail << (6 - fTailBits)) & 0x3F. With
                // fTail = 3 and fTailBits = 2 the index is 48. The character comes from the
                // instance's own metaclass, so each variant uses its own alphabet.
                self.Buffer.PutByte(((MetaClass)(object)GetMetaClass()).GetBase64Char(fTail << 6 - fTailBits & 0x3F));
                fTailBits = 0;
            }

            self.Buffer.PutByte(0x2D);
            result++;
        }

        fState = TPlUTF7State.usDirect;
        return result;
    }

    /// <summary>
    /// The parameterless constructor starts in direct mode, with no Base64 run open.
    /// </summary>
    public TPlCustomUTF7()
    {
        fState = TPlUTF7State.usDirect;
    }

    public TPlCustomUTF7(bool NoInit) : base(NoInit)
    {
    }

    public TPlCustomUTF7(int Shift) : base(Shift)
    {
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCharset.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlCustomUTF7);
            }
        }

        /// <summary>
        /// These three throw, so each concrete UTF-7 metaclass must override all of them before
        /// they are used.
        /// </summary>
        protected internal virtual bool IsInDirectSet(uint Char)
        {
            throw new Exception("abstract method");
        }

        protected internal virtual int GetBase64(byte Char)
        {
            throw new Exception("abstract method");
        }

        protected internal virtual byte GetBase64Char(int Index)
        {
            throw new Exception("abstract method");
        }

        public override object @new()
        {
            return new TPlCustomUTF7();
        }

        public override object @new(bool NoInit)
        {
            return new TPlCustomUTF7(NoInit);
        }

        public override object @new(int Shift)
        {
            return new TPlCustomUTF7(Shift);
        }
    }


    #endregion
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  class TPlUTF7 : TPlCustomUTF7
{

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCustomUTF7.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF7);
            }
        }

        /// <summary>
        /// Only the low byte of Char is tested against the direct set.
        /// </summary>
        protected internal override bool IsInDirectSet(uint Char)
        {
            bool result = default;
            result = Set<byte>.op_In((byte)Char, __Global.UTF7DirectSet);
            return result;
        }

        /// <summary>
        /// Maps a Base64 character to its 6-bit value: 'A'..'Z' give 0..25, 'a'..'z' give 26..51,
        /// '0'..'9' give 52..61, '+' gives 62 and '/' gives 63. For example, 'c' (99) gives 99 - 97
        /// + 26 = 28. Any other byte gives -1.
        /// </summary>
        protected internal override int GetBase64(byte Char)
        {
            int result = 0;
            switch (Char)
            {
                case 0x2B:
                    result = 62;
                    break;

                case 0x2F:
                    result = 63;
                    break;

                default:
                    if (Char >= 48 & Char <= 57)
                    {
                        result = Char - 48 + 52;
                    }
                    else
                        if (Char >= 65 & Char <= 90)
                    {
                        result = Char - 65;
                    }
                    else
                            if (Char >= 97 & Char <= 122)
                    {
                        result = Char - 97 + 26;
                    }
                    else
                    {
                        result = -1;
                    }

                    break;

            }

            return result;
        }

        /// <summary>
        /// Index goes straight into the alphabet table without a check, so callers must keep it
        /// within 0..63, the range GetBase64 produces.
        /// </summary>
        protected internal override byte GetBase64Char(int Index)
        {
            byte result = default;
            result = (byte)__Global.UTF7Base64Chars[Index];
            return result;
        }

        public override object @new()
        {
            return new TPlUTF7();
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF7(NoInit);
        }

        public override object @new(int Shift)
        {
            return new TPlUTF7(Shift);
        }
    }


    #endregion
    /// <summary>
    /// These hide the TPlCustomUTF7 helpers and reach TPlUTF7.MetaClass, so calls on this type see
    /// the standard UTF-7 alphabet.
    /// </summary>
    protected internal static bool IsInDirectSet(uint Char)
    {
        return MetaClass.fInstance.IsInDirectSet(Char);
    }

    protected internal static int GetBase64(byte Char)
    {
        return MetaClass.fInstance.GetBase64(Char);
    }

    protected internal static byte GetBase64Char(int Index)
    {
        return MetaClass.fInstance.GetBase64Char(Index);
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "utf-7,unicode-1-1-utf-7,csUnicode11,csUnicode11UTF7,UTF7,x-unicode-2-0-utf-7,65000";
        return result;
    }

    public override string GetCategory()
    {
        string result = default;
        result = "Unicode";
        return result;
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-7)";
        return result;
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF7()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }

    /// <summary>
    /// '+' opens a Base64 run and '-' closes it.
    /// </summary>
    public TPlUTF7()
    {
        fShiftIn = 0x2B;
        fShiftOut = 0x2D;
    }

    public TPlUTF7(bool NoInit) : base(NoInit)
    {
    }

    public TPlUTF7(int Shift) : base(Shift)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  class TPlUTF7_IMAP : TPlCustomUTF7
{

    #region Metaclass

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCustomUTF7.MetaClass
    {
        internal static readonly MetaClass fInstance;
        static MetaClass()
        {
            fInstance = new MetaClass();
        }

        public MetaClass()
        {
        }

        new public static MetaClass Instance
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
                return typeof(TPlUTF7_IMAP);
            }
        }

        protected internal override bool IsInDirectSet(uint Char)
        {
            bool result = default;
            result = Set<byte>.op_In((byte)Char, __Global.IMAPDirectSet);
            return result;
        }

        /// <summary>
        /// The same mapping as standard UTF-7, except that ',' rather than '/' stands for 63.
        /// </summary>
        protected internal override int GetBase64(byte Char)
        {
            int result = 0;
            switch (Char)
            {
                case 0x2B:
                    result = 62;
                    break;

                case 0x2C:
                    result = 63;
                    break;

                default:
                    if (Char >= 48 & Char <= 57)
                    {
                        result = Char - 48 + 52;
                    }
                    else
                        if (Char >= 65 & Char <= 90)
                    {
                        result = Char - 65;
                    }
                    else
                            if (Char >= 97 & Char <= 122)
                    {
                        result = Char - 97 + 26;
                    }
                    else
                    {
                        result = -1;
                    }

                    break;

            }

            return result;
        }

        protected internal override byte GetBase64Char(int Index)
        {
            byte result = default;
            result = (byte)__Global.IMAPBase64Chars[Index];
            return result;
        }

        public override object @new()
        {
            return new TPlUTF7_IMAP();
        }

        public override object @new(bool NoInit)
        {
            return new TPlUTF7_IMAP(NoInit);
        }

        public override object @new(int Shift)
        {
            return new TPlUTF7_IMAP(Shift);
        }
    }


    #endregion
    protected internal static bool IsInDirectSet(uint Char)
    {
        return MetaClass.fInstance.IsInDirectSet(Char);
    }

    protected internal static int GetBase64(byte Char)
    {
        return MetaClass.fInstance.GetBase64(Char);
    }

    protected internal static byte GetBase64Char(int Index)
    {
        return MetaClass.fInstance.GetBase64Char(Index);
    }

    protected internal override string GetAliases()
    {
        string result = default;
        result = "imap4-utf-7,x-imap4-modified-utf7,elmo-imap4-use-modified-utf7";
        return result;
    }

    public override string GetCategory()
    {
        string result = default;
        result = "Unicode";
        return result;
    }

    public override string GetDescription()
    {
        string result = default;
        result = "Unicode (UTF-7)";
        return result;
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
        return MetaClass.Instance;
    }

    static TPlUTF7_IMAP()
    {
        SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
    }

    /// <summary>
    /// The IMAP variant opens a Base64 run with '&amp;' and closes it with '-'.
    /// </summary>
    public TPlUTF7_IMAP()
    {
        fShiftIn = 0x26;
        fShiftOut = 0x2D;
    }

    public TPlUTF7_IMAP(bool NoInit) : base(NoInit)
    {
    }

    public TPlUTF7_IMAP(int Shift) : base(Shift)
    {
    }
}
}
namespace SBChSConv {
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public  partial class TPlConvBuffer : IPlConvBuffer
{

    /// <summary>
    /// fData is the backing array and may be longer than fSize. fSize counts the valid bytes, and
    /// fPosition is the shared read/write cursor. The shown paths keep fPosition &lt;= fSize &lt;=
    /// fData.Length.
    /// </summary>
    byte[] fData;
    int fPosition;
    int fSize;
    /// <summary>
    /// Drops every byte unless LeaveUnprocessedData is set and unread bytes remain. In that case
    /// the unread tail moves to the front: with fSize 10 and fPosition 4, six bytes move to offset
    /// 0 and fSize becomes 6.
    /// </summary>
    protected void Clear(bool LeaveUnprocessedData = false)
    {
        if (fSize == fPosition | LeaveUnprocessedData == false)
        {
            fSize = 0;
            fPosition = 0;
        }
        else
        {
            SBUtils.__Global.SBMove(fData, fPosition, fData, 0, fSize - fPosition);
            fSize -= fPosition;
            fPosition = 0;
        }
    }

    void IPlConvBuffer.Clear(bool LeaveUnprocessedData)
    {
        Clear(LeaveUnprocessedData);
    }

    /// <summary>
    /// Rewinds the cursor only, so buffered bytes can be read again while fSize and the data stay
    /// as they are.
    /// </summary>
    protected void Restart()
    {
        fPosition = 0;
    }

    void IPlConvBuffer.Restart()
    {
        Restart();
    }

    protected void SetDataLen(int Value)
    {
        SBUtils.__Global.SetLength(ref fData, Value);
    }

    /// <summary>
    /// Succeeds and consumes the bytes when the next Count bytes equal Str with Shift added to each
    /// byte. On failure the cursor returns to Start, but any bytes pulled from the stream stay
    /// buffered for later GetByte calls.
    /// </summary>
    public bool CheckString(Stream Stream, byte[] Str, int Shift = 0)
    {
        int i, Count;
        int Start;
        Start = fPosition;
        int strLength;
        if (Str != null)
        {
            strLength = ((Array)Str).Length;
        }

        else
        {
            strLength = 0;
        }

        Count = strLength;
        bool result = Count > 0;
        // Reads until fSize covers Count bytes after Start, so a probe that begins mid-buffer
        // still has all the bytes it compares. An empty or null Str
        // makes result false and the loop never runs.
        while ((fSize < Start + Count & result))
        {
            GetByte(Stream, ref result);
        }

        if (result)
        {
            i = 0;
            while ((i < Count & result))
            {
                // Str[i] + Shift is computed as an int, so a sum above 255 never matches. With
                // Shift 0x20, a Str byte of 0x41 matches a stored 0x61.
                result = fData[i + Start] == Str[i + 0] + Shift;
                i++;
            }
        }

        if (result)
        {
            fPosition = Start + Count;
        }
        else
        {
            fPosition = Start;
        }

        return result;
    }

    /// <summary>
    /// Serves buffered bytes first. Once those run out, it reads one byte from Stream and also
    /// stores it, so ReturnByte, ReturnBytes or Restart can replay it. At end of stream it sets
    /// Exists to false, returns 0, and leaves the cursor where it was.
    /// </summary>
    public byte GetByte(Stream Stream, ref bool Exists)
    {
        int i;
        byte result;
        if (fSize > 0 & fPosition < fSize)
        {
            Exists = true;
            byte[] tempfData = fData;
            int dataLength;
            if (tempfData != null)
            {
                dataLength = ((Array)tempfData).Length;
            }

            else
            {
                dataLength = 0;
            }

            if (dataLength < fSize)
            {
                Exists = true;
            }

            result = fData[fPosition];
            fPosition++;
        }
        else
        {
            i = Stream.ReadByte();
            if (i >= 0)
            {
                Exists = true;
                result = (byte)i;
                fSize++;
                byte[] tempfData = fData;
                int dataLength;
                if (tempfData != null)
                {
                    dataLength = ((Array)tempfData).Length;
                }

                else
                {
                    dataLength = 0;
                }

                if (dataLength < fSize)
                {
                    // Adding 7 and clearing the low three bits rounds the capacity up to a
                    // multiple of 8: fSize 9 gives 16, and fSize 8 stays 8.
                    SetDataLen(fSize + 7 & unchecked((int)0xFFFFFFF8));
                }

                fData[fPosition] = result;
                fPosition++;
            }
            else
            {
                Exists = false;
                result = 0;
            }
        }

        return result;
    }

    /// <summary>
    /// Steps the cursor back one byte, so the next GetByte returns the same byte from the buffer
    /// rather than from the stream.
    /// </summary>
    public void ReturnByte()
    {
        fPosition--;
    }

    /// <summary>
    /// Steps back like ReturnByte but also overwrites that slot, so the next GetByte returns Value.
    /// </summary>
    public void ReturnByte(byte Value)
    {
        fPosition--;
        fData[fPosition] = Value;
    }

    /// <summary>
    /// Steps back Count bytes, stopping at the start of the buffer.
    /// </summary>
    public void ReturnBytes(int Count)
    {
        fPosition -= Count;
        if (fPosition < 0)
            fPosition = 0;
    }

    /// <summary>
    /// Writes the first fPosition bytes to Stream and then empties the buffer. It does nothing when
    /// fSize is 0.
    /// </summary>
    public void Flush(Stream Stream)
    {
        if (fSize == 0)
            return ;
        TElNativeStreamHelper.WriteBuffer(Stream, fData, 0, fPosition);
        fPosition = 0;
        fSize = 0;
    }

    /// <summary>
    /// fSize grows before the capacity check, so the check covers all Count bytes. The copy starts
    /// at the cursor, which then moves past the new data.
    /// </summary>
    public void Put(byte[] Data, int Offset, int Count)
    {
        TPlConvBuffer self = this;
        fSize += Count;
        byte[] tempfData = fData;
        int dataLength;
        if (tempfData != null)
        {
            dataLength = ((Array)tempfData).Length;
        }

        else
        {
            dataLength = 0;
        }

        if (dataLength < fSize)
        {
            self.SetDataLen(fSize + 7 & unchecked((int)0xFFFFFFF8));
        }

        SBUtils.__Global.SBMove(Data, Offset, fData, fPosition, Count);
        fPosition += Count;
    }

    public void PutByte(byte Value)
    {
        TPlConvBuffer self = this;
        fSize++;
        byte[] tempfData = fData;
        int dataLength;
        if (tempfData != null)
        {
            dataLength = ((Array)tempfData).Length;
        }

        else
        {
            dataLength = 0;
        }

        if (dataLength < fSize)
        {
            self.SetDataLen(fSize + 7 & unchecked((int)0xFFFFFFF8));
        }

        fData[fPosition] = Value;
        fPosition++;
    }

    /// <summary>
    /// Stores the low byte first; 0xFEFF is stored as FF FE. The capacity is rounded up to a
    /// multiple of 8, as in GetByte.
    /// </summary>
    public void PutWordLE(ushort Value)
    {
        TPlConvBuffer self = this;
        fSize += 2;
        byte[] tempfData = fData;
        int dataLength;
        if (tempfData != null)
        {
            dataLength = ((Array)tempfData).Length;
        }

        else
        {
            dataLength = 0;
        }

        if (dataLength < fSize)
        {
            self.SetDataLen(fSize + 7 & unchecked((int)0xFFFFFFF8));
        }

        fData[fPosition] = (byte)(Value & 0xFF);
        fData[fPosition + 1] = (byte)((Value >> 8) & 0xFF);
        fPosition += 2;
    }

    /// <summary>
    /// Undoes the last single-byte write: shrinks the size, moves the cursor back, and returns the
    /// removed byte.
    /// </summary>
    public byte RevokeByte()
    {
        fSize--;
        fPosition--;
        byte result = fData[fPosition];
        return result;
    }

    public TPlConvBuffer()
    {
    }
}
}
