/*
 * Defines the exception type for PKCS#7 errors, whose constructors each pass their arguments
 * unchanged to the matching ESecureBlackboxError constructor and add no state or logic of their
 * own.
 */
namespace SBPKCS7
{
	using System;
	using SBUtils;

   /// <summary>
   /// <para>Exception raised on PKCS#7 processing errors.</para>
   /// </summary>
   public class EElPKCS7Error : ESecureBlackboxError
   {
      public EElPKCS7Error(String AMessage) : base(AMessage)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessage) : base(AErrorCode, AMessage)
      {
      }
      
      /// <summary>
      /// ASupplErrorCode sits between the main code and the message, so a call with two ints
      /// followed by a string binds here rather than to an overload whose ints come after the
      /// message.
      /// </summary>
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode, String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
      {
      }
      
      /// <summary>
      /// The message-format overloads differ only in the types and count of the Param arguments
      /// after the format, and C# picks one by argument types; for example, (1, fmt, 7) binds to
      /// the int Param1 overload below, not this one.
      /// </summary>
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, AMessageFormat, Param1)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, String Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, int Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, String AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode,  String AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode,  String AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode,  String AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode,  String AMessageFormat, int Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      public EElPKCS7Error(int AErrorCode, int ASupplErrorCode,  String AMessageFormat, String Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
      {
      }
      
      /// <summary>
      /// Argument order is reversed here, with the message first and then the code; a call such as
      /// ("text", 3) binds here with Fake left at 0, and Fake is passed to the base as given.
      /// </summary>
      public EElPKCS7Error(String Message, int Code, int Fake = 0) : base(Message, Code, Fake)
      {
      }

      /// <summary>
      /// The bool comes before Fake, so ("text", 3, true) binds here, while ("text", 3, 5) binds to
      /// the previous overload with Fake set to 5.
      /// </summary>
      public EElPKCS7Error(String Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
      {
      }
   }
}
