/*
 * Shared constants and helpers for an expression evaluator: error codes, message templates,
 * parallel operator tables, and a parsing culture with "." as the decimal separator. StrToNumber
 * parses numbers with that culture. ExtractDateParams turns a function's first two arguments into
 * DateTime values and throws EElExprCalcError when they are missing or unusable.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SBUtils;
namespace SBExprEval
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public static class __Global
{
	public const int MaxPrecedence = 100;
	public const int SB_DC_ERROR_PARSING_ERROR = 135169;
	public const int SB_DC_ERROR_EXEC_ERROR = 135170;
	public const int ERROR_FACILITY_EXPREVAL = 135168;
	public const string SUnexpectedEndOfExpression = "Unexpected end of expression";
	public const string SIncompatibleTypes = "Incompatible types";
	public const string SIvalidOperation = "Invalid operation: {0}";
	public const string SUnknownError = "Unknown error: {0}";
	public const string SWrongParamCount = "Wrong number of parameters to function %s";
	public const string SWrongParams = "Some of parameters to function %s are not valid";

	internal static System.Globalization.CultureInfo InitExprCulture()
	{
		System.Globalization.CultureInfo result;
		// InvariantCulture is read-only, so it is cloned before its number format is changed.
		result = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
		result.NumberFormat.NumberDecimalSeparator = ".";
		return result;
	}

	internal static double StrToNumber(string S)
	{
		double result;
		result = double.Parse(S, ExprCulture);
		return result;
	}

	internal static void ExtractDateParams (object[] Arguments, string FunctionName, ref DateTime D1, ref DateTime D2)
	{
		// A null array or one with fewer than two arguments raises the parameter-count error.
		// Arguments beyond the second are ignored.
		if ((Arguments == null ? 0 : Arguments.Length)  < 2)
			throw new EElExprCalcError(SWrongParamCount,FunctionName,SB_DC_ERROR_EXEC_ERROR);
		// A string must parse through DateStrToDate. Otherwise the value must already be a
		// DateTime; any other value, null included, is rejected.
		if (Arguments[0] is string)
		{
			if (!SBUtils.__Global.DateStrToDate(Arguments[0] as string,ref D1))
				throw new EElExprCalcError(SWrongParams,FunctionName,SB_DC_ERROR_EXEC_ERROR);
		}
		else
		{
			if (Arguments[0] is DateTime)
				D1 = (DateTime)Arguments[0];
			else
				throw new EElExprCalcError(SWrongParams,FunctionName,SB_DC_ERROR_EXEC_ERROR);
		}
		if (Arguments[1] is string)
		{
			if (!SBUtils.__Global.DateStrToDate(Arguments[1] as string,ref D2))
				throw new EElExprCalcError(SWrongParams,FunctionName,SB_DC_ERROR_EXEC_ERROR);
		}
		else
		{
			if (Arguments[1] is DateTime)
				D2 = (DateTime)Arguments[1];
			else
				throw new EElExprCalcError(SWrongParams,FunctionName,SB_DC_ERROR_EXEC_ERROR);
		}
	}

	/// <summary>
	/// These four arrays are read in parallel by index. For example, index 14 is "mod", alias "%",
	/// precedence 1, two operands.
	/// </summary>
	public static readonly string[] Operators1 = {"=", "<>", ">=", "<=", ">", "<", "not", "and", "or", "-", "+", "-", "*", "/", "mod", ".", ""};
	public static readonly string[] Operators2 = {"", "!=", "", "", "", "", "!", "&&", "||", "", "", "", "", "", "%", "", ""};
	public static readonly sbyte[] Precedences = {3, 3, 3, 3, 3, 3, 4, 5, 6, 0, 2, 2, 1, 1, 1, 1, -1};
	public static readonly byte[] Operands = {2, 2, 2, 2, 2, 2, 1, 2, 2, 1, 2, 2, 2, 2, 2, 2, 0};
	/// <summary>
	/// Parsing "1.5" with this culture gives 1.5 whatever the machine's culture is.
	/// </summary>
	internal static System.Globalization.CultureInfo ExprCulture = InitExprCulture();
}
}
