/*
 * Keeps the process-wide list of charset metaclasses and the operations on it. Charset classes
 * such as those here add themselves from their static constructors. UnregisterCharset and
 * FinalizeCharsets create an instance to call FinalizeCharset before dropping the entry.
 * RegisterCharsetLibrary hands each entry, with its descriptive strings and the CreateCharset
 * factory, to a caller-supplied callback. The class also holds shared constants, empty default
 * values and a shared critical section.
 */
using System;

namespace SBChSConvBase
{
	public class __Global
	{
		public static void  RegisterCharset(TPlCharset.MetaClass CharsetClass)
		{
			if (CharsetsList == null)
			{
				Initialize();
			}
			// A metaclass registered twice is found by IndexOf and ignored, so the list holds each
			// at most once, in first-registration order.
			if (CharsetsList.IndexOf(CharsetClass) >= 0)
			{
				return ;
			}
			CharsetsList.Add(CharsetClass);
		}
		
		public static void  UnregisterCharset(TPlCharset.MetaClass CharsetClass)
		{
			int i;
			TPlCharset c;
			if (CharsetsList == null)
			{
				return ;
			}
			// A metaclass that was never registered gives -1, and nothing happens.
			i = CharsetsList.IndexOf(CharsetClass);
			if (i >= 0)
			{
				// A full instance (NoInit false) is created so that FinalizeCharset runs before
				// the entry leaves the list.
				c = (TPlCharset) (CharsetsList[i] as TPlCharset.MetaClass).@new(false);
				c.FinalizeCharset();
				CharsetsList.RemoveAt(i);
			}
		}
		
		public static void  RegisterCharsetLibrary(TCharsetLibraryRegProc RegistrationProc)
		{
			int ii;
			TPlCharset t;

			int loopTo;
			loopTo = CharsetsList.Count - 1;
			for (ii = 0; ii <= loopTo; ii++)
			{
				// Each instance is created with NoInit true and is used only to read category,
				// description and aliases for the callback. An empty list gives loopTo = -1 and no
				// calls.
				t = (TPlCharset) (CharsetsList[ii] as TPlCharset.MetaClass).@new(true);
				RegistrationProc(t.GetCategory(),
                                 t.GetDescription(),
                                 t.GetAliases(),
                                 CharsetsList[ii] as TPlCharset.MetaClass,
                                 new TCharsetCreateProc(CreateCharset));
			}
		}
		
		public static void  AbstractError(string ClassName, string Method)
		{
			// Always throws; for example, ClassName "TPlFoo" and Method "Bar" give: Abstract
			// Error: not implemented method "TPlFoo.Bar".
			throw new System.Exception(string.Format(rsAbstractNotImplemented, new object[] {ClassName, Method}));
		}
		
		public static void  Initialize()
		{
		}
		
		internal static IPlCharset CreateCharset(TPlCharset.MetaClass Handle)
		{
			IPlCharset result;
			if (Handle != null)
            {
				// The as cast yields null when @new returns something that is not a TPlCharset.
				// Callers therefore get null both in that case and for a null Handle.
				result = Handle.@new() as TPlCharset;
            }
			else
            {
				result = null;
            }
			return result;
		}
		
		internal static void  FinalizeCharsets()
		{
			int ii;
			TPlCharset c;

            int loopTo;
            loopTo = CharsetsList.Count - 1;
			// Walks from the last index down, so each RemoveAt only shifts entries already
			// handled.
			for (ii = loopTo; ii >= 0; ii += -1)
			{
                c = (TPlCharset)(CharsetsList[ii] as TPlCharset.MetaClass).@new(false);
				c.FinalizeCharset();
				CharsetsList.RemoveAt(ii);
			}
			if (ConversionTablesHashTable != null)
			{
                // A ref argument must match the parameter type exactly, so the Hashtable passes
                // through an object local, and whatever FreeAndNil leaves there is written back.
                object a = ConversionTablesHashTable;
				SBUtils.__Global.FreeAndNil(ref a);
				ConversionTablesHashTable = (System.Collections.Hashtable) a;
			}
		}
		
		public __Global()
		{
		}
		
		public static readonly byte[] cNilHiBytes = new byte[0];
		
