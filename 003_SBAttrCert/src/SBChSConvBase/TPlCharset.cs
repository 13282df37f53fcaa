using System;
using System.IO;

namespace SBChSConvBase
{
	public delegate IPlCharset TCharsetCreateProc(TPlCharset.MetaClass Handle);

	public delegate void TCharsetLibraryRegProc(string Category, string Description, string Aliases, TPlCharset.MetaClass Handle, TCharsetCreateProc CreateProc);

	/// <summary>
	/// Lock object kept by the unit (BackGeneratorLock).
	/// </summary>
	public class TCriticalSection
	{
	}

	/// <summary>
	/// Byte buffer a charset reads its input from and writes its output to; several charsets of a
	/// mixed set share one.
	/// </summary>
	public interface IPlConvBuffer
	{
		void Clear(bool LeaveUnprocessedData);
		void Restart();
		bool CheckString(Stream Stream, byte[] Str, int Shift = 0);
		byte GetByte(Stream Stream, ref bool Exists);
		uint GetLong(Stream Stream, ref bool Exists);
		void ReturnByte();
		void ReturnByte(byte Value);
		void ReturnBytes(int Count);
		void Flush(Stream Stream);
		void Put(byte[] Data, int Offset, int Count);
		void PutByte(byte Value);
		void PutWordLE(ushort Value);
		byte RevokeByte();
	}

	public interface IPlCharset
	{
		void SetBuffer(IPlConvBuffer Buffer);
		bool CanConvert(uint Char);
		int ConvertFromUCS(uint Char);
		int ConvertToUCS(Stream Stream, out uint Char);
		int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char);
		string GetCategory();
		string GetDescription();
		TPlCharset.MetaClass GetMetaClass();
	}

	/// <summary>
	/// Base of every charset. A charset turns one code point into bytes put into Buffer
	/// (ConvertFromUCS, -1 when it cannot) and reads one code point from Buffer/Stream
	/// (ConvertToUCS, the bytes used or 0 when nothing could be read). Shift is added to every
	/// byte the charset writes and taken off every byte it reads.
	/// </summary>
	public class TPlCharset : IPlCharset
	{
		protected internal IPlConvBuffer FBuffer;
		protected internal int FShift;

		public TPlCharset() : this(0)
		{
		}

		public TPlCharset(int Shift)
		{
			FShift = Shift;
			FBuffer = new SBChSConv.TPlConvBuffer();
			InitializeCharset();
		}

		public TPlCharset(bool NoInit)
		{
			FBuffer = new SBChSConv.TPlConvBuffer();
			if (!NoInit)
			{
				InitializeCharset();
			}
		}

		public IPlConvBuffer Buffer
		{
			get
			{
				return FBuffer;
			}
		}

		public int Shift
		{
			get
			{
				return FShift;
			}
		}

		/// <summary>
		/// Loads what the charset needs (tables, sub-charsets); not run for NoInit instances,
		/// which only tell their names.
		/// </summary>
		protected internal virtual void InitializeCharset()
		{
		}

		public virtual void FinalizeCharset()
		{
		}

		public virtual void SetBuffer(IPlConvBuffer Buffer)
		{
			FBuffer = Buffer;
		}

		protected internal virtual void Reset()
		{
		}

		protected internal virtual string GetAliases()
		{
			return "";
		}

		public virtual string GetCategory()
		{
			return "";
		}

		public virtual string GetDescription()
		{
			return "";
		}

		public virtual TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public virtual bool CanConvert(uint Char)
		{
			return Char < __Global.UCS_Count;
		}

		public virtual int ConvertFromUCS(uint Char)
		{
			__Global.AbstractError(GetType().Name, "ConvertFromUCS");
			return -1;
		}

		public virtual int ConvertToUCS(Stream Stream, out uint Char)
		{
			__Global.AbstractError(GetType().Name, "ConvertToUCS");
			Char = __Global.UCSCharIllegal;
			return 0;
		}

		/// <summary>
		/// Reads one code point from Count bytes at Offset; the bytes are not kept, the result
		/// tells how many were used (0 when they do not make a whole character).
		/// </summary>
		public virtual int ConvertBufferToUCS(byte[] Buffer, int Offset, int Count, bool IsLastChunk, out uint Char)
		{
			IPlConvBuffer Saved = FBuffer;
			SetBuffer(new SBChSConv.TPlConvBuffer());
			try
			{
				return ConvertToUCS(new MemoryStream(Buffer, Offset, Count, false), out Char);
			}
			finally
			{
				SetBuffer(Saved);
			}
		}

		protected internal virtual uint WriteFileHeader()
		{
			return 0;
		}

		protected internal virtual uint WriteLineBegin()
		{
			return 0;
		}

		protected internal virtual uint WriteLineEnd()
		{
			return 0;
		}

		protected internal virtual uint WriteString(byte[] Str)
		{
			int Len = (Str != null) ? Str.Length : 0;
			if (Len > 0)
			{
				FBuffer.Put(Str, 0, Len);
			}
			return (uint)Len;
		}

		/// <summary>
		/// Class reference of a charset: creates instances and tells the type.
		/// </summary>
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public virtual Type ActualType
			{
				get
				{
					return typeof(TPlCharset);
				}
			}

			public virtual object @new()
			{
				return new TPlCharset();
			}

			public virtual object @new(int Shift)
			{
				return new TPlCharset(Shift);
			}

			public virtual object @new(bool NoInit)
			{
				return new TPlCharset(NoInit);
			}
		}
	}
}
