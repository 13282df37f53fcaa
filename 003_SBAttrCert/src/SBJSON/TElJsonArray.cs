/*
 * Holds a JSON array as a plain array of TElJsonEntity references, parses it from text and prints
 * it back. Read moves through the text on an index shared with the caller, chooses a nested array,
 * object or value parser by each element's first character, and appends what that parser reads.
 * Write renders each element recursively, either compact or wrapped and indented. Each edit
 * (Append, Insert, Delete, SetLength, Clear) swaps FItems for a new array of exactly the needed
 * size, so Length always equals the slot count. Typed getters and setters check the index and
 * element type first.
 */
using SBJSON;
using System;
using System.Runtime.InteropServices;

namespace SBJSON
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElJsonArray : TElJsonEntity
	{
		/// <summary>
		/// Backing store. It is never resized in place and is empty after construction or Clear.
		/// Slots can hold null, for example after SetLength grows the array. Write prints a null
		/// slot as a default-constructed TElJsonValue, and IsNullValue reports false for it.
		/// </summary>
		protected internal TElJsonEntity[] FItems;

		protected internal TElJsonEntity GetItem(int Index)
		{
			TElJsonArray __self = this;
			// Accepts only 0..Length-1, so the indexer setter cannot grow the array; Append,
			// Insert or Length do that.
			__self.CheckIndex(Index);
			TElJsonEntity __result = FItems[Index];
			return __result;
		}

		protected internal int GetLength()
		{
			int __result = ((System.Array)FItems).Length;
			return __result;
		}

		protected internal void SetItem(int Index, TElJsonEntity Value)
		{
			TElJsonArray __self = this;
			__self.CheckIndex(Index);
			FItems[Index] = Value;
		}

		protected internal void SetLength(int Value)
		{
			TElJsonArray __self = this;
			if (Value == ((System.Array)FItems).Length)
			{
				return;
			}
			if (Value == 0)
			{
				__self.Clear();
			}
			// Growing leaves the new trailing slots null, and shrinking drops the tail. Example:
			// length 3 set to 5 copies slots 0..2 and leaves 3 and 4 null; length 5 set to 2 keeps
			// only slots 0 and 1. A negative Value makes this allocation throw OverflowException.
			TElJsonEntity[] newArr = new TElJsonEntity[Value];
			if (Value < ((System.Array)FItems).Length)
			{
				System.Array.Copy((System.Array)FItems, 0, (System.Array)newArr, 0, Value);
			}
			else
			{
				System.Array.Copy((System.Array)FItems, 0, (System.Array)newArr, 0, ((System.Array)FItems).Length);
			}
			FItems = newArr;
		}

		protected internal void CheckIndex(int Index)
		{
			TElJsonArray __self = this;
			if (!__self.IsIndexValid(Index))
			{
				throw new EElJsonError(string.Format("Array index out of bounds: {0}", new object[1] { Index }));
			}
		}

		protected internal bool IsIndexValid(int Index)
		{
			TElJsonArray __self = this;
			// Compares against the Length property, which always matches FItems.Length.
			bool __result = Index >= 0 && Index < __self.Length;
			return __result;
		}

		protected internal override void Read(string Text, ref int Index, int LastIndex)
		{
			TElJsonEntity Item = null;
			TElJsonArray __self = this;
			// If SkipWhitespaces returns false here, the array is left untouched and no error is
			// raised. On success Index ends just past the closing bracket.
			if (!__Global.SkipWhitespaces(Text, ref Index, LastIndex))
			{
				return;
			}
			if (Text[Index] != '[')
			{
				throw new EElJsonError(string.Format("\"{0}\" expected but \"{1}\" found at position {2}", new object[3] { '[', Text[Index], Index })
					);
			}
			Index = Index + 1;
			if (!__Global.SkipWhitespaces(Text, ref Index, LastIndex))
			{
				throw new EElJsonError("Invalid JSON object format at position {0}");
			}
			// Handles an empty array "[ ]", consuming the bracket and adding nothing.
			if (Text[Index] == ']')
			{
				Index = Index + 1;
				return;
			}
			// Elements are appended to whatever the array already holds, because Read does not
			// clear it first.
			while (true)
			{
				// '[' starts a nested array and '{' a nested object. Anything else goes to
				// TElJsonValue, whose own Read decides whether the text is valid.
				switch (Text[Index])
				{
					case '[':
						Item = new TElJsonArray();
						break;

					case '{':
						Item = new TElJsonObject();
						break;

					default:
						Item = new TElJsonValue();
						break;
				}
				// If reading fails, the half-built item is freed and the exception rethrown.
				// Elements appended earlier in this call stay in the array.
				try
				{
					Item.Read(Text, ref Index, LastIndex);
					__self.Append(Item);
				}
				catch (System.Exception )
				{
					object __tempObj0 = Item;
					SBUtils.__Global.FreeAndNil(ref __tempObj0);
					Item = (TElJsonEntity)__tempObj0;
					throw;
				}
				if (!__Global.SkipWhitespaces(Text, ref Index, LastIndex))
				{
					throw new EElJsonError("Invalid JSON object format at position {0}");
				}
				// After each element only ',' (more to come) or ']' (end) may follow. Any other
				// character raises EElJsonError.
				switch (Text[Index])
				{
					case ',':
						Index = Index + 1;
						if (!__Global.SkipWhitespaces(Text, ref Index, LastIndex))
						{
							throw new EElJsonError("Invalid JSON object format at position {0}");
						}
						break;

					case ']':
						Index = Index + 1;
						return;

					default:
						throw new EElJsonError(string.Format("\"{0}\" expected but \"{1}\" found at position {2}", new object[3] { ",}", Text[Index], Index })
							);
				}
			}
		}

		protected internal override string Write(bool WrapLines, char IndentChar, byte CharsPerIndentLevel, ushort IndentLevel)
		{
			int i = 0;
			int N = 0;
			TElJsonEntity Item = null;
			TElJsonValue NullValue = null;
			string result = "";
			TElJsonArray __self = this;
			// With WrapLines, the opening bracket carries this array's own indentation followed by
			// CRLF.
			if (WrapLines)
			{
				result = __Global.StringOfChar(IndentChar, IndentLevel * CharsPerIndentLevel) + "[" + "\r\n";
			}
			else
			{
				result = "[";
			}
			NullValue = new TElJsonValue();
			try
			{
				// N is the last index. For an empty array N is -1 and the loop is skipped, giving
				// "[]" compact or "[", CRLF, indent and "]" when wrapped.
				N = __self.Length - 1;
				int stop1 = N;
				i = 0;
				if (i <= stop1)
				{
					stop1++;
					do
					{
						Item = FItems[i];
						if (Item == null)
						{
							Item = NullValue;
						}
						if (WrapLines)
						{
							// Only plain values get their indentation here. Nested arrays and
							// objects are written one level deeper and indent their own opening
							// line.
							if (Item is TElJsonValue)
							{
								result = result + __Global.StringOfChar(IndentChar, (IndentLevel + 1) * CharsPerIndentLevel);
							}
							result = result + Item.Write(true, IndentChar, CharsPerIndentLevel, (ushort)(IndentLevel + 1));
							// The comma goes on every element but the last, and each element ends
							// its own line.
							if (i < N)
							{
								result = result + "," + "\r\n";
							}
							else
							{
								result = result + "\r\n";
							}
						}
						else
						{
							// Compact form. Example: values 1, 2 and 3 give "[1,2,3]", assuming
							// each value writes as its bare number.
							result = result + Item.Write(false, '\0', (byte)0, (ushort)0);
							if (i < N)
							{
								result = result + ",";
							}
						}
						i++;
					} while (i != stop1);
				}
			}

			finally
			{
				object __tempObj0 = NullValue;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				NullValue = (TElJsonValue)__tempObj0;
			}
			if (WrapLines)
			{
				// The closing bracket is indented to the same level as the opening one.
				result = result + __Global.StringOfChar(IndentChar, IndentLevel * CharsPerIndentLevel) + "]";
			}
			else
			{
				result = result + "]";
			}
			return result;
		}

		public TElJsonArray() : base()
		{
			// Starts with an empty array, so FItems is never null.
			FItems = new TElJsonEntity[0];
		}

		/// <summary>
		/// Copies Original through Assign, sharing its element objects.
		/// </summary>
		public TElJsonArray(TElJsonArray Original) : this()
		{
			TElJsonArray __self = this;
			__self.Assign((TElJsonEntity)Original);
		}

		public TElJsonArray(SBStringList.TElStringList Values) : this()
		{
			TElJsonArray __self = this;
			__self.AssignStringList(Values);
		}

		/// <summary>
		/// Drops the element references before the base teardown.
		/// </summary>
		public override void Destroy()
		{
			TElJsonArray __self = this;
			__self.Clear();
			base.Destroy();
		}

		/// <summary>
		/// A source that is not a TElJsonArray is ignored with no error. Array.Copy copies
		/// references, so both arrays then share the same element objects. A change made through
		/// one array's typed setters shows in the other.
		/// </summary>
		public override void Assign(TElJsonEntity Source)
		{
			TElJsonArray __self = this;
			if (Source is TElJsonArray)
			{
				__self.Clear();
				__self.Length = (Source as TElJsonArray).Length;
				System.Array.Copy((System.Array)(Source as TElJsonArray).FItems, 0, (System.Array)FItems, 0, __self.Length);
			}
		}

		/// <summary>
		/// Shallow: the new array is distinct but its elements are shared, as explained at Assign.
		/// </summary>
		public override TElJsonEntity Clone()
		{
			TElJsonEntity __result = new TElJsonArray(this);
			return __result;
		}

		/// <summary>
		/// Replaces all contents with one string value per list entry, in list order. An empty list
		/// leaves the array empty.
		/// </summary>
		public void AssignStringList(SBStringList.TElStringList Values)
		{
			int i = 0;
			TElJsonValue V = null;
			TElJsonArray __self = this;
			__self.Clear();
			__self.Length = Values.Count;
			int stop0 = __self.Length - 1;
			i = 0;
			if (i <= stop0)
			{
				stop0++;
				do
				{
					V = new TElJsonValue();
					V.AsString = Values[i];
					FItems[i] = V;
					i++;
				} while (i != stop0);
			}
		}

		/// <summary>
		/// Returns the index of the new element, which is the old length. Example: appending to a
		/// 2-element array stores the value at slot 2 and returns 2. A null Value is stored as a
		/// null slot.
		/// </summary>
		public int Append(TElJsonEntity Value)
		{
			int __result = 0;
			TElJsonEntity[] newArr = null;
			int OldLength = ((System.Array)FItems).Length;
			newArr = new TElJsonEntity[OldLength + 1];
			System.Array.Copy((System.Array)FItems, 0, (System.Array)newArr, 0, OldLength);
			FItems = newArr;
			FItems[OldLength] = Value;
			__result = OldLength;
			return __result;
		}

		public int Append(int Value)
		{
			TElJsonArray __self = this;
			// The int is widened to long for the value constructor.
			TElJsonValue V = new TElJsonValue((long)Value);
			int __result = __self.Append((TElJsonEntity)V);
			return __result;
		}

		public int Append(double Value)
		{
			TElJsonArray __self = this;
			TElJsonValue V = new TElJsonValue(Value);
			int __result = __self.Append((TElJsonEntity)V);
			return __result;
		}

		public int Append(bool Value)
		{
			TElJsonArray __self = this;
			TElJsonValue V = new TElJsonValue(Value);
			int __result = __self.Append((TElJsonEntity)V);
			return __result;
		}

		public int Append(string Value)
		{
			TElJsonArray __self = this;
			TElJsonValue V = new TElJsonValue(Value);
			int __result = __self.Append((TElJsonEntity)V);
			return __result;
		}

		public int Append()
		{
			TElJsonArray __self = this;
			TElJsonValue V = new TElJsonValue();
			// A value explicitly flagged as JSON null, unlike a null slot.
			V.IsNull = true;
			int __result = __self.Append((TElJsonEntity)V);
			return __result;
		}

		public void Clear()
		{
			FItems = new TElJsonEntity[0];
		}

		/// <summary>
		/// Example: deleting index 1 from 5 items gives L = 4. Slot 0 is copied, then slots 2..4
		/// move to 1..3. For the last index only the first copy runs.
		/// </summary>
		public void Delete(int Index)
		{
			TElJsonEntity[] NewItems = null;
			int L = 0;
			TElJsonArray __self = this;
			__self.CheckIndex(Index);
			L = ((System.Array)FItems).Length - 1;
			NewItems = new TElJsonEntity[L];
			System.Array.Copy((System.Array)FItems, 0, (System.Array)NewItems, 0, Index);
			if (Index < L)
			{
				System.Array.Copy((System.Array)FItems, Index + 1, (System.Array)NewItems, Index, L - Index);
			}
			FItems = NewItems;
		}

		/// <summary>
		/// Throws unless the slot holds an array. GetArrayIfExists returns null instead for a bad
		/// index or another type.
		/// </summary>
		public TElJsonArray GetArray(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonArray))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			TElJsonArray __result = V as TElJsonArray;
			return __result;
		}

		public TElJsonArray GetArrayIfExists(int Index)
		{
			TElJsonArray __self = this;
			TElJsonArray __result = null;
			if (!__self.IsIndexValid(Index))
			{
				return __result;
			}
			if (FItems[Index] is TElJsonArray)
			{
				__result = FItems[Index] as TElJsonArray;
			}
			return __result;
		}

		public bool GetBooleanValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			// Conversion is left to AsBoolean, and any failure there propagates to the caller.
			bool __result = ((V as TElJsonValue).AsBoolean);
			return __result;
		}

		/// <summary>
		/// Never throws. A bad index or a non-value slot gives Default. A real boolean is read
		/// straight from FBoolean, and any other value is converted with AsBoolean, falling back to
		/// Default if conversion fails.
		/// </summary>
		public bool GetBooleanValue(int Index, bool Default)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			bool __result = false;
			if (!__self.IsIndexValid(Index))
			{
				__result = Default;
			}
			else
			{
				V = __self.GetItem(Index);
				if (!(V is TElJsonValue))
				{
					__result = Default;
				}
				else if ((V as TElJsonValue).IsBoolean)
				{
					__result = (V as TElJsonValue).FBoolean;
				}
				else
				{
					try
					{
						__result = ((V as TElJsonValue).AsBoolean);
					}
					catch (System.Exception )
					{
						__result = Default;
					}
				}
			}
			return __result;
		}

		public double GetDoubleValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			double __result = (V as TElJsonValue).AsNumber;
			return __result;
		}

		/// <summary>
		/// Same pattern as GetBooleanValue with a default, with IsNumber and FNumber as the
		/// shortcut.
		/// </summary>
		public double GetDoubleValue(int Index, double Default)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			double __result = (double)0;
			if (!__self.IsIndexValid(Index))
			{
				__result = Default;
			}
			else
			{
				V = __self.GetItem(Index);
				if (!(V is TElJsonValue))
				{
					__result = Default;
				}
				else if ((V as TElJsonValue).IsNumber)
				{
					__result = (V as TElJsonValue).FNumber;
				}
				else
				{
					try
					{
						__result = ((V as TElJsonValue).AsNumber);
					}
					catch (System.Exception )
					{
						__result = Default;
					}
				}
			}
			return __result;
		}

		public long GetIntegerValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			long __result = (V as TElJsonValue).AsInteger;
			return __result;
		}

		/// <summary>
		/// Unlike the other defaulted getters, there is no type shortcut. Every value goes through
		/// AsInteger, and Default is used when that throws.
		/// </summary>
		public long GetIntegerValue(int Index, long Default)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			long __result = (long)0;
			if (!__self.IsIndexValid(Index))
			{
				__result = Default;
			}
			else
			{
				V = __self.GetItem(Index);
				if (!(V is TElJsonValue))
				{
					__result = Default;
				}
				else
				{
					try
					{
						__result = (V as TElJsonValue).AsInteger;
					}
					catch (System.Exception )
					{
						__result = Default;
					}
				}
			}
			return __result;
		}

		public TElJsonObject GetObject(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonObject))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			TElJsonObject __result = V as TElJsonObject;
			return __result;
		}

		public TElJsonObject GetObjectIfExists(int Index)
		{
			TElJsonArray __self = this;
			TElJsonObject __result = null;
			if (!__self.IsIndexValid(Index))
			{
				return __result;
			}
			if (FItems[Index] is TElJsonObject)
			{
				__result = FItems[Index] as TElJsonObject;
			}
			return __result;
		}

		public string GetStringValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			string __result = (V as TElJsonValue).AsString;
			return __result;
		}

		/// <summary>
		/// Same pattern as GetBooleanValue with a default. IsString values return FValue directly.
		/// </summary>
		public string GetStringValue(int Index, string Default)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			string __result = "";
			if (!__self.IsIndexValid(Index))
			{
				__result = Default;
			}
			else
			{
				V = __self.GetItem(Index);
				if (!(V is TElJsonValue))
				{
					__result = Default;
				}
				else if ((V as TElJsonValue).IsString)
				{
					__result = (V as TElJsonValue).FValue;
				}
				else
				{
					try
					{
						__result = (V as TElJsonValue).AsString;
					}
					catch (System.Exception )
					{
						__result = Default;
					}
				}
			}
			return __result;
		}

		/// <summary>
		/// Index may equal Length, which appends. Otherwise it must be valid. Example: inserting at
		/// 1 into 3 items copies slot 0, shifts slots 1..2 to 2..3, and writes Value into slot 1.
		/// </summary>
		public void Insert(int Index, TElJsonEntity Value)
		{
			TElJsonEntity[] newArr = null;
			int OldLength = 0;
			TElJsonArray __self = this;
			OldLength = __self.Length;
			if (Index != OldLength)
			{
				__self.CheckIndex(Index);
			}
			newArr = new TElJsonEntity[OldLength + 1];
			System.Array.Copy((System.Array)FItems, 0, (System.Array)newArr, 0, Index);
			if (Index < OldLength)
			{
				System.Array.Copy((System.Array)FItems, Index, (System.Array)newArr, Index + 1, OldLength - Index);
			}
			FItems = newArr;
			FItems[Index] = Value;
		}

		/// <summary>
		/// The wrapper builds a value, and if Insert rejects the index, frees that value before
		/// rethrowing. The later overloads follow the same pattern.
		/// </summary>
		public void Insert(int Index, int Value)
		{
			TElJsonArray __self = this;
			TElJsonEntity V = new TElJsonValue((long)Value);
			try
			{
				__self.Insert(Index, V);
			}
			catch (System.Exception )
			{
				object __tempObj0 = V;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				V = (TElJsonEntity)__tempObj0;
				throw;
			}
		}

		public void Insert(int Index, double Value)
		{
			TElJsonArray __self = this;
			TElJsonEntity V = new TElJsonValue(Value);
			try
			{
				__self.Insert(Index, V);
			}
			catch (System.Exception )
			{
				object __tempObj0 = V;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				V = (TElJsonEntity)__tempObj0;
				throw;
			}
		}

		public void Insert(int Index, bool Value)
		{
			TElJsonArray __self = this;
			TElJsonEntity V = new TElJsonValue(Value);
			try
			{
				__self.Insert(Index, V);
			}
			catch (System.Exception )
			{
				object __tempObj0 = V;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				V = (TElJsonEntity)__tempObj0;
				throw;
			}
		}

		public void Insert(int Index, string Value)
		{
			TElJsonArray __self = this;
			TElJsonEntity V = new TElJsonValue(Value);
			try
			{
				__self.Insert(Index, V);
			}
			catch (System.Exception )
			{
				object __tempObj0 = V;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				V = (TElJsonEntity)__tempObj0;
				throw;
			}
		}

		public void Insert(int Index)
		{
			TElJsonArray __self = this;
			TElJsonEntity V = new TElJsonValue();
			try
			{
				__self.Insert(Index, V);
			}
			catch (System.Exception )
			{
				object __tempObj0 = V;
				SBUtils.__Global.FreeAndNil(ref __tempObj0);
				V = (TElJsonEntity)__tempObj0;
				throw;
			}
		}

		/// <summary>
		/// Returns false for an out-of-range index, a null slot, or a non-value element. It is true
		/// only for a TElJsonValue whose IsNull is set.
		/// </summary>
		public bool IsNullValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			bool __result = false;
			if (!__self.IsIndexValid(Index))
			{
				__result = false;
				return __result;
			}
			V = FItems[Index];
			__result = (V is TElJsonValue) && (V as TElJsonValue).IsNull;
			return __result;
		}

		/// <summary>
		/// Changes the existing value in place. A slot holding an array or object raises
		/// EElJsonError; to replace such an element, assign through the indexer. The following
		/// setters behave the same way.
		/// </summary>
		public void SetBooleanValue(int Index, bool Value)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			(V as TElJsonValue).AsBoolean = Value;
		}

		public void SetDoubleValue(int Index, double Value)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			(V as TElJsonValue).AsNumber = Value;
		}

		public void SetIntegerValue(int Index, long Value)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			(V as TElJsonValue).AsInteger = Value;
		}

		public void SetNullValue(int Index)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			(V as TElJsonValue).IsNull = true;
		}

		public void SetStringValue(int Index, string Value)
		{
			TElJsonEntity V = null;
			TElJsonArray __self = this;
			V = __self.GetItem(Index);
			if (!(V is TElJsonValue))
			{
				throw new EElJsonError("Not expected type of the value");
			}
			(V as TElJsonValue).AsString = Value;
		}

		/// <summary>
		/// Both accessors go through CheckIndex, so an out-of-range index throws EElJsonError
		/// instead of an array exception.
		/// </summary>
		public TElJsonEntity this[int Index]
		{
			get {
				TElJsonArray __self = this;
				TElJsonEntity __result = __self.GetItem(Index);
				return __result;
			}
			set {
				TElJsonArray __self = this;
				__self.SetItem(Index, value);
			}
		}

		/// <summary>
		/// The setter resizes through SetLength, padding with null slots or truncating.
		/// </summary>
		public int Length
		{
			get {
				TElJsonArray __self = this;
				int __result = __self.GetLength();
				return __result;
			}
			set {
				TElJsonArray __self = this;
				__self.SetLength(value);
			}
		}
	}
}