		/// <summary>
		/// Holds one bit for each of the 256 byte values, all false.
		/// </summary>
		public static readonly System.Collections.BitArray cNilPrefixes = new System.Collections.BitArray(256, false);

        public static readonly TPlConversionTable cNilConvTable = new TPlConversionTable(0, 0, null, 0u, null);
		
		public static TCriticalSection BackGeneratorLock = new TCriticalSection();
		
		/// <summary>
		/// 0x110000, the number of Unicode code points from U+0000 to U+10FFFF.
		/// </summary>
		public const int UCS_Count = 1114112;
		
		/// <summary>
		/// 0xFEFF, the byte order mark. UCSCharByteOrderLE16 has the same value, and
		/// UCSCharByteOrderBE16 is its byte-swapped form 0xFFFE.
		/// </summary>
		public const int UCSCharByteOrderLE32 = 65279;
		
		/// <summary>
		/// 0xFFFE0000, the byte order mark in byte-swapped 32-bit form.
		/// </summary>
		public const uint UCSCharByteOrderBE32 = 4294836224u;
		
		public const int UCSCharByteOrderLE16 = 65279;
		
		public const int UCSCharByteOrderBE16 = 65534;
		
		public const int UCSCharIgnore = 65535;
		
		/// <summary>
		/// 0xFFFD, the Unicode replacement character.
		/// </summary>
		public const int UCSCharIllegal = 65533;
		
		public const int SB_MAX_CHARACTER_LENGTH = 16;
		
		public const string rsWriteError = "Stream write error";
		
		public const string rsReadError = "Stream read error";
		
		public const string cBaseResNameSpace = "MivaZo.SecureBlackbox.Unicode";
		
		internal static System.Collections.ArrayList CharsetsList = new System.Collections.ArrayList();
		
		internal static System.Collections.Hashtable ConversionTablesHashTable;
		
		internal const string rsAbstractNotImplemented = "Abstract Error: not implemented method \"{0}.{1}\"";
		
		internal const int cToMultiByteSize = 2;
		
		internal const int cToMultiByte_Page_Offset = 0;
		
		internal const int cToMultiByte_Char_Offset = 1;
		
		internal const int CFUBufferSize = 32;

