using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// A list of byte arrays; lookups compare contents, not references.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElByteArrayList
	{
		private readonly List<byte[]> FList = new List<byte[]>();

		public TElByteArrayList()
		{
		}

		public int Add(byte[] Value)
		{
			FList.Add(Value);
			return FList.Count - 1;
		}

		public void Delete(int Index)
		{
			FList.RemoveAt(Index);
		}

		public void Clear()
		{
			FList.Clear();
		}

		/// <summary>
		/// Index of the first item with the same bytes as Value, or -1.
		/// </summary>
		public int IndexOf(byte[] Value)
		{
			for (int i = 0; i < FList.Count; i++)
				if (__Global.CompareContent(FList[i], Value))
					return i;
			return -1;
		}

		public int Count
		{
			get { return FList.Count; }
		}

		public byte[] this[int Index]
		{
			get { return FList[Index]; }
			set { FList[Index] = value; }
		}
	}
}
