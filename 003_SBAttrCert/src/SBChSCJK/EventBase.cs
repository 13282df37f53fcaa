/*
 * Defines Chinese and Korean multi-byte charset converters. Each is a subclass of a shared charset
 * base, and most supply only static tables that the base's conversion logic reads by index:
 * component charsets, per-index shifts and, for the ISO-2022 classes, designation and shift byte
 * sequences. Every class has a nested MetaClass singleton that reports the concrete type and
 * builds instances. All classes except TPlCNS_11643 and TPlJohabHangul pass that singleton to the
 * global registry in their static constructor. TPlCNS_11643 and TPlJohabHangul convert bytes
 * themselves, reading and writing through the inherited Buffer object, and EUC-TW uses
 * TPlCNS_11643 as one of its parts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using SBChSConvBase;
using SBChSCJK;
using SBConstants;

namespace SBChSCJK {
    /// <summary>
    /// GB-18030 as a mixed charset: the base combines five component charsets, selecting each by
    /// index through the three table getters below.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlGB_18030 : TPlMixedCharset
    {
        /// <summary>
        /// Parallel to _fShifts: entry i here and entry i there describe the same component, so
        /// both arrays must keep the same order and length of five.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {TPlASCII.MetaClass.Instance,
             csGB_18030.TPlGB_18030Data.MetaClass.Instance,
             csGBK.TPlGBKData.MetaClass.Instance,
             csGB_2312.TPlGB_2312.MetaClass.Instance,
             TPlGB_18030Code.MetaClass.Instance};

        /// <summary>
        /// Only the GB 2312 component, at index 3, gets a non-zero shift of 128; the base reads
        /// these values through GetCharsetShift.
        /// </summary>
        private static readonly int[] _fShifts = {0, 0, 0, 128, 0};

        /// <summary>
        /// Runs once, before the first use of the class. Reading MetaClass.Instance first runs the
        /// nested static constructor, so a non-null singleton is registered; the static arrays
        /// above are already initialised by then.
        /// </summary>
        static TPlGB_18030()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        /// <summary>
        /// No bounds check: an Index outside 0..4 throws IndexOutOfRangeException from the array
        /// access.
        /// </summary>
        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        /// <summary>
        /// Hard-coded to match the length of _fCharsets and _fShifts; adding or removing a
        /// component means changing this number too, or lookups past the end will throw.
        /// </summary>
        protected internal override int GetCharsetsCount()
        {
            int result = 5;
            return result;
        }

        /// <summary>
        /// Same index space as GetCharsetClass, so Index 3 yields 128 and every other valid index
        /// yields 0.
        /// </summary>
        protected internal override int GetCharsetShift(int Index)
        {
            int result = _fShifts[Index];
            return result;
        }

        /// <summary>
        /// A single alias here; other classes return several names separated by commas in one
        /// string.
        /// </summary>
        protected internal override string GetAliases()
        {
            string result = "gb18030";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Simplified (GB-18030)";
            return result;
        }

        /// <summary>
        /// Returns the field directly rather than through Instance; both give the same singleton.
        /// </summary>
        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlGB_18030()
        {
        }

        /// <summary>
        /// The Shift and NoInit overloads only forward to the matching base constructors, so any
        /// effect of these arguments comes from the base.
        /// </summary>
        public TPlGB_18030(int Shift)
            : base(Shift)
        {
        }

        public TPlGB_18030(bool NoInit)
            : base(NoInit)
        {
        }

        /// <summary>
        /// Singleton descriptor for TPlGB_18030, used for registration and as a factory, so callers
        /// can create converters without naming the concrete type.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlMixedCharset.MetaClass
        {
            /// <summary>
            /// Set once by the static constructor below and never changed afterwards.
            /// </summary>
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            /// <summary>
            /// Reports the outer converter type this metaclass stands for, not the metaclass type
            /// itself.
            /// </summary>
            public override Type ActualType
            {
                get
                {
                    return typeof (TPlGB_18030);
                }
            }

            /// <summary>
            /// Creates the one shared instance before any static member of MetaClass is read, so
            /// Instance never returns null.
            /// </summary>
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlGB_18030();
            }

            public override object @new(int Shift)
            {
                return new TPlGB_18030(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlGB_18030(NoInit);
            }
        }
    }

    /// <summary>
    /// ISO-2022-CN as a table-driven ISO-2022 charset: four component charsets, each tied to a
    /// designation sequence and to one of three shift groups.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlISO_2022_CN : TPlCustomISO_2022Charset
    {
        /// <summary>
        /// Index order is shared with _fDesignationStrings and _fGroups, so all three arrays must
        /// line up entry by entry.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {TPlASCII.MetaClass.Instance,
             csGB_2312.TPlGB_2312.MetaClass.Instance,
             csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance,
             csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance};

        /// <summary>
        /// Index 0 (ASCII) has an empty sequence; the other three entries are escape sequences that
        /// GetCharsetDesignationString returns for their charsets.
        /// </summary>
        private static readonly TByteArrayConst[] _fDesignationStrings = {(TByteArrayConst) "",
                                            (TByteArrayConst) "\x1B$)A",
                                            (TByteArrayConst) "\x1B$)G",
                                            (TByteArrayConst) "\x1B$*H"
        };

        /// <summary>
        /// Maps a charset index to a group index. GB 2312 and CNS plane 1 share group 1; CNS plane
        /// 2 alone uses group 2.
        /// </summary>
        private static readonly int[] _fGroups = {0, 1, 1, 2};

        /// <summary>
        /// Indexed by group, not by charset. Groups 0 and 1 use the ISO 2022 shift-in (0x0F) and
        /// shift-out (0x0E) control bytes, and group 2 has none.
        /// </summary>
        private static readonly TByteArrayConst[] _fShiftStrings =
            {(TByteArrayConst) '\x0F',
             (TByteArrayConst) '\x0E',
             (TByteArrayConst) ""};

        /// <summary>
        /// Also indexed by group; only group 2 has a single-shift escape, which fits group 2 having
        /// an empty locking shift string.
        /// </summary>
        private static readonly TByteArrayConst[] _fSingleShiftStrings =
            {
                (TByteArrayConst) "",
                (TByteArrayConst) "",
                (TByteArrayConst) "\x1BN"
            };

        static TPlISO_2022_CN()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        /// <summary>
        /// Must equal the length of _fCharsets, _fDesignationStrings and _fGroups, because the
        /// getters index those arrays without checking.
        /// </summary>
        protected internal override int GetCharsetsCount()
        {
            int result = 4;
            return result;
        }

        protected internal override byte[] GetCharsetDesignationString(int Index)
        {
            // The cast turns the stored constant into the byte array the base expects.
            byte[] result = (byte[]) _fDesignationStrings[Index];
            return result;
        }

        /// <summary>
        /// Example: Index 2 (CNS plane 1) gives group 1, so it uses the same shift string as GB
        /// 2312 at index 1.
        /// </summary>
        protected internal override int GetCharsetGroup(int Index)
        {
            int result = _fGroups[Index];
            return result;
        }

        /// <summary>
        /// Three groups, matching the three entries of _fShiftStrings and _fSingleShiftStrings;
        /// values 0..2 from _fGroups stay in range.
        /// </summary>
        protected internal override int GetGroupsCount()
        {
            int result = 3;
            return result;
        }

        /// <summary>
        /// GroupIndex comes from the group space (0..2), not the charset index space.
        /// </summary>
        protected internal override byte[] GetGroupShiftString(int GroupIndex)
        {
            byte[] result = (byte[]) _fShiftStrings[GroupIndex];
            return result;
        }

        /// <summary>
        /// Returns an empty array for groups 0 and 1, and the escape bytes for group 2.
        /// </summary>
        protected internal override byte[] GetGroupSingleShiftString(int GroupIndex)
        {
            byte[] result = (byte[]) _fSingleShiftStrings[GroupIndex];
            return result;
        }

        protected internal override string GetAliases()
        {
            string result = "iso-2022-cn";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Simplified (ISO-2022-CN)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlISO_2022_CN()
        {
        }

        public TPlISO_2022_CN(bool NoInit)
            : base(NoInit)
        {
        }

        public TPlISO_2022_CN(int Shift)
            : base(Shift)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlCustomISO_2022Charset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlISO_2022_CN);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlISO_2022_CN();
            }

            public override object @new(bool NoInit)
            {
                return new TPlISO_2022_CN(NoInit);
            }

            public override object @new(int Shift)
            {
                return new TPlISO_2022_CN(Shift);
            }
        }
    }

    /// <summary>
    /// Extended ISO-2022-CN: the same first four charsets and tables as TPlISO_2022_CN, plus CNS
    /// planes 3 to 7 in a fourth group.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlISO_2022_CN_EXT : TPlCustomISO_2022Charset
    {
        /// <summary>
        /// Nine components. The order must match _fDesignationStrings and _fGroups, entry for
        /// entry.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {TPlASCII.MetaClass.Instance,
             csGB_2312.TPlGB_2312.MetaClass.Instance,
             csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance,
             csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance,
             csCNS_11643_3.TPlCNS_11643_3.MetaClass.Instance,
             csCNS_11643_4.TPlCNS_11643_4.MetaClass.Instance,
             csCNS_11643_5.TPlCNS_11643_5.MetaClass.Instance,
             csCNS_11643_6.TPlCNS_11643_6.MetaClass.Instance,
             csCNS_11643_7.TPlCNS_11643_7.MetaClass.Instance};

        /// <summary>
        /// The first four entries repeat TPlISO_2022_CN; indexes 4 to 8 add one escape sequence for
        /// each further CNS plane.
        /// </summary>
        private static readonly TByteArrayConst[] _fDesignationStrings = {
                                            (TByteArrayConst) "",
                                            (TByteArrayConst) "\x1B$)A",
                                            (TByteArrayConst) "\x1B$)G",
                                            (TByteArrayConst) "\x1B$*H",
                                            (TByteArrayConst) "\x1B$+I",
                                            (TByteArrayConst) "\x1B$+J",
                                            (TByteArrayConst) "\x1B$+K",
                                            (TByteArrayConst) "\x1B$+L",
                                            (TByteArrayConst) "\x1B$+M"
        };

        /// <summary>
        /// Planes 3 to 7 (indexes 4 to 8) all map to group 3, so they share its single-shift
        /// sequence.
        /// </summary>
        private static readonly int[] _fGroups = {0, 1, 1, 2, 3, 3, 3, 3, 3};

        /// <summary>
        /// Group 3 has no locking shift string, like group 2.
        /// </summary>
        private static readonly TByteArrayConst[] _fShiftStrings =
            {(TByteArrayConst) '\x0F',
             (TByteArrayConst) '\x0E',
             (TByteArrayConst) "",
             (TByteArrayConst) ""};

        /// <summary>
        /// Group 3 gets its own single-shift escape, distinct from group 2's.
        /// </summary>
        private static readonly TByteArrayConst[] _fSingleShiftStrings =
            {
                (TByteArrayConst) "",
                (TByteArrayConst) "",
                (TByteArrayConst) "\x1BN",
                (TByteArrayConst) "\x1BO"
            };

        static TPlISO_2022_CN_EXT()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            // Must equal the nine entries in each per-charset table.
            int result = 9;
            return result;
        }

        protected internal override byte[] GetCharsetDesignationString(int Index)
        {
            byte[] result = (byte[]) _fDesignationStrings[Index];
            return result;
        }

        protected internal override int GetCharsetGroup(int Index)
        {
            int result = _fGroups[Index];
            return result;
        }

        protected internal override int GetGroupsCount()
        {
            // Four groups, matching the four entries in each shift table; _fGroups uses only
            // values 0..3.
            int result = 4;
            return result;
        }

        protected internal override byte[] GetGroupShiftString(int GroupIndex)
        {
            byte[] result = (byte[]) _fShiftStrings[GroupIndex];
            return result;
        }

        protected internal override byte[] GetGroupSingleShiftString(int GroupIndex)
        {
            byte[] result = (byte[]) _fSingleShiftStrings[GroupIndex];
            return result;
        }

        protected internal override string GetAliases()
        {
            string result = "iso-2022-cn-ext";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Simplified (ISO-2022-CN-EXT)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlISO_2022_CN_EXT()
        {
        }

        public TPlISO_2022_CN_EXT(bool NoInit)
            : base(NoInit)
        {
        }

        public TPlISO_2022_CN_EXT(int Shift)
            : base(Shift)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlCustomISO_2022Charset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlISO_2022_CN_EXT);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlISO_2022_CN_EXT();
            }

            public override object @new(bool NoInit)
            {
                return new TPlISO_2022_CN_EXT(NoInit);
            }

            public override object @new(int Shift)
            {
                return new TPlISO_2022_CN_EXT(Shift);
            }
        }
    }

    /// <summary>
    /// Big5 with HKSCS as a two-part mixed charset.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlBigFiveHKSCS : TPlMixedCharset
    {
        /// <summary>
        /// Big5 comes first and the HKSCS data second; GetCharsetsCount returns 2 to match.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {csBigFive.TPlBigFive.MetaClass.Instance,
             csHKSCS.TPlHKSCSData.MetaClass.Instance};

        static TPlBigFiveHKSCS()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            int result = 2;
            return result;
        }

        /// <summary>
        /// Ignores Index and always returns 0, so neither component is shifted.
        /// </summary>
        protected internal override int GetCharsetShift(int Index)
        {
            int result = 0;
            return result;
        }

        /// <summary>
        /// Several aliases in one string, separated by commas.
        /// </summary>
        protected internal override string GetAliases()
        {
            string result = "Big5-HKSCS,Big5HKSCS,Big5_HKSCS";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Traditional (Big5 HKSCS)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlBigFiveHKSCS()
        {
        }

        public TPlBigFiveHKSCS(int Shift)
            : base(Shift)
        {
        }

        public TPlBigFiveHKSCS(bool NoInit)
            : base(NoInit)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlMixedCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlBigFiveHKSCS);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlBigFiveHKSCS();
            }

            public override object @new(int Shift)
            {
                return new TPlBigFiveHKSCS(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlBigFiveHKSCS(NoInit);
            }
        }
    }

    /// <summary>
    /// Windows code page 950 as a two-part mixed charset.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlCP950 : TPlMixedCharset
    {
        /// <summary>
        /// The CP950-specific data comes before plain Big5, and GetCharsetsCount returns 2 to
        /// match.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {csCP950Data.TPlCP950Data.MetaClass.Instance,
             csBigFive.TPlBigFive.MetaClass.Instance};

        static TPlCP950()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            int result = 2;
            return result;
        }

        /// <summary>
        /// Zero for every index, as in TPlBigFiveHKSCS.
        /// </summary>
        protected internal override int GetCharsetShift(int Index)
        {
            int result = 0;
            return result;
        }

        /// <summary>
        /// Both the name forms and the bare number are listed as aliases.
        /// </summary>
        protected internal override string GetAliases()
        {
            string result = "cp950,windows-950,950";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Traditional (Windows-950)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlCP950()
        {
        }

        public TPlCP950(int Shift)
            : base(Shift)
        {
        }

        public TPlCP950(bool NoInit)
            : base(NoInit)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlMixedCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlCP950);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlCP950();
            }

            public override object @new(int Shift)
            {
                return new TPlCP950(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlCP950(NoInit);
            }
        }
    }

    /// <summary>
    /// The CNS 11643 planes combined into one charset that writes one lead byte naming the plane,
    /// followed by that plane's own bytes. It declares no static constructor and no alias, category
    /// or description overrides, and it is used here as a part of TPlEUC_TW.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlCNS_11643 : TPlMixedCharset
    {
        /// <summary>
        /// Planes 1 to 7 take indexes 0 to 6 and the F plane index 7. The lead bytes in the
        /// conversion methods below depend on this order.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance,
             csCNS_11643_2.TPlCNS_11643_2.MetaClass.Instance,
             csCNS_11643_3.TPlCNS_11643_3.MetaClass.Instance,
             csCNS_11643_4.TPlCNS_11643_4.MetaClass.Instance,
             csCNS_11643_5.TPlCNS_11643_5.MetaClass.Instance,
             csCNS_11643_6.TPlCNS_11643_6.MetaClass.Instance,
             csCNS_11643_7.TPlCNS_11643_7.MetaClass.Instance,
             csCNS_11643_F.TPlCNS_11643_F.MetaClass.Instance};

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            int result = 8;
            return result;
        }

        /// <summary>
        /// Returns 128 for every index, unlike the per-index tables of the other mixed charsets.
        /// </summary>
        protected internal override int GetCharsetShift(int Index)
        {
            int result = 128;
            return result;
        }

        /// <summary>
        /// Encodes with the first plane, in index order, whose CanConvert accepts Char. If no plane
        /// accepts it, nothing is written and 0 is returned.
        /// </summary>
        public override int ConvertFromUCS(uint Char)
        {
            int index = 0;
            // One-byte scratch array that holds the plane lead byte for Buffer.Put.
            var doubleChar = new byte[1];
            int result = 0;
            while (true) 
            {
                // FCount and FCharsets come from the base class; the loop walks them in order and
                // stops at the first match.
                if (index >= FCount)
                    break;
                if (FCharsets[index].CanConvert(Char))
                {
                    // Example: a match at index 2 gives 0xA1 + 2 = 0xA3; index 7 (the F plane)
                    // gives 0xAF instead of 0xA8.
                    if (index < 7) 
                        doubleChar[0] = (byte)(0xA1 + index);
                    else
                        doubleChar[0] = 0xAF;
                    // The lead byte goes into Buffer before the plane's own output, so it comes
                    // first in the encoded data.
                    Buffer.Put(doubleChar,0,1);
                    // The result is the plane converter's return value as it stands.
                    result = FCharsets[index].ConvertFromUCS(Char);
                    break;
                }
                index++;
            }
            
            return result;
        }

        /// <summary>
        /// Reads one lead byte, picks the plane it names, and lets that plane read the rest from
        /// the stream.
        /// </summary>
        public override int ConvertToUCS(Stream Stream, out uint Char)
        {
            bool fail = false;
            var result1 = Buffer.GetByte(Stream, ref fail);
            // Only 0xA1 to 0xA7 and 0xAF are accepted as lead bytes, the same values
            // ConvertFromUCS writes.
            if (result1 >= 0xA1 && result1 <= 0xA7 || result1 == 0xAF)
            {
                // Example: 0xA3 becomes index 2. 0xAF becomes 14 here and is clamped to 7 on the
                // next line.
                result1 = (byte)(result1 - 0xA1);
                if (result1 > 7) 
                    result1 = 7;
                int sourceChunk = FCharsets[result1].ConvertToUCS(Stream, out Char);
                // When the plane decodes nothing, the lead byte is pushed back so the caller sees
                // the stream where it started.
                if (sourceChunk == 0)
                    Buffer.ReturnByte();
                return sourceChunk;
            }
            // Any other lead byte is pushed back as well, and the method reports 0 with U+FFFD in
            // Char.
            Buffer.ReturnByte();
            Char = 0xFFFD;
            return 0;
        }

        /// <summary>
        /// Buffer form of ConvertToUCS. The parameter Buffer hides the inherited Buffer member
        /// inside this method.
        /// </summary>
        public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
        {
            // If Count is zero, no byte is read and the method falls through to the failure
            // result.
            if (Count > 0)
            {
                var chunkSize = Buffer[Offset];
                // The same lead-byte test and index mapping as in ConvertToUCS.
                if (chunkSize >= 0xA1 && chunkSize <= 0xA7 || chunkSize == 0xAF)
                {
                    chunkSize = (byte)(chunkSize - 0xA1);
                    if (chunkSize > 7) 
                        chunkSize = 7;
                    // The plane decodes from the byte after the lead byte, with one byte fewer
                    // available.
                    int result = FCharsets[chunkSize].ConvertBufferToUCS(Buffer, Offset + 1, Count - 1, IsLastChunk,
                                                                 out Char);
                    // Adds the lead byte to the count of consumed bytes. Example: 0xAF followed by
                    // a two-byte F-plane code returns 2 + 1 = 3. A zero result stays 0.
                    if (result > 0)
                        result++;
                    return result;
                }
            }
            // Reached on an empty input, a bad lead byte, or (through the return above) nothing in
            // between; U+FFFD is the Unicode replacement character.
            Char = 0xFFFD;
            return 0;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlCNS_11643()
        {
        }

        public TPlCNS_11643(int Shift)
            : base(Shift)
        {
        }

        public TPlCNS_11643(bool NoInit)
            : base(NoInit)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlMixedCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlCNS_11643);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlCNS_11643();
            }

            public override object @new(int Shift)
            {
                return new TPlCNS_11643(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlCNS_11643(NoInit);
            }
        }
    }

    /// <summary>
    /// EUC-TW as a table-driven EUC charset with three parts: ASCII, CNS plane 1, and the
    /// TPlCNS_11643 plane-prefixed aggregate.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlEUC_TW : TPlCustomEUCCharset
    {
        /// <summary>
        /// Index 2 is the aggregate class from this file, so EUC-TW reuses its lead-byte handling
        /// for the other planes.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {TPlASCII.MetaClass.Instance,
             csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance,
             TPlCNS_11643.MetaClass.Instance};

        /// <summary>
        /// Plane 1 at index 1 gets shift 128; ASCII and the aggregate get 0.
        /// </summary>
        private static readonly int[] _fShifts = {0, 128, 0};

        static TPlEUC_TW()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            int result = 3;
            return result;
        }

        protected internal override int GetCharsetShift(int Index)
        {
            int result = _fShifts[Index];
            return result;
        }

        protected internal override string GetAliases()
        {
            string result = "euc-tw,euc_tw,euctw,csEUCTW";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Chinese";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Chinese Traditional (EUC-TW)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlEUC_TW()
        {
        }

        public TPlEUC_TW(bool NoInit)
            : base(NoInit)
        {
        }

        public TPlEUC_TW(int Shift)
            : base(Shift)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlCustomEUCCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlEUC_TW);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlEUC_TW();
            }

            public override object @new(bool NoInit)
            {
                return new TPlEUC_TW(NoInit);
            }

            public override object @new(int Shift)
            {
                return new TPlEUC_TW(Shift);
            }
        }
    }

    /// <summary>
    /// Korean CP949 as a mixed charset of KS X 1001, UHC and ISO-8859-1.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlCP949 : TPlMixedCharset
    {
        /// <summary>
        /// The order must match _fShifts; GetCharsetsCount returns 3 for both.
        /// </summary>
        private static readonly TPlCharset.MetaClass[] _fCharsets =
            {csKS_X_1001.TPlKS_X_1001.MetaClass.Instance,
             csUHC.TPlUHC.MetaClass.Instance,
             TPlISO_8859_1.MetaClass.Instance};

        /// <summary>
        /// Only KS X 1001 at index 0 is shifted, by 128.
        /// </summary>
        private static readonly int[] _fShifts = {128, 0, 0};

        static TPlCP949()
        {
            SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
        }

        protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
        {
            TPlCharset.MetaClass result = _fCharsets[Index];
            return result;
        }

        protected internal override int GetCharsetsCount()
        {
            int result = 3;
            return result;
        }

        protected internal override int GetCharsetShift(int Index)
        {
            int result = _fShifts[Index];
            return result;
        }

        protected internal override string GetAliases()
        {
            // The alias list is split over two string literals. The trailing comma on the first
            // literal keeps its last alias separate from the first alias of the second literal.
            string result = "ks_c_5601-1987,csKSC56011987,iso-ir-149,korean,ks_c_5601,ks_c_5601_1987,ks_c_5601-1989," +
                   "KSC_5601,KSC5601,cp949,949";
            return result;
        }

        public override string GetCategory()
        {
            string result = "Korean";
            return result;
        }

        public override string GetDescription()
        {
            string result = "Korean (CP949)";
            return result;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlCP949()
        {
        }

        public TPlCP949(int Shift)
            : base(Shift)
        {
        }

        public TPlCP949(bool NoInit)
            : base(NoInit)
        {
        }

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlMixedCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlCP949);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlCP949();
            }

            public override object @new(int Shift)
            {
                return new TPlCP949(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlCP949(NoInit);
            }
        }
    }

    /// <summary>
    /// Converts modern Hangul between Unicode and two-byte Johab codes by arithmetic, not by table
    /// lookup.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TPlJohabHangul : TPlCharset
    {
        /// <summary>
        /// Accepts precomposed syllables, the 19 leading consonants, the vowel filler with the 21
        /// vowels, and the 27 trailing consonants.
        /// </summary>
        public override bool CanConvert(uint Char)
        {
            // The vowel range starts at 0x1160 to include the filler; ConvertFromUCS handles
            // 0x1160 separately from the vowels at 0x1161 and up.
            bool result = (Char >= 0xAC00 && Char <= 0xD7A3) || (Char >= 0x1100 && Char <= 0x1112) ||
                   (Char >= 0x1160 && Char <= 0x1175) || (Char >= 0x11A8 && Char <= 0x11C2);
            return result;
        }

        /// <summary>
        /// Five-bit Johab codes of the 21 vowels in Unicode order; 2 is the vowel fill code, 1 the
        /// initial and final fill code.
        /// </summary>
        private static readonly int[] JohabMedials = {3, 4, 5, 6, 7, 10, 11, 12, 13, 14, 15, 18, 19, 20, 21, 22, 23, 26, 27, 28, 29};

        /// <summary>
        /// A Johab code is 1, then five bits each for initial, vowel and final: initials count
        /// from 2, finals from 2 with 18 left out (the 17th final is 19).
        /// </summary>
        public override int ConvertFromUCS(uint Char)
        {
            // The defaults are the fill codes for each part, so a lone jamo leaves the other two
            // fields filled. The fill-only result for 0x1160 is 0x8441.
            int I = 1, M = 2, F = 1;
            // Uses the standard Unicode split S = (L*21 + V)*28 + T. Example: 0xD7A3 gives S =
            // 11171, so I = 18 + 2 = 20, M = JohabMedials[20] = 29 and F = 27 + 2 = 29, which
            // packs to 0xD3BD.
            if (Char >= 0xAC00 && Char <= 0xD7A3)
            {
                int S = (int)Char - 0xAC00;
                I = S / (21 * 28) + 2;
                M = JohabMedials[S / 28 % 21];
                // S % 28 of 0 means no final consonant (code 1); 1..16 become 2..17 and 17..27
                // become 19..29, skipping 18.
                F = (S % 28 == 0) ? 1 : (S % 28 <= 16 ? S % 28 + 1 : S % 28 + 2);
            }
            else if (Char >= 0x1100 && Char <= 0x1112)
            {
                // Initials 0x1100..0x1112 become codes 2..20, with the vowel and final fields left
                // as fill.
                I = (int)Char - 0x1100 + 2;
            }
            else if (Char >= 0x1161 && Char <= 0x1175)
            {
                // Char minus 0x1161 is in 0..20, within the 21 entries of JohabMedials.
                M = JohabMedials[Char - 0x1161];
            }
            else if (Char >= 0x11A8 && Char <= 0x11C2)
            {
                // T runs 1..27 and uses the same skip of 18 as the syllable case. Example: 0x11A8
                // gives T = 1, F = 2 and the code 0x8442.
                int T = (int)Char - 0x11A7;
                F = T <= 16 ? T + 1 : T + 2;
            }
            else if (Char != 0x1160)
            {
                // This branch is reached only for characters outside every range; 0x1160 skips it
                // and keeps the all-fill defaults. Nothing is written to Buffer before returning
                // -1.
                return -1;
            }
            // Bit 15 is set, and the three five-bit fields sit at bits 10, 5 and 0. Example:
            // 0xAC00 gives I=2, M=3, F=1, so 0x8000|0x800|0x60|1 = 0x8861.
            int Code = 0x8000 | (I << 10) | (M << 5) | F;
            // High byte first, then low byte. The return value 2 counts these two bytes.
            Buffer.PutByte((byte)(Code >> 8));
            Buffer.PutByte((byte)Code);
            return 2;
        }

        /// <summary>
        /// Reverses ConvertFromUCS. It returns false and leaves Char at the illegal marker for any
        /// field value or field combination that ConvertFromUCS never produces.
        /// </summary>
        private static bool Decode(int Code, out uint Char)
        {
            Char = SBChSConvBase.__Global.UCSCharIllegal;
            // Splits the code into initial, vowel and final fields. Example: 0x8861 gives I=2,
            // M=3, F=1.
            int I = (Code >> 10) & 0x1F, M = (Code >> 5) & 0x1F, F = Code & 0x1F;
            // V is -1 when M is not a vowel code; this includes the fill code 2, which the check
            // below lets through on its own.
            int V = Array.IndexOf(JohabMedials, M);
            // Inverse of the final mapping: 1 gives 0, 2..17 give 1..16, 19..29 give 17..27, and
            // 0, 18, 30 and 31 give -1, which is rejected.
            int T = (F == 1) ? 0 : (F >= 2 && F <= 17 ? F - 1 : (F >= 19 && F <= 29 ? F - 2 : -1));
            // Requires bit 15, an initial code in 1..20, a known vowel or the fill code, and a
            // valid final code.
            if ((Code & 0x8000) == 0 || I < 1 || I > 20 || (M != 2 && V < 0) || T < 0)
            {
                return false;
            }
            // A real initial with a real vowel forms a syllable with any final, including none.
            // Example: 0x8861 maps back to 0xAC00.
            if (I > 1 && M != 2)
            {
                Char = (uint)(0xAC00 + ((I - 2) * 21 + V) * 28 + T);
            }
            else if (I > 1 && T == 0)
            {
                // A bare initial needs both the vowel field and the final field to be fill.
                Char = (uint)(0x1100 + I - 2);
            }
            else if (I == 1 && M != 2 && T == 0)
            {
                // A bare vowel needs the initial and final fields to be fill.
                Char = (uint)(0x1161 + V);
            }
            else if (I == 1 && M == 2)
            {
                // With initial and vowel both fill, the final alone gives a trailing consonant; T
                // = 0 gives the vowel filler 0x1160.
                Char = (uint)(T == 0 ? 0x1160 : 0x11A7 + T);
            }
            else
            {
                // Rejects the remaining mixes, such as a real initial with a fill vowel and a real
                // final.
                return false;
            }
            // Char now holds a code point that ConvertFromUCS would encode back to the same code.
            return true;
        }

        /// <summary>
        /// Reads at most two bytes from the stream. It returns 2 on success, and on failure it
        /// pushes back whatever it read and returns 0.
        /// </summary>
        public override int ConvertToUCS(Stream Stream, out uint Char)
        {
            bool Exists = false;
            int B1 = Buffer.GetByte(Stream, ref Exists);
            if (Exists)
            {
                // The range 0x84..0xD3 covers every high byte ConvertFromUCS can write, from I = 1
                // (0x84) up to I = 20 with the largest vowel (0xD3).
                if (B1 >= 0x84 && B1 <= 0xD3)
                {
                    int B2 = Buffer.GetByte(Stream, ref Exists);
                    if (Exists && Decode((B1 << 8) | B2, out Char))
                    {
                        return 2;
                    }
                    // If the second byte was missing, only the first byte is pushed back.
                    Buffer.ReturnBytes(Exists ? 2 : 1);
                }
                else
                {
                    Buffer.ReturnByte();
                }
            }
            // Also reached when the first read gets no byte; nothing is pushed back in that case.
            Char = SBChSConvBase.__Global.UCSCharIllegal;
            return 0;
        }

        /// <summary>
        /// Buffer form. The parameter Buffer hides the inherited Buffer member, and the method
        /// always needs two bytes in the array.
        /// </summary>
        public override int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
        {
            // Fewer than two bytes fail at once, whether or not IsLastChunk is set; the lead-byte
            // range is the same as in ConvertToUCS.
            if (Count >= 2 && Buffer[Offset] >= 0x84 && Buffer[Offset] <= 0xD3 && Decode((Buffer[Offset] << 8) | Buffer[Offset + 1], out Char))
            {
                return 2;
            }
            Char = SBChSConvBase.__Global.UCSCharIllegal;
            return 0;
        }

        public override TPlCharset.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }

        public TPlJohabHangul()
        {
        }

        public TPlJohabHangul(int Shift)
            : base(Shift)
        {
        }

        public TPlJohabHangul(bool NoInit)
            : base(NoInit)
        {
        }

        /// <summary>
        /// Singleton descriptor and factory for TPlJohabHangul. The outer class never passes it to
        /// RegisterCharset.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TPlCharset.MetaClass
        {
            internal static readonly MetaClass fInstance;

            public MetaClass()
            {
            }

            public static MetaClass Instance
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
                    return typeof (TPlJohabHangul);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public override object @new()
            {
                return new TPlJohabHangul();
            }

            public override object @new(int Shift)
            {
                return new TPlJohabHangul(Shift);
            }

            public override object @new(bool NoInit)
            {
                return new TPlJohabHangul(NoInit);
            }
        }
    }
}
