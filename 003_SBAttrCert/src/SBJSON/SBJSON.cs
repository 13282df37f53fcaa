/*
 * Parses and writes JSON text as a tree of entities. TElJsonEntity.Read chooses an object or array
 * root from the first non-blank character and passes the text to that entity's Read. Each entity's
 * Read moves one shared Index forward and creates its child entities recursively. TElJsonObject
 * keeps its members in FValues and offers typed getters and setters that look up a name and then
 * check the entry's class. Write walks the same tree back to text, either compact or indented. The
 * byte and stream overloads convert that text to and from UTF-8.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SBUtils;
using SBStrUtils;
namespace SBJSON
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElJsonObject: TElJsonEntity
{
	/// <summary>
	/// Each entry pairs a member name (the string) with its TElJsonEntity value (the attached
	/// object). Every lookup in this class goes through FValues.IndexOf, and Destroy frees the
	/// list.
	/// </summary>
	protected internal SBStringList.TElStringList FValues;
	protected internal int GetCount()
	{
		int Result;
		Result = FValues.Count;
		return Result;
	}

	protected internal bool GetSortValues()
	{
		bool Result;
		Result = FValues.Sorted;
		return Result;
	}

	protected internal void SetSortValues(bool Value)
	{
		FValues.Sorted = Value;
	}

	/// <summary>
	/// Parses one object that must start with '{' after any whitespace, and leaves Index just past
	/// the matching '}'. LastIndex is the last position it may read. Each member is a quoted name,
	/// ':', a value, and then ',' or '}'. If the text runs out before the '{', the method returns
	/// and the object stays empty.
	/// </summary>
	protected internal override void Read(string Text, ref int Index, int LastIndex)
	{
		string Name;
		if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
		return ;
		if ( Text[Index] != '{' ) 
		throw new EElJsonError(string.Format("\"{0}\" expected but \"{1}\" found at position {2}", 
		new object[] {'{', 
		    Text[Index], 
		    Index}));
		Index = Index + 1;
		if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
		throw new EElJsonError("Invalid JSON object format at position {0}");
		if ( Text[Index] == '}' ) 
		{
			Index = Index + 1;
			return ;
		}
		TElJsonEntity EntryValue;
		 while ( true )
		 {
			// ExtractQuotedString returns the name and moves Index past it. An empty name is
			// rejected, so a member written as "" cannot be parsed.
			Name = __Global.ExtractQuotedString(Text, ref Index, LastIndex);
			if ( string.IsNullOrEmpty(Name) ) 
			throw new EElJsonError("Empty value name not allowed");
			if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
			throw new EElJsonError("Invalid JSON object format at position {0}");
			if ( Text[Index] != ':' ) 
			throw new EElJsonError(string.Format("\"{0}\" expected but \"{1}\" found at position {2}", 
			new object[] {':', 
			    Text[Index], 
			    Index}));
			Index = Index + 1;
			if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
			throw new EElJsonError("Invalid JSON object format at position {0}");
			// The first character of the value picks its class: '[' gives an array, '{' a nested
			// object, and anything else (strings, numbers, literals) a TElJsonValue, which checks
			// its own syntax.
			switch ( Text[Index] )
			{
				case '[': 
					EntryValue = new TElJsonArray();
					break;
				case '{': 
					EntryValue = new TElJsonObject();
					break;
				default:
					EntryValue = new TElJsonValue();
					break;
			}
			// A child is added to FValues only after its Read succeeds. If Read fails, the partly
			// built child is freed and the exception is rethrown, so the list never holds a
			// half-parsed value.
			try
			{
				EntryValue.Read(Text, ref Index, LastIndex);
				FValues.AddObject(Name, EntryValue);
			}
			catch ( Exception  )
			{
			object TempObject = EntryValue;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				EntryValue = (TElJsonEntity)(TempObject);
				throw ;
			}
			if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
			throw new EElJsonError("Invalid JSON object format at position {0}");
			// After a comma the loop goes back to read another quoted name. A '}' ends the object,
			// and any other character is an error that shows the character and its position.
			switch ( Text[Index] )
			{
				case ',': 
					Index = Index + 1;
					if ( ! __Global.SkipWhitespaces(Text, ref Index, LastIndex) ) 
					throw new EElJsonError("Invalid JSON object format at position {0}");
					break;
				case '}': 
					Index = Index + 1;
					return ;
				default:
					throw new EElJsonError(string.Format("\"{0}\" expected but \"{1}\" found at position {2}", 
					new object[] {",}", 
					    Text[Index], 
					    Index}));
			}
		}
	}

	/// <summary>
	/// The local named Indent collects the output text. Compact mode gives {"a":1,"b":[..]} with no
	/// spaces. In wrapped mode, with IndentChar ' ', CharsPerIndentLevel 2 and IndentLevel 0, the
	/// '{' line has no indent, each member line starts with 2 spaces, and children are written at
	/// IndentLevel 2 (4 spaces).
	/// </summary>
	protected internal override string Write(bool WrapLines, char IndentChar, byte CharsPerIndentLevel, ushort IndentLevel)
	{
		int Index;
		int LastIndex;
		string PrevIndent = null;
		string Indent;
		TElJsonEntity EntryValue;
		if ( WrapLines ) 
		{
			// PrevIndent starts as this level's indent and then grows by one level. From then on
			// it is the prefix for every member line.
			PrevIndent = __Global.StringOfChar(IndentChar, IndentLevel * CharsPerIndentLevel);
			Indent = string.Concat( string.Concat( PrevIndent, "{" ) ,"\r\n" );
			PrevIndent = string.Concat( PrevIndent, __Global.StringOfChar(IndentChar, CharsPerIndentLevel) );
		}
		else
		{
			Indent = "{";
		}
		LastIndex = FValues.Count - 1;
		for ( Index = 0; Index <= LastIndex; Index++ )
		{
			EntryValue = FValues.get_Objects(Index) as TElJsonEntity;
			if ( WrapLines ) 
			{
				Indent = string.Concat( string.Concat( string.Concat(Indent, PrevIndent) , __Global.QuoteString(FValues[Index]) ) , ":" );
				// A scalar follows its colon after a space on the same line. Arrays and objects
				// start on a new line and write their own indent.
				if ( ! (EntryValue is TElJsonValue) ) 
				Indent = string.Concat(Indent, "\r\n" );
				else
				Indent = string.Concat(Indent, " ");
				Indent = string.Concat(Indent, EntryValue.Write(true, IndentChar, CharsPerIndentLevel, (ushort)(IndentLevel + 2)));
				if ( Index < LastIndex ) 
				Indent = string.Concat( string.Concat(Indent, ",") ,"\r\n" );
				else
				Indent = string.Concat(Indent, "\r\n" );
			}
			else
			{
				// Compact children get zero indent values, so no whitespace is added at any depth.
				Indent = string.Concat(Indent, __Global.QuoteString(FValues[Index])) + ":" + EntryValue.Write(false, '\x0', 0, 0);
				if ( Index < LastIndex ) 
				Indent = string.Concat(Indent, ",");
			}
		}
		if ( WrapLines ) 
		Indent = string.Concat( string.Concat(Indent, __Global.StringOfChar(IndentChar, IndentLevel * CharsPerIndentLevel)) , "}" );
		else
		Indent = string.Concat(Indent, "}");
		return Indent;
	}

	/// <summary>
	/// Sorting is off by default.
	/// </summary>
	public TElJsonObject()
	{
		FValues = new SBStringList.TElStringList();
		FValues.Sorted = false;
	}

	/// <summary>
	/// If Original is null, Assign copies nothing and the new object stays empty.
	/// </summary>
	public TElJsonObject(TElJsonObject Original): this()
	{
		Assign(Original);
	}

	/// <summary>
	/// The entries are cleared, the list is freed, and only then does the base Destroy run.
	/// </summary>
	public override void Destroy()
	{
		this.Clear();
	object TempObject = FValues;
		SBUtils.__Global.FreeAndNil(ref TempObject);
		FValues = (SBStringList.TElStringList)(TempObject);
		base.Destroy();
	}

	/// <summary>
	/// Only a TElJsonObject source is copied. Any other class, or null, leaves this object
	/// unchanged. AssignDeep copies the source's entries into the cleared list.
	/// </summary>
	public override void Assign(TElJsonEntity Source)
	{
		if ( Source is TElJsonObject ) 
		{
			this.Clear();
			FValues.AssignDeep((Source as TElJsonObject).FValues);
		}
	}

	public override TElJsonEntity Clone()
	{
		TElJsonEntity Result;
		Result = new TElJsonObject(this);
		return Result;
	}

	public void Append(TElJsonObject Source)
	{
		this.AppendWithFilter(Source, null);
	}

	/// <summary>
	/// Copies a clone of each member of Source into this object. When Filter is not null, only
	/// names found in Filter are copied. A name already present is deleted and its clone is
	/// inserted at the old index, so it keeps its place. New names are appended. For example, {a,b}
	/// merged with {b,c} gives {a, new b, c}.
	/// </summary>
	public void AppendWithFilter(TElJsonObject Source, SBStringList.TElStringList Filter)
	{
		int Index = 0;
		int DelIndex;
		int LastIndex = Source.FValues.Count - 1;
		for ( Index = 0; Index <= LastIndex; Index++ )
		{
			if ( Filter != null && Filter.IndexOf(Source.FValues[Index]) < 0 ) 
			continue;
			DelIndex = FValues.IndexOf(Source.FValues[Index]);
			if ( DelIndex >= 0 ) 
			Delete(DelIndex);
			// Checking DelIndex again relies on Delete having already removed the old entry at
			// that index.
			if ( DelIndex >= 0 ) 
			FValues.InsertObject(DelIndex, Source.FValues[Index], ((TElJsonEntity)(Source.FValues.get_Objects(Index))).Clone());
			else
			FValues.AddObject(Source.FValues[Index], ((TElJsonEntity)(Source.FValues.get_Objects(Index))).Clone());
		}
	}

	public void Clear()
	{
		FValues.Clear();
	}

	/// <summary>
	/// Checks bounds itself, so a bad index raises EElJsonError instead of the list's own
	/// exception.
	/// </summary>
	public void Delete(int Index)
	{
		if ( Index < 0 || Index >= FValues.Count ) 
		throw new EElJsonError(string.Format("Value index out of bounds: {0}", 
		new object[] {Index}));
		FValues.RemoveAt(Index);
	}

	/// <summary>
	/// A missing name is silently ignored here, whereas Remove throws for it.
	/// </summary>
	public void DeleteValue(string Name)
	{
		int Index;
		Index = this.IndexOf(Name);
		if ( Index >= 0 ) 
		Delete(Index);
	}

	/// <summary>
	/// Throws when the name is missing (through GetValue) and also when the entry is not an array.
	/// GetArrayIfExists returns null in both cases instead.
	/// </summary>
	public TElJsonArray GetArray(string Name)
	{
		TElJsonArray Result;
		TElJsonEntity Intf;
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonArray) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = Intf as TElJsonArray;
		return Result;
	}

	/// <summary>
	/// Returns null for a missing name and for an entry of another class alike. Unlike
	/// GetObjectIfExists, it does not reject an empty name.
	/// </summary>
	public TElJsonArray GetArrayIfExists(string Name)
	{
		TElJsonArray Result;
		int Index = 0;
		object Entry;
		Result = null;
		Index = FValues.IndexOf(Name);
		if ( Index >= 0 ) 
		{
			Entry = FValues.get_Objects(Index);
			if ( Entry is TElJsonArray ) 
			Result = Entry as TElJsonArray;
		}
		return Result;
	}

	/// <summary>
	/// Strict getter: a missing name, a non-scalar entry, and any conversion error from AsBoolean
	/// all reach the caller.
	/// </summary>
	public bool GetBooleanValue(string Name)
	{
		bool Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonValue) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = (Intf as TElJsonValue).AsBoolean;
		return Result;
	}

	/// <summary>
	/// Lenient getter: returns Default for a missing name or a non-scalar entry. A true boolean is
	/// read directly from FBoolean. Any other scalar goes through AsBoolean, and a failed
	/// conversion returns Default unless DefaultExceptionHandler asks for a rethrow. An empty name
	/// still throws.
	/// </summary>
	public bool GetBooleanValue(string Name, bool Default)
	{
		bool Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValueIfExists(Name);
		if ( Intf == null || ! (Intf is TElJsonValue) )
		Result = Default;
		else
		if ( (Intf as TElJsonValue).IsBoolean ) 
		Result = (Intf as TElJsonValue).FBoolean;
		else
		{
			try
			{
				Result = (Intf as TElJsonValue).AsBoolean;
			}
			catch ( Exception E )
			{
				if ( SBUtils.__Global.DefaultExceptionHandler(E) ) 
				throw ;
				else
				Result = Default;
			}
		}
		return Result;
	}

	public double GetDoubleValue(string Name)
	{
		double Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonValue) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = (Intf as TElJsonValue).AsNumber;
		return Result;
	}

	/// <summary>
	/// Same lenient pattern as the boolean getter. Here a numeric value is read through AsNumber
	/// without any catch.
	/// </summary>
	public double GetDoubleValue(string Name, double Default)
	{
		double Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValueIfExists(Name);
		if ( Intf == null || ! (Intf is TElJsonValue) )
		Result = Default;
		else
		if ( (Intf as TElJsonValue).IsNumber ) 
		Result = (Intf as TElJsonValue).AsNumber;
		else
		{
			try
			{
				Result = (Intf as TElJsonValue).AsNumber;
			}
			catch ( Exception E )
			{
				if ( SBUtils.__Global.DefaultExceptionHandler(E) ) 
				throw ;
				else
				Result = Default;
			}
		}
		return Result;
	}

	public long GetIntegerValue(string Name)
	{
		long Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonValue) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = (Intf as TElJsonValue).AsInteger;
		return Result;
	}

	/// <summary>
	/// Same pattern. A numeric value is converted by AsInteger outside the try, so only conversions
	/// from non-numeric scalars fall back to Default.
	/// </summary>
	public long GetIntegerValue(string Name, long Default)
	{
		long Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValueIfExists(Name);
		if ( Intf == null || ! (Intf is TElJsonValue) )
		Result = Default;
		else
		if ( (Intf as TElJsonValue).IsNumber ) 
		Result = (Intf as TElJsonValue).AsInteger;
		else
		{
			try
			{
				Result = (Intf as TElJsonValue).AsInteger;
			}
			catch ( Exception E )
			{
				if ( SBUtils.__Global.DefaultExceptionHandler(E) ) 
				throw ;
				else
				Result = Default;
			}
		}
		return Result;
	}

	public TElJsonObject GetObject(string Name)
	{
		TElJsonObject Result;
		TElJsonEntity Intf;
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonObject) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = Intf as TElJsonObject;
		return Result;
	}

	/// <summary>
	/// Rejects an empty name, then returns null if the name is missing or its entry is not an
	/// object.
	/// </summary>
	public TElJsonObject GetObjectIfExists(string Name)
	{
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		TElJsonObject Result;
		int Index = 0;
		object Entry;
		Result = null;
		Index = FValues.IndexOf(Name);
		if ( Index >= 0 ) 
		{
			Entry = FValues.get_Objects(Index);
			if ( Entry is TElJsonObject ) 
			Result = Entry as TElJsonObject;
		}
		return Result;
	}

	/// <summary>
	/// Reads the member as an integer Unix time. A missing name throws.
	/// </summary>
	public DateTime GetNumericDateValue(string Name)
	{
		DateTime Result;
		Result = SBUtils.__Global.UnixTimeToDateTime(this.GetIntegerValue(Name));
		return Result;
	}

	/// <summary>
	/// Default is turned into Unix time, passed as the integer default, and converted back. So for
	/// a missing name the result is Default after a round trip through the integer form.
	/// </summary>
	public DateTime GetNumericDateValue(string Name, DateTime Default)
	{
		DateTime Result;
		Result = SBUtils.__Global.UnixTimeToDateTime(this.GetIntegerValue(Name, SBUtils.__Global.DateTimeToUnixTime(Default)));
		return Result;
	}

	public string GetStringValue(string Name)
	{
		string Result;
		TElJsonEntity Intf;
		if ( SBStrUtils.__Global.StringIsEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		Intf = this.GetValue(Name);
		if ( ! (Intf is TElJsonValue) ) 
		throw new EElJsonError("Not expected type of the value");
		Result = (Intf as TElJsonValue).AsString;
		return Result;
	}

	/// <summary>
	/// Does not reject an empty name. It returns Default for a missing name, a non-scalar entry, or
	/// a JSON null. Errors from AsString are not caught.
	/// </summary>
	public string GetStringValue(string Name, string Default)
	{
		string Result;
		TElJsonEntity Intf;
		Intf = this.GetValueIfExists(Name);
		if ( Intf == null || ! (Intf is TElJsonValue) )
		Result = Default;
		else
		if ( (Intf as TElJsonValue).IsNull ) 
		Result = Default;
		else
		Result = (Intf as TElJsonValue).AsString;
		return Result;
	}

	public TElJsonEntity GetValueIfExists(string Name)
	{
		int Index = 0;
		Index = FValues.IndexOf(Name);
		if ( Index >= 0 ) 
		return FValues.get_Objects(Index) as TElJsonEntity;
		else
		return null;
	}

	public int IndexOf(string Name)
	{
		int  Result = 0;
		Result = FValues.IndexOf(Name);
		return Result;
	}

	/// <summary>
	/// True only for a scalar entry marked null. It is false for missing names and for arrays or
	/// objects.
	/// </summary>
	public bool IsNullValue(string Name)
	{
		bool Result;
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		Result = (Element is TElJsonValue) && (Element as TElJsonValue).IsNull;
		return Result;
	}

	/// <summary>
	/// Returns the index the entry had before it was removed.
	/// </summary>
	public int Remove(string Name)
	{
		int Result = 0;
		Result = FValues.IndexOf(Name);
		if ( Result < 0 ) 
		throw new EElJsonError(string.Format("Name \"{0}\" was not found", 
		new object[] {Name}));
		FValues.RemoveAt(Result);
		return Result;
	}

	public string NameAtIndex(int Index)
	{
		string Result = null;
		if ( Index < 0 || Index >= FValues.Count ) 
		throw new EElJsonError(string.Format("Value index out of bounds: {0}", 
		new object[] {Index}));
		Result = FValues[Index];
		return Result;
	}

	public TElJsonEntity ValueAtIndex(int Index)
	{
		TElJsonEntity Result;
		if ( Index < 0 || Index >= FValues.Count ) 
		throw new EElJsonError(string.Format("Value index out of bounds: {0}", 
		new object[] {Index}));
		Result = FValues.get_Objects(Index) as TElJsonEntity;
		return Result;
	}

	public bool ValueExists(string Name)
	{
		bool  Result;
		Result = FValues.IndexOf(Name) >= 0;
		return Result;
	}

	/// <summary>
	/// If the name is missing, a new array built from Value is added. If an array exists, it is
	/// reassigned in place. An entry of another class causes a throw rather than being replaced.
	/// </summary>
	public void SetArray(string Name, TElJsonArray Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			TElJsonArray NewArray;
			Element = NewArray = new TElJsonArray(Value);
			FValues.AddObject(Name, NewArray);
		}
		else
		if ( Element is TElJsonArray ) 
		(Element as TElJsonArray).Assign(Value);
		else
		throw new EElJsonError("Not expected type of the value");
	}

	public void SetArray(string Name, SBStringList.TElStringList Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			TElJsonArray NewArray;
			Element = NewArray = new TElJsonArray(Value);
			FValues.AddObject(Name, NewArray);
		}
		else
		if ( Element is TElJsonArray ) 
		(Element as TElJsonArray).AssignStringList(Value);
		else
		throw new EElJsonError("Not expected type of the value");
	}

	/// <summary>
	/// The scalar setters all work the same way: create the entry, or update an existing scalar in
	/// place. If the name holds an array or object, they throw instead of replacing it.
	/// </summary>
	public void SetBooleanValue(string Name, bool Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			Element = new TElJsonValue(Value);
			FValues.AddObject(Name, Element);
		}
		else
		if ( Element is TElJsonValue ) 
		(Element as TElJsonValue).AsBoolean = Value;
		else
		throw new EElJsonError("Not expected type of the value");
	}

	public void SetDoubleValue(string Name, double Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			Element = new TElJsonValue(Value);
			FValues.AddObject(Name, Element);
		}
		else
		if ( Element is TElJsonValue ) 
		(Element as TElJsonValue).AsNumber = Value;
		else
		throw new EElJsonError("Not expected type of the value");
	}

	/// <summary>
	/// Unlike the other setters, this replaces an array or object entry with a new scalar. It then
	/// marks either the new or the existing scalar as null.
	/// </summary>
	public void SetNullValue(string Name)
	{
		int Index = 0;
		TElJsonEntity Element;
		Index = FValues.IndexOf(Name);
		if ( Index >= 0 ) 
		{
			Element = FValues.get_Objects(Index) as TElJsonEntity;
			if ( ! (Element is TElJsonValue) ) 
			{
				Element = new TElJsonValue();
				FValues.set_Objects(Index, Element);
			}
		}
		else
		{
			Element = new TElJsonValue();
			FValues.AddObject(Name, Element);
		}
		(Element as TElJsonValue).IsNull = true;
	}

	public void SetIntegerValue(string Name, long Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			Element = new TElJsonValue(Value);
			FValues.AddObject(Name, Element);
		}
		else
		if ( Element is TElJsonValue ) 
		(Element as TElJsonValue).AsInteger = Value;
		else
		throw new EElJsonError("Not expected type of the value");
	}

	/// <summary>
	/// The date is stored as an integer Unix time, which the GetNumericDateValue overloads read
	/// back.
	/// </summary>
	public void SetNumericDateValue(string Name, DateTime Value)
	{
		this.SetIntegerValue(Name, SBUtils.__Global.DateTimeToUnixTime(Value));
	}

	/// <summary>
	/// Mirrors SetArray: add a new object built from Value, reassign an existing object, or throw
	/// for any other class.
	/// </summary>
	public void SetObject(string Name, TElJsonObject Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			TElJsonObject NewObject;
			Element = NewObject = new TElJsonObject(Value);
			FValues.AddObject(Name, NewObject);
		}
		else
		if ( Element is TElJsonObject ) 
		(Element as TElJsonObject).Assign(Value);
		else
		throw new EElJsonError("Not expected type of the value");
	}

	public void SetStringValue(string Name, string Value)
	{
		TElJsonEntity Element;
		Element = this.GetValueIfExists(Name);
		if ( Element == null ) 
		{
			Element = new TElJsonValue(Value);
			FValues.AddObject(Name, Element);
		}
		else
		if ( Element is TElJsonValue ) 
		(Element as TElJsonValue).AsString = Value;
		else
		throw new EElJsonError("Not expected type of the value");
	}

	public TElJsonEntity GetValue(string Name)
	{
		TElJsonEntity Result;
		int Index = 0;
		Index = FValues.IndexOf(Name);
		if ( Index < 0 ) 
		throw new EElJsonError(string.Format("Name \"{0}\" was not found", 
		new object[] {Name}));
		Result = FValues.get_Objects(Index) as TElJsonEntity;
		return Result;
	}

	/// <summary>
	/// Stores the given entity reference itself, not a clone. An existing entry of any class is
	/// replaced. Empty names and null values are rejected.
	/// </summary>
	public void SetValue(string Name, TElJsonEntity AValue)
	{
		int Index = 0;
		if ( string.IsNullOrEmpty(Name) ) 
		throw new EElJsonError("Empty value name not allowed");
		if ( AValue == null ) 
		throw new EElJsonError("Nil values not allowed");
		Index = FValues.IndexOf(Name);
		if ( Index < 0 ) 
		FValues.AddObject(Name, AValue);
		else
		FValues.set_Objects(Index, AValue);
	}

	/// <summary>
	/// Always compact output, since an object passes Write's root check.
	/// </summary>
	public string GetText()
	{
		string Result;
		Result = this.Write();
		return Result;
	}

	/// <summary>
	/// Parses into a temporary entity and copies it only if it is an object. The temporary is freed
	/// in the finally block. A parse error or an array root throws and leaves this object
	/// unchanged.
	/// </summary>
	public void SetText(string Value)
	{
		TElJsonEntity Intf;
		Intf = TElJsonEntity.Read(Value);
		try
		{
			if ( Intf is TElJsonObject ) 
			Assign(Intf as TElJsonObject);
			else
			throw new EElJsonError("Not expected type of the value");
		}
		finally
		{
		object TempObject = Intf;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			Intf = (TElJsonEntity)(TempObject);
		}
	}

	/// <summary>
	/// The getter throws for a missing name. The setter stores the reference through SetValue.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("Value")]
	public TElJsonEntity this[string Name]
	{
		get
		{
			return GetValue(Name);
		}
		set
		{
			SetValue(Name, value);
		}
	}

	public int Count
	{
		get { return GetCount(); } 
	}

    public bool SortValues
	{
		get { return GetSortValues(); } 
		set { SetSortValues(value); } 
	}

    public string Text
	{
		get { return GetText(); } 
		set { SetText(value); } 
	}
}

/// <summary>
/// Base of the JSON tree. Subclasses implement the Read/Write pair that calls itself recursively.
/// The static Read overloads pick the root class and start parsing.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public abstract class TElJsonEntity: TSBDisposableBase
{
	protected internal abstract void Read(string Text, ref int Index, int LastIndex);

	protected internal abstract string Write(bool WrapLines, char IndentChar, byte CharsPerIndentLevel, ushort IndentLevel);

	public abstract void Assign(TElJsonEntity Source);

	public abstract TElJsonEntity Clone();

	/// <summary>
	/// Rejects null or empty text, and accepts only a root starting with '{' or '['. Characters
	/// after the root's closing bracket are not examined.
	/// </summary>
	public static TElJsonEntity Read(string Text)
	{
		TElJsonEntity Result;
		int Index;
		int LastIndex;
		if ( string.IsNullOrEmpty(Text) ) 
		throw new EElJsonError("Invalid JSON text format");
		Index = 0;
		LastIndex = Text.Length - 1;
		__Global.SkipWhitespaces(Text, ref Index, LastIndex);
		// After skipping leading whitespace, sitting on or past the last character means at most
		// one character is left, too little for a complete object or array.
		if ( Index >= LastIndex ) 
		throw new EElJsonError("Invalid JSON text format");
		Result = null;
		if ( Text[Index] == '{' ) 
		Result = new TElJsonObject();
		else
		if ( Text[Index] == '[' ) 
		Result = new TElJsonArray();
		else
		throw new EElJsonError(string.Format("Invalid character \"{0}\" at position {1}", 
		new object[] {Text[Index], 
		    Index}));
		// On failure the partly built root is freed before the exception is rethrown.
		try
		{
			Result.Read(Text, ref Index, LastIndex);
		}
		catch ( Exception  )
		{
		object TempObject = Result;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			Result = (TElJsonEntity)(TempObject);
			throw ;
		}
		return Result;
	}

	/// <summary>
	/// Parses the whole buffer. A null buffer is passed on with length 0.
	/// </summary>
	public static TElJsonEntity Read(byte[] Buffer)
	{
		TElJsonEntity Result;
		int BufferLength;
		if ( Buffer != null ) 
		BufferLength = Buffer.Length;
		else
		BufferLength = 0;
		Result = Read(Buffer, 0, BufferLength);
		return Result;
	}

	/// <summary>
	/// Length is clamped to the end of the buffer, and fewer than 2 bytes are rejected. Zero bytes
	/// among the first two (or four) are taken as a UTF-16 or UTF-32 layout and rejected. For
	/// example, 7B 00 22 00 reports UTF-16LE, and 7B 00 00 00 reports UTF-32LE.
	/// </summary>
	public static TElJsonEntity Read(byte[] Buffer, int StartIndex, int Length)
	{
		TElJsonEntity Result;
		byte Char1;
		byte Char2;
		byte[] Str = null;
		if ( StartIndex + Length > ((System.Array)(Buffer)).Length ) 
		Length = ((System.Array)(Buffer)).Length - StartIndex;
		if ( Length < 2 ) 
		throw new EElJsonError("Invalid JSON text format");
		Char1 = Buffer[StartIndex];
		Char2 = Buffer[StartIndex + 1];
		if ( Char1 == 0 && Char2 == 0 ) 
		throw new EElJsonError(string.Format("Unsupported encoding detected {0}", 
		new object[] {"UTF-32BE"}));
		else
		if ( Char1 == 0 && Char2 != 0 ) 
		throw new EElJsonError(string.Format("Unsupported encoding detected {0}", 
		new object[] {"UTF-16BE"}));
		else
		if ( Char1 != 0 && Char2 == 0 ) 
		{
			// If the first byte is non-zero and the second is zero, every path in this block
			// throws. Only buffers with no zero in the first two bytes go on to be decoded.
			if ( Length < 4 ) 
			throw new EElJsonError("Invalid JSON text format");
			Char1 = Buffer[StartIndex + 2];
			Char2 = Buffer[StartIndex + 3];
			if ( Char1 == 0 && Char2 == 0 ) 
			throw new EElJsonError(string.Format("Unsupported encoding detected {0}", 
			new object[] {"UTF-32LE"}));
			else
			if ( Char1 == 0 || Char2 != 0 ) 
			throw new EElJsonError("Unknown encoding detected");
			else
			throw new EElJsonError(string.Format("Unsupported encoding detected {0}", 
			new object[] {"UTF-16LE"}));
		}
		// The slice is copied into a temporary array and decoded as UTF-8 before parsing.
		SBUtils.__Global.SetLength(ref Str, Length);
		SBUtils.__Global.SBMove(Buffer, StartIndex, Str, 0, Length);
		Result = Read(SBStrUtils.__Global.UTF8ToStr(Str));
		SBUtils.__Global.ReleaseArray(ref Str);
		return Result;
	}

	/// <summary>
	/// Only an object or array can be a root. A scalar TElJsonValue throws.
	/// </summary>
	public string Write()
	{
		string Result;
		if ( !(this is TElJsonObject) && !(this is TElJsonArray) ) 
		throw new EElJsonError(string.Format("Invalid class of JSON root element ({0})", 
		new object[] {this.GetType().FullName}));
		Result = Write(false, '\x0', 0, 0);
		return Result;
	}

	/// <summary>
	/// CharsPerIndentLevel is narrowed to a byte, so in the default unchecked context 256 becomes
	/// 0.
	/// </summary>
	public string Write(char IndentChar, int CharsPerIndentLevel)
	{
		string Result;
		if ( !(this is TElJsonObject) && !(this is TElJsonArray) ) 
		throw new EElJsonError(string.Format("Invalid class of JSON root element ({0})", 
		new object[] {this.GetType().FullName}));
		Result = Write(true, IndentChar, (byte)CharsPerIndentLevel, 0);
		return Result;
	}

	/// <summary>
	/// Writes the compact UTF-8 bytes at StartIndex and returns their count. The buffer grows only
	/// when the free space is too small. For example, a length of 10, StartIndex 4 and 8 bytes
	/// gives 8 &gt; 6, so it is resized to 12. A null buffer counts as length 0.
	/// </summary>
	public int Write(ref byte[] Buffer, int StartIndex)
	{
		int Result;
		byte[] Str = null;
		Str = SBStrUtils.__Global.StrToUTF8(this.Write());
		if ( Str != null ) 
		Result = Str.Length;
		else
		Result = 0;
		int BufferLength;
		if ( Buffer != null ) 
		BufferLength = Buffer.Length;
		else
		BufferLength = 0;
		if ( Result > BufferLength - StartIndex ) 
		SBUtils.__Global.SetLength(ref Buffer, StartIndex + Result);
		SBUtils.__Global.SBMove(Str, 0, Buffer, StartIndex, Result);
		SBUtils.__Global.ReleaseArray(ref Str);
		return Result;
	}

	/// <summary>
	/// Same as the compact buffer overload, but with indented text.
	/// </summary>
	public int Write(char IndentChar, int CharsPerIndentLevel, ref byte[] Buffer, int StartIndex)
	{
		int Result;
		byte[] Str = null;
		Str = SBStrUtils.__Global.StrToUTF8(this.Write(IndentChar, CharsPerIndentLevel));
		if ( Str != null ) 
		Result = Str.Length;
		else
		Result = 0;
		int BufferLength;
		if ( Buffer != null ) 
		BufferLength = Buffer.Length;
		else
		BufferLength = 0;
		if ( Result > BufferLength - StartIndex ) 
		SBUtils.__Global.SetLength(ref Buffer, StartIndex + Result);
		SBUtils.__Global.SBMove(Str, 0, Buffer, StartIndex, Result);
		SBUtils.__Global.ReleaseArray(ref Str);
		return Result;
	}

	/// <summary>
	/// Writes all the UTF-8 bytes of the compact text to the stream and returns their count.
	/// </summary>
	public int Write(Stream Stream)
	{
		int Result;
		byte[] Str = null;
		Str = SBStrUtils.__Global.StrToUTF8(this.Write());
		if ( Str != null ) 
		Result = Str.Length;
		else
		Result = 0;
		Stream.Write(Str, 0, Result);
		SBUtils.__Global.ReleaseArray(ref Str);
		return Result;
	}

	/// <summary>
	/// Same as the compact stream overload, but with indented text.
	/// </summary>
	public int Write(char IndentChar, int CharsPerIndentLevel, Stream Stream)
	{
		int Result;
		byte[] Str = null;
		Str = SBStrUtils.__Global.StrToUTF8(this.Write(IndentChar, CharsPerIndentLevel));
		if ( Str != null ) 
		Result = Str.Length;
		else
		Result = 0;
		Stream.Write(Str, 0, Result);
		SBUtils.__Global.ReleaseArray(ref Str);
		return Result;
	}
}
}
