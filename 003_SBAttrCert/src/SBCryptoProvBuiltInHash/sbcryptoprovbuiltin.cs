/*
 * Declares two exception types for hash-function errors. EElHashFunctionUnsupportedError derives
 * from EElHashFunctionError, so a handler for the latter also catches the former. Every
 * constructor of both types passes its arguments, unchanged, to the base constructor with the same
 * parameter list, and neither type adds fields or behaviour.
 */
using System.Runtime.InteropServices;
using SBCryptoProv;

namespace SBCryptoProvBuiltInHash
{
  /// <summary>
  /// Error type raised for hash-function failures. It sits under EElCryptoProviderError, so
  /// handlers written for provider errors receive it as well.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class EElHashFunctionError : EElCryptoProviderError
  {
    /// <summary>
    /// Message-only form, with no error code given here.
    /// </summary>
    public EElHashFunctionError(string AMessage) : base(AMessage)
    {
    }

    /// <summary>
    /// Numeric code plus message, both passed on as they are.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
    {
    }

    /// <summary>
    /// Primary and supplementary codes with a message. The second integer comes before the string,
    /// which sets it apart from the format-plus-int overloads.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
    {
    }

    /// <summary>
    /// The flag is forwarded along with the code and message; its effect is decided by the base
    /// class.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
    }

    /// <summary>
    /// Format string plus one string parameter. The overloads from here on differ only in the count
    /// and types of trailing parameters.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

    /// <summary>
    /// The widest integer-only form, taking four integer parameters after the format.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
    {
    }

    /// <summary>
    /// The overloads from here on begin with both codes, followed by a format and its parameters.
    /// </summary>
    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    /// <summary>
    /// Message comes first and code second, in the reverse of the earlier overloads. Fake defaults
    /// to zero and is passed on without being examined.
    /// </summary>
    public EElHashFunctionError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
    {
    }

    /// <summary>
    /// Same order as the previous overload, with the insertion flag placed before the optional
    /// Fake.
    /// </summary>
    public EElHashFunctionError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }
  }

  /// <summary>
  /// More specific hash-function error whose constructor set mirrors EElHashFunctionError overload
  /// for overload, so any argument shape accepted by one is accepted by the other.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class EElHashFunctionUnsupportedError : EElHashFunctionError
  {
    /// <summary>
    /// Message-only form, forwarded to the parent's message-only constructor.
    /// </summary>
    public EElHashFunctionUnsupportedError(string AMessage) : base(AMessage)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
    {
    }

    /// <summary>
    /// Two codes followed by a plain message, with no formatting parameters.
    /// </summary>
    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
    }

    /// <summary>
    /// From here, each format overload corresponds to the parent overload with identical trailing
    /// parameters.
    /// </summary>
    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
    {
    }

    /// <summary>
    /// Supplementary-code variants corresponding to the parent's, in the same parameter order.
    /// </summary>
    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    public EElHashFunctionUnsupportedError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
    }

    /// <summary>
    /// Message-then-code form; Fake keeps its default of zero unless given.
    /// </summary>
    public EElHashFunctionUnsupportedError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
    {
    }

    /// <summary>
    /// Adds the insertion flag ahead of Fake and passes all four arguments upward.
    /// </summary>
    public EElHashFunctionUnsupportedError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }
  }
}
