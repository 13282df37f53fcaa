/*
 * Builds the byte image of a native structure in a MemoryStream. A subclass overrides DoSerialize
 * to call the Write methods field by field, and DoDeserialize to call the matching Read methods in
 * the same order. Scalars are stored little-endian, and when Alignment is not 1 each one takes at
 * least MaxFieldLength bytes; pointer and long fields take 4 or 8 bytes as PointerSize and
 * LongIntSize say. Serialize and Deserialize empty the stream before running those hooks.
 * GetPointer pins a serialized copy for native code, and the parameterless Deserialize reads that
 * pinned copy back.
 */
using System;


using System.IO;

using System.Runtime.InteropServices;

using SBUtils;

namespace SBDynStruct
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDynStruct : TSBDisposableBase
	{
		
		/// <summary>
		/// Working buffer shared by every Write and Read call; its position is the offset of the
		/// current field.
		/// </summary>
		protected internal MemoryStream FMemStrm;
		
		protected internal int FMaxFieldLength;
		
		protected internal int FAlignment;
		
		protected internal int FPointerSize;
		
		protected internal int FLongIntSize;
		
		/// <summary>
		/// Cached serialized length, -1 until GetSize computes it.
		/// </summary>
		protected internal int FSize;
		
		/// <summary>
		/// FPtr, FBuf and FHandle go together: FBuf is the pinned array, FHandle its pin and FPtr
		/// its address, non-zero while the pin is held.
		/// </summary>
		protected internal IntPtr FPtr;
		
		protected internal byte[] FBuf;
		
		protected internal GCHandle FHandle;

		
		protected internal void  FreeNativeObjects()
		{
			if (!FPtr.Equals(IntPtr.Zero))
			{
				FHandle.Free();
				FPtr = IntPtr.Zero;
			}
		}
		
		
		/// <summary>
		/// With Alignment 1 a field takes exactly its own size; otherwise it is widened to
		/// MaxFieldLength when that is larger, so with MaxFieldLength 8 a 2-byte short occupies 8
		/// bytes, zero-padded after the value.
		/// </summary>
		protected internal int GetReadLen(int Len)
		{
			int Result;
			if (FAlignment == 1)
			{
				Result = Len;
			}
			else
			{
				Result = (int) SBUtils.__Global.Max(FMaxFieldLength, Len);
			}
			return Result;
		}
		
		
		protected internal void  WriteBuf(byte[] Buf)
		{
			FMemStrm.Write(Buf, 0, (Buf != null)?((Buf).Length):(0));
		}
		
		
		protected internal byte[] ReadBuf(int Len)
		{
			byte[] Result = null;
			SBUtils.__Global.SetLength(ref Result, Len);
			FMemStrm.Read(Result, 0, Len);
			return Result;
		}
		
		
		protected internal void  ReadBuf(ref byte[] Arr, int Len)
		{
			FMemStrm.Read(Arr, 0, Len);
		}
		
		
		protected internal void  WriteByte(byte Value)
		{
			byte[] Buf = null;
			SBUtils.__Global.SetLength(ref Buf, GetReadLen(1));
			Buf[0] = Value;
			WriteBuf(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal byte ReadByte()
		{
			byte[] Buf = ReadBuf(GetReadLen(1));
			byte Result = Buf[0];
			SBUtils.__Global.ReleaseArray(ref Buf);
			return Result;
		}
		
		
		protected internal void  WriteShort(short Value)
		{
			byte[] Buf = SBUtils.__Global.ZeroArray(GetReadLen(2));
			// Low byte first: 0x1234 is written as 34 12, followed by any padding zeros.
			Buf[1] = (byte) (Value >> 8 & 255);
			Buf[0] = (byte) (Value & 255);
			WriteBuf(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal void  WriteInt(int Value)
		{
			byte[] Buf = SBUtils.__Global.ZeroArray(GetReadLen(4));
			Buf[3] = (byte) (Value >> 24 & 255);
			Buf[2] = (byte) (Value >> 16 & 255);
			Buf[1] = (byte) (Value >> 8 & 255);
			Buf[0] = (byte) (Value & 255);
			WriteBuf(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal void  WriteLongInt(long Value)
		{
			// Any other LongIntSize writes nothing, and ReadLongInt then reads nothing and returns
			// 0, so the two stay in step.
			if (FLongIntSize == 8)
			{
				WriteInt64(Value);
			}
			else if (FLongIntSize == 4)
			{
				WriteInt((int) Value);
			}
		}
		
		
		protected internal long ReadLongInt()
		{
			long Result = 0;
			if (FLongIntSize == 4)
			{
				Result = ReadInt();
			}
			else if (FLongIntSize == 8)
			{
				Result = ReadInt64();
			}
			return Result;
		}
		
		
		protected internal void  WriteInt64(long Value)
		{
			byte[] Buf = SBUtils.__Global.ZeroArray(GetReadLen(8));
			Buf[7] = (byte) (Value >> 56 & 255);
			Buf[6] = (byte) (Value >> 48 & 255);
			Buf[5] = (byte) (Value >> 40 & 255);
			Buf[4] = (byte) (Value >> 32 & 255);
			Buf[3] = (byte) (Value >> 24 & 255);
			Buf[2] = (byte) (Value >> 16 & 255);
			Buf[1] = (byte) (Value >> 8 & 255);
			Buf[0] = (byte) (Value & 255);
			WriteBuf(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal void  WriteArray(byte[] Value)
		{
			byte[] Arr;
			// Arrays up to MaxFieldLength are padded to that length; longer ones get length %
			// Alignment extra zero bytes, so 10 bytes with Alignment 4 take 12, with the value
			// copied to the front of the zeroed buffer.
			if (((Value != null)?((Value).Length):(0)) <= FMaxFieldLength)
			{
				Arr = SBUtils.__Global.ZeroArray(FMaxFieldLength);
			}
			else
			{
				Arr = SBUtils.__Global.ZeroArray(((Value != null)?((Value).Length):(0)) + ((Value != null)?((Value).Length):(0)) % FAlignment);
			}
			SBUtils.__Global.SBMove(Value, 0, Arr, 0, (Value != null)?((Value).Length):(0));
			WriteBuf(Arr);
			SBUtils.__Global.ReleaseArray(ref Arr);
		}
		
		
		protected internal byte[] ReadArray(int Len)
		{
			byte[] T;
			// When Alignment isn't 1 this reads the padded size WriteArray would use, then keeps
			// only the first Len bytes.
			if (FAlignment == 1)
			{
				T = ReadBuf(Len);
			}
			else if (Len <= FMaxFieldLength)
			{
				T = ReadBuf(FMaxFieldLength);
			}
			else
			{
				T = ReadBuf(Len + Len % FAlignment);
			}
			byte[] Result = SBStrUtils.__Global.SBCopy(T, 0, Len);
			SBUtils.__Global.ReleaseArray(ref T);
			return Result;
		}
		
		
		protected internal void  WritePtr(IntPtr Value)
		{
			if (FPointerSize == 4)
			{
				WriteInt(Value.ToInt32());
			}
			else if (FPointerSize == 8)
			{
				WriteInt64(Value.ToInt64());
			}
		}
		
		
		protected internal IntPtr ReadPtr()
		{
			// Reads 4 or 8 bytes as PointerSize says; with any other size it reads nothing and
			// returns IntPtr.Zero.
			long Tmp = 0;
			if (FPointerSize == 4)
			{
				Tmp = ReadInt();
			}
			else if (FPointerSize == 8)
			{
				Tmp = ReadInt64();
			}
			IntPtr Result = IntPtr.Zero;
			if (FPointerSize == 4)
			{
				Result = new IntPtr((int) Tmp);
			}
			else if (FPointerSize == 8)
			{
				Result = new IntPtr(Tmp);
			}
			return Result;
		}
		
		
		protected internal void  WriteStruct(TElDynStruct Value)
		{
			// The nested struct takes this struct's layout settings before it is serialized, and
			// its bytes go through WriteArray, so they are padded like any array.
			Value.Alignment = Alignment;
			Value.PointerSize = PointerSize;
			Value.LongIntSize = LongIntSize;
			byte[] Buf = Value.Serialize();
			WriteArray(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal void  ReadStruct(TElDynStruct Value)
		{
			Value.Alignment = Alignment;
			Value.PointerSize = PointerSize;
			Value.LongIntSize = LongIntSize;
			// Value.Size serializes Value once to learn how many bytes to read; that length is
			// cached, so a later change to Value's layout doesn't alter it.
			byte[] Buf = ReadArray(Value.Size);
			Value.Deserialize(Buf);
			SBUtils.__Global.ReleaseArray(ref Buf);
		}
		
		
		protected internal int GetSize()
		{
			// A full Serialize runs only on the first request; later calls return the cached
			// length.
			if (FSize < 0)
			{
				byte[] Buf = Serialize();
				FSize = (Buf != null)?((Buf).Length):(0);
				SBUtils.__Global.ReleaseArray(ref Buf);
			}
			int Result = FSize;
			return Result;
		}
		
		
		
		protected internal virtual void  DoSerialize()
		{
		}
		
		protected internal virtual void  DoDeserialize()
		{
		}


		public TElDynStruct(int Alignment, int PointerSize, int LongIntSize)
		{
			FMemStrm = new MemoryStream();
			FAlignment = Alignment;
			FPointerSize = PointerSize;
			FLongIntSize = LongIntSize;
			FSize = - 1;
		}


		public override void Destroy()
		{
			// Frees the stream and then releases any pin still held from GetPointer.
			object Stream = FMemStrm;
			SBUtils.__Global.FreeAndNil(ref Stream);
			FMemStrm = (MemoryStream)Stream;
			FreeNativeObjects();
			base.Destroy();
		}
		
		public byte[] Serialize()
		{
			byte[] Result = SBUtils.__Global.EmptyArray();
			// Truncating first drops bytes left by earlier runs; the position is reset after
			// DoSerialize so ReadBuf copies the whole image, and again afterwards.
			FMemStrm.SetLength(0);
			DoSerialize();
			FMemStrm.Position = 0;
			Result = ReadBuf((int) FMemStrm.Length);
			FMemStrm.Position = 0;
			return Result;
		}
		
		public void  Deserialize(byte[] Buf)
		{
			FMemStrm.SetLength(0);
			WriteBuf(Buf);
			FMemStrm.Position = 0;
			DoDeserialize();
		}
		
		public void  Deserialize()
		{
			// Needs an earlier GetPointer, otherwise it throws; it reads FBuf, which native code
			// may have written through the returned pointer.
			if (!FPtr.Equals(IntPtr.Zero))
			{
				Deserialize(FBuf);
			}
			else
			{
				throw new System.Exception("No internal data to deserialize");
			}
		}
		
		public IntPtr GetPointer()
		{
			// A previous pin is released before a new buffer is pinned, so each call returns a
			// fresh address and an older pointer must no longer be used.
			if (!FPtr.Equals(IntPtr.Zero))
			{
				FreeNativeObjects();
			}
			FBuf = Serialize();
			FHandle = GCHandle.Alloc(FBuf, GCHandleType.Pinned);
			FPtr = SBUtils.__Global.UnsafeAddrOfPinnedArrayElement(FHandle);
			IntPtr Result = FPtr;
			return Result;
		}
		
		public int MaxFieldLength
		{
			get
			{
				return FMaxFieldLength;
			}
			
		}
		public int Alignment
		{
			get
			{
				return FAlignment;
			}
			
			set
			{
				FAlignment = value;
			}
			
		}
		public int PointerSize
		{
			get
			{
				return FPointerSize;
			}
			
			set
			{
				FPointerSize = value;
			}
			
		}
		public int LongIntSize
		{
			get
			{
				return FLongIntSize;
			}
			
			set
			{
				FLongIntSize = value;
			}
			
		}
		public int Size
		{
			get
			{
				int Result = GetSize();
				return Result;
			}
			
		}
		public byte[] Buffer
		{
			get
			{
				return FBuf;
			}
			
		}

	}

}
