/*
 * Holds shared message text and two helpers that move integer values between raw bytes and simple
 * ASN.1 tags. For INTEGER tags (tag id 2), they handle the leading sign byte: reading strips one
 * leading zero byte, and writing adds one when the top bit of the first byte is set. This lets
 * unsigned big-endian values round-trip without being treated as negative.
 */
namespace SBAlgorithmIdentifier
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class __Global
    {
        internal const string SInvalidAlgorithmIdentifer = "Invalid algorithm identifier";
        internal const string SUnknownAlgorithmIdentifier = "Unknown algorithm identifier";
        internal const string SInvalidAlgorithmParameters = "Invalid algorithm identifier parameters";
        internal const string SUnsupportedAlgorithmParameters = "Unsupported algorithm parameters";
        internal const string SInvalidParameter = "Invalid parameter";
        /// <summary>
        /// Empty content returns an empty array. For example, INTEGER content 00 80 returns the
        /// single byte 80, and content of a single 00 returns an empty array. For other tags or
        /// contents, the Content array itself is returned rather than a copy.
        /// </summary>
        internal static byte[] ReadASN1TagData(SBASN1Tree.TElASN1SimpleTag Tag)
        {
            byte[] result = default;
            if ((Tag.Content == null ? 0 : Tag.Content.Length) == 0)
            {
                result = (byte[])SBUtils.__Global.EmptyArray();
                return result;
            }
            if (Tag.TagId == 2 && (long)Tag.Content[0] == 0L)
            {
                SBUtils.__Global.SetLength(ref result, (Tag.Content == null
                    ? 0
                    : Tag.Content.Length) - 1);
                if ((result == null ? 0 : result.Length) > 0)
                    SBUtils.__Global.SBMove(Tag.Content, 1, result, 0, result == null
                        ? 0
                        : result.Length);
            }
            else
            {
                result = Tag.Content;
            }
            return result;
        }

        /// <summary>
        /// For example, the value 80 01 on an INTEGER tag becomes content 00 80 01, while 7F 01 is
        /// stored unchanged. A null or empty value sets empty content.
        /// </summary>
        internal static void WriteASN1TagData(SBASN1Tree.TElASN1SimpleTag Tag,
            byte[] Value)
        {
            byte[] Temp = null;
            if ((Value == null ? 0 : Value.Length) == 0)
            {
                Tag.Content = (byte[])SBUtils.__Global.EmptyArray();
                return;
            }
            if (Tag.TagId == 2 && (long)Value[0] >= 128L)
            {
                SBUtils.__Global.SetLength(ref Temp, (Value == null ? 0 : Value.Length) + 1);
                Temp[0] = 0;
                SBUtils.__Global.SBMove(Value, 0, Temp, 1, Value == null
                    ? 0
                    : Value.Length);
                Tag.Content = Temp;
                SBUtils.__Global.ReleaseArray(ref Temp);
            }
            else
                Tag.Content = Value;
        }
    }

    /// <summary>
    /// Empty subclass that exposes the inherited members under the name Unit.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,
        CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class Unit : __Global
    {
    }
}
