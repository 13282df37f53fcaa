/*
 * Keeps per-certificate validation results and builds a nested text trace of certificate, CRL and
 * OCSP checks. The logger class receives paired Begin/End notifications: each Begin writes a line
 * and deepens the indent, each End undoes the indent and writes a summary line, so the log mirrors
 * how the checks nest. A validation result snapshots a validator's settings together with the
 * outcome (validity, reason bits, time), so two results can be compared by settings. The cached
 * certificate class keeps a list of such results and answers lookups by time window. The cache
 * storage adds cloned certificates with their first result under a write lock, and the chain entry
 * class holds one certificate's outcome.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBX509;
using SBCRL;
using SBOCSPClient;
using SBCryptoProv;
using SBCustomCertStorage;
using SBStringList;
using SBTypes;

namespace SBCertValidator
{

    /// <summary>
    /// Collects human-readable trace lines in FLog, indenting each line by the nesting depth kept
    /// in FCurrentIndent. Callers must pair every Begin call with its matching End call; an
    /// unmatched Begin leaves later lines indented too deep until Reset is called.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElX509CertificateValidatorLogger : TSBDisposableBase
    {
        /// <summary>
        /// Current nesting depth; every Begin method adds one and every End method takes one away,
        /// and LowLevelAddLogEntry turns it into two spaces per level.
        /// </summary>
        protected internal int FCurrentIndent;
        /// <summary>
        /// Holds every log line in the order it was added; created in the constructor and released
        /// in Destroy.
        /// </summary>
        protected internal TElStringList FLog;

        /// <summary>
        /// Builds the indent prefix by appending two spaces Cnt times, so Cnt = 3 gives six spaces;
        /// Cnt of zero or below skips the loop and returns an empty string.
        /// </summary>
        protected internal string GenerateSpaces( int Cnt )
        {
            string Result = "";
            int I = 0;
            // Last is the final loop index; with Cnt = 0 it is -1, the guard below fails and no
            // spaces are added.
            int Last = (Cnt - 1);
            if (I <= Last) 
            {
                int Stop = Last + 1;
                do 
                {
                    Result = (string)(Result + "  ");
                    I += 1;
                } while (!(I == Stop));
            }
            return Result;
        }

        /// <summary>
        /// Writes the opening line at the current depth before raising the indent, so entries
        /// logged during processing appear nested under it; the Validity and Reason arguments are
        /// not used in this line.
        /// </summary>
        protected internal virtual void CertificateProcessingBegin( SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason )
        {
            LowLevelAddLogEntry(FCurrentIndent, (string)("Starting certificate processing (" + SBCertValidator.__Global.GetCertIdentifierForLogger(Cert) + ")"));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Lowers the indent first so the closing line lines up with its opening line from
        /// CertificateProcessingBegin, then reports the final validity and reason bits as text.
        /// </summary>
        protected internal virtual void CertificateProcessingEnd( SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)("Certificate processing finished (" + SBCertValidator.__Global.GetCertIdentifierForLogger(Cert) + "), general validity: ") + GetValidityString(Validity)) + (string)", general reason: ") + GetValidityReasonString(Reason))));
        }

        /// <summary>
        /// Logs both the certificate and its CA certificate with the validity and reason known at
        /// the start, then indents so the steps of this validation nest under it.
        /// </summary>
        protected internal virtual void CertificateValidationBegin( SBX509.TElX509Certificate Cert, SBX509.TElX509Certificate CACert, SBX509.TSBCertificateValidity Validity, int Reason )
        {
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)("Starting validation of certificate (" + SBCertValidator.__Global.GetCertIdentifierForLogger(Cert) + ") with CA certificate (") + SBCertValidator.__Global.GetCertIdentifierForLogger(CACert)) + (string)"), starting validity: ") + GetValidityString(Validity)) + (string)", starting reason: ") + GetValidityReasonString(Reason))));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Closes the block opened by CertificateValidationBegin; the indent is restored before
        /// writing so both lines share the same depth.
        /// </summary>
        protected internal virtual void CertificateValidationEnd( SBX509.TElX509Certificate Cert, SBX509.TElX509Certificate CACert, SBX509.TSBCertificateValidity Validity, int Reason )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)("Certificate validation finished (" + SBCertValidator.__Global.GetCertIdentifierForLogger(Cert) + ") with CA certificate (") + SBCertValidator.__Global.GetCertIdentifierForLogger(CACert)) + (string)"), general validity: ") + GetValidityString(Validity)) + (string)", general reason: ") + GetValidityReasonString(Reason))));
        }

        /// <summary>
        /// Identifies the certificate by its subject common name instead of
        /// GetCertIdentifierForLogger, and records the moment the revocation status is checked for.
        /// </summary>
        protected internal virtual void CertificateOCSPRevocationCheckBegin( SBX509.TElX509Certificate Cert, DateTime ValidityMoment )
        {
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)("Starting certificate OCSP check (CN=" + Cert.SubjectName.CommonName) + (string)") (at ") + SBCertValidator.__Global.DateTimeToStr(ValidityMoment)) + (string)")"));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Ends the OCSP block; OCSPExists is printed with BoolToStr so the log shows whether an
        /// OCSP answer was available at all, next to the resulting validity and reasons.
        /// </summary>
        protected internal virtual void CertificateOCSPRevocationCheckEnd( SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason, bool OCSPExists )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)("OCSP check completed for certificate (CN=" + Cert.SubjectName.CommonName) + (string)"), general validity: ") + GetValidityString(Validity)) + (string)", general reason: ") + GetValidityReasonString(Reason)) + (string)", OCSP exists: ") + SBCertValidator.__Global.BoolToStr(OCSPExists, true)));
        }

        /// <summary>
        /// Starts a CRL check block at the current depth, naming the certificate by subject common
        /// name and the moment the check applies to.
        /// </summary>
        protected internal virtual void CertificateCRLRevocationCheckBegin( SBX509.TElX509Certificate Cert, DateTime ValidityMoment )
        {
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)("Starting certificate CRL check (CN=" + Cert.SubjectName.CommonName) + (string)") (at ") + SBCertValidator.__Global.DateTimeToStr(ValidityMoment)) + (string)")"));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Ends the CRL block; CRLExists records whether a CRL was found for the certificate.
        /// </summary>
        protected internal virtual void CertificateCRLRevocationCheckEnd( SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason, bool CRLExists )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)("CRL check completed for certificate (CN=" + Cert.SubjectName.CommonName) + (string)"), general validity: ") + GetValidityString(Validity)) + (string)", general reason: ") + GetValidityReasonString(Reason)) + (string)", CRL exists: ") + SBCertValidator.__Global.BoolToStr(CRLExists, true)));
        }

        /// <summary>
        /// Names the CRL by the first common name value in its issuer, then prints its this-update
        /// and next-update times and the moment it is being validated for.
        /// </summary>
        protected internal virtual void CRLValidationBegin( SBCRL.TElCertificateRevocationList Crl, DateTime ValidationMoment )
        {
            // The common name is read by OID from the issuer name rather than through a property,
            // so an issuer without a CN value gives whatever GetFirstStringValueByOID returns for
            // a missing entry.
            string IssuerName = Crl.Issuer.GetFirstStringValueByOID((byte[])SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)((string)((string)("Starting CRL validation (CN=" + IssuerName) + (string)", this update=") + SBCertValidator.__Global.DateTimeToStr(Crl.ThisUpdate)) + (string)", next update: ") + SBCertValidator.__Global.DateTimeToStr(Crl.NextUpdate)) + (string)" (at ") + SBCertValidator.__Global.DateTimeToStr(ValidationMoment)) + (string)")")));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Closes the CRL validation block; ValidationResult is the pass/fail flag and Reason is
        /// decoded into words by GetValidityReasonString.
        /// </summary>
        protected internal virtual void CRLValidationEnd( SBCRL.TElCertificateRevocationList Crl, bool ValidationResult, int Reason )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)("CRL validation finished, result: " + SBCertValidator.__Global.BoolToStr(ValidationResult, true)) + (string)", general reason: ") + GetValidityReasonString(Reason))));
        }

        /// <summary>
        /// Names the OCSP response by the first common name in its responder ID name and logs its
        /// produced-at time together with the validation moment.
        /// </summary>
        protected internal virtual void OCSPValidationBegin( SBOCSPClient.TElOCSPResponse Ocsp, DateTime ValidationMoment )
        {
            string IssuerName = Ocsp.ResponderID.Name.GetFirstStringValueByOID((byte[])SBConstants.__Global.SB_CERT_OID_COMMON_NAME);
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)((string)((string)((string)("Starting OCSP validation (CN=" + IssuerName) + (string)", produced at=") + SBCertValidator.__Global.DateTimeToStr(Ocsp.ProducedAt)) + (string)") (at ") + SBCertValidator.__Global.DateTimeToStr(ValidationMoment)) + (string)")")))));
            FCurrentIndent += 1;
        }

        /// <summary>
        /// Closes the OCSP validation block, reporting the pass/fail flag as well as the validity
        /// and reason bits the response led to.
        /// </summary>
        protected internal virtual void OCSPValidationEnd( SBOCSPClient.TElOCSPResponse Ocsp, bool ValidationResult, SBX509.TSBCertificateValidity Validity, int Reason )
        {
            FCurrentIndent -= 1;
            LowLevelAddLogEntry(FCurrentIndent, (string)((string)((string)((string)((string)((string)("OCSP validation finished, result: " + SBCertValidator.__Global.BoolToStr(ValidationResult, true)) + (string)", general validity: ") + GetValidityString(Validity)) + (string)", general reason: ") + GetValidityReasonString(Reason))));
        }

        /// <summary>
        /// Adds a free-form line at the current depth without changing the indent.
        /// </summary>
        protected internal virtual void AddLogEntry( string S )
        {
            LowLevelAddLogEntry(FCurrentIndent, S);
        }

        /// <summary>
        /// The single place lines enter FLog; every other logging method ends up here, so changing
        /// the line format here changes all entries.
        /// </summary>
        protected internal virtual void LowLevelAddLogEntry( int Indent, string S )
        {
            FLog.Add(GenerateSpaces(Indent) + S);
        }

        /// <summary>
        /// Maps each known validity value to a fixed upper-case word for the log.
        /// </summary>
        protected internal virtual string GetValidityString( SBX509.TSBCertificateValidity Validity )
        {
            string Result;
            switch (Validity)
            {
                case SBX509.TSBCertificateValidity.cvOk: 
                    Result = "VALID";
                    break;
                case SBX509.TSBCertificateValidity.cvSelfSigned: 
                    Result = "SELF-SIGNED";
                    break;
                case SBX509.TSBCertificateValidity.cvInvalid: 
                    Result = "INVALID";
                    break;
                case SBX509.TSBCertificateValidity.cvStorageError: 
                    Result = "STORAGE ERROR";
                    break;
                case SBX509.TSBCertificateValidity.cvChainUnvalidated: 
                    Result = "CHAIN UNVALIDATED";
                    break;
                // Any validity value not listed above, including values added to the enumeration
                // later, is logged as UNKNOWN instead of failing.
                default: 
                    Result = "UNKNOWN";
                    break;
            };
            return Result;
        }

        /// <summary>
        /// Decodes the reason bit mask into a comma-separated list: each set bit appends its phrase
        /// followed by ", ", the trailing separator is then cut off, and an empty result becomes
        /// "NIL". For example, Reason = 10 (bits 2 and 8) builds "revoked, expired, " and returns
        /// "revoked, expired", while Reason = 0 returns "NIL".
        /// </summary>
        protected internal virtual string GetValidityReasonString( int ValidityReason )
        {
            string Result = "";
            // Bits are tested from lowest to highest, so the phrases always appear in that fixed
            // order no matter how the bits were set.
            if ((1 & ValidityReason) == 1)
                Result += "bad data, ";
            if ((2 & ValidityReason) == 2)
                Result += "revoked, ";
            if ((4 & ValidityReason) == 4)
                Result += "not yet valid, ";
            if ((8 & ValidityReason) == 8)
                Result += "expired, ";
            if ((16 & ValidityReason) == 16)
                Result += "invalid signature, ";
            if ((32 & ValidityReason) == 32)
                Result += "unknown CA, ";
            if ((64 & ValidityReason) == 64)
                Result += "CA unauthorized, ";
            if ((128 & ValidityReason) == 128)
                Result += "CRL not verified, ";
            if ((256 & ValidityReason) == 256)
                Result += "OCSP not verified, ";
            if ((512 & ValidityReason) == 512)
                Result += "identity mismatch, ";
            if ((1024 & ValidityReason) == 1024)
                Result += "no key usage, ";
            if ((2048 & ValidityReason) == 2048)
                Result += " blocked, ";
            // Result is never null here because it starts as an empty string, so the null branches
            // simply leave the lengths at their real values.
            string Current = Result;
            int CurrentLength;
            if (Result != null)
                CurrentLength = Current.Length;
            else
                CurrentLength = 0;
            if (CurrentLength > 0)
            {
                string Source = Result;
                int StartIndex = 0;
                string LengthSource = Result;
                int SourceLength;
                if (Result != null)
                    SourceLength = LengthSource.Length;
                else
                    SourceLength = 0;
                // Keeps everything except the last two characters, which removes the ", " left by
                // the last phrase appended.
                Result = SBStrUtils.__Global.StringSubstring(Source, StartIndex, SourceLength - 2);
            }
            string Final = Result;
            int FinalLength;
            if (Result != null)
                FinalLength = Final.Length;
            else
                FinalLength = 0;
            // With no bits set nothing was appended, so the log shows "NIL" instead of an empty
            // field.
            if (FinalLength == 0)
                Result = "NIL";
            return Result;
        }

        /// <summary>
        /// Starts with an empty log at depth zero.
        /// </summary>
        public TElX509CertificateValidatorLogger() : base()
        {
            FLog = new TElStringList();
            FCurrentIndent = 0;
        }

        /// <summary>
        /// Frees the line list before the base class cleans up; Log must not be used after this.
        /// </summary>
        public override void Destroy()
        {
            object O0 = FLog;
            SBUtils.__Global.FreeAndNil(ref O0);
            FLog = (TElStringList)O0;
            base.Destroy();
        }

        /// <summary>
        /// Clears the lines and sets the depth back to zero, so a new validation starts at the left
        /// margin even if an earlier run left Begin calls unclosed.
        /// </summary>
        public virtual void Reset()
        {
            FCurrentIndent = 0;
            FLog.Clear();
        }

        /// <summary>
        /// Returns the live list itself, so later log calls keep adding to the object the caller
        /// holds.
        /// </summary>
        public TElStringList Log
        {
            get
            {
                return FLog;
            }
        }
    }


    /// <summary>
    /// Pairs the outcome of one validation (validity, reason bits, time) with a copy of the
    /// validator settings that produced it, so a cached outcome is reused only when the settings
    /// match.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElX509CertificateValidationResult : TSBControlBase
    {
        /// <summary>
        /// Moment the outcome applies to; FindResultByValidityMoment treats an empty value as
        /// "never validated" and skips the entry.
        /// </summary>
        protected internal System.DateTime FLastValidatedTime;
        protected internal SBX509.TSBCertificateValidity FValidity;
        protected internal int FReason;
        /// <summary>
        /// The fields from here down copy validator settings; EqualParams compares all 24 of them,
        /// while validity, reason and time are left out of the comparison.
        /// </summary>
        protected internal bool FIgnoreSystemTrust;
        protected internal bool FUseSystemStorages;
        protected internal bool FCheckCRL;
        protected internal bool FCheckOCSP;
        protected internal bool FCheckValidityPeriodForTrusted;
        protected internal bool FIgnoreCAKeyUsage;
        protected internal bool FIgnoreRevocationKeyUsage;
        protected internal bool FIgnoreSSLKeyUsage;
        protected internal bool FIgnoreBadOCSPChains;
        protected internal bool FIgnoreCABasicConstraints;
        protected internal bool FIgnoreCANameConstraints;
        protected internal bool FMandatoryCRLCheck;
        protected internal bool FMandatoryOCSPCheck;
        protected internal bool FMandatoryRevocationCheck;
        protected internal bool FValidateInvalidCertificates;
        protected internal bool FForceCompleteChainValidationForTrusted;
        protected internal bool FForceRevocationCheckForRoot;
        protected internal bool FOfflineMode;
        protected internal int FRevocationMomentGracePeriod;
        protected internal bool FImplicitlyTrustSelfSignedCertificates;
        protected internal bool FPromoteLongOCSPResponses;
        protected internal TSBX509RevocationCheckPreference FRevocationCheckPreference;
        protected internal bool FLookupCRLByNameIfDPNotPresent;
        protected internal bool FSkipSubjectNameIfAltNameExists;

        /// <summary>
        /// Copies each setting from the validator at construction time, so later changes to the
        /// validator do not affect this result; Validator must be non-null.
        /// </summary>
        public TElX509CertificateValidationResult( TElX509CertificateValidator Validator ) : base()
        {
            FIgnoreSystemTrust = Validator.IgnoreSystemTrust;
            FUseSystemStorages = Validator.UseSystemStorages;
            FCheckCRL = Validator.CheckCRL;
            FCheckOCSP = Validator.CheckOCSP;
            FCheckValidityPeriodForTrusted = Validator.CheckValidityPeriodForTrusted;
            FIgnoreCAKeyUsage = Validator.IgnoreCAKeyUsage;
            FIgnoreRevocationKeyUsage = Validator.IgnoreRevocationKeyUsage;
            FIgnoreSSLKeyUsage = Validator.IgnoreSSLKeyUsage;
            FIgnoreBadOCSPChains = Validator.IgnoreBadOCSPChains;
            FIgnoreCABasicConstraints = Validator.IgnoreCABasicConstraints;
            FIgnoreCANameConstraints = Validator.IgnoreCANameConstraints;
            FMandatoryCRLCheck = Validator.MandatoryCRLCheck;
            FMandatoryOCSPCheck = Validator.MandatoryOCSPCheck;
            FMandatoryRevocationCheck = Validator.MandatoryRevocationCheck;
            FValidateInvalidCertificates = Validator.ValidateInvalidCertificates;
            FForceCompleteChainValidationForTrusted = Validator.ForceCompleteChainValidationForTrusted;
            FForceRevocationCheckForRoot = Validator.ForceRevocationCheckForRoot;
            FOfflineMode = Validator.OfflineMode;
            FRevocationMomentGracePeriod = Validator.RevocationMomentGracePeriod;
            FImplicitlyTrustSelfSignedCertificates = Validator.ImplicitlyTrustSelfSignedCertificates;
            FPromoteLongOCSPResponses = Validator.PromoteLongOCSPResponses;
            FRevocationCheckPreference = Validator.RevocationCheckPreference;
            FLookupCRLByNameIfDPNotPresent = Validator.LookupCRLByNameIfDPNotPresent;
            FSkipSubjectNameIfAltNameExists = Validator.SkipSubjectNameIfAltNameExists;
        }

        /// <summary>
        /// No resources of its own to release; cleanup is left to the base class.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// True only when all 24 copied settings are equal; the outcome fields are not compared, so
        /// two results with different validity can still match. Value must be non-null because its
        /// properties are read directly.
        /// </summary>
        public bool EqualParams( TElX509CertificateValidationResult Value )
        {
            bool Result = ((((((((((((((((((((((((FIgnoreSystemTrust == Value.IgnoreSystemTrust) && (FUseSystemStorages == Value.UseSystemStorages)) && (FCheckCRL == Value.CheckCRL)) && (FCheckOCSP == Value.CheckOCSP)) && (FCheckValidityPeriodForTrusted == Value.CheckValidityPeriodForTrusted)) && (FIgnoreCAKeyUsage == Value.IgnoreCAKeyUsage)) && (FIgnoreRevocationKeyUsage == Value.IgnoreRevocationKeyUsage)) && (FIgnoreSSLKeyUsage == Value.IgnoreSSLKeyUsage)) && (FIgnoreBadOCSPChains == Value.IgnoreBadOCSPChains)) && (FIgnoreCABasicConstraints == Value.IgnoreCABasicConstraints)) && (FIgnoreCANameConstraints == Value.IgnoreCANameConstraints)) && (FMandatoryCRLCheck == Value.MandatoryCRLCheck)) && (FMandatoryOCSPCheck == Value.MandatoryOCSPCheck)) && (FMandatoryRevocationCheck == Value.MandatoryRevocationCheck)) && (FValidateInvalidCertificates == Value.ValidateInvalidCertificates)) && (FForceCompleteChainValidationForTrusted == Value.ForceCompleteChainValidationForTrusted)) && (FForceRevocationCheckForRoot == Value.ForceRevocationCheckForRoot)) && (FOfflineMode == Value.OfflineMode)) && (FRevocationMomentGracePeriod == Value.RevocationMomentGracePeriod)) && (FImplicitlyTrustSelfSignedCertificates == Value.ImplicitlyTrustSelfSignedCertificates)) && (FPromoteLongOCSPResponses == Value.PromoteLongOCSPResponses)) && (FRevocationCheckPreference == Value.RevocationCheckPreference)) && (FLookupCRLByNameIfDPNotPresent == Value.LookupCRLByNameIfDPNotPresent)) && (FSkipSubjectNameIfAltNameExists == Value.SkipSubjectNameIfAltNameExists));
            return Result;
        }

        /// <summary>
        /// Set by the cache storage from the validity moment passed to Add, and refreshed by
        /// AddValidationResult when an equal-settings entry is updated.
        /// </summary>
        public System.DateTime LastValidatedTime
        {
            get
            {
                return FLastValidatedTime;
            }
            set
            {
                FLastValidatedTime = value;
            }
        }

        /// <summary>
        /// Overall verdict of the validation this entry records.
        /// </summary>
        public SBX509.TSBCertificateValidity Validity
        {
            get
            {
                return FValidity;
            }
            set
            {
                FValidity = value;
            }
        }

        /// <summary>
        /// Bit mask of reasons in the same layout GetValidityReasonString decodes, for example 2
        /// for revoked and 8 for expired.
        /// </summary>
        public int Reason
        {
            get
            {
                return FReason;
            }
            set
            {
                FReason = value;
            }
        }

        public bool IgnoreSystemTrust
        {
            get
            {
                return FIgnoreSystemTrust;
            }
            set
            {
                FIgnoreSystemTrust = value;
            }
        }

        public bool UseSystemStorages
        {
            get
            {
                return FUseSystemStorages;
            }
            set
            {
                FUseSystemStorages = value;
            }
        }

        public bool CheckCRL
        {
            get
            {
                return FCheckCRL;
            }
            set
            {
                FCheckCRL = value;
            }
        }

        public bool CheckOCSP
        {
            get
            {
                return FCheckOCSP;
            }
            set
            {
                FCheckOCSP = value;
            }
        }

        public bool CheckValidityPeriodForTrusted
        {
            get
            {
                return FCheckValidityPeriodForTrusted;
            }
            set
            {
                FCheckValidityPeriodForTrusted = value;
            }
        }

        public bool IgnoreCAKeyUsage
        {
            get
            {
                return FIgnoreCAKeyUsage;
            }
            set
            {
                FIgnoreCAKeyUsage = value;
            }
        }

        public bool IgnoreRevocationKeyUsage
        {
            get
            {
                return FIgnoreRevocationKeyUsage;
            }
            set
            {
                FIgnoreRevocationKeyUsage = value;
            }
        }

        public bool IgnoreSSLKeyUsage
        {
            get
            {
                return FIgnoreSSLKeyUsage;
            }
            set
            {
                FIgnoreSSLKeyUsage = value;
            }
        }

        public bool IgnoreBadOCSPChains
        {
            get
            {
                return FIgnoreBadOCSPChains;
            }
            set
            {
                FIgnoreBadOCSPChains = value;
            }
        }

        public bool IgnoreCABasicConstraints
        {
            get
            {
                return FIgnoreCABasicConstraints;
            }
            set
            {
                FIgnoreCABasicConstraints = value;
            }
        }

        public bool IgnoreCANameConstraints
        {
            get
            {
                return FIgnoreCANameConstraints;
            }
            set
            {
                FIgnoreCANameConstraints = value;
            }
        }

        public bool MandatoryCRLCheck
        {
            get
            {
                return FMandatoryCRLCheck;
            }
            set
            {
                FMandatoryCRLCheck = value;
            }
        }

        public bool MandatoryOCSPCheck
        {
            get
            {
                return FMandatoryOCSPCheck;
            }
            set
            {
                FMandatoryOCSPCheck = value;
            }
        }

        public bool MandatoryRevocationCheck
        {
            get
            {
                return FMandatoryRevocationCheck;
            }
            set
            {
                FMandatoryRevocationCheck = value;
            }
        }

        public bool ValidateInvalidCertificates
        {
            get
            {
                return FValidateInvalidCertificates;
            }
            set
            {
                FValidateInvalidCertificates = value;
            }
        }

        public bool ForceCompleteChainValidationForTrusted
        {
            get
            {
                return FForceCompleteChainValidationForTrusted;
            }
            set
            {
                FForceCompleteChainValidationForTrusted = value;
            }
        }

        public bool ForceRevocationCheckForRoot
        {
            get
            {
                return FForceRevocationCheckForRoot;
            }
            set
            {
                FForceRevocationCheckForRoot = value;
            }
        }

        public bool OfflineMode
        {
            get
            {
                return FOfflineMode;
            }
            set
            {
                FOfflineMode = value;
            }
        }

        /// <summary>
        /// An integer, unlike the other copied settings; EqualParams compares it by exact value.
        /// </summary>
        public int RevocationMomentGracePeriod
        {
            get
            {
                return FRevocationMomentGracePeriod;
            }
            set
            {
                FRevocationMomentGracePeriod = value;
            }
        }

        public bool ImplicitlyTrustSelfSignedCertificates
        {
            get
            {
                return FImplicitlyTrustSelfSignedCertificates;
            }
            set
            {
                FImplicitlyTrustSelfSignedCertificates = value;
            }
        }

        public bool PromoteLongOCSPResponses
        {
            get
            {
                return FPromoteLongOCSPResponses;
            }
            set
            {
                FPromoteLongOCSPResponses = value;
            }
        }

        /// <summary>
        /// Compared by enumeration value in EqualParams like the boolean settings.
        /// </summary>
        public TSBX509RevocationCheckPreference RevocationCheckPreference
        {
            get
            {
                return FRevocationCheckPreference;
            }
            set
            {
                FRevocationCheckPreference = value;
            }
        }

        public bool LookupCRLByNameIfDPNotPresent
        {
            get
            {
                return FLookupCRLByNameIfDPNotPresent;
            }
            set
            {
                FLookupCRLByNameIfDPNotPresent = value;
            }
        }

        public bool SkipSubjectNameIfAltNameExists
        {
            get
            {
                return FSkipSubjectNameIfAltNameExists;
            }
            set
            {
                FSkipSubjectNameIfAltNameExists = value;
            }
        }
    }


    /// <summary>
    /// Certificate copy that carries a list of validation results, each tied to a settings
    /// snapshot; used by TElCacheCertStorage to remember earlier outcomes.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [PopulateAsyncMethods(false)]
    internal class TElX509CachedCertificate : TElX509Certificate
    {
        /// <summary>
        /// Owns the TElX509CertificateValidationResult objects stored in it; Destroy and
        /// RemoveValidationResult free them.
        /// </summary>
        protected internal System.Collections.ArrayList FValidationResults;

        protected internal int GetValidationResultCount()
        {
            int Result = FValidationResults.Count;
            return Result;
        }

        /// <summary>
        /// Returns null for an index outside 0..Count-1 instead of throwing, which the indexer
        /// below passes on.
        /// </summary>
        protected internal TElX509CertificateValidationResult GetValidationResult( int Index )
        {
            TElX509CertificateValidationResult Result;
            if ((Index >= 0) && (Index < FValidationResults.Count))
                Result = FValidationResults[Index] as TElX509CertificateValidationResult;
            else
                Result = null;
            return Result;
        }

        /// <summary>
        /// Starts with an empty result list; entries are added through AddValidationResult.
        /// </summary>
        public TElX509CachedCertificate(TSBComponentBase AOwner) : base(AOwner)
        {
            FValidationResults = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Frees every stored result, then the list, before the certificate base class is
        /// destroyed.
        /// </summary>
        public override void Destroy()
        {
            for (int i = 0, Count = FValidationResults.Count; i != Count;)
            {
                object O0 = FValidationResults[i] as TElX509CertificateValidationResult;
                SBUtils.__Global.FreeAndNil(ref O0);
                i++;
            }
            object O1 = FValidationResults;
            SBUtils.__Global.FreeAndNil(ref O1);
            FValidationResults = (System.Collections.ArrayList)O1;
            base.Destroy();
        }

        /// <summary>
        /// Keeps at most one result per settings snapshot: if an entry with equal settings exists,
        /// its validity, reason and time are overwritten with those from Res and -1 is returned,
        /// otherwise Res is appended and its new index returned. In the update case Res itself is
        /// not stored, so the caller still owns it.
        /// </summary>
        public int AddValidationResult(TElX509CertificateValidationResult Res)
        {

            int I = 0;
            int Result = -1;
            int Last = (FValidationResults.Count - 1);
            if (I <= Last)
            {
                do
                {
                    // Entries are checked in list order and the first one with equal settings is
                    // the one updated.
                    if (Res.EqualParams(FValidationResults[I] as TElX509CertificateValidationResult))
                    {
                        this[I].Validity = Res.Validity;
                        this[I].Reason = Res.Reason;
                        this[I].LastValidatedTime = Res.LastValidatedTime;
                        // Returning -1 here tells the caller that no new entry was stored.
                        return Result;
                    }

                    I += 1;
                } while (!(I == Last + 1));
            }
            // ArrayList.Add returns the index of the new element, so the first result added gets
            // index 0.
            Result = FValidationResults.Add(Res);
            return Result;
        }

        /// <summary>
        /// Ignores an out-of-range index; otherwise the entry is taken out of the list before it is
        /// freed, so the list never holds a freed object.
        /// </summary>
        public void RemoveValidationResult(int Index)
        {
            if ((Index >= 0) && (Index < FValidationResults.Count))
            {
                object O2 = FValidationResults[Index] as TElX509CertificateValidationResult;
                FValidationResults.RemoveAt(Index);
                SBUtils.__Global.FreeAndNil(ref O2);
            }
        }

        /// <summary>
        /// Finds the first stored result whose time window covers ValidityMoment, where the window
        /// runs from LastValidatedTime up to but not including LastValidatedTime plus
        /// CacheValidityTime milliseconds. Example: validated at 10:00:00 with CacheValidityTime =
        /// 60000 matches moments from 10:00:00 to just before 10:01:00; anything earlier or later
        /// returns null.
        /// </summary>
        public TElX509CertificateValidationResult FindResultByValidityMoment(System.DateTime ValidityMoment, int CacheValidityTime)
        {

            int I = 0;
            TElX509CertificateValidationResult Result = null;
            int Last = (FValidationResults.Count - 1);
            if (I <= Last)
            {
                do
                {
                    // An empty LastValidatedTime is skipped first, so an entry that was never
                    // given a time never matches.
                    if (((!SBUtils.__Global.IsEmptyDateTime(this[I].LastValidatedTime) && (SBUtils.__Global.DateTimeCompare(ValidityMoment, this[I].LastValidatedTime) >= 0)) && (SBUtils.__Global.DateTimeCompare(ValidityMoment, SBUtils.__Global.DateTimeAddMillis(this[I].LastValidatedTime, CacheValidityTime)) < 0)))
                    {
                        Result = this[I];
                        return Result;
                    }

                    I += 1;
                } while (!(I == Last + 1));
            }
            return Result;
        }

        /// <summary>
        /// Looks only at the first stored result: the certificate counts as revoked when that
        /// result is invalid, carries the revoked bit (2), and was recorded strictly before
        /// ValidityMoment.
        /// </summary>
        public bool IsRevoked(System.DateTime ValidityMoment)
        {

            // Checking that the recorded time is earlier than the requested moment means a
            // revocation recorded at or after that moment does not make the certificate revoked
            // for it.
            bool Result = (((this[0].Validity == TSBCertificateValidity.cvInvalid) && (SBUtils.__Global.DateTimeCompare(this[0].LastValidatedTime, ValidityMoment) < 0)) && ((this[0].Reason & 2) != 0));
            return Result;
        }

        /// <summary>
        /// True only when exactly one result is stored and it is invalid with the no-key-usage bit
        /// (1024) or the bad-data bit (1) set.
        /// </summary>
        public bool IsPermanentlyInvalid()
        {

            // With more than one stored result this returns false even if the first result has one
            // of those bits.
            bool Result = ((ValidationResultCount == 1) && (this[0].Validity == TSBCertificateValidity.cvInvalid) && ((((this[0].Reason & 1024) != 0) || ((this[0].Reason & 1) != 0))));
            return Result;
        }

        /// <summary>
        /// IndexerName makes the generated indexer property appear as ValidationResults to other
        /// .NET languages; reads go through GetValidationResult, so out-of-range indexes yield
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("ValidationResults")]
        public TElX509CertificateValidationResult this[int Index]
        {
            get
            {

                TElX509CertificateValidationResult Result = GetValidationResult(Index);
                return Result;
            }
        }

        public int ValidationResultCount
        {
            get
            {

                int Result = GetValidationResultCount();
                return Result;
            }
        }

        /// <summary>
        /// Class-reference object for the cached certificate: a single shared instance that can
        /// create new TElX509CachedCertificate objects and report their type.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        new public class MetaClass : TElX509Certificate.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }


            /// <summary>
            /// Creates a new cached certificate owned by AOwner, with an empty result list.
            /// </summary>
            public object @new(TSBComponentBase AOwner)
            {
                return new TElX509CachedCertificate(AOwner);
            }

            /// <summary>
            /// The static constructor builds the shared instance once, before Instance or
            /// GetMetaClass first use it.
            /// </summary>
            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElX509CachedCertificate);
                }
            }
        }
        /// <summary>
        /// Returns the cached-certificate class reference, so code working through the base
        /// certificate type creates cached certificates from it.
        /// </summary>
        public override TElX509Certificate.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
    }


    /// <summary>
    /// In-memory certificate storage whose entries are TElX509CachedCertificate copies, each added
    /// with the result of the validation that produced it; writes go through the shared resource
    /// lock inherited from the memory storage.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElCacheCertStorage : SBCustomCertStorage.TElMemoryCertStorage
    {
        /// <summary>
        /// Chooses how Add clones certificates; false (the default) clones without a crypto
        /// provider.
        /// </summary>
        protected bool FPreserveOriginalCryptoProvider;

        public TElCacheCertStorage(System.ComponentModel.Component Owner) : base(Owner)
        {
            FPreserveOriginalCryptoProvider = false;
        }

        public TElCacheCertStorage() : this((System.ComponentModel.Component)null)
        {
        }

        /// <summary>
        /// Takes the storage write lock; each call must be followed by EndWrite, or later writers
        /// wait on it.
        /// </summary>
        public void BeginWrite()
        {
            FSharedResource.WaitToWrite();
        }

        /// <summary>
        /// Releases the lock taken by BeginWrite.
        /// </summary>
        public void EndWrite()
        {
            FSharedResource.Done();
        }

        /// <summary>
        /// Stores a copy of X509Certificate together with one validation result built from
        /// Validator's settings and the given moment, validity and reason; the caller's certificate
        /// is not stored itself.
        /// </summary>
        public void Add(TElX509Certificate X509Certificate, System.DateTime ValidityMoment, TSBCertificateValidity Validity, int Reason, TElX509CertificateValidator Validator)
        {

            // A null certificate is ignored and nothing is added.
            if (X509Certificate == null)
                return;
            SBUtils.__Global.CheckLicenseKey();
            // Marks chains for rebuilding since the certificate set is about to change.
            FRebuildChains = true;
            // The write lock is held for the clone and insertion, and the finally block releases
            // it even if cloning throws.
            FSharedResource.WaitToWrite();
            try
            {
                TElX509CachedCertificate NewCert = new TElX509CachedCertificate(null);
                // When preserving the provider, the Clone overload taking false is used, and the
                // storage's crypto provider manager is then assigned to the copy if one is set;
                // otherwise the copy gets a null crypto provider.
                if (FPreserveOriginalCryptoProvider)
                {
                    X509Certificate.Clone(NewCert, false);
                    if (FCryptoProviderManager != null)
                        NewCert.CryptoProviderManager = FCryptoProviderManager;
                }
                else
                    X509Certificate.Clone(NewCert, (TElCustomCryptoProvider)null);
                // The new result copies Validator's settings at this moment; Validator must be
                // non-null.
                TElX509CertificateValidationResult Res = new TElX509CertificateValidationResult(Validator);
                Res.LastValidatedTime = ValidityMoment;
                Res.Validity = Validity;
                Res.Reason = Reason;
                ((TElX509CachedCertificate)NewCert).Chain = null;
                ((TElX509CachedCertificate)NewCert).AddValidationResult(Res);
                // The copy starts with no chain and holds one result; because its result list was
                // empty, AddValidationResult always appended Res rather than updating an entry.
                FCertificateList.Add(NewCert);
            }
            finally
            {
                // Releases the write lock taken above on every path out of the try block.
                FSharedResource.Done();
            }
        }

        /// <summary>
        /// Read when Add clones a certificate, so changing it affects only certificates added
        /// afterwards.
        /// </summary>
        public bool PreserveOriginalCryptoProvider
        {
            get
            {
                return FPreserveOriginalCryptoProvider;
            }
            set
            {
                FPreserveOriginalCryptoProvider = value;
            }
        }

        /// <summary>
        /// Class-reference object for the cache storage, with a single shared instance made by the
        /// static constructor.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        new public class MetaClass : SBCustomCertStorage.TElMemoryCertStorage.MetaClass
        {
            internal static readonly MetaClass fInstance;
            public MetaClass() : base()
            {
            }


            /// <summary>
            /// Creates a cache storage owned by Owner; the parameterless overload below creates one
            /// with no owner.
            /// </summary>
            public object @new(System.ComponentModel.Component Owner)
            {
                return new TElCacheCertStorage(Owner);
            }

            public object @new()
            {
                return new TElCacheCertStorage();
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElCacheCertStorage);
                }
            }
        }
        /// <summary>
        /// Returns the cache storage class reference, so code working through the base storage type
        /// creates cache storages from it.
        /// </summary>
        public override SBCustomCertStorage.TElCustomCertStorage.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
    }


    /// <summary>
    /// Records the outcome for one certificate of a chain; all values are set once in the
    /// constructor and only read afterwards.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElX509ChainEntryValidationResult : TSBDisposableBase
    {
        protected internal SBX509.TElX509Certificate FCertificate;
        protected internal SBX509.TSBCertificateValidity FValidity;
        protected internal int FReason;
        protected internal bool FTrusted;
        protected internal bool FDoContinue;

        /// <summary>
        /// Stores the certificate reference as passed, without copying it, together with its
        /// validity, reason bits, trusted flag and continue flag.
        /// </summary>
        public TElX509ChainEntryValidationResult( SBX509.TElX509Certificate Certificate, SBX509.TSBCertificateValidity Validity, int Reason, bool Trusted, bool DoContinue ) : base()
        {

            FCertificate = Certificate;
            FValidity = Validity;
            FReason = Reason;
            FTrusted = Trusted;
            FDoContinue = DoContinue;
        }

        /// <summary>
        /// Returns the same certificate object given to the constructor; this class does not free
        /// it.
        /// </summary>
        public SBX509.TElX509Certificate Certificate
        {
            get
            {
                return FCertificate;
            }
        }

        public SBX509.TSBCertificateValidity Validity
        {
            get
            {
                return FValidity;
            }
        }

        public int Reason
        {
            get
            {
                return FReason;
            }
        }

        public bool Trusted
        {
            get
            {
                return FTrusted;
            }
        }

        public bool DoContinue
        {
            get
            {
                return FDoContinue;
            }
        }
    }

}
