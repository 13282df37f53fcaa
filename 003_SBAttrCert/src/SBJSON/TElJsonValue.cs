using System;
using System.Globalization;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBJSON
{
	/// <summary>
	/// A JSON scalar: null, a boolean, a number or a string. A number keeps its text as read or
	/// set (FValue) beside its double value (FNumber), so integers beyond a double's precision
	/// come back unchanged. A new value without an argument is null.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElJsonValue : TElJsonEntity
	{
		private const int vtNull = 0;
		private const int vtBoolean = 1;
		private const int vtNumber = 2;
		private const int vtString = 3;

		private int FType;
		protected internal bool FBoolean;
		protected internal double FNumber;
		protected internal string FValue;

		public TElJsonValue() : base()
		{
			FType = vtNull;
			FValue = "";
		}

		public TElJsonValue(bool Value) : this()
		{
			AsBoolean = Value;
		}

		public TElJsonValue(double Value) : this()
		{
			AsNumber = Value;
		}

		public TElJsonValue(long Value) : this()
		{
			AsInteger = Value;
		}

		public TElJsonValue(string Value) : this()
		{
			AsString = Value;
		}

		private static bool IsNumberText(string S)
		{
			// JSON number: -?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?
			int I = 0;
			int N = S.Length;
			if (I < N && S[I] == '-')
				I++;
			if (I >= N || S[I] < '0' || S[I] > '9')
				return false;
			if (S[I] == '0')
				I++;
			else
				while (I < N && S[I] >= '0' && S[I] <= '9')
					I++;
			if (I < N && S[I] == '.')
			{
				I++;
				if (I >= N || S[I] < '0' || S[I] > '9')
					return false;
				while (I < N && S[I] >= '0' && S[I] <= '9')
					I++;
			}
			if (I < N && (S[I] == 'e' || S[I] == 'E'))
			{
				I++;
				if (I < N && (S[I] == '+' || S[I] == '-'))
					I++;
				if (I >= N || S[I] < '0' || S[I] > '9')
					return false;
				while (I < N && S[I] >= '0' && S[I] <= '9')
					I++;
			}
			return I == N;
		}

		/// <summary>
		/// Reads one scalar at Index: a quoted string, true, false, null or a number.
		/// </summary>
		protected internal override void Read(string Text, ref int Index, int LastIndex)
		{
			if (!__Global.SkipWhitespaces(Text, ref Index, LastIndex))
				throw new EElJsonError("Invalid JSON text format");
			char C = Text[Index];
			if (C == '"')
			{
				AsString = __Global.ExtractQuotedString(Text, ref Index, LastIndex);
				return;
			}
			int Start = Index;
			while (Index <= LastIndex && ((Text[Index] >= 'a' && Text[Index] <= 'z') || (Text[Index] >= 'A' && Text[Index] <= 'Z') ||
				(Text[Index] >= '0' && Text[Index] <= '9') || Text[Index] == '-' || Text[Index] == '+' || Text[Index] == '.'))
				Index = Index + 1;
			string Token = Text.Substring(Start, Index - Start);
			if (Token == "true")
				AsBoolean = true;
			else if (Token == "false")
				AsBoolean = false;
			else if (Token == "null")
				IsNull = true;
			else if (Token.Length > 0 && IsNumberText(Token))
			{
				FType = vtNumber;
				FValue = Token;
				FNumber = double.Parse(Token, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			else
				throw new EElJsonError(string.Format("Invalid character \"{0}\" at position {1}", new object[] { C, Start }));
		}

		protected internal override string Write(bool WrapLines, char IndentChar, byte CharsPerIndentLevel, ushort IndentLevel)
		{
			switch (FType)
			{
				case vtBoolean:
					return FBoolean ? "true" : "false";
				case vtNumber:
					return FValue;
				case vtString:
					return __Global.QuoteString(FValue);
				default:
					return "null";
			}
		}

		public override void Assign(TElJsonEntity Source)
		{
			if (Source is TElJsonValue)
			{
				TElJsonValue V = Source as TElJsonValue;
				FType = V.FType;
				FBoolean = V.FBoolean;
				FNumber = V.FNumber;
				FValue = V.FValue;
			}
		}

		public override TElJsonEntity Clone()
		{
			TElJsonValue Result = new TElJsonValue();
			Result.Assign(this);
			return Result;
		}

		public bool IsNull
		{
			get { return FType == vtNull; }
			set
			{
				// Clearing the flag of a null value leaves an empty string.
				if (value)
				{
					FType = vtNull;
					FValue = "";
				}
				else if (FType == vtNull)
				{
					FType = vtString;
					FValue = "";
				}
			}
		}

		public bool IsBoolean
		{
			get { return FType == vtBoolean; }
		}

		public bool IsNumber
		{
			get { return FType == vtNumber; }
		}

		public bool IsString
		{
			get { return FType == vtString; }
		}

		/// <summary>
		/// A number reads as true when not zero; a string "true" or "false" (any case) reads as
		/// that; anything else throws.
		/// </summary>
		public bool AsBoolean
		{
			get
			{
				switch (FType)
				{
					case vtBoolean:
						return FBoolean;
					case vtNumber:
						return FNumber != 0;
					case vtString:
						if (string.Equals(FValue, "true", StringComparison.OrdinalIgnoreCase))
							return true;
						if (string.Equals(FValue, "false", StringComparison.OrdinalIgnoreCase))
							return false;
						break;
				}
				throw new EElJsonError("Not expected type of the value");
			}
			set
			{
				FType = vtBoolean;
				FBoolean = value;
				FValue = "";
			}
		}

		/// <summary>
		/// A string is read as a number in the invariant culture; a boolean gives 1 or 0; null and
		/// text that is not a number throw.
		/// </summary>
		public double AsNumber
		{
			get
			{
				double Result;
				switch (FType)
				{
					case vtNumber:
						return FNumber;
					case vtBoolean:
						return FBoolean ? 1 : 0;
					case vtString:
						if (double.TryParse(FValue, NumberStyles.Float, CultureInfo.InvariantCulture, out Result))
							return Result;
						break;
				}
				throw new EElJsonError("Not expected type of the value");
			}
			set
			{
				FType = vtNumber;
				FNumber = value;
				FValue = value.ToString("R", CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// An integral number text is read exactly; a fractional one is cut toward zero.
		/// </summary>
		public long AsInteger
		{
			get
			{
				long Result;
				switch (FType)
				{
					case vtNumber:
						if (long.TryParse(FValue, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out Result))
							return Result;
						return (long)FNumber;
					case vtBoolean:
						return FBoolean ? 1 : 0;
					case vtString:
						if (long.TryParse(FValue, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out Result))
							return Result;
						double D;
						if (double.TryParse(FValue, NumberStyles.Float, CultureInfo.InvariantCulture, out D))
							return (long)D;
						break;
				}
				throw new EElJsonError("Not expected type of the value");
			}
			set
			{
				FType = vtNumber;
				FNumber = value;
				FValue = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A number gives its text and a boolean "true" or "false"; null throws.
		/// </summary>
		public string AsString
		{
			get
			{
				switch (FType)
				{
					case vtString:
					case vtNumber:
						return FValue;
					case vtBoolean:
						return FBoolean ? "true" : "false";
				}
				throw new EElJsonError("Not expected type of the value");
			}
			set
			{
				FType = vtString;
				FValue = value == null ? "" : value;
			}
		}
	}
}
