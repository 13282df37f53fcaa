/*
 * Defines an exception type for ASN.1 restriction violations, derived from the general ASN.1 error
 * class. In this document it is raised by the constrained tag loaders with code 518 when the input
 * is longer than the configured maximum buffer length. Every constructor passes its arguments
 * unchanged to the base constructor with the same shape and adds no state or logic of its own.
 * Message formatting and the handling of codes are therefore left entirely to the base class. The
 * overloads differ only in how many format parameters they take and whether they carry a
 * supplementary code.
 */
namespace SBASN1Tree
{
    /// <summary>
    /// Adds no fields and no overrides. Because it derives from the general ASN.1 error, callers
    /// can catch it separately from other parser errors or together with them.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class EElASN1RestrictionViolationError : SBASN1.EElASN1Error
    {
        /// <summary>
        /// Message-only form. No error code is supplied here, so the base decides what code the
        /// exception carries.
        /// </summary>
        public EElASN1RestrictionViolationError(string AMessage)
            : base(AMessage)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessage)
            : base(AErrorCode, AMessage)
        {
        }

        /// <summary>
        /// ASupplErrorCode is passed alongside AErrorCode. How the two codes appear in the message
        /// is decided by the base.
        /// </summary>
        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }

        /// <summary>
        /// AInsertErrorCodeToMessage is forwarded as is. Whether the code is added to the text is
        /// up to the base.
        /// </summary>
        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessage,
            bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        /// <summary>
        /// The AMessageFormat overloads take one to four string or int parameters in fixed
        /// positions. Each one only selects the base overload with the same parameter types, and no
        /// formatting happens here.
        /// </summary>
        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            string Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            int Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            string Param1,
            int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            int Param1,
            string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            int Param1,
            int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            string Param1,
            string Param2)
            : base(AErrorCode, AMessageFormat,
                Param1, Param2)
        {
        }

        public EElASN1RestrictionViolationError(
            int AErrorCode,
            string AMessageFormat,
            int Param1,
            int Param2,
            int Param3)
            : base(AErrorCode, AMessageFormat,
                Param1, Param2,
                Param3)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            string AMessageFormat,
            int Param1,
            int Param2,
            int Param3,
            int Param4)
            :
            base(AErrorCode, AMessageFormat,
                Param1, Param2,
                Param3, Param4)
        {
        }

        /// <summary>
        /// Supplementary-code variants of the format overloads. They forward their arguments in the
        /// same way, with ASupplErrorCode in second position.
        /// </summary>
        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessageFormat,
            string Param1)
            : base(AErrorCode, ASupplErrorCode,
                AMessageFormat, Param1)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessageFormat,
            int Param1)
            : base(AErrorCode, ASupplErrorCode,
                AMessageFormat, Param1)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessageFormat,
            int Param1,
            int Param2)
            : base(AErrorCode, ASupplErrorCode,
                AMessageFormat, Param1,
                Param2)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessageFormat,
            int Param1,
            string Param2)
            : base(AErrorCode, ASupplErrorCode,
                AMessageFormat, Param1,
                Param2)
        {
        }

        public EElASN1RestrictionViolationError(int AErrorCode,
            int ASupplErrorCode,
            string AMessageFormat,
            string Param1,
            string Param2)
            :
            base(AErrorCode, ASupplErrorCode,
                AMessageFormat, Param1,
                Param2)
        {
        }

        /// <summary>
        /// The message comes first and the code second here, which is the reverse of the other
        /// overloads. Fake defaults to 0 and is forwarded unchanged.
        /// </summary>
        public EElASN1RestrictionViolationError(
            string Message,
            int Code, int Fake = 0) : base(Message, Code, Fake)
        {
        }

        /// <summary>
        /// Uses the same message-first order. InsertCodeToErrorMessage and Fake are forwarded to
        /// the base unchanged.
        /// </summary>
        public EElASN1RestrictionViolationError(string Message,
            int Code,
            bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
