using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SBUtils;

namespace SBDCEnc
{
	/// <summary>
	/// Writes a node tree to a stream and reads it back; TElDCNode.SaveToStream and LoadFromStream
	/// hand their work to one of these.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElDCEncoding : TSBDisposableBase
	{
		/// <summary>
		/// Writes Node (its name, value, params and whole subtree) to Stream.
		/// </summary>
		public abstract void Encode(TElDCNode Node, Stream Stream);

		/// <summary>
		/// Reads a tree written by Encode into Node, replacing its contents; Count is the number of
		/// bytes to read, 0 for the rest of the stream.
		/// </summary>
		public abstract void Decode(TElDCNode Node, Stream Stream, int Count);
	}

	/// <summary>
	/// The default encoding: each node as its name, value, param count and params, child count,
	/// then the children, every string as a 4-byte little-endian length and UTF-8 bytes, after a
	/// 4-byte signature.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElDCBinaryEncoding : TElDCEncoding
	{
		private const int Signature = 0x31434445; // "EDC1" read little-endian

		public override void Encode(TElDCNode Node, Stream Stream)
		{
			MemoryStream Buf = new MemoryStream();
			BinaryWriter W = new BinaryWriter(Buf, Encoding.UTF8);
			W.Write(Signature);
			WriteNode(W, Node);
			W.Flush();
			SBStreams.__Global.StreamWrite(Stream, Buf.ToArray());
		}

		public override void Decode(TElDCNode Node, Stream Stream, int Count)
		{
			byte[] Data;
			if (Count > 0)
			{
				Data = new byte[Count];
				if (SBStreams.__Global.StreamRead(Stream, ref Data, 0, Count) != Count)
					throw new EElDCEncodingError("Unexpected end of data");
			}
			else
			{
				MemoryStream Rest = new MemoryStream();
				Stream.CopyTo(Rest);
				Data = Rest.ToArray();
			}
			try
			{
				BinaryReader R = new BinaryReader(new MemoryStream(Data), Encoding.UTF8);
				if (R.ReadInt32() != Signature)
					throw new EElDCEncodingError("Invalid encoded data");
				Node.Clear();
				Node.Params.Clear();
				ReadNode(R, Node);
			}
			catch (EndOfStreamException)
			{
				throw new EElDCEncodingError("Unexpected end of data");
			}
		}

		private static void WriteStr(BinaryWriter W, string S)
		{
			byte[] B = Encoding.UTF8.GetBytes(S ?? "");
			W.Write(B.Length);
			W.Write(B);
		}

		private static string ReadStr(BinaryReader R)
		{
			int L = R.ReadInt32();
			if (L < 0 || L > R.BaseStream.Length - R.BaseStream.Position)
				throw new EElDCEncodingError("Invalid encoded data");
			return Encoding.UTF8.GetString(R.ReadBytes(L));
		}

		private static void WriteNode(BinaryWriter W, TElDCNode Node)
		{
			WriteStr(W, Node.Name);
			WriteStr(W, Node.Value);
			W.Write(Node.Params.Count);
			for (int i = 0; i < Node.Params.Count; i++)
				WriteStr(W, Node.Params[i]);
			W.Write(Node.NodeCount);
			for (int i = 0; i < Node.NodeCount; i++)
				WriteNode(W, Node[i]);
		}

		private static void ReadNode(BinaryReader R, TElDCNode Node)
		{
			Node.Name = ReadStr(R);
			Node.Value = ReadStr(R);
			int N = R.ReadInt32();
			for (int i = 0; i < N; i++)
				Node.Params.Add(ReadStr(R));
			N = R.ReadInt32();
			for (int i = 0; i < N; i++)
				ReadNode(R, Node[Node.AddNode()]);
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		private static TElDCEncoding FDefaultDCEncoding;

		/// <summary>
		/// The encoding nodes use when none is given, made on first use.
		/// </summary>
		public static TElDCEncoding GetDefaultDCEncoding()
		{
			if (FDefaultDCEncoding == null)
				FDefaultDCEncoding = new TElDCBinaryEncoding();
			return FDefaultDCEncoding;
		}

		public static string BooleanToStr(bool Value)
		{
			return Value ? "true" : "false";
		}

		/// <summary>
		/// "true" (any case) or "1" read as true, anything else as false.
		/// </summary>
		public static bool StrToBoolean(string Value)
		{
			string S = (Value ?? "").Trim();
			return SBStrUtils.__Global.StringEquals(S, "true", true) || S == "1";
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