        internal static readonly SBConstants.TByteArrayConst ASCIIAdditionalFromUCS = (SBConstants.TByteArrayConst)("\u00A0\0 ¡\0!¢\0c¤\0$¥\0Y¦\0|©\0Cª\0a«\0<\u00AD\0-®\0R²\02³\03·\0.¸\0,¹\01º\0o»\0>" +
"À\0AÁ\0AÂ\0AÃ\0AÄ\0AÅ\0AÆ\0AÇ\0CÈ\0EÉ\0EÊ\0EË\0EÌ\0IÍ\0IÎ\0IÏ\0IÐ\0DÑ\0NÒ\0OÓ\0OÔ\0OÕ\0OÖ\0OØ\0O" +
"Ù\0UÚ\0UÛ\0UÜ\0UÝ\0Yà\0aá\0aâ\0aã\0aä\0aå\0aæ\0aç\0cè\0eé\0eê\0eë\0eì\0ií\0iî\0iï\0iñ\0n" +
"ò\0oó\0oô\0oõ\0oö\0oø\0où\0uú\0uû\0uü\0uý\0yÿ\0y" +
"\0\u0001A\u0001\u0001a\u0002\u0001A\u0003\u0001a\u0004\u0001A\u0005\u0001a\u0006\u0001C\u0007\u0001c\u0008\u0001C\t\u0001c\n\u0001C\u000B\u0001c\u000C\u0001C\r\u0001c\u000E\u0001D\u000F\u0001d" +
"\u0010\u0001D\u0011\u0001d\u0012\u0001E\u0013\u0001e\u0014\u0001E\u0015\u0001e\u0016\u0001E\u0017\u0001e\u0018\u0001E\u0019\u0001e\u001A\u0001E\u001B\u0001e\u001C\u0001G\u001D\u0001g\u001E\u0001G\u001F\u0001g" +
" \u0001G!\u0001g\"\u0001G#\u0001g$\u0001H%\u0001h&\u0001H'\u0001h(\u0001I)\u0001i*\u0001I+\u0001i,\u0001I-\u0001i.\u0001I/\u0001i0\u0001I1\u0001i4\u0001J5\u0001j6\u0001K7\u0001k9\u0001L:\u0001l;\u0001L<\u0001l=\u0001L>\u0001l" +
"A\u0001LB\u0001lC\u0001ND\u0001nE\u0001NF\u0001nG\u0001NH\u0001nL\u0001OM\u0001oN\u0001OO\u0001oP\u0001OQ\u0001oR\u0001OS\u0001oT\u0001RU\u0001rV\u0001RW\u0001rX\u0001RY\u0001rZ\u0001S[\u0001s\\\u0001S]\u0001s^\u0001S_\u0001s`\u0001Sa\u0001s" +
"b\u0001Tc\u0001td\u0001Te\u0001tf\u0001Tg\u0001th\u0001Ui\u0001uj\u0001Uk\u0001ul\u0001Um\u0001un\u0001Uo\u0001up\u0001Uq\u0001ur\u0001Us\u0001ut\u0001Wu\u0001wv\u0001Yw\u0001yx\u0001Yy\u0001Zz\u0001z{\u0001Z|\u0001z}\u0001Z~\u0001z" +
"\u0080\u0001b\u0089\u0001D\u0091\u0001F\u0092\u0001f\u0097\u0001I\u009A\u0001l\u009F\u0001O\u00A0\u0001O¡\u0001o«\u0001t®\u0001T¯\u0001U°\u0001u¶\u0001z" +
"Í\u0001AÎ\u0001aÏ\u0001IÐ\u0001iÑ\u0001OÒ\u0001oÓ\u0001UÔ\u0001uÕ\u0001UÖ\u0001u×\u0001UØ\u0001uÙ\u0001UÚ\u0001uÛ\u0001UÜ\u0001uÞ\u0001Aß\u0001a" +
"ä\u0001Gå\u0001gæ\u0001Gç\u0001gè\u0001Ké\u0001kê\u0001Oë\u0001oì\u0001Oí\u0001oð\u0001ja\u0002g" +
"¹\u0002'º\u0002\"¼\u0002'Ä\u0002^Æ\u0002^È\u0002'Ë\u0002`Í\u0002_Ü\u0002~\0\u0003`\u0002\u0003^\u0003\u0003~\u000E\u0003\"1\u0003_2\u0003_" +
"\0  \u0001  \u0002  \u0003  \u0004  \u0005  \u0006  \u0010 -\u0011 -\u0013 -\u0014 -\u0018 '\u0019 '\u001A ,\u001C \"\u001D \"\u001E \"\" .& .2 '5 `9 <: >\"!T" +
"\u0001ÿ!\u0002ÿ\"\u0003ÿ#\u0004ÿ$\u0005ÿ%\u0006ÿ&\u0007ÿ'\u0008ÿ(\tÿ)\nÿ*\u000Bÿ+\u000Cÿ,\rÿ-\u000Eÿ.\u000Fÿ/" +
"\u0010ÿ0\u0011ÿ1\u0012ÿ2\u0013ÿ3\u0014ÿ4\u0015ÿ5\u0016ÿ6\u0017ÿ7\u0018ÿ8\u0019ÿ9\u001Aÿ:\u001Bÿ;\u001Cÿ<\u001Dÿ=\u001Eÿ>" +
" ÿ@!ÿA\"ÿB#ÿC$ÿD%ÿE&ÿF'ÿG(ÿH)ÿI*ÿJ+ÿK,ÿL-ÿM.ÿN/ÿO0ÿP1ÿQ2ÿR3ÿS4ÿT5ÿU6ÿV7ÿW8ÿX9ÿY:ÿZ" +
";ÿ[<ÿ\\=ÿ]>ÿ^?ÿ_@ÿ`AÿaBÿbCÿcDÿdEÿeFÿfGÿgHÿhIÿiJÿjKÿkLÿlMÿmNÿnOÿoPÿpQÿqRÿrSÿsTÿtUÿuVÿvWÿwXÿxYÿyZÿz[ÿ{\\ÿ|]ÿ}^ÿ~");
	}
	
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
}
