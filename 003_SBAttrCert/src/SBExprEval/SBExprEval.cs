/*
 * Parses an expression string into a tree of nodes and evaluates that tree on demand.
 * TElCustomExpressionEvaluator runs a recursive precedence-climbing parser when Expression changes
 * or a result is first needed, and it keeps the root node. Reading ResultValue walks the tree,
 * where constant, variable, function and operation nodes each produce a value. Variable and
 * function nodes hold the evaluator and call back into its virtual GetVariableValue and
 * GetFunctionResult. TElExpressionEvaluator routes those calls to events, and
 * TElBuiltinExpressionEvaluator first answers from its Variables dictionary and a set of built-in
 * functions. Errors surface as EElExprEvalError subclasses that carry a character position.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using SBUtils;
using SBStrUtils;
using SBConstants;
using System.Collections.Concurrent;
using SBDictionary;

namespace SBExprEval
{
	/// <summary>
	/// Enum order matters: values index the __Global Precedences, Operands and operator-text
	/// tables, and FindOperation scans them in this order, so opNoop must stay last as its stop
	/// value and its not-found result.
	/// </summary>
	public enum TElExprOperation
	{
		opEQ, opNEQ, opGEQ, opLEQ, opGT, opLT, opNot, opAnd, opOr, opMinus, opPlus, opSubtract, opMultiply, opDivide, opModulo, opConcat, opNoop
	}

	/// <summary>
	/// Value starts as null, and whatever the handler leaves in it becomes the variable's value.
	/// </summary>
	public delegate void TElExprVarNeededEvent(object Sender, string Name,
		ref object Value);

	/// <summary>
	/// Args holds the already evaluated arguments in call order; the handler stores the function's
	/// result in Value, which starts as null.
	/// </summary>
	public delegate void TElExprFuncCallEvent(object Sender, string Name,
		object[] Args, ref object Value);

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElExprEvalError : ESecureBlackboxError
	{
	    /// <summary>
	    /// Character index into the expression at which the error was detected.
	    /// </summary>
	    private uint FPosition;
	
		/// <summary>
		/// All expression errors share one error code; only the message, its argument and the
		/// position differ.
		/// </summary>
		public EElExprEvalError(string Msg, string Args, int aPosition)
			: base(135169/*SB_ERROR_EL_INVALID_EXPRESSION*/, 0, Msg, Args)
		{
			FPosition = (uint)aPosition;
		}
		
		public uint Position
		{
			get { return FPosition; }
			set { FPosition = value; }
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class EElExprParsingError : EElExprEvalError
	{
		public EElExprParsingError(string Msg, string Args, int aPosition)
			: base(Msg, Args, aPosition)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class EElExprCalcError : EElExprEvalError
	{
		public EElExprCalcError(string Msg, string Args, int aPosition)
			: base(Msg, Args, aPosition)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomExpressionEvaluator : TSBComponentBase
	{
	    private string FExpression = "";

	    /// <summary>
	    /// Root of the parsed tree; it stays null until a non-empty expression has parsed.
	    /// </summary>
	    private TElCustomExpNode FRoot;

	
		/// <summary>
		/// Reparses only when the text changes, so assigning the same string again keeps the
		/// current tree. A parse error propagates out of the setter after FExpression has already
		/// taken the new text, while FRoot keeps the previous tree.
		/// </summary>
		protected internal virtual void SetExpression(string Value)
		{
			if (FExpression != Value)
			{
				FExpression = Value;
				Prepare();
			}
		}
		
		/// <summary>
		/// Parsing starts at position 0 with no terminator characters and the loosest limit of 100,
		/// so the whole string has to form one expression.
		/// </summary>
		protected internal void Prepare()
		{
			try
			{
				int aPos = 0;
				FRoot = ParseExpression(FExpression, ref aPos, "", 100);
			}
			catch (Exception E)
			{
				throw;
			}
		}
		
		/// <summary>
		/// An empty expression parses to null, so the result is null and Prepare runs again on
		/// every read. Each call walks the tree anew, so variables and functions are fetched again
		/// every time.
		/// </summary>
		protected internal object GetResult()
		{
			if (FRoot == null)
				Prepare();
			if (FRoot != null)
				return FRoot.GetValue();
			else
				return null;
		}
		
		/// <summary>
		/// Default hooks return null; subclasses override them, and variable and function nodes
		/// call them during evaluation.
		/// </summary>
		protected internal virtual object GetFunctionResult(string Name,
			object[] Arguments)
		{
			object result = null;
			return result;
		}

		protected internal virtual object GetVariableValue(string Name)
		{
			object result = null;
			return result;
		}

		public TElCustomExpressionEvaluator(TSBComponentBase Owner)
		{
		}

		public TElCustomExpressionEvaluator() : this(null)
		{
		}
		
		public override void Destroy()
		{
			base.Destroy();
		}
		
		protected internal TElCustomExpNode Root
		{
			get { return FRoot; }
		}
		
		public string Expression
		{
			get { return FExpression; }
			set { SetExpression(value); }
		}
		
		public object ResultValue
		{
			get { object result = GetResult(); return result; }
		}
		
		/// <summary>
		/// Precedence climbing: it parses one operand and then absorbs binary operators whose
		/// precedence value is at most Precedence, parsing each right side with that value minus 1.
		/// Smaller values therefore bind tighter, and equal values associate left. For a-b-c, the
		/// inner call for b has limit p-1, meets the second '-' with value p, rewinds and returns
		/// b, so the outer loop builds (a-b) and then (a-b)-c. Terms lists characters that end this
		/// sub-expression and that are left for the caller.
		/// </summary>
		private TElCustomExpNode ParseExpression(string Str, ref int CurrPos,
			string Terms, sbyte Precedence)
		{
			TElCustomExpNode result = null;
			int aPos = 0;
			string aTerm = "";
			TElExprOperation TestOp;

			SkipLeadingSpaces(ref CurrPos, Str);
			// An empty operand, such as the inside of '()' or an empty top-level string, yields a
			// null node.
			if (IsTerm(CurrPos, Str, Terms))
				return result;

			// A one-operand operator found here is a prefix operator. Its operand is parsed with
			// that operator's own precedence as the limit, so binary operators with a value up to
			// it are pulled into the operand.
			TestOp = FindOperation(1, Str, ref CurrPos);
			if (TestOp != TElExprOperation.opNoop)
			{
				result = new TElOperationExpNode(TestOp,
					ParseExpression(Str, ref CurrPos, Terms, __Global.Precedences[
					(int)TestOp]),
					null);
			}
			else if (Str[CurrPos] == '(')
			{
				// Steps over '(' and parses the inside with the limit reset to 100, then steps
				// over the closing character.
				CurrPos = CurrPos + 1;
				result = ParseExpression(Str, ref CurrPos, ")", 100);
				CurrPos = CurrPos + 1;
			}
			else if (((Str[CurrPos] >= '0') && (Str[CurrPos] <= '9')) || Str[CurrPos] == '"' ||
				(Str[CurrPos] == '\''))
			{
				// Quoted strings accept either quote kind, and anything starting with a digit is
				// read as a number.
				if (Str[CurrPos] == '\'')
					result = new TElConstantExpNode(ExtractStrParam('\'',
						Str, ref CurrPos));
				else if (Str[CurrPos] == '"')
					result = new TElConstantExpNode(ExtractStrParam('"', Str,
						ref CurrPos));
				else
					result = new TElConstantExpNode(__Global.StrToNumber(
						ExtractNumber(ref CurrPos, Str)));
			}
			else
			{
				// NULL, TRUE and FALSE match case-insensitively. Any other name is a function call
				// when the next non-space character is '(' and a variable otherwise.
				aTerm = SBStrUtils.Unit.StringTrim(ExtractIdentifier(ref CurrPos, Str));
				if (SBStrUtils.Unit.StringToUpper(aTerm) == "NULL")
					result = new TElConstantExpNode(null);
				else if (SBStrUtils.Unit.StringToUpper(aTerm) == "TRUE")
					result = new TElConstantExpNode(true);
				else if (SBStrUtils.Unit.StringToUpper(aTerm) == "FALSE")
					result = new TElConstantExpNode(false);
				else
				{
					SkipLeadingSpaces(ref CurrPos, Str);
					if ((CurrPos <= (Str != null ? Str.Length : 0) - 1) &&
						(Str[CurrPos] == '('))
					{
						result = new TElFunctionExpNode(this, aTerm);
						CurrPos = CurrPos + 1;
						SkipLeadingSpaces(ref CurrPos, Str);
						// An empty call such as f() is recognised by ')' after the spaces.
						// Otherwise each argument is parsed up to ',' or ')', the terminator is
						// stepped over, and the loop stops once that terminator was ')'.
						if (Str[CurrPos] == ')')
							CurrPos = CurrPos + 1;
						else
							while (true)
							{
								(result as TElFunctionExpNode).AddArgument(
									ParseExpression(Str, ref CurrPos, ",)",
									100));

								aPos = CurrPos;
								CurrPos = CurrPos + 1;

								if (Str[aPos] == ')')
									break;
								SkipLeadingSpaces(ref CurrPos, Str);
							}
					}
					else
						result = new TElVariableExpNode(this, aTerm);
				}
			}
			SkipLeadingSpaces(ref CurrPos, Str);
			while (true)
			{
				// Stop at a terminator of this level, or at the end when there is none; otherwise
				// the next token has to be a binary operator.
				if (IsTerm(CurrPos, Str, Terms))
					break;
				// Marks the position before the spaces and the operator, so the operator can be
				// handed back to a caller with a looser limit.
				aPos = CurrPos;
				SkipLeadingSpaces(ref CurrPos, Str);
				TestOp = FindOperation(2, Str, ref CurrPos);
				// Text that is not a known operator is reported along with the following run of
				// non-space characters.
				if (TestOp == TElExprOperation.opNoop)
					throw new EElExprParsingError(
						"Invalid operation: {0}", ExtractToken(ref CurrPos,
						Str), CurrPos);
				// The operator belongs to this level, and its right side is parsed with a strictly
				// tighter limit.
				if (__Global.Precedences[(int)TestOp] <= Precedence)
				{
					result = new TElOperationExpNode(TestOp, result,
						ParseExpression(Str, ref CurrPos, Terms,
						(sbyte)(__Global.Precedences[(int)TestOp] - 1)));
				}
				else
				{
					// The operator binds looser than this level allows, so rewind and let the
					// caller's loop read it again.
					CurrPos = aPos;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Skips characters with codes 1 to 32, which are control characters and space; NUL is not
		/// skipped.
		/// </summary>
		private void SkipLeadingSpaces(ref int CurrPos, string Str)
		{
			while (CurrPos <= (Str != null ? Str.Length : 0) - 1)
			{
				if ((Str[CurrPos] >= 1) && (Str[CurrPos] <= 32))
					CurrPos = CurrPos + 1;
				else
					break;
			}
		}

		/// <summary>
		/// Tries the operations in enum order and takes the first whose operand count equals
		/// aOperands and whose Operators1 or non-empty Operators2 text appears at CurrPos. On a
		/// match CurrPos moves past that text; otherwise opNoop comes back and CurrPos is
		/// unchanged. Because the first match wins, a spelling that is a prefix of another must
		/// come later in the enum.
		/// </summary>
		private TElExprOperation FindOperation(int aOperands, string Str,
			ref int CurrPos)
		{
			TElExprOperation result = TElExprOperation.opEQ;
			while (true)
			{
				if (result >= TElExprOperation.opNoop)
					break;
				if (__Global.Operands[(int)result] == (byte)aOperands &&
					aOperands >= 0)
				{
					if (SBStrUtils.Unit.StringEquals(Str, CurrPos, __Global.Operators1[(int)result], 0,
						(__Global.Operators1[(int)result] != null ? __Global.Operators1[(int)result].Length : 0)))
					{
						CurrPos = CurrPos + (__Global.Operators1[(int)result] != null ?
							__Global.Operators1[(int)result].Length : 0);
						break;
					}
					else if (__Global.Operators2[(int)result] != "")
					{
						if (SBStrUtils.Unit.StringEquals(Str, CurrPos, __Global.Operators2[(
							int)result], 0, (__Global.Operators2[(int)result] != null ?
							__Global.Operators2[(int)result].Length : 0)))
						{
							CurrPos = CurrPos + (__Global.Operators2[(int)result] != null ?
								__Global.Operators2[(int)result].Length : 0);
							break;
						}
					}
				}
				result++;
			}
			return result;
		}

		/// <summary>
		/// Collects digits, '.', 'e' and 'E', also taking a '+' or '-' right after the exponent
		/// letter, so '1.5e-3*x' yields '1.5e-3'. The shape is not checked, so '1.2.3' comes back
		/// whole.
		/// </summary>
		private string ExtractNumber(ref int CurrPos, string Str)
		{
			int i = CurrPos;

			while (CurrPos <= (Str != null ? Str.Length : 0) - 1)
			{
				if (((Str[CurrPos] == '.') || (Str[CurrPos] == 'E')
					|| (Str[CurrPos] == 'e') || 
					((Str[CurrPos] >= '0') && (Str[CurrPos] <= '9'))))
				{
					// The sign is only checked when a character follows the exponent letter, which
					// keeps the index in range.
					if (CurrPos < (Str != null ? Str.Length : 0) - 1)
					{
						if (Str[CurrPos] == 'e' || Str[CurrPos] == 'E')
						{
							if (Str[CurrPos + 1] == '-' || Str[CurrPos
								+ 1] == '+')
							{
								CurrPos++;
							}
						}
					}
					CurrPos++;
				}
				else
					break;
			}
			return SBStrUtils.Unit.StringSubstring(Str, i, CurrPos - i);
		}

		/// <summary>
		/// Reads up to the first of ( ) * + , - / &lt; = &gt; or a code from 0 to 32; for example,
		/// 'Count&gt;=3' yields 'Count'.
		/// </summary>
		private string ExtractIdentifier(ref int CurrPos, string Str)
		{
			int i = CurrPos;

			while (CurrPos <= (Str != null ? Str.Length : 0) - 1)
			{
				if (((Str[CurrPos] >= '(') 
					&& (Str[CurrPos] <= '-') 
					|| ((Str[CurrPos] == '/') 
					|| ((Str[CurrPos] == '<') 
					|| ((Str[CurrPos] == '=') 
					|| ((Str[CurrPos] == '>') 
					|| ((Str[CurrPos] >= 0) 
					&& (Str[CurrPos] <= 32))))))))
					break;
				else
					CurrPos = CurrPos + 1;
			}

			return SBStrUtils.Unit.StringSubstring(Str, i, CurrPos - i);
		}

		/// <summary>
		/// Used only for error messages; it returns the run of characters above code 32 starting at
		/// CurrPos.
		/// </summary>
		private string ExtractToken(ref int CurrPos, string Str)
		{
			int i = CurrPos;

			while (CurrPos <= (Str != null ? Str.Length : 0) - 1)
			{
				if (Str[CurrPos] > 32)
					CurrPos = CurrPos + 1;
				else
					break;
			}
			return SBStrUtils.Unit.StringSubstring(Str, i, CurrPos - i);
		}

		/// <summary>
		/// Returns the text between Quote at CurrPos and the next Quote and leaves CurrPos just
		/// past the closing quote, so 'abc' yields abc. There are no escape sequences. Without a
		/// closing quote the text runs to the end of the string, and CurrPos ends one past the
		/// length.
		/// </summary>
		string ExtractStrParam(char Quote, string Str, ref int CurrPos)
		{
			string result;
			int i = CurrPos;

			if (Str[CurrPos] == Quote)
				i = CurrPos + 1;
			else
			{
				result = "";
				return result;
			}
			while (i <= (Str != null ? Str.Length : 0) - 1)
			{
				if (Str[i] == Quote)
					break;
				i = i + 1;
			}

			result = SBStrUtils.Unit.StringSubstring(Str, CurrPos + 1, i - CurrPos - 1);
			CurrPos = i + 1;

			return result;
		}

		/// <summary>
		/// True when the current character is one of Terms. Past the end it is true only if Terms
		/// is empty, so a sub-expression still waiting for a terminator such as ')' throws instead.
		/// </summary>
		private bool IsTerm(int CurrPos, string Str, string Terms)
		{
			int i;
			bool result = CurrPos > (Str != null ? Str.Length : 0) - 1 && 
				SBStrUtils.Unit.StringIsEmpty(Terms);
			
			if (CurrPos <= (Str != null ? Str.Length : 0) - 1)
			{
				i = 0;
				while (!(result || i > (Terms != null ? Terms.Length : 0) - 1))
				{
					result = Str[CurrPos] == Terms[i];
					i++;
				}
			}
			if ((result == false) && (CurrPos > (Str != null ? Str.Length : 0) - 1))
				throw new EElExprParsingError("Unexpected end of expression", 
					"", CurrPos);
			return result;
		}
	}

	/// <summary>
	/// Base node whose GetValue returns null; each subclass computes its own value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomExpNode : TSBDisposableBase
	{
		public virtual object GetValue()
		{
			object result = null;
			return result;
		}
	}

	/// <summary>
	/// Routes variable and function lookups to the OnVariableNeeded and OnFunctionCall events; with
	/// no handler the value is null.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElExpressionEvaluator : TElCustomExpressionEvaluator
	{
		protected TElExprVarNeededEvent FOnVariableNeeded;
		protected TElExprFuncCallEvent FOnFunctionCall;

		protected internal override object GetFunctionResult(string Name, object[] Arguments)
		{
			object result = null;

			if (FOnFunctionCall != null)
				FOnFunctionCall(this, Name, Arguments, ref result);

			return result;
		}

		protected internal override object GetVariableValue(string Name)
		{
			object result = null;

			if (FOnVariableNeeded != null)
				FOnVariableNeeded(this, Name, ref result);

			return result;
		}

		/// <summary>
		/// Handlers combine into one multicast delegate. With several handlers, each receives the
		/// Value left by the previous one.
		/// </summary>
		public event TElExprVarNeededEvent OnVariableNeeded
		{
			add { FOnVariableNeeded = Delegate.Combine(FOnVariableNeeded, value) as TElExprVarNeededEvent; }
			remove { FOnVariableNeeded = Delegate.Remove(FOnVariableNeeded, value) as TElExprVarNeededEvent; }
		}

		public event TElExprFuncCallEvent OnFunctionCall
		{
			add { FOnFunctionCall = Delegate.Combine(FOnFunctionCall, value) as TElExprFuncCallEvent; }
			remove { FOnFunctionCall = Delegate.Remove(FOnFunctionCall, value) as TElExprFuncCallEvent; }
		}

		public TElExpressionEvaluator(TSBComponentBase Owner)
			: base(Owner)
		{
		}

		public TElExpressionEvaluator()
		{
		}
	}

	/// <summary>
	/// Handles a fixed set of functions itself and reads variables from the Variables dictionary
	/// before falling back to the events.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltinExpressionEvaluator : TElExpressionEvaluator
	{
	   /// <summary>
	   /// Variables supplied directly by the caller, consulted before OnVariableNeeded.
	   /// </summary>
	   private TElDictionary FVarList;

		/// <summary>
		/// Needs exactly one argument. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5
		/// gives 4, and the result is an int.
		/// </summary>
		private object HandleRound(object[] Arguments)
		{
			object Result;
			if ((Arguments != null ? Arguments.Length : 0) != 1)
				throw new EElExprCalcError(
					"Wrong number of parameters to function %s",
					"Round", 135170/*SB_ERROR_EL_WRONG_NUMBER_OF_PARAMETERS*/);
			Result = (int)Math.Round(Convert.ToDouble(Arguments[0]));
			return Result;
		}

		/// <summary>
		/// Truncates toward zero, so 2.7 gives 2 and -2.7 gives -2, returned as an int.
		/// </summary>
		private object HandleTrunc(object[] Arguments)
		{
			object result;
			if ((Arguments != null ? Arguments.Length : 0) != 1)
				throw new EElExprCalcError(
					"Wrong number of parameters to function %s",
					"Trunc", 135170/*SB_ERROR_EL_WRONG_NUMBER_OF_PARAMETERS*/);
			if (Convert.ToDouble(Arguments[0]) >= 0)
			result = (int)Math.Floor(Convert.ToDouble(Arguments[0]));
			else
			result = (int)Math.Ceiling(Convert.ToDouble(Arguments[0]));
			return result;
		}

		private object HandleAbs(object[] Arguments)
		{
			object result;
			if ((Arguments != null ? Arguments.Length : 0) != 1)
				throw new EElExprCalcError(
					"Wrong number of parameters to function %s",
					"Abs", 135170/*SB_ERROR_EL_WRONG_NUMBER_OF_PARAMETERS*/);
			// Unlike Round and Trunc, the result stays a double.
			result = Math.Abs(Convert.ToDouble(Arguments[0]));
			return result;
		}

		private object HandleDateBefore(object[] Arguments)
		{
			DateTime Date1, Date2;

			Date1 = new DateTime();
			Date2 = new DateTime();
			__Global.ExtractDateParams(Arguments, "DateBefore", ref Date1, ref Date2);
			return SBUtils.Unit.DateTimeBefore(Date1, Date2);
		}

		private object HandleDateAfter(object[] Arguments)
		{
			DateTime Date1, Date2;

			Date1 = new DateTime();
			Date2 = new DateTime();
			__Global.ExtractDateParams(Arguments, "DateAfter", ref Date1, ref Date2);
			return SBUtils.Unit.DateTimeAfter(Date1, Date2);
		}

		/// <summary>
		/// Returns the absolute difference as a TimeSpan, so argument order does not matter.
		/// </summary>
		private object HandleDateDiff(object[] Arguments)
		{
			DateTime Date1, Date2;

			Date1 = new DateTime();
			Date2 = new DateTime();
			__Global.ExtractDateParams(Arguments, "DateDiff", ref Date1, ref Date2);
			if (Date1 > Date2)
				return Date1 - Date2;
			else
				return Date2 - Date1;
		}

		/// <summary>
		/// Needs at least two arguments, and extra ones are ignored. Arguments that are not strings
		/// become null through the as cast.
		/// </summary>
		private object HandleStringContains(object[] Arguments)
		{
			object result;
			string Arg1, Arg2;
			if ((Arguments != null ? Arguments.Length : 0) < 2)
				throw new EElExprCalcError(
					"Wrong number of parameters to function %s",
					"StringContains", 135170/*SB_ERROR_EL_WRONG_NUMBER_OF_PARAMETERS*/);
			Arg1 = Arguments[0] as string;
			Arg2 = Arguments[1] as string;
			result = SBStrUtils.Unit.StringIndexOf(Arg1, Arg2) >= 0;
			return result;
		}

		/// <summary>
		/// The same argument rules apply as for StringContains.
		/// </summary>
		private object HandleStringIndexOf(object[] Arguments)
		{
			object result;
			string Arg1, Arg2;
			if ((Arguments != null ? Arguments.Length : 0) < 2)
				throw new EElExprCalcError(
					"Wrong number of parameters to function %s",
					"StringIndexOf", 135170/*SB_ERROR_EL_WRONG_NUMBER_OF_PARAMETERS*/);
			Arg1 = Arguments[0] as string;
			Arg2 = Arguments[1] as string;
			result = SBStrUtils.Unit.StringIndexOf(Arg1, Arg2) - 0;
			return result;
		}

		/// <summary>
		/// Names match case-insensitively. Unknown names go to OnFunctionCall with their original
		/// spelling, and an empty name gives null without raising the event.
		/// </summary>
		protected internal override object GetFunctionResult(string Name, 
			object[] Arguments)
		{
			object result = null;
			string aName = SBStrUtils.Unit.StringToUpper(Name);

			if (aName == "DATEBEFORE")
				result = HandleDateBefore(Arguments);
			else if (aName == "DATEAFTER")
				result = HandleDateAfter(Arguments);
			else if (aName == "DATEDIFF")
				result = HandleDateDiff(Arguments);
			else if (aName == "STRINGCONTAINS")
				result = HandleStringContains(Arguments);
			else if (aName == "STRINGINDEXOF")
				result = HandleStringIndexOf(Arguments);
			else if (aName == "TRUNC")
				result = HandleTrunc(Arguments);
			else if (aName == "ROUND")
				result = HandleRound(Arguments);
			else if (aName == "ABS")
				result = HandleAbs(Arguments);
			else if (SBStrUtils.Unit.StringIsEmpty(aName))
				return result;
			else 
				result = base.GetFunctionResult(Name, Arguments);

			return result;
		}

		/// <summary>
		/// A name found in Variables takes precedence; OnVariableNeeded is asked only when that
		/// lookup fails.
		/// </summary>
		protected internal override object GetVariableValue(string Name)
		{
			object result = null;
			object v = null;

			if (FVarList.TryGetValue(Name, ref v))
			{
				result = v;
				return result;
			}
			if (FOnVariableNeeded != null)
				FOnVariableNeeded(this, Name, ref result);
			return result;
		}

		public TElBuiltinExpressionEvaluator()
		{
			FVarList = new TElDictionary();
		}
		
		/// <summary>
		/// Frees the variable dictionary before the base cleanup.
		/// </summary>
		public override void Destroy()
		{
			object obj = FVarList;
			SBUtils.Unit.FreeAndNil(ref obj);
			FVarList = (TElDictionary)obj;
			base.Destroy();
		}
		
		public TElDictionary Variables
		{
			get { return FVarList; }
		}
	}

	/// <summary>
	/// Holds a value fixed at parse time: a string, a parsed number, a boolean or null.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class TElConstantExpNode : TElCustomExpNode
	{
		private object FValue;

		public TElConstantExpNode(object aValue)
		{
			FValue = aValue;
		}
		
		public override object GetValue()
		{
			object result = FValue;
			return result;
		}
	}
	
	/// <summary>
	/// Looks up its value through the evaluator on every evaluation, so changes to variables show
	/// on the next ResultValue read.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class TElVariableExpNode : TElCustomExpNode
	{
		private TElCustomExpressionEvaluator FEvaluator;
		private string FName;

		public TElVariableExpNode(TElCustomExpressionEvaluator aEvaluator, 
			string aName)
		{
			FEvaluator = aEvaluator;
			FName = aName;
		}
		
		public override object GetValue()
		{
			object result = FEvaluator.GetVariableValue(FName);
			return result;
		}

		public string Name
		{
			get { return FName; }
			set { FName = value; }
		}
	}
	
	/// <summary>
	/// A call node that owns its argument nodes and frees them in Destroy.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class TElFunctionExpNode : TElCustomExpNode
	{
		private TElCustomExpressionEvaluator FEvaluator;
		private string FName;
		private ArrayList FArguments;

		public TElFunctionExpNode(TElCustomExpressionEvaluator aEvaluator, 
			string aName)
		{
			FEvaluator = aEvaluator;
			FName = aName;
			FArguments = new ArrayList();
		}
		
		public override void Destroy()
		{
			int i;
			for (i = 0; i <= FArguments.Count - 1; i++)
				(FArguments[i] as TElCustomExpNode).Free();
			base.Destroy();
		}
		
		public void AddArgument(TElCustomExpNode Argument)
		{
			FArguments.Add(Argument);
		}
		
		/// <summary>
		/// Evaluates every argument left to right before the call, so the handler always receives
		/// plain values.
		/// </summary>
		public override object GetValue()
		{
			int i;
			object[] Args = null;

			SBUtils.Unit.SetLength(ref Args, FArguments.Count);
			for (i = 0; i <= FArguments.Count - 1; i++)
				Args[i] = (FArguments[i] as TElCustomExpNode).GetValue();
			object result = FEvaluator.GetFunctionResult(FName, Args);
			return result;
		}
		
		public string Name
		{
			get { return FName; }
			set { FName = value; }
		}
	}
	
	/// <summary>
	/// Unary operations have FRight null; binary ones own both children and free them in Destroy.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class TElOperationExpNode : TElCustomExpNode
	{
		private TElExprOperation FOperation;
		private TElCustomExpNode FLeft;
		private TElCustomExpNode FRight;

		public TElOperationExpNode(TElExprOperation aOperation, 
			TElCustomExpNode aLeft, TElCustomExpNode aRight)
		{
			FOperation = aOperation;
			FLeft = aLeft;
			FRight = aRight;
		}
		
		public override void Destroy()
		{
			object obj_0 = FLeft;
			SBUtils.Unit.FreeAndNil(ref obj_0);
			FLeft = (TElCustomExpNode)obj_0;
			obj_0 = FRight;
			SBUtils.Unit.FreeAndNil(ref obj_0);
			FRight = (TElCustomExpNode)obj_0;
			base.Destroy();
		}
		
		/// <summary>
		/// Left is always evaluated first. Right is evaluated up front only for binary operations
		/// other than And and Or, which evaluate it in the switch only when needed, giving
		/// short-circuit behaviour.
		/// </summary>
		public override object GetValue()
		{
			TElOperationExpNode self = this;

			object Left = FLeft.GetValue();
			object Right;

			TElExprOperation i;
			bool p;

			if (FRight != null)
			{
				i = FOperation;
				int f;
				if ((i != TElExprOperation.opAnd) &&
					(i != TElExprOperation.opOr))
					f = 0;
				else
					f = 1;
				p = (f == 0);
			}
			else
				p = false;

			if (p)
				Right = FRight.GetValue();
			else
				Right = null;
			object result = null;
			try
			{
				switch (FOperation)
				{
					case TElExprOperation.opEQ:
					case TElExprOperation.opNEQ:
					case TElExprOperation.opGEQ:
					case TElExprOperation.opLEQ:
					case TElExprOperation.opGT:
					case TElExprOperation.opLT:
					case TElExprOperation.opNot:
						result = self.ComparisonOperation(Left, Right);
						break;
					case TElExprOperation.opAnd:
						// Only a Left equal to boolean false short-circuits. Otherwise the Right
						// value is returned as it is, not converted to boolean, so a numeric Left
						// followed by a string Right yields that string.
						if (object.Equals(Left, false))
							result = false;
						else if (FRight != null)
							result = FRight.GetValue();
						break;
					case TElExprOperation.opOr:
						if (object.Equals(Left, true))
							result = true;
						else if (FRight != null)
							result = FRight.GetValue();
						break;
					case TElExprOperation.opMinus:
					case TElExprOperation.opSubtract:
					case TElExprOperation.opMultiply:
					case TElExprOperation.opDivide:
					case TElExprOperation.opModulo:
						result = self.MathOperation(Left, Right);
						break;
					// Two strings concatenate; any other mix converts both sides to double, so the
					// string '1' plus the number 2 gives 3.
					case TElExprOperation.opPlus:
						if ((Left.GetType() == typeof(System.String)) && 
							(Right.GetType() == typeof(System.String)))
							result = Convert.ToString(Left) + Convert.ToString(Right);
						else
							result = Convert.ToDouble(Left) + Convert.ToDouble(Right);
						break;
					case TElExprOperation.opConcat:
						// Always converts both sides to strings, so 1 and 2 join to '12'.
						result = Convert.ToString(Left) + Convert.ToString(Right);
						break;
				}
			}
			catch (Exception E)
			{
				throw;
			}
			return result;
		}
		
		public TElExprOperation Operation
		{
			get { return FOperation; }
			set { FOperation = value; }
		}

		public TElCustomExpNode Left
		{
			get { return FLeft; }
			set { FLeft = value; }
		}

		public TElCustomExpNode Right
		{
			get { return FRight; }
			set { FRight = value; }
		}

		/// <summary>
		/// Equality compares string forms, so the number 1 equals the string '1'. A failure goes to
		/// DefaultExceptionHandler; if that does not rethrow, EQ yields false and NEQ yields true.
		/// </summary>
		private object ComparisonOperation(object Left, object Right)
		{
			object result = null;
			Exception E;

			switch (FOperation)
			{
				case TElExprOperation.opEQ:
					try
					{
						result = Convert.ToString(Left) == Convert.ToString(Right);
					}
					catch (Exception E_0)
					{
						E = E_0;
						if (SBUtils.Unit.DefaultExceptionHandler(E))
							throw;
						result = false;
					}
					break;
				case TElExprOperation.opNEQ:
					try
					{
						result = Convert.ToString(Left) != Convert.ToString(Right);
					}
					catch (Exception E_1)
					{
						E = E_1;
						if (SBUtils.Unit.DefaultExceptionHandler(E))
							throw;
						result = true;
					}
					break;
				// Ordered comparisons use ordinal order when both sides are strings and numeric
				// order otherwise.
				case TElExprOperation.opGT:
					if ((Left.GetType() == typeof(System.String)) && 
						(Right.GetType() == typeof(System.String)))
						result = string.CompareOrdinal(Convert.ToString(Left), 
							Convert.ToString(Right)) > 0;
					else
						result = Convert.ToDouble(Left) > Convert.ToDouble(Right);
					break;
				case TElExprOperation.opLT:
					if ((Left.GetType() == typeof(System.String)) && 
						(Right.GetType() == typeof(System.String)))
						result = string.CompareOrdinal(Convert.ToString(Left), 
							Convert.ToString(Right)) < 0;
					else
						result = Convert.ToDouble(Left) < Convert.ToDouble(Right);
					break;
				case TElExprOperation.opGEQ:
					if ((Left.GetType() == typeof(System.String)) && 
						(Right.GetType() == typeof(System.String)))
						result = string.CompareOrdinal(Convert.ToString(Left), 
							Convert.ToString(Right)) >= 0;
					else
						result = !(Convert.ToDouble(Left) < Convert.ToDouble(Right));
					break;
				case TElExprOperation.opLEQ:
					
					if ((Left.GetType() == typeof(System.String)) && 
						(Right.GetType() == typeof(System.String)))
						result = string.CompareOrdinal(Convert.ToString(Left), 
							Convert.ToString(Right)) <= 0;
					else
						result = !(Convert.ToDouble(Left) > Convert.ToDouble(Right));
					break;
				case TElExprOperation.opNot:
					// Unary negation converts its operand with Convert.ToBoolean.
					result = !Convert.ToBoolean(Left);
					break;
			}
			return result;
		}

		/// <summary>
		/// All arithmetic is done in double, so division by zero gives infinity or NaN rather than
		/// an exception, and modulo keeps the sign of Left: -7 % 3 gives -1.
		/// </summary>
		private object MathOperation(object Left, object Right)
		{
			object result = null;
			switch (FOperation)
			{
				case TElExprOperation.opMinus:
					result = -Convert.ToDouble(Left);
					break;
				case TElExprOperation.opSubtract:
					result = Convert.ToDouble(Left) - Convert.ToDouble(Right);
					break;
				case TElExprOperation.opMultiply:
					result = Convert.ToDouble(Left) * Convert.ToDouble(Right);
					break;
				case TElExprOperation.opDivide:
					result = Convert.ToDouble(Left) / Convert.ToDouble(Right);
					break;
				case TElExprOperation.opModulo:
					result = Convert.ToDouble(Left) % Convert.ToDouble(Right);
					break;
			}
			return result;
		}
	}
}
