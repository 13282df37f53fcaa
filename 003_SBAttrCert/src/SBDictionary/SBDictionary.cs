using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
#if !NETFRAMEWORK
#endif
using SBStrUtils;
using SBUtils;
using SBPEM;
using SBConstants;
using SBTypes;
using SBASN1Tree;
using SBASN1;



namespace SBDictionary
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDictionary : TSBDisposableBase 
	{
		
		private int[] FBuckets;
		private int FFreeList;
		private int FVersion;
		private int FCount;
		private int FFreeCount;
		TSBDictionaryDeleteValueEvent FOnDeleteValue;
		TElDictionaryEntry[] FEntries;

		private int GetPrime(int Minimum)
		{
			int Result = 0;
			int I = 0;
			int Sqr = 0;
			int J = 0;
			bool OK = false;

			for (I = 0;I <= 71;++I)
			{
				if (__Global.SmallPrimes[I] >= Minimum)
				{
					Result = __Global.SmallPrimes[I];
					return Result;
				}
			}
			I = Minimum | 1;
			while (I < System.Int32.MaxValue)
			{
				Sqr = (int)Math.Round(Math.Sqrt((double)(I)));
				OK = true;
				for (J = 3;J <= Sqr;++J)
				{
					if (I % J == 0)
					{
						OK = false;
						break;
					}
				}
				if (OK && (I - 1) % 101 == 0)
				{
					Result = I;
					return Result;
				}
				I += 2;
			}
			Result = Minimum;

			return Result;
		}


		private int ExpandPrime(int OldPrime)
		{
			int Result = 0;

			if (OldPrime >= 1073217535 && 2146435069 > OldPrime)
			{
				Result = 2146435069;
			}
			else
			{
				Result = GetPrime(OldPrime * 2);
			}
			return Result;
		}


		private void Initialize(int Capacity)
		{
			int I = 0;
			int Size = GetPrime(Capacity);
			SBUtils.__Global.SetLength(ref FBuckets, Size);
			int stop_ = Size - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					FBuckets[I] = -1;
					I++;
				}
				while (I != stop_);
			}
			SBUtils.__Global.SetLength(ref FEntries, Size);

			stop_ = Size - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					FEntries[I] = null;
					I++;
				}
				while (I != stop_);
			}
			FFreeList = -1;
		}


		private UInt32 GetHash(String Key)
		{
			UInt32 Result = 0;
			UInt32 Prime1 = 0;
			UInt32 Prime2 = 0;
			UInt32 Byte_ = 0;
			int I = 0;

			Prime1 = 2166136261U;
			Prime2 = 16777619;
			int stop_ = (Key == null ? 0 : Key.Length) - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					Byte_ = Key[I];
					Prime1 = (Prime1 ^ (Byte_ & 0xff)) * Prime2;
					Prime1 = (Prime1 ^ (Byte_ >> 8)) * Prime2;
					I++;
				}
				while (I != stop_);
			}
			Result = Prime1;

			return Result;
		}


		private UInt32 GetHash(byte[] Key)
		{
			UInt32 Result = 0;
			UInt32 Prime1 = 0;
			UInt32 Prime2 = 0;
			int I = 0;

			Prime1 = 2166136261;
			Prime2 = 16777619;
			int stop_ = (Key == null ? 0 : Key.Length) - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					Prime1 = (Prime1 ^ Key[I]) * Prime2;
					I++;
				}
				while (I != stop_);
			}
			Result = Prime1;

			return Result;
		}

		private void Resize(int NewSize)
		{
			int i = 0;
			int Old = (FBuckets == null ? 0 : FBuckets.Length);
			SBUtils.__Global.SetLength(ref FBuckets, NewSize);
			SBUtils.__Global.SetLength(ref FEntries, NewSize);
			int d = NewSize - 1;
			i = 0;
			if (i <= d)
			{
				d += 1;
				do
				{
					FBuckets[i] = -1;
					i++;
				}
				while (i != d);
			}
			d = NewSize - 1;
			i = Old;
			if (i <= d)
			{
				d += 1;
				do
				{
					FEntries[i] = null;
					i++;
				}
				while (i != d);
			}
			d = FCount - 1;
			i = 0;
			if (i <= d)
			{
				d += 1;
				do
				{
					if (FEntries[i] != null)
					{
						int x = (int)(FEntries[i].HashCode % (uint)NewSize);
						FEntries[i].Next = FBuckets[x];
						FBuckets[x] = i;
					}
					i++;
				}
				while (i != d);
			}
		}


		private int GetCount()
		{
			int Result = 0;

			Result = FCount - FFreeCount;

			return Result;
		}


		private int FindEntry(byte[] Key)
		{
			int Result = 0;
			UInt32 Hash = 0;
			int I = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) > 0)
			{
				Hash = GetHash(Key);
				I = FBuckets[Hash % (uint)(FBuckets == null ? 0 : FBuckets.Length)];
				while (I >= 0 && FEntries[I] != null)
				{
					if (FEntries[I].HashCode == Hash && SBUtils.__Global.CompareArrays(FEntries[I].ByteKey, Key) == 0)
					{
						Result = I;
						return Result;
					}
					I = FEntries[I].Next;
				}
			}
			Result = -1;

			return Result;
		}


		private int FindEntry(String Key)
		{
			int Result = 0;
			UInt32 Hash = 0;
			int I = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) > 0)
			{
				Hash = GetHash(Key);
				I = FBuckets[Hash % (uint)(FBuckets == null ? 0 : FBuckets.Length)];
				while (I >= 0 && FEntries[I] != null)
				{
					if (FEntries[I].HashCode == Hash && SBUtils.__Global.CompareStr(FEntries[I].StrKey, Key) == 0)
					{
						Result = I;
						return Result;
					}
					I = FEntries[I].Next;
				}
			}
			Result = -1;

			return Result;
		}


		private bool Insert(byte[] Key, Object Value, bool Add)
		{
			bool Result = false;
			UInt32 H = 0;
			int I = 0;
			int J = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) == 0)
			{
				Initialize(0);
			}
			H = GetHash(Key);
			J = (int)(H % (uint)(FBuckets == null ? 0 : FBuckets.Length));
			I = FBuckets[J];
			while (I >= 0 && FEntries[I] != null)
			{
				if (FEntries[I].HashCode == H && SBUtils.__Global.CompareArrays(FEntries[I].ByteKey, Key) == 0)
				{
					if (!Add)
					{
						FEntries[I].Value = Value;
						++FVersion;
					}
					Result = !Add;
					return Result;
				}
				I = FEntries[I].Next;
			}
			if (FFreeCount > 0)
			{
				I = FFreeList;
				FFreeList = FEntries[I].Next;
				--FFreeCount;
			}
			else
			{
				if (FCount == (FEntries == null ? 0 : FEntries.Length))
				{
					Resize(ExpandPrime(FCount));
					J = (int)(H % (uint)(FEntries == null ? 0 : FEntries.Length));
				}
				I = FCount;
				++FCount;
			}
			if (FEntries[I] == null) FEntries[I] = new TElDictionaryEntry();
			FEntries[I].HashCode = H;
			FEntries[I].Next = FBuckets[J];
			FEntries[I].StrKey = "";
			FEntries[I].ByteKey = SBUtils.__Global.CloneArray(Key);
			FEntries[I].Value = Value;
			FBuckets[J] = I;
			++FVersion;
			Result = true;

			return Result;
		}


		private bool Insert(String Key, Object Value, bool Add)
		{
			bool Result = false;
			UInt32 H = 0;
			int I = 0;
			int J = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) == 0)
			{
				Initialize(0);
			}
			H = GetHash(Key);
			J = (int)(H % (uint)(FBuckets == null ? 0 : FBuckets.Length));
			I = FBuckets[J];
			while (I >= 0 && FEntries[I] != null)
			{
				if (FEntries[I].HashCode == H && SBUtils.__Global.CompareStr(FEntries[I].StrKey, Key) == 0)
				{
					if (!Add)
					{
						FEntries[I].Value = Value;
						++FVersion;
					}
					Result = !Add;
					return Result;
				}
				I = FEntries[I].Next;
			}
			if (FFreeCount > 0)
			{
				I = FFreeList;
				FFreeList = FEntries[I].Next;
				--FFreeCount;
			}
			else
			{
				if (FCount == (FEntries == null ? 0 : FEntries.Length))
				{
					Resize(ExpandPrime(FCount));
					J = (int)(H % (uint)(FEntries == null ? 0 : FEntries.Length));
				}
				I = FCount;
				++FCount;
			}
			if (FEntries[I] == null) FEntries[I] = new TElDictionaryEntry();
			FEntries[I].HashCode = H;
			FEntries[I].Next = FBuckets[J];
			FEntries[I].StrKey = Key;
			FEntries[I].ByteKey = SBStrUtils.__Global.StrToUTF8(Key);
			FEntries[I].Value = Value;
			FBuckets[J] = I;
			++FVersion;
			Result = true;

			return Result;
		}


		private TElDictionaryEntry GetEntries(int Index)
		{
			TElDictionaryEntry Result = null;
			int i = 0;
			int j = 0;
			TElDictionaryEntry e = null;

			if (Index < 0 || Index > Count)
			{
				Result = null;
				return Result;
			}
			i = 0;
			j = Index;
			e = null;
			while (i < FCount && i <= j)
			{
				e = FEntries[i];
				if (e.HashCode == 0 && e.Value == null)
				{
					++j;
				}
				++i;
			}
			Result = e;
			return Result;
		}


		private Object GetValues(int Index)
		{
			Object Result = null;
			TElDictionaryEntry e = null;

			e = GetEntries(Index);
			Result = e == null ? null : e.Value;

			return Result;
		}


		private String GetStringKeys(int Index)
		{
			String Result = "";
			TElDictionaryEntry e = null;

			e = GetEntries(Index);
			Result = e == null ? "" : e.StrKey;

			return Result;
		}


		private byte[] GetByteKeys(int Index)
		{
			byte[] Result = null;
			TElDictionaryEntry e = null;

			e = GetEntries(Index);
			Result = e == null ? SBUtils.__Global.EmptyArray() : e.ByteKey;

			return Result;
		}


		public TElDictionary()
			: this(0)
		{
		}


		public TElDictionary(int Capacity) : base()
		{
			if (Capacity < 0)
			{
				throw new EElDictionaryError("Invalid parameter");
			}
			FVersion = 0;
			FCount = 0;
			FFreeCount = 0;
			FEntries = __Global.EmptyDictionaryEntriesArray();
			if (Capacity > 0)
			{
				Initialize(Capacity);
			}
			else
			{
				SBUtils.__Global.SetLength(ref FBuckets, 0);
				SBUtils.__Global.SetLength(ref FEntries, 0);
			}
		}


		public override void Destroy()
		{
			int I = 0;

			int stop_ = FCount - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					if (FEntries[I] != null)
					{
						if (FOnDeleteValue != null) FOnDeleteValue(this, FEntries[I].Value);
						FEntries[I].Free();
					}
					I++;
				}
				while (I != stop_);
			}
			SBUtils.__Global.SetLength(ref FBuckets, 0);
			SBUtils.__Global.SetLength(ref FEntries, 0);
			FCount = 0;

			base.Destroy();
		}


		public void Clear()
		{
			int I = 0;

			if (FCount > 0)
			{
				int stop_ = (FBuckets == null ? 0 : FBuckets.Length) - 1;
				I = 0;
				if (I <= stop_)
				{
					stop_ += 1;
					do
					{
						FBuckets[I] = -1;
						I++;
					}
					while (I != stop_);
				}

				stop_ = FCount - 1;
				I = 0;
				if (I <= stop_)
				{
					stop_ += 1;
					do
					{
						if (FEntries[I] != null)
						{
							FEntries[I].Free();
							FEntries[I] = null;
						}
						I++;
					}
					while (I != stop_);
				}

				FFreeList = -1;
				FCount = 0;
				FFreeCount = 0;
				++FVersion;
			}
		}


		public void SetItem(String Key, Object Value)
		{
			Insert(Key, Value, false);
		}
		
		
		public bool Add(String Key, Object Value)
		{
			bool Result = false;

			Result = Insert(Key, Value, true);

			return Result;
		}


		public void SetItem(byte[] Key, Object Value)
		{
			Insert(Key, Value, false);
		}
		
		
		public bool Add(byte[] Key, Object Value)
		{
			bool Result = false;

			Result = Insert(Key, Value, true);

			return Result;
		}


		public bool ContainsKey(String Key)
		{
			bool Result = false;

			Result = FindEntry(Key) >= 0;

			return Result;
		}


		public bool ContainsKey(byte[] Key)
		{
			bool Result = false;

			Result = FindEntry(Key) >= 0;

			return Result;
		}


		public bool ContainsValue(Object Value)
		{
			bool Result = false;
			int I = 0;

			int stop_ = FCount - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					if (FEntries[I] != null && FEntries[I].Value == Value)
					{
						Result = true;
						return Result;
					}
					I++;
				}
				while (I != stop_);
			}
			Result = false;

			return Result;
		}


		public bool Remove(String Key)
		{
			bool Result = false;
			UInt32 Hash = 0;
			int I = 0;
			int J = 0;
			int K = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) > 0)
			{
				Hash = GetHash(Key);
				J = (int)(Hash % (uint)(FBuckets == null ? 0 : FBuckets.Length));
				I = FBuckets[J];
				K = -1;
				while (I >= 0 && FEntries[I] != null)
				{
					if (FEntries[I].HashCode == Hash && SBUtils.__Global.CompareStr(Key, FEntries[I].StrKey) == 0)
					{
						if (K < 0)
						{
							FBuckets[J] = FEntries[I].Next;
						}
						else
						{
							FEntries[K].Next = FEntries[I].Next;
						}
						FEntries[I].HashCode = 0;
						FEntries[I].Next = FFreeList;
						FEntries[I].StrKey = "";
						FEntries[I].ByteKey = SBUtils.__Global.EmptyArray();
						if (FOnDeleteValue != null) FOnDeleteValue(this, FEntries[I].Value);
						FEntries[I].Value = null;
						FFreeList = I;
						++FFreeCount;
						++FVersion;
						Result = true;
						return Result;
					}
					K = I;
					I = FEntries[I].Next;
				}
			}
			Result = false;

			return Result;
		}


		public bool Remove(byte[] Key)
		{
			bool Result = false;
			UInt32 Hash = 0;
			int I = 0;
			int J = 0;
			int K = 0;

			if ((FBuckets == null ? 0 : FBuckets.Length) > 0)
			{
				Hash = GetHash(Key);
				J = (int)(Hash % (uint)(FBuckets == null ? 0 : FBuckets.Length));
				I = FBuckets[J];
				K = -1;
				while (I >= 0 && FEntries[I] != null)
				{
					if (FEntries[I].HashCode == Hash && SBUtils.__Global.CompareArrays(Key, FEntries[I].ByteKey) == 0)
					{
						if (K < 0)
						{
							FBuckets[J] = FEntries[I].Next;
						}
						else
						{
							FEntries[K].Next = FEntries[I].Next;
						}
						FEntries[I].HashCode = 0;
						FEntries[I].Next = FFreeList;
						FEntries[I].StrKey = "";
						FEntries[I].ByteKey = SBUtils.__Global.EmptyArray();
						if (FOnDeleteValue != null) FOnDeleteValue(this, FEntries[I].Value);
						FEntries[I].Value = null;
						FFreeList = I;
						++FFreeCount;
						++FVersion;
						Result = true;
						return Result;
					}
					K = I;
					I = FEntries[I].Next;

				}
			}
			Result = false;

			return Result;
		}


		public bool Remove(Object Value)
		{
			bool Result = false;
			int I = 0;

			Result = false;
			int stop_ = FCount - 1;
			I = 0;
			if (I <= stop_)
			{
				stop_ += 1;
				do
				{
					if (FEntries[I] != null && FEntries[I].Value == Value)
					{
						if ((FEntries[I].StrKey == null ? 0 : FEntries[I].StrKey.Length) > 0)
						{
							Result = Remove(FEntries[I].StrKey);
						}
						else
						{
							Result = Remove(FEntries[I].ByteKey);
						}
						break;
					}
					I++;
				}
				while (I != stop_);
			}
			return Result;
		}


		public bool TryGetValue(String Key, ref Object Value)
		{
			bool Result = false;
			int Idx = 0;

			Idx = FindEntry(Key);
			if (Idx >= 0)
			{
				Value = FEntries[Idx].Value;
				Result = true;
			}
			else
			{
				Result = false;
			}

			return Result;
		}


		public bool TryGetValue(byte[] Key, ref Object Value)
		{
			bool Result = false;
			int Idx = 0;

			Idx = FindEntry(Key);
			if (Idx >= 0)
			{
				Value = FEntries[Idx].Value;
				Result = true;
			}
			else
			{
				Result = false;
			}

			return Result;
		}


		public Object GetItem(byte[] Key)
		{
			Object Result = null;
			int Idx = 0;

			Idx = FindEntry(Key);
			if (Idx >= 0)
			{
				Result = FEntries[Idx].Value;
			}
			else
			{
				Result = null;
			}

			return Result;
		}


		public Object GetItem(String Key)
		{
			Object Result = null;
			int Idx = 0;

			Idx = FindEntry(Key);
			if (Idx >= 0)
			{
				Result = FEntries[Idx].Value;
			}
			else
			{
				Result = null;
			}

			return Result;
		}


		public int Count
		{
			get { return GetCount();}
		}

		public int FreeCount
		{
			get { return FFreeCount;}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public string get_StringKeys(int Index)
		{
			string result = null;
			
			result = GetStringKeys(Index);
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public byte[] get_ByteKeys(int Index)
		{
			byte[] result = null;
			
			result = GetByteKeys(Index);
			return result;
		}

		public event TSBDictionaryDeleteValueEvent OnDeleteValue
		{
			add { FOnDeleteValue = (TSBDictionaryDeleteValueEvent)Delegate.Combine(FOnDeleteValue, value); }
			remove { FOnDeleteValue = (TSBDictionaryDeleteValueEvent)Delegate.Remove(FOnDeleteValue, value); }
		}

 		[System.Runtime.CompilerServices.IndexerName("Values")]
		public Object this[int Index]
		{
			get 
			{
				Object Result = null;

				Result = GetValues(Index);
				
				return Result;
			}
		}

	}


	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class EElDictionaryError : ESecureBlackboxError
	{


		public EElDictionaryError(String AMessage) : base(AMessage) {}
		public EElDictionaryError(int AErrorCode, String AMessage) : base(AErrorCode, AMessage) {}
		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		public EElDictionaryError(int AErrorCode, String AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

		public EElDictionaryError(int AErrorCode, String AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}
		public EElDictionaryError(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}
		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(int AErrorCode, int ASupplErrorCode, String AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}
		public EElDictionaryError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake) {}
		public EElDictionaryError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

}
