/*
 * Validates X.509 certificates by walking candidate chains one issuer level at a time, checking
 * each certificate for blocking, explicit trust, validity period, CA extensions, signature and CRL
 * or OCSP revocation status. The public ValidateForSMIME, ValidateForSSL and
 * ValidateForTimestamping methods apply their own name and usage checks and then reach
 * InternalValidate, normally after clearing per-run state. InternalValidate finds issuers with
 * FindCA and merges per-issuer results with FilterResults. CRL and OCSP signers are validated by
 * recursive InternalValidate calls, with FValidationStack stopping cycles. Results may be stored
 * in and served from a process-wide certificate cache, and retrievers and OCSP clients are
 * borrowed from pools and returned after each use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

using SBTypes;
using SBCryptoProv;
using SBHashFunction;
using SBCRL;
using SBX509;
using SBDSA;
using SBECDSA;
using SBASN1;
using SBUtils;
using SBASN1Tree;
using SBSHA;
using SBCRLStorage;
using SBCertRetriever;
using SBCustomCertStorage;
using SBWinCertStorage;
using SBRDN;
using SBOCSPClient;
using SBStrUtils;
using SBX509Ext;
using SBPublicKeyCrypto;


namespace SBCertValidator
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[PopulateAsyncMethods(true)]
	public class TElX509CertificateValidator : TSBControlBase
	{
		/// <summary>
		/// Validity moment of the current public Validate or ValidateForSSL call. FindCA and
		/// FindSignerCertificate use it, not the moment of any nested InternalValidate, to pick
		/// cached results for issuer and signer candidates.
		/// </summary>
		protected internal DateTime FCurrentValidityMoment;
		/// <summary>
		/// When true, InternalValidate first asks IsCertificateInCache for a reusable result and
		/// stores each processed certificate's result with AddCertificateToCache. Defaults to true.
		/// </summary>
		protected internal bool FCacheValidationResults;
		/// <summary>
		/// Pool of CRL retrievers. GetCRLRetriever removes an entry while it is in use and
		/// RetrieveCRLs adds it back afterwards, so an entry in use is not handed out again until
		/// it is returned. DeleteCRLRetrievers frees whatever is pooled.
		/// </summary>
		protected internal ArrayList FCRLRetrievers;
		/// <summary>
		/// Pool of OCSP clients, lent by GetOCSPClient and given back by PerformOCSPCheck in the
		/// same way as the CRL retriever pool.
		/// </summary>
		protected internal ArrayList FOCSPClients;
		/// <summary>
		/// Pool of certificate retrievers, lent by GetCertificateRetriever and given back by FindCA
		/// after an online CA lookup.
		/// </summary>
		protected internal ArrayList FCertificateRetrievers;
		/// <summary>
		/// Certificates imported from the validated certificate's Chain and searched by FindCA and
		/// FindSignerCertificate. Cleared at the start of each public validation, except
		/// ValidateForSSL with InternalValidation set.
		/// </summary>
		protected internal TElMemoryCertStorage FChainCertificates;
		/// <summary>
		/// CA certificates obtained online or from OnCACertificateNeeded. Unlike FChainCertificates
		/// it is not cleared between validations, so later runs find these CAs locally without
		/// going online.
		/// </summary>
		protected internal TElMemoryCertStorage FCachedCACertificates;
		/// <summary>
		/// Caller-supplied storages whose certificates count as trusted anchors. The list holds
		/// references only; clearing it does not free the storages.
		/// </summary>
		protected internal ArrayList FTrustedCertificates;
		/// <summary>
		/// Caller-supplied storages of certificates that CertificateIsBlocked reports as
		/// blacklisted.
		/// </summary>
		protected internal ArrayList FBlockedCertificates;
		/// <summary>
		/// Caller-supplied storages searched late by FindCA and FindSignerCertificate; matches from
		/// them are never marked trusted.
		/// </summary>
		protected internal ArrayList FKnownCertificates;
		/// <summary>
		/// Caller-supplied CRL storages that RetrieveCRLs consults when the shared CRL cache has no
		/// match.
		/// </summary>
		protected internal ArrayList FKnownCRLs;
		/// <summary>
		/// Copies of OCSP responses passed to AddKnownOCSPResponses. The validator owns these
		/// copies and frees them in ClearKnownOCSPResponses.
		/// </summary>
		protected internal ArrayList FKnownOCSPResponses;
		/// <summary>
		/// Records of the certificates, CRLs and OCSP responses touched by the last validation.
		/// They are exposed through UsedCertificates, UsedCRLs and UsedOCSPResponses and reset by
		/// ClearUsedValidationInfo.
		/// </summary>
		protected internal TElMemoryCertStorage FUsedCertificates;
		protected internal TElMemoryCRLStorage FUsedCRLs;
		protected internal ArrayList FUsedOCSPResponses;
		/// <summary>
		/// System certificate stores for trust anchors, intermediate CAs and disallowed
		/// certificates. They stay null until InitializeWinStorages creates them.
		/// </summary>
		protected internal TElWinCertStorage FWinStorageTrust;
		protected internal TElWinCertStorage FWinStorageCA;
		protected internal TElWinCertStorage FWinStorageBlocked;
		protected internal bool FUseSystemStorages;
		protected internal bool FIgnoreSystemTrust;
		/// <summary>
		/// Shared managers obtained with an AddRef call in the constructor and released in Destroy.
		/// They supply retrievers and clients when the pools have none, and the CRL manager holds
		/// the shared CRL cache.
		/// </summary>
		protected internal TElCRLManager FCRLManager;
		protected internal TElOCSPClientManager FOCSPClientManager;
		protected internal TElCertificateRetrieverManager FCertRetrieverManager;
		protected internal bool FCheckOCSP;
		protected internal bool FCheckCRL;
		protected internal TSBCACertificateRetrievedEvent FOnCACertificateRetrieved;
		protected internal TSBCRLRetrievedEvent FOnCRLRetrieved;
		protected internal TSBCRLNeededEvent FOnCRLNeeded;
		protected internal TSBBeforeCertificateRetrieverUseEvent FOnBeforeCertificateRetrieverUse;
		protected internal TSBBeforeCRLRetrieverUseEvent FOnBeforeCRLRetrieverUse;
		protected internal TSBBeforeOCSPClientUseEvent FOnBeforeOCSPClientUse;
		protected internal TSBBeforeCertificateProcessingEvent FOnBeforeCertificateProcessing;
		protected internal TSBAfterCertificateProcessingEvent FOnAfterCertificateProcessing;
		protected internal TSBBeforeCertificateValidationEvent FOnBeforeCertificateValidation;
		protected internal TSBAfterCertificateValidationEvent FOnAfterCertificateValidation;
		protected internal TSBCACertificateNeededEvent FOnCACertificateNeeded;
		protected internal TSBCACertificateFoundEvent FOnCACertificateFound;
		protected internal TSBAfterCRLUseEvent FOnAfterCRLUse;
		protected internal TSBAfterOCSPResponseUseEvent FOnAfterOCSPResponseUse;
		protected internal TSBOCSPResponseSignerValidEvent FOnOCSPResponseSignerValid;
		protected internal TSBCertificateValidatorCRLErrorEvent FOnCRLError;
		protected internal TSBCertificateValidatorOCSPErrorEvent FOnOCSPError;
		protected internal bool FValidateInvalidCertificates;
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
		/// <summary>
		/// When true, a certificate found in a trusted storage still has its own issuer chain built
		/// and checked, instead of ending the walk at it. Defaults to true.
		/// </summary>
		protected internal bool FForceCompleteChainValidationForTrusted;
		protected internal bool FForceRevocationCheckForRoot;
		protected internal bool FOfflineMode;
		/// <summary>
		/// Seconds of tolerance that FindMatchingOCSP allows around an OCSP response's update
		/// times. Defaults to 60.
		/// </summary>
		protected internal int FRevocationMomentGracePeriod;
		protected internal bool FImplicitlyTrustSelfSignedCertificates;
		protected internal bool FPromoteLongOCSPResponses;
		/// <summary>
		/// Certificates, CRLs and OCSP responses currently being validated. Meeting an entry again
		/// means the revocation signer checks have recursed back to it, and the nested call stops
		/// with cvStorageError or a false result.
		/// </summary>
		protected internal ArrayList FValidationStack;
		protected internal TSBX509RevocationCheckPreference FRevocationCheckPreference;
		protected internal bool FLookupCRLByNameIfDPNotPresent;
		protected internal bool FSkipSubjectNameIfAltNameExists;
		/// <summary>
		/// Caller logger. When it is null, GetDefaultLogger falls back to FInternalLogger, which
		/// the validator creates and frees itself.
		/// </summary>
		protected internal TElX509CertificateValidatorLogger FLogger;
		protected internal TElX509CertificateValidatorLogger FInternalLogger;
		protected internal TSBX509CrossCertificationValidationStrategy FCrossCertificationValidationStrategy;
		/// <summary>
		/// Milliseconds a cached validation result stays reusable after its LastValidatedTime.
		/// Defaults to 300000, which is five minutes.
		/// </summary>
		protected internal int FCacheValidityTime;

		/// <summary>
		/// Frees the validator-owned storages and the lists of caller storages. Each Clear call
		/// runs before its list is freed. For known OCSP responses that frees the owned copies; the
		/// other lists only drop references to caller storages. FreeAndNil takes its argument by
		/// reference as object, so each field is copied to Tmp and the resulting null is written
		/// back.
		/// </summary>
		protected internal void DeleteStorages()
	    	{
				object Tmp;
				Tmp = FChainCertificates;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FChainCertificates = (TElMemoryCertStorage)Tmp;
				
				Tmp = FCachedCACertificates;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FCachedCACertificates = (TElMemoryCertStorage)Tmp;
				
				ClearTrustedCertificates();
				Tmp = FTrustedCertificates;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FTrustedCertificates = (ArrayList)Tmp;
				ClearKnownCertificates();
				Tmp = FKnownCertificates;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FKnownCertificates = (ArrayList)Tmp;
				ClearBlockedCertificates();
				Tmp = FBlockedCertificates;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FBlockedCertificates = (ArrayList)Tmp;

				ClearKnownCRLs();
				Tmp = FKnownCRLs;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FKnownCRLs = (ArrayList)Tmp;
				ClearKnownOCSPResponses();
				Tmp = FKnownOCSPResponses;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				FKnownOCSPResponses = (ArrayList)Tmp;
			} // TElX509CertificateValidator.DeleteStorages
	    	
	    	/// <summary>
	    	/// Frees every retriever currently in the pool and then the pool list itself, which is
	    	/// null afterwards.
	    	/// </summary>
	    	protected internal void DeleteCRLRetrievers()
	    	{
	    		int i;
			object Tmp;
			{
				for(i = 0; i <= FCRLRetrievers.Count - 1; i++)
				{
					((TElCustomCRLRetriever)(FCRLRetrievers[i])).Free();
				}
			}
			Tmp = FCRLRetrievers;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FCRLRetrievers = (System.Collections.ArrayList)Tmp;
	    	} // TElX509CertificateValidator.DeleteCRLRetrievers
	    	
	    	protected internal void DeleteOCSPClients()
	    	{
			object Tmp;
			for(int i = 0; i <= FOCSPClients.Count - 1; i++)
			{
				((TElOCSPClient)(FOCSPClients[i])).Free();
			}
			Tmp = FOCSPClients;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FOCSPClients = (System.Collections.ArrayList)Tmp;
		} // TElX509CertificateValidator.DeleteOCSPClients
	    	
	    	protected internal void DeleteCertificateRetrievers()
	    	{
			object Tmp;
			{
				for(int i = 0; i <= FCertificateRetrievers.Count - 1; i++)
				{
					((TElCustomCertificateRetriever)(FCertificateRetrievers[i])).Free();
				}
			}
			Tmp = FCertificateRetrievers;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FCertificateRetrievers = (System.Collections.ArrayList)Tmp;
	    	} // TElX509CertificateValidator.DeleteCertificateRetrievers
	    	
	    	/// <summary>
	    	/// Adds Cert to the used-certificate record only once. The IndexOf test stops a
	    	/// certificate that is reached along several chains from being listed twice.
	    	/// </summary>
	    	protected internal void AddUsedCertificate(TElX509Certificate Cert)
	    	{
	    		if (FUsedCertificates.IndexOf(Cert) < 0)
	    			FUsedCertificates.Add(Cert, false);
	    	}
	    	
	    	/// <summary>
	    	/// Same duplicate guard for the CRLs used during validation.
	    	/// </summary>
	    	protected internal void AddUsedCRL(TElCertificateRevocationList Crl)
	    	{
	    		if (FUsedCRLs.IndexOf(Crl) < 0)
	    			FUsedCRLs.Add(Crl);
	    	}
	    	
	    	/// <summary>
	    	/// Records an OCSP response once, comparing content with EqualsTo rather than identity.
	    	/// It stores a copy, so the record stays usable after PerformOCSPCheck frees the
	    	/// response it fetched online.
	    	/// </summary>
	    	protected internal void AddUsedOCSPResponse(TElOCSPResponse OcspResp)
	    	{
	    		bool present;
	    		TElOCSPResponse respClone;
			int i;
			{
				present = false;
				for(i = 0; i <= FUsedOCSPResponses.Count - 1; i++)
				{
					if(((TElOCSPResponse)(FUsedOCSPResponses[i])).EqualsTo(OcspResp))
					{
						present = true;
						break;
					}
				}
			}
			if (!present)
			{
		    		respClone = new TElOCSPResponse();
		    		respClone.Assign(OcspResp);
		    		FUsedOCSPResponses.Add(respClone);
			}
	    	}
	    	
	    	/// <summary>
	    	/// Resets the used-item records before a new validation. The OCSP entries are owned
	    	/// copies made by AddUsedOCSPResponse, so they are freed before the list is cleared.
	    	/// </summary>
	    	protected internal void ClearUsedValidationInfo()
	    	{
	    		int i;
	    		FUsedCertificates.Clear();
	    		FUsedCRLs.Clear();
			{
				for(i = 0; i <= FUsedOCSPResponses.Count - 1; i++)
				{
					((TElOCSPResponse)(FUsedOCSPResponses[i])).Free();
				}
			}
			FUsedOCSPResponses.Clear();
	    	}
	    	
	    	/// <summary>
	    	/// Decides whether a cached result made with revocation checking may be reused. On top
	    	/// of every setting that ValidationParametersChanged compares, any difference in the
	    	/// CRL, OCSP, mandatory-check, offline or preference settings makes the result stale.
	    	/// </summary>
	    	protected internal bool RevocationBasedValidationParametersChanged(TElX509CertificateValidationResult Res)
	    	{
			bool Result = 
				(ValidationParametersChanged(Res)
					|| (this.CheckCRL != Res.CheckCRL)
					|| (this.CheckOCSP != Res.CheckOCSP)
					|| (this.IgnoreBadOCSPChains != Res.IgnoreBadOCSPChains)
					|| (this.MandatoryCRLCheck != Res.MandatoryCRLCheck)
					|| (this.MandatoryOCSPCheck != Res.MandatoryOCSPCheck)
					|| (this.MandatoryRevocationCheck != Res.MandatoryRevocationCheck)
					|| (this.ForceRevocationCheckForRoot != Res.ForceRevocationCheckForRoot)
					|| (this.OfflineMode != Res.OfflineMode)
					|| (this.RevocationCheckPreference != Res.RevocationCheckPreference));
	    		return Result;
	    	}
	    	
	    	/// <summary>
	    	/// Compares this validator's current settings with the ones recorded in a cached
	    	/// validation result. True means the result was produced under different settings and
	    	/// IsCertificateInCache must not reuse it. Trust lists, cache time and
	    	/// cross-certification strategy are not part of the comparison.
	    	/// </summary>
	    	protected internal bool ValidationParametersChanged(TElX509CertificateValidationResult Res)
	    	{
			bool Result = 
				(((Res.IgnoreSystemTrust != this.IgnoreSystemTrust)
					|| (Res.UseSystemStorages != this.UseSystemStorages)
					|| (Res.CheckValidityPeriodForTrusted != this.CheckValidityPeriodForTrusted)
					|| (Res.IgnoreCAKeyUsage != this.IgnoreCAKeyUsage)
					|| (Res.IgnoreRevocationKeyUsage != this.IgnoreRevocationKeyUsage)
					|| (Res.IgnoreCABasicConstraints != this.IgnoreCABasicConstraints)
					|| (Res.IgnoreCANameConstraints != this.IgnoreCANameConstraints)
					|| (Res.ValidateInvalidCertificates != this.ValidateInvalidCertificates)
					|| (Res.ForceCompleteChainValidationForTrusted != this.ForceCompleteChainValidationForTrusted)
					|| (Res.RevocationMomentGracePeriod != this.RevocationMomentGracePeriod)
					|| (Res.ImplicitlyTrustSelfSignedCertificates != this.ImplicitlyTrustSelfSignedCertificates)
					|| (Res.LookupCRLByNameIfDPNotPresent != this.LookupCRLByNameIfDPNotPresent)
					|| (Res.SkipSubjectNameIfAltNameExists != this.SkipSubjectNameIfAltNameExists)
					|| (Res.IgnoreSSLKeyUsage != this.IgnoreSSLKeyUsage)));
	    		return Result;
	    	}
	    	
             	/// <summary>
             	/// Lends a certificate retriever that supports the location. In offline mode it
             	/// returns null. Otherwise it takes the first pooled retriever that supports the
             	/// location and removes it from the pool, or else asks the shared manager. The
             	/// caller adds the result to the pool after use, so retrievers from the manager
             	/// also join the pool.
             	/// </summary>
             	protected internal TElCustomCertificateRetriever GetCertificateRetriever(TSBGeneralName NameType, string Location)
             	{
             		int i;
             		TElCustomCertificateRetriever Result = null;
             		
             		if (FOfflineMode)
             			return Result;
             		{
             			for(i = 0; i <= FCertificateRetrievers.Count - 1; i++)
             			{
             				if (((TElCustomCertificateRetriever)(FCertificateRetrievers[i])).SupportsLocation(NameType, Location))
             				{
             					Result = ((TElCustomCertificateRetriever)(FCertificateRetrievers[i]));
             					FCertificateRetrievers.RemoveAt(i);
             					break;
             				}
					}
             		}
             		if (Result == null)
             			Result = FCertRetrieverManager.FindCertificateRetrieverByLocation(NameType, Location, this);
             		return Result;
             	}
             	
             	/// <summary>
             	/// Lends an OCSP client for the responder URL under the same rules as
             	/// GetCertificateRetriever. It returns null when offline, otherwise a pooled client
             	/// removed from the pool, or else one from the shared OCSP client manager.
             	/// </summary>
             	protected internal TElOCSPClient GetOCSPClient(string Location)
             	{
			int i;
			TElOCSPClient Result = null;
			if (FOfflineMode)
				return Result;
			{
				for(i = 0; i <= FOCSPClients.Count - 1; i++)
				{
					if (((TElOCSPClient)(FOCSPClients[i])).SupportsLocation(Location))
					{
						Result = ((TElOCSPClient)(FOCSPClients[i]));
						FOCSPClients.RemoveAt(i);
						break;
					}
				}
			}
			if (Result == null)
				Result = FOCSPClientManager.FindOCSPClientByLocation(Location, this);
             		return Result;
             	}
             	
             	/// <summary>
             	/// Lends a CRL retriever for the name type and location in the same way.
             	/// RetrieveCRLs returns it to FCRLRetrievers in a finally block.
             	/// </summary>
             	protected internal TElCustomCRLRetriever GetCRLRetriever(TSBGeneralName NameType, string Location)
             	{
             		int i;
             		TElCustomCRLRetriever Result = null;
             		if (FOfflineMode)
             			return Result;
             		{
             			for(i = 0; i <= FCRLRetrievers.Count - 1; i++)
             			{
             				if (((TElCustomCRLRetriever)(FCRLRetrievers[i])).Supports(NameType, Location))
             				{
             					Result = ((TElCustomCRLRetriever)(FCRLRetrievers[i]));
             					FCRLRetrievers.RemoveAt(i);
             					break;
             				}
					}
             		}
             		if (Result == null)
             			Result = FCRLManager.FindCRLRetriever(NameType, Location, this);
             		return Result;
             	}
		protected internal TElX509CertificateValidatorLogger GetDefaultLogger()
		{
			TElX509CertificateValidatorLogger Result;
     			if (FLogger != null)
     				Result = FLogger;
     			else
     				Result = FInternalLogger;
     			return Result;
		} // TElX509CertificateValidator.GetDefaultLogger
		
		/// <summary>
		/// Stores a validation result for Certificate in the shared cache under the cache's write
		/// lock. cvStorageError and cvChainUnvalidated results are never stored. For a certificate
		/// already cached, a new result item is created and attached; if AddValidationResult
		/// returns a negative index the item was not kept and is freed. A certificate not yet
		/// cached is added together with its first result.
		/// </summary>
		protected internal void AddCertificateToCache(TElX509Certificate Certificate, DateTime ValidityMoment,
			TSBCertificateValidity Validity, int Reason)
		{
			if ((Validity == TSBCertificateValidity.cvStorageError) ||
				(Validity == TSBCertificateValidity.cvChainUnvalidated))
					return;
					
			TElCacheCertStorage Cache = __Global.GetCertificateCache();
			Cache.BeginWrite();
			try 
			{
				int idx = Cache.IndexOf(Certificate);
				TElX509CertificateValidationResult ValItem;
				
				if (idx >= 0) 
				{
					 TElX509CachedCertificate CachedCert = (TElX509CachedCertificate)(Cache[idx]);
					 ValItem = new TElX509CertificateValidationResult(this);
					 ValItem.LastValidatedTime = ValidityMoment;
					 ValItem.Validity = Validity;
					 ValItem.Reason = Reason;
					 if (CachedCert.AddValidationResult(ValItem) < 0)
					 {
					 	object Tmp = ValItem;
					 	SBUtils.__Global.FreeAndNil(ref Tmp);
					 	ValItem = (TElX509CertificateValidationResult)Tmp;
					 }
				}
				else 
					Cache.Add(Certificate, ValidityMoment, Validity, Reason, this);
			}
			finally 
			{
				Cache.EndWrite();
			}
		} // TElX509CertificateValidator.AddCertificateToCache
		
		/// <summary>
		/// Looks up a reusable result for Certificate at ValidityMoment under the cache's read
		/// lock. A permanently invalid or revoked certificate returns its first stored result at
		/// once. Otherwise the first result made under matching settings is used, and it must still
		/// be fresh. With LastValidatedTime 10:00:00 and FCacheValidityTime 300000 ms, moments from
		/// 10:00:00 up to but excluding 10:05:00 hit.
		/// </summary>
		protected internal bool IsCertificateInCache(TElX509Certificate Certificate, DateTime ValidityMoment, 
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElCacheCertStorage Cache;
			TElX509CachedCertificate CachedCert;
			TElX509CertificateValidationResult ValItem;
			int i;
			int idx;
			
			bool Result = false;
			
			Cache = __Global.GetCertificateCache();
			Cache.BeginRead();
			try
			{
				idx = Cache.IndexOf(Certificate);
				if (idx >= 0)
				{
					CachedCert = ((TElX509CachedCertificate)(Cache[idx]));
					
					/* First of all, check dates */
					Result = (SBUtils.__Global.DateTimeCompare(CachedCert.ValidFrom, ValidityMoment) <= 0) && (!
						(SBUtils.__Global.DateTimeCompare(ValidityMoment, CachedCert.ValidTo) > 0));
						
					// Both bounds of the certificate's validity period are inclusive; a moment
					// outside that period is treated as a miss.
					if (!Result) 
					{
						return Result;
					}
					/* Second - check if certificate is permanently invalid or revoked 
					   as of current validity moment */
					if (CachedCert.IsPermanentlyInvalid() || 
						CachedCert.IsRevoked(ValidityMoment)) 
					{
						/* just return the first entry  */
						Validity = CachedCert[0].Validity;
						Reason = CachedCert[0].Reason;
						Result = true;
						return Result;
					}
					
					/* Third - walk all lastvalidated & checked results 
					   for this certificate to find the one matching current settings */
					idx = -1;
					{
						// Takes the first stored result whose recorded settings equal the current
						// ones; later matches are not examined.
						for(i = 0; i <= CachedCert.ValidationResultCount - 1; i++)
						{
							if (!ValidationParametersChanged(CachedCert[i]))
							{ 
								idx = i;
								break;
							}
						}
					}
					// No result was produced under the current settings, so the certificate must
					// be validated again.
					if (idx < 0)
					{
						Result = false;
						return Result;
					}
					
					
					ValItem = CachedCert[idx];
					// Validity and Reason are written before the freshness test, so they may hold
					// values even when the method returns false. InternalValidate reads them only
					// on a hit.
					Validity = ValItem.Validity;
					Reason = ValItem.Reason;
					
					/* Fourth - if configuration for this certificate requires 
					   revocation checks, revocation-related settings must match too */
					if (CheckCRL || CheckOCSP || MandatoryRevocationCheck)
					{
						// A result cached without any revocation check cannot satisfy a caller
						// that now requires one, so it counts as a miss.
						if (ValItem.CheckCRL || ValItem.CheckOCSP || ValItem.MandatoryRevocationCheck)
						{
							// The result must have a timestamp, the moment must not be earlier
							// than that timestamp, the moment must fall before LastValidatedTime
							// plus FCacheValidityTime, and the revocation settings must match.
							Result = !SBUtils.__Global.IsEmptyDateTime(ValItem.LastValidatedTime) && 
								!(SBUtils.__Global.DateTimeCompare(ValidityMoment, ValItem.LastValidatedTime) < 0) && 
								(SBUtils.__Global.DateTimeCompare(ValidityMoment, SBUtils.__Global.DateTimeAddMillis(ValItem.LastValidatedTime, FCacheValidityTime)) < 0) && 
								!RevocationBasedValidationParametersChanged(ValItem);
						}
						else
							Result = false;
					}
					else
					{
						/* otherwise validity time is OK			 */
						Result = !SBUtils.__Global.IsEmptyDateTime(ValItem.LastValidatedTime) && 
							!(SBUtils.__Global.DateTimeCompare(ValidityMoment, ValItem.LastValidatedTime) < 0) && 
							(SBUtils.__Global.DateTimeCompare(ValidityMoment, SBUtils.__Global.DateTimeAddMillis(ValItem.LastValidatedTime, FCacheValidityTime)) < 0);
					}
				}
			}
			finally
			{
				// Releasing the read lock in finally also covers the early returns above.
				Cache.EndRead();
			}
			return Result;
		} // TElX509CertificateValidator.IsCertificateInCache

		
		/// <summary>
		/// Picks the CRL from Storage that applies to Certificate and DistributionPoint. The first
		/// acceptable CRL is kept without a date test. Each later one returns at once if its
		/// ThisUpdate to NextUpdate range covers ValidityMoment; otherwise it replaces the kept CRL
		/// when its NextUpdate is later. Example: kept CRL with NextUpdate on day 10 and a
		/// candidate with NextUpdate on day 20 that does not cover the moment; the candidate
		/// becomes the kept one.
		/// </summary>
		protected internal TElCertificateRevocationList FindMatchingCRL(TElX509Certificate Certificate, TElDistributionPoint DistributionPoint,
			TElCustomCRLStorage Storage, DateTime ValidityMoment)
		{
			
			TElCertificateRevocationList Matching;
			int i, j;
			bool CriticalExts;

                ArrayList matchingCRLList = new ArrayList();
				TElCertificateRevocationList Result = null;
				try
				{
					Storage.FindMatchingCRLs(Certificate, DistributionPoint, matchingCRLList);
					for(i = 0; i <= matchingCRLList.Count - 1; i++)
					{
						Matching = (matchingCRLList[i] as TElCertificateRevocationList);
						
						// CriticalExts stays true only when none of the CRL's other extensions is
						// critical; false skips this CRL.
						CriticalExts = true;
						for(j = 0; j <= Matching.Extensions.OtherCount - 1; j++)
						{
							if (Matching.Extensions.get_OtherExtensions(j).Critical)
							{
								CriticalExts = false;
								break;
							}
						}
						if (!CriticalExts)
						{
							continue;
						}
						if (Result == null)
						{
							Result = Matching;
						}
						else
						{
							if ((Matching.ThisUpdate <= ValidityMoment) && (Matching.NextUpdate >= ValidityMoment))
							{
								Result = Matching;
								return Result;
							}
							if (Result.NextUpdate < Matching.NextUpdate)
								Result = Matching;
						}
					}
				}
				finally
				{
					object Tmp = matchingCRLList;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					matchingCRLList = (ArrayList)Tmp;
				}
				return Result;
		} // TElX509CertificateValidator.FindMatchingCRL

		/// <summary>
		/// Reports whether Certificate itself is an anchor. That means an exact match via Equals in
		/// a caller trusted storage, or in the system trust store when system storages are used and
		/// system trust is not ignored. Issuers play no part here.
		/// </summary>
		protected internal bool CheckIfTrusted(TElX509Certificate Certificate)
		{
			int j, idx;

			bool Result = false;

			/* Step 1. We're first going to try and find a match among 
				trusted certificate storages that were added to 
				this validator */
			for(j = 0; j <= FTrustedCertificates.Count - 1; j++)
			{
				idx = FindCertificateInStorage(Certificate, ((TElCustomCertStorage)(FTrustedCertificates[j])));
				if (idx > -1)
				{
					Result = true;
					return Result;
				}
			}
			
			/* Step 2. Now let's try to find a match among system trust 
				storage if we are asked to do so. */
			if (FUseSystemStorages && !FIgnoreSystemTrust)
			{
				idx = FindCertificateInStorage(Certificate, FWinStorageTrust);
				if (idx > -1)
				{
					Result = true;
					return Result;
				}
			}

			return Result;

		} // TElX509CertificateValidator.CheckIfTrusted

		/// <summary>
		/// Checks the certificate's ValidFrom to ValidTo range, both ends inclusive, against the
		/// moment. A failure only adds reason bits and sets cvInvalid, so earlier results in
		/// Validity and Reason are kept.
		/// </summary>
		protected internal void CheckValidityPeriod(TElX509Certificate Certificate, DateTime ValidityMoment,
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			double Moment = ValidityMoment.ToOADate();

			DateTime tVal;
			// A moment whose OLE Automation value is zero, such as an unset DateTime, stands for
			// the current UTC time.
			if (Moment == 0)
			{
				tVal = DateTime.Now;
				tVal = tVal.ToUniversalTime();
				Moment = tVal.ToOADate();
			}

			tVal = Certificate.ValidFrom;
			if (!(tVal.ToOADate() <= Moment))
			{
				Reason |= (int)TSBCertificateValidityReason.cvrNotYetValid;
				Validity = TSBCertificateValidity.cvInvalid;
			}
			tVal = Certificate.ValidTo;
			if (!(tVal.ToOADate() >= Moment))
			{
				Reason |= (int)TSBCertificateValidityReason.cvrHasExpired;
				Validity = TSBCertificateValidity.cvInvalid;
			}
		}

		/// <summary>
		/// Finds the certificate that signed a CRL by subject name, plus the subject key identifier
		/// when one is given. Trusted tells the caller whether it may skip chain validation.
		/// Sources are searched in order and the first hit wins: additional certificates, the
		/// shared cache, chain certificates, caller trusted storages, the system trust store, the
		/// system CA store, then known certificates. A cached hit is trusted only if its result at
		/// FCurrentValidityMoment is cvOk with no reason bits. Caller-trusted hits are trusted, and
		/// system-trust hits are trusted unless IgnoreSystemTrust is set.
		/// </summary>
		protected internal TElX509Certificate FindSignerCertificate(TElCustomCertStorage AdditionalCertificates, 
			TElRelativeDistinguishedName Signer, byte[] SignerKeyIdentifier, ref bool Trusted)
		{
			int i, j;
			TElCertificateLookup Lookup;
			TElMemoryCertStorage CertCache;
			TElX509CachedCertificate CachedCert;
			TElX509CertificateValidationResult ValRes;
	        
			TElX509Certificate Result = null;
			
			Trusted = false;

			Lookup = new TElCertificateLookup((Component)null);
	        	try
	        	{
				Lookup.SubjectRDN.Assign(Signer);
				Lookup.Criteria = (int)(TSBLookupCertCriteriaFlags.cccpSubjectRDN);
				Lookup.Options = (short)(TSBLookupCertOptionsFlags.lcopUseUTF8    );
				// With a key identifier, the lookup also matches on it, and lcopSkipChecks is
				// added to the options.
				if ((SignerKeyIdentifier != null) ? SignerKeyIdentifier.Length > 0 : false)
				{
					Lookup.SubjectKeyIdentifier = SignerKeyIdentifier;
					Lookup.Criteria |= (int)(TSBLookupCertCriteriaFlags.cccpSubjectKeyIdentifier);
					Lookup.Options |= (short)(TSBLookupCertOptionsFlags.lcopSkipChecks);
				}
				if (AdditionalCertificates != null)
				{
					/* First, look in AdditionalCertificates list */
					i = AdditionalCertificates.FindFirst(Lookup);
					if (i != -1)
					{
						Result = AdditionalCertificates[i];
						return Result;
					}
				}
			
				CertCache = __Global.GetCertificateCache();
				CertCache.BeginRead();
				try
				{

					i = CertCache.FindFirst(Lookup);
					
					if (i != -1)
					{
						CachedCert = (TElX509CachedCertificate)(CertCache[i]);
						ValRes = CachedCert.FindResultByValidityMoment(FCurrentValidityMoment, FCacheValidityTime);
						
						// A cached certificate without a clean, fresh result is not returned here;
						// the search moves on to the next source.
						if ((ValRes != null) && 
							(ValRes.Validity == TSBCertificateValidity.cvOk) &&
							(ValRes.Reason == 0))
						{
							Result = CertCache[i];
							Trusted = true;
							return Result;
						}
					}
				}
				finally
				{
					CertCache.EndRead();
				}

				/* Second, look in chain certificates */
				i = FChainCertificates.FindFirst(Lookup);
				if (i != -1)
				{
					Result = FChainCertificates[i];
					Trusted = false;
					return Result;
				}
			
				/* If present, look into trusted certificates */
				{
					for(j = 0; j <= FTrustedCertificates.Count - 1; j++)
					{
						i = ((TElCustomCertStorage)FTrustedCertificates[j]).FindFirst(Lookup);
						
						if (i != -1)
						{
							Result = ((TElCustomCertStorage)(FTrustedCertificates[j]))[i];
							Trusted = true;
							return Result;
						}
					}
				}
                /* Fourth, look in trusted storages */
				if (FUseSystemStorages)
				{
					i = FWinStorageTrust.FindFirst(Lookup);
					if (i != -1)
					{
						Result = FWinStorageTrust[i];
						Trusted = !FIgnoreSystemTrust;
						return Result;
					}
					i = FWinStorageCA.FindFirst(Lookup);
					if (i != -1)
					{
						Result = FWinStorageCA[i];
						return Result;
					}
				}

				/* Fifth, look in known certificates as a last resort */
				{
					for(j = 0; j <= FKnownCertificates.Count - 1; j++)
					{
						i = ((TElCustomCertStorage)FKnownCertificates[j]).FindFirst(Lookup);
						if (i != -1)
						{
							Result = ((TElCustomCertStorage)(FKnownCertificates[j]))[i];
							return Result;
						}
					}
				}
				
			}
			finally
			{
				object Tmp = Lookup;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Lookup = (TElCertificateLookup)Tmp;
			}
			return Result;
		} // TElX509CertificateValidator.FindSignerCertificate

		/// <summary>
		/// Returns one issuer for Certificate: the first trusted candidate collected by the list
		/// overload, otherwise the first candidate, or null when there is none. ValidateOCSP uses
		/// it to locate an OCSP signer's CA.
		/// </summary>
		protected internal TElX509Certificate FindCA(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, 
			ref bool Trusted)
		{
			Trusted = false;
			
			TElX509CertificateValidator Outer = this;
			TElX509CACertificateList Res;
                    
			int i;
			TElX509Certificate Result = null;
			
			Res = new TElX509CACertificateList();
			try
			{
				Outer.FindCA(AdditionalCertificates, Certificate, Res);
				if (Res.Count > 0)
				{
					{
						for(i = 0; i <= Res.Count - 1; i++)
						{
							if (Res[i].Trusted)
							{
								Result = Res[i].Certificate;
								break;
							}
						}
					}
					if (Result == null)
						Result = Res[0].Certificate;
				}
			}
			finally
			{
				object Tmp = Res;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Res = (TElX509CACertificateList)Tmp;
			}
			return Result;
		} // TElX509CertificateValidator.FindCA
		
		/// <summary>
		/// Collects issuer candidates for Certificate into Res, which is cleared first. Local
		/// sources are searched in a fixed order: additional certificates, cached certificates,
		/// chain certificates, caller trusted storages (marked trusted), known storages, the
		/// retrieved-CA cache, then the system trust and CA stores. With csvsNoCrossCertification
		/// the search stops after the first step that yields anything; other strategies gather
		/// candidates from every source. Only when all local sources come up empty does it try the
		/// certificate's caIssuers locations online.
		/// </summary>
		protected internal void FindCA(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, TElX509CACertificateList Res)
		{
			Res.Clear();

			TElX509CertificateValidator Self = this;
			
			string SourceString;
			object Tmp;

			Self.GetDefaultLogger().AddLogEntry("Looking for CAs for the certificate (" + __Global.GetCertIdentifierForLogger(Certificate) + ")");

			FindCAInStorage(AdditionalCertificates, false, Certificate, Res);
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
				(Res.Count > 0))
				return;
				
			TElMemoryCertStorage CertCache = __Global.GetCertificateCache();
			CertCache.BeginRead();
			try
			{
				var cachedCerts = new ArrayList();
				// Issuers from the shared cache are added as untrusted, and only when their cached
				// result at FCurrentValidityMoment is cvOk with no reason bits.
				CertCache.GetIssuerCertificates(Certificate, cachedCerts, true);
				for(int i = 0; i <= cachedCerts.Count - 1; i++)
				{
					TElX509CachedCertificate CachedCert = (cachedCerts[i] as TElX509CachedCertificate);
					TElX509CertificateValidationResult CachedRes = CachedCert.FindResultByValidityMoment(FCurrentValidityMoment, FCacheValidityTime);
					if ((CachedRes != null) && 
						(CachedRes.Validity == TSBCertificateValidity.cvOk) &&
						(CachedRes.Reason == 0))
					{
						Res.Add(CachedCert, false, true);
					}
				}
			}
			finally
			{
				CertCache.EndRead();
			}
			
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
				(Res.Count > 0))
				return;
			
			/* Second, look in chain certificates */
			FindCAInStorage(FChainCertificates, false, Certificate, Res);
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
				(Res.Count > 0))
				return;
			
			/* If present, look into trusted certificates */
			{
				for(int i = 0; i <= FTrustedCertificates.Count - 1; i++)
				{
					FindCAInStorage((TElCustomCertStorage)(FTrustedCertificates[i]), true, Certificate, Res);
				}
			}
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
				(Res.Count > 0))
				return;

			/* Fourth, look in known certificates */
			{
				for(int i = 0; i <= FKnownCertificates.Count - 1; i++)
				{
					FindCAInStorage((TElCustomCertStorage)(FKnownCertificates[i]), false, Certificate, Res);
				}
			}
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
				(Res.Count > 0))
				return;

			
			/* Fifth, look in Self-CA cache */
			FindCAInStorage(FCachedCACertificates, false, Certificate, Res);
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
					(Res.Count > 0))
				return;
			
			/* Sixth, look into trusted storages */
			if (FUseSystemStorages)
			{
				FindCAInStorage(FWinStorageTrust, !FIgnoreSystemTrust, Certificate, Res);
				FindCAInStorage(FWinStorageCA, false, Certificate, Res);
			}
			if ((FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification) &&
					(Res.Count > 0))
				return;

			// This test applies to every strategy: online retrieval never runs once any local
			// candidate exists.
			if (Res.Count > 0)
				return;

			Self.GetDefaultLogger().AddLogEntry("Failed to find any CA certificates locally, checking for its availability online");
			
			// try to retrieve CA
			if ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiAuthorityInformationAccess)) == (int)(TSBExtensionIncludedFlags.eiAuthorityInformationAccess))
			{
				int cnt = Certificate.Extensions.AuthorityInformationAccess.Count;
				if (cnt > 0)
				{
					for (int i = 0; i <= cnt - 1; i++)
					{
						TElAccessDescription AccessDesc = Certificate.Extensions.AuthorityInformationAccess[i];
						if (SBUtils.__Global.CompareContent(AccessDesc.AccessMethod, SBConstants.__Global.SB_OID_ACCESS_METHOD_CAISSUER))
						{
							TElGeneralName AccessLoc = AccessDesc.AccessLocation;
							if (AccessLoc != null)
							{
								if (AccessLoc.NameType == TSBGeneralName.gnUniformResourceIdentifier)
								{
									SourceString = AccessLoc.UniformResourceIdentifier;
								}
								else
								{
									if (AccessLoc.NameType == TSBGeneralName.gnDirectoryName)
									{
										TElRDNConverter conv = new TElRDNConverter();
										conv.Separator = ",";
										conv.InsertSeparatorPrefix = false;
										try
										{
											SourceString = conv.SaveToDNString(AccessLoc.DirectoryName);
										}
										finally
										{
											Tmp = conv;
											SBUtils.__Global.FreeAndNil(ref Tmp);
											conv = (TElRDNConverter)Tmp;
										}
									}
									else
									{
										SourceString = "";
									}
								}
								Self.GetDefaultLogger().AddLogEntry("Online CA distribution point found: " + SourceString);
								if (SourceString != "")
								{
									TElX509Certificate CACert = null;
									TElCustomCertificateRetriever Retriever = null;
									try
									{
										// The OnBeforeCertificateRetrieverUse handler may swap or
										// clear the lent retriever through NewRetriever; a null
										// result skips this location. The finally block returns
										// the originally lent retriever to the pool, not the
										// substitute.
										Retriever = GetCertificateRetriever(AccessLoc.NameType, SourceString);
										TElCustomCertificateRetriever NewRetriever = Retriever;
										TriggerBeforeCertificateRetrieverUse(Certificate, AccessLoc.NameType, SourceString, ref NewRetriever);
										if (NewRetriever != null)
										{
											Self.GetDefaultLogger().AddLogEntry("Retrieving CA certificate from " + SourceString);
											try
											{
												CACert = NewRetriever.RetrieveCertificate(Certificate, AccessLoc.NameType, SourceString);
												if (CACert != null)
												{
													Self.GetDefaultLogger().AddLogEntry("CA certificate retrieved successfully");
													// The retrieved CA is also stored in
													// FCachedCACertificates, so the next search finds it
													// locally.
													FCachedCACertificates.Add(CACert, false);
													Res.Add(CACert, false, true);
												}
											}
											catch(Exception ex)
											{
												Self.GetDefaultLogger().AddLogEntry("Failed to retrieve CA certificate due to exception: " + ex.Message);
												// DefaultExceptionHandler decides whether the
												// exception is rethrown. If it is not, the failure
												// is logged and the next location is tried.
												if (SBUtils.__Global.DefaultExceptionHandler(ex))
													throw;
											}
										}
										else
										{
											Self.GetDefaultLogger().AddLogEntry("Could not find a proper retriever for location type, CA certificate can't be retrieved");
										}
									}
									finally
									{
										if (Retriever != null)
											FCertificateRetrievers.Add(Retriever);
									}

									if (CACert != null)
									{
										Self.GetDefaultLogger().AddLogEntry("CA certificate (" + __Global.GetCertIdentifierForLogger(CACert) + ") retrieved successfully from the distribution point " + SourceString);
										TriggerCACertificateRetrieved(Certificate, AccessLoc.NameType, SourceString, CACert);
										// The first location that yields a CA ends the search, so
										// at most one online candidate is added.
										return;
									}
								}
							}
						}
					}
				}
			}
		} // TElX509CertificateValidator.FindCA

		/// <summary>
		/// Linear scan using Equals; returns the index of the first match, or -1 when there is
		/// none.
		/// </summary>
		protected internal int FindCertificateInStorage(TElX509Certificate Certificate, TElCustomCertStorage Storage)
		{
			int i;

			int Result = -1;

			for(i = 0; i <= Storage.Count - 1; i++)
			{
				if (Certificate.Equals(Storage[i]))
				{
					Result = i;
					break;
				}
			}

			return Result;
		} // TElX509CertificateValidator.FindCertificateInStorage
		/// <summary>
		/// Same scan over a memory storage's CertificateList under its read lock. The return from
		/// inside the try still releases the lock through finally.
		/// </summary>
		protected internal int FindCertificateInCache(TElX509Certificate Certificate, TElMemoryCertStorage Storage)
		{
			int i, j;

			int Result = -1;

			Storage.BeginRead();
			try
			{
				i = Storage.Count;
				
				for(j = 0; j <= i - 1; j++)
				{
					if (Certificate.Equals(Storage.CertificateList[j] as TElX509Certificate))
					{
						Result = j;
						return Result;
					}
				}
			}
			finally
			{
				Storage.EndRead();
			}

			return Result;
		} // TElX509CertificateValidator.FindCertificateInCache

		/// <summary>
		/// True when Certificate matches an entry in a caller block storage or in the system
		/// Disallowed store. The system store is consulted whenever InitializeWinStorages has
		/// created it, whatever the value of UseSystemStorages.
		/// </summary>
		protected internal bool CertificateIsBlocked(TElX509Certificate Certificate)
		{
			int i;

			bool Result = false;

			/* Step 1. We're first going to try and find a match among 
				blocked certificate storages that were added to this
				validator */
			for(i = 0; i <= FBlockedCertificates.Count - 1; i++)
			{
				if (FindCertificateInStorage(Certificate, ((TElCustomCertStorage)(FBlockedCertificates[i]))) != -1)
				{
					Result = true;
					return Result;
				}
			}
			
			/* Step 2. Now let's try to find a match among system block storage 
			    if it was initialized. */
			if (FWinStorageBlocked != null && FindCertificateInStorage(Certificate, FWinStorageBlocked) != -1)
			{
				Result = true;
				return Result;
			}

			return Result;

		} // TElX509CertificateValidator.CertificateIsBlocked

		/// <summary>
		/// Applies one OCSP response to Certificate. Found reports whether the response holds a
		/// usable status for it; it is false when no entry matches or the status is unknown. A
		/// matching response is recorded as used and checked with ValidateOCSP; a failure there
		/// marks the result invalid, but the status is still read. A revoked status counts only
		/// when ValidityMoment is empty or not earlier than the revocation time.
		/// </summary>
		protected internal void CheckOCSPResponse(TElOCSPResponse Response, TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, 
			TElX509Certificate CACertificate, DateTime ValidityMoment, ref bool Found, 
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElOCSPSingleResponse OCSPSingleResponse;
			TElX509CertificateValidator Self = this;

			int idx;

			Self.GetDefaultLogger().OCSPValidationBegin(Response, ValidityMoment);
			try
			{
				idx = Response.FindResponse(Certificate, CACertificate);
				Found = (idx != -1);
				
				if (Found)
				{
					Self.GetDefaultLogger().AddLogEntry("OCSP response contains a status for the certificate being checked");
					AddUsedOCSPResponse(Response);
						
					if (!ValidateOCSP(AdditionalCertificates, Certificate, CACertificate, Response, ValidityMoment, ref Reason))
					{
						Self.GetDefaultLogger().AddLogEntry("OCSP response validation failed");
						TriggerOCSPError(Certificate, "", null, (int)TSBOCSPError.oeOCSPResponseValidationFailed);
						Validity = TSBCertificateValidity.cvInvalid;
						Reason |= (int)TSBCertificateValidityReason.cvrOCSPResponseValidationFailed;
					}
					else
					{
						Self.GetDefaultLogger().AddLogEntry("OCSP response validated");
					}

					OCSPSingleResponse = Response[idx];
					if (OCSPSingleResponse.CertStatus != TSBOCSPCertificateStatus.csGood)
					{
						if ((OCSPSingleResponse.CertStatus == TSBOCSPCertificateStatus.csRevoked) && 
							(SBUtils.__Global.IsEmptyDateTime(ValidityMoment) || (OCSPSingleResponse.RevocationTime <= ValidityMoment)))
						{
							Self.GetDefaultLogger().AddLogEntry("As per the OCSP response, the certificate is revoked");
							TriggerOCSPError(Certificate, "", null, (int)TSBOCSPError.oeCertificateRevoked);
							Validity = TSBCertificateValidity.cvInvalid;
							Reason |= (int)TSBCertificateValidityReason.cvrRevoked;
						}
						else if (OCSPSingleResponse.CertStatus == TSBOCSPCertificateStatus.csUnknown)
						{
							Self.GetDefaultLogger().AddLogEntry("As per the OCSP response, the status of the certificate is unknown");
							Found = false;
						}
					}
				}
				else
					Self.GetDefaultLogger().AddLogEntry("OCSP entry not found for the certificate being checked");
			}
			finally
			{
				Self.GetDefaultLogger().OCSPValidationEnd(Response, Found, Validity, Reason);
			}
		} // TElX509CertificateValidator.CheckOCSPResponse

		/// <summary>
		/// Runs the OCSP part of revocation checking. A matching response among the known responses
		/// is tried first. If none is found, or it gives no usable status, every OCSP responder
		/// listed in the Authority Information Access extension is queried in turn.
		/// OcspExistsForCert is set when a known response matched or a responder is listed, and
		/// InternalValidate uses it to decide on a CRL fallback. A certificate without that
		/// extension leaves Validity unchanged.
		/// </summary>
		protected internal void PerformOCSPCheck(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, 
			TElX509Certificate CACertificate, DateTime ValidityMoment, 
			ref TSBCertificateValidity Validity, ref int Reason, ref bool OcspExistsForCert)
		{

			TElX509CertificateValidator Self = this;
			string Source = "";
			short i = 0;
			TElOCSPClient Client, NewClient = null;
			TElOCSPResponse OCSPResp;
			int tmp;
			bool Found = false;
			object Tmp;

			Self.GetDefaultLogger().CertificateOCSPRevocationCheckBegin(Certificate, ValidityMoment);
			try
			{
				OcspExistsForCert = false;
				var reqCertID = new byte[0];
				try
				{
					OCSPResp = FindMatchingOCSP(Certificate, CACertificate, FKnownOCSPResponses, ValidityMoment);
					if (OCSPResp != null)
					{
						Self.GetDefaultLogger().AddLogEntry("Matching OCSP response found in local storage");
						CheckOCSPResponse(OCSPResp, AdditionalCertificates, Certificate, CACertificate, ValidityMoment, ref Found, ref Validity, ref Reason);
						OcspExistsForCert = true;
						TriggerAfterOCSPResponseUse(Certificate, CACertificate, OCSPResp);
						// The local response stays referenced in FKnownOCSPResponses. Clearing
						// OCSPResp only sends control to the online branch.
						if (!Found)
						{
							Self.GetDefaultLogger().AddLogEntry("...but it is not suitable for current validation");
							OCSPResp = null;
						}
					}

					if (OCSPResp == null)
					{
						Self.GetDefaultLogger().AddLogEntry("Getting OCSP status from online source(s), if they are specified in the certificate");

						bool AssumeNoValidCheck;
						/* 1. Check if there are OCSP service locators in this certificate */
						if (!(Certificate.Extensions == null || Certificate.Extensions.AuthorityInformationAccess == null ||
							((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiAuthorityInformationAccess)) != (int)(TSBExtensionIncludedFlags.eiAuthorityInformationAccess))) &&
						Certificate.Extensions.AuthorityInformationAccess.Count > 0)
						{
							// AssumeNoValidCheck tracks whether a usable answer has been obtained.
							// It drops to false at each listed responder and rises again after
							// each response that is processed without invalidating. If the
							// extension lists no OCSP responder at all, it stays true and no error
							// is reported.
							AssumeNoValidCheck = true;
							for(int ctr = 0; ctr < Certificate.Extensions.AuthorityInformationAccess.Count; ++ctr)
							{
								TElAccessDescription accessDesc = Certificate.Extensions.AuthorityInformationAccess[ctr];
								if (SBUtils.__Global.CompareContent(accessDesc.AccessMethod, SBConstants.__Global.SB_OID_ACCESS_METHOD_OCSP))
								{
									OcspExistsForCert = true;
									AssumeNoValidCheck = false;
									Source = accessDesc.AccessLocation.UniformResourceIdentifier;
									Self.GetDefaultLogger().AddLogEntry("OCSP responder found: " + Source);
									/* 3. Get client object */
									Client = GetOCSPClient(Source);
									try
									{
										NewClient = Client;
										// The OnBeforeOCSPClientUse handler may replace or clear
										// the client. A null client is reported as an unsupported
										// responder type.
										TriggerBeforeOCSPClientUse(Certificate, CACertificate, Source, ref NewClient);
										if (NewClient != null)
										{
											Self.GetDefaultLogger().AddLogEntry("Retrieving OCSP response from " + Source);
											NewClient.URL = Source;
											// The client reads the certificate and its issuer from
											// these temporary storages to build the request. Both
											// are detached from the client in the finally blocks
											// before being freed, because the client goes back to
											// the pool and is reused.
											var storage = new TElMemoryCertStorage();
											try
											{
												var issuerStorage = new TElMemoryCertStorage();
												try
												{
													storage.Add(Certificate, false);
													issuerStorage.Add(CACertificate, false);
													NewClient.CertStorage = storage;
													NewClient.IssuerCertStorage = issuerStorage;
													// Success requires both the returned value and i to
													// be zero.
													try
													{
														/* 4. ... perform request ... */
														tmp = NewClient.PerformRequest(ref i, ref reqCertID);
													}
													catch(Exception ex)
													{
														if (SBUtils.__Global.DefaultExceptionHandler(ex))
															throw;
														Self.GetDefaultLogger().AddLogEntry("Failed to retrieve OCSP response: " + ex.Message);
														TriggerOCSPError(Certificate, Source, NewClient, (int)TSBOCSPError.oeRequestFailed);
														// A nonzero value here sends control to the failure
														// branch below.
														tmp = 79878;
													}
													if ((tmp == 0) && (i == 0))
													{
														Self.GetDefaultLogger().AddLogEntry("OCSP response received, checking the certificate against it");
														OCSPResp = new TElOCSPResponse();
														try
														{
															// With PromoteLongOCSPResponses set, the response is
															// loaded from the bytes PerformRequest wrote into
															// reqCertID, instead of being copied from the
															// client's Response.
															if (!FPromoteLongOCSPResponses)
															{
																OCSPResp.Assign(NewClient.Response);
															}
															else
															{
																OCSPResp.Load(reqCertID, 0, (reqCertID != null) ? reqCertID.Length : 0);
															}
															CheckOCSPResponse(OCSPResp, AdditionalCertificates, Certificate, CACertificate, ValidityMoment, ref Found, ref Validity, ref Reason);
															// An answer without a status for this certificate
															// sets the OCSP failure bit, which the OCSP-then-CRL
															// preference uses to fall back to CRLs. It
															// invalidates the certificate only when
															// MandatoryOCSPCheck is set.
															if (!Found)
															{
																TriggerOCSPError(Certificate, Source, NewClient, (int)TSBOCSPError.oeCertificateStatusUnknown);
																if (MandatoryOCSPCheck)
																	Validity = TSBCertificateValidity.cvInvalid;
																Reason |= (int)TSBCertificateValidityReason.cvrOCSPResponseValidationFailed;
															}
															TriggerAfterOCSPResponseUse(Certificate, CACertificate, OCSPResp);
															// A response that made the certificate invalid ends
															// the check; otherwise the loop goes on to the next
															// listed responder.
															if (Validity == TSBCertificateValidity.cvInvalid)
															{
																return;
															}
															AssumeNoValidCheck = true;
														}
														finally
														{
															// This online response is freed here.
															// AddUsedOCSPResponse kept its own copy when the
															// response matched the certificate.
															Tmp = OCSPResp;
															SBUtils.__Global.FreeAndNil(ref Tmp);
															OCSPResp = (TElOCSPResponse)Tmp;
														}
													}
													else
													{
														Self.GetDefaultLogger().AddLogEntry("Failed to retrieve OCSP response");
														TriggerOCSPError(Certificate, Source, NewClient, (int)TSBOCSPError.oeRequestFailed);
													}
												}
												finally
												{
													NewClient.IssuerCertStorage = null;
													Tmp = issuerStorage;
													SBUtils.__Global.FreeAndNil(ref Tmp);
													issuerStorage = (TElMemoryCertStorage)Tmp;
												}
											}
											finally
											{
												NewClient.CertStorage = null;
												Tmp = storage;
												SBUtils.__Global.FreeAndNil(ref Tmp);
												storage = (TElMemoryCertStorage)Tmp;
											}
										}
										else
										{
											Self.GetDefaultLogger().AddLogEntry("OCSP responder type disabled or not supported");
											TriggerOCSPError(Certificate, Source, NewClient, (int)TSBOCSPError.oeTypeNotSupported);
										}
									}
									finally
									{
										// The lent client goes back to the pool even after an
										// exception, including clients that came from the shared
										// manager.
										if (Client != null)
											FOCSPClients.Add(Client);
									}
								}
							}
							// Reached when the last listed responder produced no processed
							// response. The OCSP failure bit is set, and the certificate becomes
							// invalid only under MandatoryOCSPCheck.
							if (!AssumeNoValidCheck)
							{
								Self.GetDefaultLogger().AddLogEntry("Failed to obtain an appropriate OCSP response from any of the sources");
								TriggerOCSPError(Certificate, Source, NewClient, (int)TSBOCSPError.oeCertificateStatusUnknown);
								Reason |= (int)TSBCertificateValidityReason.cvrOCSPResponseValidationFailed;
								if (MandatoryOCSPCheck)
								{
									Validity = TSBCertificateValidity.cvInvalid;
								}
							}
						}
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseArray(ref reqCertID);
				}
			}
			finally
			{
				Self.GetDefaultLogger().CertificateOCSPRevocationCheckEnd(Certificate, Validity, Reason, OcspExistsForCert);
			}
		} // TElX509CertificateValidator.PerformOCSPCheck

		/// <summary>
		/// Runs the CRL part of revocation checking. CrlExistsForCert is true when implicit lookup
		/// is enabled or the certificate has a CRL Distribution Points extension. RetrieveCRLs
		/// fills a temporary storage; then each CRL is validated with ValidateCRL and searched for
		/// the certificate. The first applicable revocation entry makes the result invalid and
		/// stops the loop. Failures set cvrCRLValidationFailed and invalidate only under
		/// MandatoryCRLCheck.
		/// </summary>
		protected internal void PerformCRLCheck(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, 
			TElX509Certificate CACertificate, DateTime ValidityMoment, 	ref TSBCertificateValidity Validity, ref int Reason, ref bool CrlExistsForCert)
		{
			TElX509CertificateValidator Self = this;

			string Source = "";
			int idx;
			TElCertificateRevocationList Crl;
			TElRevocationItem ReItem;
			bool Include;
			TElCustomCRLStorage CRLRetrieved;
			
			Self.GetDefaultLogger().CertificateCRLRevocationCheckBegin(Certificate, ValidityMoment);
			try
			{
				/* Check if CRL distribution points are present */
				if (FLookupCRLByNameIfDPNotPresent)
				{
					Self.GetDefaultLogger().AddLogEntry("We are configured to look for implicit DPs if no CRL distribution points are available");
					CrlExistsForCert = true;
				}
				else
				{
					CrlExistsForCert = (Certificate.Extensions != null && 
						Certificate.Extensions.CRLDistributionPoints != null && 
						((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiCRLDistributionPoints)) != 0));
					if (CrlExistsForCert)
					{
						Self.GetDefaultLogger().AddLogEntry("There does exist a CRL for the current certificate");
					}
					else
					{
						Self.GetDefaultLogger().AddLogEntry("No CRLs are provided for the current certificate");
					}
				}

				CRLRetrieved = new TElMemoryCRLStorage();
				try
				{
					try
					{
						Self.GetDefaultLogger().AddLogEntry("Retrieving CRLs...");
						// RetrieveCRLs throws EElValidationFailedInternalError when a mandatory
						// distribution point yields no CRL, and that case is handled below. Other
						// exception types are not caught here and propagate to the caller.
						Source = RetrieveCRLs(Certificate, CACertificate, CRLRetrieved, ValidityMoment, ref Reason);
					}
					catch(EElValidationFailedInternalError ex)
					{
						Self.GetDefaultLogger().AddLogEntry("There was a problem with retrieving CRLs: " + ex.Message);
						if (MandatoryCRLCheck)
							Validity = TSBCertificateValidity.cvInvalid;
						Reason |= (int)TSBCertificateValidityReason.cvrCRLValidationFailed;
						return;
					}
					// Expected CRLs could not be obtained. A mandatory check fails at once;
					// otherwise only the reason bit records it.
					if (CrlExistsForCert && (CRLRetrieved.Count == 0))
					{
						Self.GetDefaultLogger().AddLogEntry("No CRLs have been successfully retrieved");
						TriggerCRLError(Certificate, Source, null, (int)TSBCRLError.ceMissingDistributionPoint);
						Reason |= (int)TSBCertificateValidityReason.cvrCRLValidationFailed;
						if (MandatoryCRLCheck)
						{
							Validity = TSBCertificateValidity.cvInvalid;
							return;
						}
					}
					Self.GetDefaultLogger().AddLogEntry("Validating the CRLs we've downloaded (" + SBStrUtils.__Global.IntToStr(CRLRetrieved.Count) + ")");
					for (int i = 0; i <= CRLRetrieved.Count - 1; i++)
					{
						Crl = CRLRetrieved[i];
						AddUsedCRL(Crl);
						Self.GetDefaultLogger().AddLogEntry("Validating CRL #" + SBStrUtils.__Global.IntToStr(i + 1));

						if (ValidateCRL(AdditionalCertificates, Crl, ValidityMoment, ref Reason))
						{
							Self.GetDefaultLogger().AddLogEntry("CRL #" + SBStrUtils.__Global.IntToStr(i + 1) + " validated successfully");
							try
							{
								idx = Crl.IndexOf(Certificate);
								if (idx > -1)
								{
									ReItem = Crl[idx];
									Include = true;
									if ((ReItem.Extensions.Included & (int)(TElCrlEntryExtensions.ceCRLReason)) == (int)(TElCrlEntryExtensions.ceCRLReason))
									{
										// An entry with RemoveFromCRL does not count as a
										// revocation; a held certificate is revoked while it is
										// listed.
										Include = !ReItem.Extensions.ReasonCode.RemoveFromCRL;
									}
									// The entry applies when ValidityMoment is empty or not
									// earlier than the revocation date. A certificate revoked
									// after the moment is treated as not revoked at that moment.
									if(Include && 
										((SBUtils.__Global.IsEmptyDateTime(ValidityMoment)) || ReItem.RevocationDate <= ValidityMoment))
									{
										Self.GetDefaultLogger().AddLogEntry("Certificate is marked as revoked");
										TriggerCRLError(Certificate, Source, null, (int)TSBCRLError.ceCertificateRevoked);
										Validity = TSBCertificateValidity.cvInvalid;
										Reason |= (int)TSBCertificateValidityReason.cvrRevoked;
										break;
									}
								}
							}
							finally
							{
								// OnAfterCRLUse fires for each CRL that passed validation,
								// including the one that found the revocation. CRLs that failed
								// validation do not raise it.
								TriggerAfterCRLUse(Certificate, CACertificate, Crl);
							}
						}
						else
						{
							Self.GetDefaultLogger().AddLogEntry("CRL #" + SBStrUtils.__Global.IntToStr(i + 1) + " failed validation");
							TriggerCRLError(Certificate, Source, null, (int)TSBCRLError.ceCRLValidationFailed);
							Reason |= (int)TSBCertificateValidityReason.cvrCRLValidationFailed;

							// Without a mandatory CRL check, a CRL that fails validation is passed
							// over and the next one is tried.
							if (MandatoryCRLCheck)
							{
								Validity = TSBCertificateValidity.cvInvalid;
								break;
							}
						}
					}
				}
				finally
				{
					object Tmp = CRLRetrieved;
					SBUtils.__Global.FreeAndNil(ref Tmp);
					CRLRetrieved = (TElCustomCRLStorage)Tmp;
				}
			}
			finally
			{
				Self.GetDefaultLogger().CertificateCRLRevocationCheckEnd(Certificate, Validity, Reason, CrlExistsForCert);
			}
		} // TElX509CertificateValidator.PerformCRLCheck

		/// <summary>
		/// The Trigger methods below only invoke the attached handlers. With none attached, they
		/// leave their by-reference arguments as passed, except where noted.
		/// </summary>
		protected internal virtual void TriggerBeforeCertificateRetrieverUse(TElX509Certificate Certificate, TSBGeneralName NameType, string Location, 
			ref TElCustomCertificateRetriever Retriever)
		{
			if (FOnBeforeCertificateRetrieverUse != null)
				FOnBeforeCertificateRetrieverUse(this, Certificate, NameType, Location, ref Retriever);
		} // TElX509CertificateValidator.TriggerBeforeCertificateRetrieverUse

		protected internal virtual void TriggerBeforeCRLRetrieverUse(TElX509Certificate Certificate, TElX509Certificate CACertificate, 
			TSBGeneralName NameType, 	string Location, ref TElCustomCRLRetriever Retriever)
		{
			if (FOnBeforeCRLRetrieverUse != null)
				FOnBeforeCRLRetrieverUse(this, Certificate, CACertificate, NameType, Location, ref Retriever);
		} // TElX509CertificateValidator.TriggerBeforeCRLRetrieverUse

		protected internal virtual void TriggerBeforeOCSPClientUse(TElX509Certificate Certificate, TElX509Certificate CACertificate, 
			string OCSPLocation, ref TElOCSPClient Client)
		{
			if (FOnBeforeOCSPClientUse != null)
				FOnBeforeOCSPClientUse(this, Certificate, CACertificate, OCSPLocation, ref Client);
		} // TElX509CertificateValidator.TriggerBeforeOCSPClientUse

		protected internal virtual void TriggerBeforeProcessing(TElX509Certificate Certificate, TSBCertificateValidity Validity, int Reason)
		{
			if (FOnBeforeCertificateProcessing != null)
				FOnBeforeCertificateProcessing(this, Certificate, Validity, Reason);
		} // TElX509CertificateValidator.TriggerBeforeProcessing

		protected internal virtual void TriggerAfterProcessing(TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason,
			ref bool DoContinue)
		{
			if (FOnAfterCertificateProcessing != null)
				FOnAfterCertificateProcessing(this, Certificate, ref Validity, ref Reason, ref DoContinue);
		} // TElX509CertificateValidator.TriggerAfterProcessing

		protected internal virtual void TriggerBeforeValidation(TElX509Certificate Certificate, TElX509Certificate CACertificate)
		{
			if (FOnBeforeCertificateValidation != null)
				FOnBeforeCertificateValidation(this, Certificate, CACertificate);
		} // TElX509CertificateValidator.TriggerBeforeValidation

		protected internal virtual void TriggerAfterValidation(TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity,
			ref int Reason, ref bool DoContinue)
		{
			if (FOnAfterCertificateValidation != null)
				FOnAfterCertificateValidation(this, Certificate, CACertificate, ref Validity, ref Reason, ref DoContinue);
		} // TElX509CertificateValidator.TriggerAfterValidation

		/// <summary>
		/// CACertificate is reset to null first, so with no handler attached the caller receives
		/// null.
		/// </summary>
		protected internal virtual void TriggerCACertificateNeeded(TElX509Certificate Certificate, ref TElX509Certificate CACertificate)
		{
			CACertificate = null;
			if (FOnCACertificateNeeded != null)
				FOnCACertificateNeeded(this, Certificate, ref CACertificate);
		} // TElX509CertificateValidator.TriggerCACertificateNeeded

		/// <summary>
		/// Defaults to true, so without a handler InternalValidate keeps every CA candidate that
		/// was found.
		/// </summary>
		protected internal virtual bool TriggerCACertificateFound(TElX509Certificate Certificate, TElX509Certificate CACertificate, bool Trusted)
		{
			bool Result = true;
			if (FOnCACertificateFound != null)
				FOnCACertificateFound(this, Certificate, CACertificate, Trusted, ref Result);
			return Result;
		} // TElX509CertificateValidator.TriggerCACertificateFound

		protected internal virtual void TriggerCRLNeeded(TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs)
		{
			if (FOnCRLNeeded != null)
				FOnCRLNeeded(this, Certificate, CACertificate, ref CRLs);
		} // TElX509CertificateValidator.TriggerCRLNeeded

		protected internal virtual void TriggerCACertificateRetrieved(TElX509Certificate Certificate, TSBGeneralName NameType, string Location, TElX509Certificate CACertificate)
		{
			if (FOnCACertificateRetrieved != null)
				FOnCACertificateRetrieved(this, Certificate, NameType, Location, CACertificate);
		} // TElX509CertificateValidator.TriggerCACertificateRetrieved

		protected internal virtual void TriggerCRLRetrieved(TElX509Certificate Certificate, TElX509Certificate CACertificate, 
			TSBGeneralName NameType, string Location, TElCertificateRevocationList CRL)
		{
			if (FOnCRLRetrieved != null)
				FOnCRLRetrieved(this, Certificate, CACertificate, NameType, Location, CRL);
		} // TElX509CertificateValidator.TriggerCRLRetrieved

		protected internal virtual void TriggerAfterCRLUse(TElX509Certificate Certificate, TElX509Certificate CACertificate,
			TElCertificateRevocationList CRL)
		{
			if (FOnAfterCRLUse != null)
				FOnAfterCRLUse(this, Certificate, CACertificate, CRL);
		} // TElX509CertificateValidator.TriggerAfterCRLUse

		protected internal virtual void TriggerAfterOCSPResponseUse(TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response)
		{
			if (FOnAfterOCSPResponseUse != null)
				FOnAfterOCSPResponseUse(this, Certificate, CACertificate, Response);
		} // TElX509CertificateValidator.TriggerAfterOCSPResponseUse

		protected internal virtual void TriggerCRLError(TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode)
		{
			if (FOnCRLError != null)
				FOnCRLError(this, Certificate, Location, Retriever, ErrorCode);
		} // TElX509CertificateValidator.TriggerCRLError

		protected internal virtual void TriggerOCSPError(TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode)
		{
			if (FOnOCSPError != null)
				FOnOCSPError(this, Certificate, Location, Client, ErrorCode);
		} // TElX509CertificateValidator.TriggerOCSPError

		protected internal virtual void TriggerOCSPResponseSignerValid(TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response,
			TElX509Certificate SignerCertificate, ref bool SignerValid)
		{
			if (FOnOCSPResponseSignerValid != null)
				FOnOCSPResponseSignerValid(this, Certificate, CACertificate, Response, SignerCertificate, ref SignerValid);
		} // TElX509CertificateValidator.TriggerOCSPResponseSignerValid

		/// <summary>
		/// Returns the first response in OCSPResponses that embeds a signer certificate, holds an
		/// entry for Certificate and CACertificate, and passes the signer and freshness tests;
		/// otherwise null. The signer must be CACertificate itself, or a delegated responder issued
		/// by the CA whose extended key usage includes OCSP signing and nothing else.
		/// IgnoreBadOCSPChains waives both the issuer match and the single-usage rule.
		/// </summary>
		protected internal TElOCSPResponse FindMatchingOCSP(TElX509Certificate Certificate, TElX509Certificate CACertificate,
			ArrayList OCSPResponses, DateTime ValidityMoment)
		{
			int i, idx;
			TElOCSPResponse Resp;
			TElX509Certificate SignerCert;
			TElOCSPSingleResponse ResAtom;
			DateTime NextUpdate;
			DateTime ThisUpdate;
			// An absent NextUpdate is compared against the zero OLE Automation date.
			DateTime EmptyDate = DateTime.FromOADate(0);
			
			TElOCSPResponse Result = null;

			for (i = 0; i <= OCSPResponses.Count - 1; i++)
			{
				Resp = OCSPResponses[i] as TElOCSPResponse;
				
				SignerCert = Resp.GetSignerCertificate();
				if (SignerCert == null)
					continue;
					
				idx = Resp.FindResponse(Certificate, CACertificate);
				
				ResAtom = (idx != -1) ? Resp[idx] : null;

				if (ResAtom != null)
				{
					NextUpdate = ResAtom.NextUpdate;
					ThisUpdate = ResAtom.ThisUpdate;

					// With grace G equal to RevocationMomentGracePeriod seconds, freshness passes
					// in three cases: ThisUpdate is later than the moment minus G; the moment lies
					// in ThisUpdate to NextUpdate; or, with no NextUpdate, the moment lies from
					// ThisUpdate up to ThisUpdate plus G. With G = 60, ThisUpdate 30 s before the
					// moment passes the first test. ThisUpdate two hours before with NextUpdate
					// one hour after passes the second. ThisUpdate two hours before with no
					// NextUpdate fails all three.
					if (((CACertificate != null && CACertificate.Equals(SignerCert)) ||
							((((CACertificate != null) && SBRDN.__Global.CompareRDN(SignerCert.IssuerRDN, CACertificate.SubjectRDN)) ||
							FIgnoreBadOCSPChains) && (SignerCert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiExtKeyUsage) &&
							SignerCert.Extensions.ExtendedKeyUsage.OCSPSigning &&
							(SignerCert.Extensions.ExtendedKeyUsage.TotalUsageCount == 1 || FIgnoreBadOCSPChains))) &&
						((ThisUpdate > ValidityMoment.AddSeconds(-FRevocationMomentGracePeriod)) ||
						(NextUpdate != EmptyDate && 
							ValidityMoment >= ThisUpdate && 
							ValidityMoment <= NextUpdate) ||
						(NextUpdate == EmptyDate && 
							ValidityMoment >= ThisUpdate && 
							ValidityMoment < ThisUpdate.AddSeconds(FRevocationMomentGracePeriod))))
					{
						Result = Resp;
						return Result;
					}
				}
			}

			return Result;
		} // TElX509CertificateValidator.FindMatchingOCSP

		/// <summary>
		/// Fills DP with a full name made of the certificate's issuer DN followed by each issuer
		/// alternative name. RetrieveCRLs uses it to look up CRLs by issuer when implicit lookup is
		/// enabled.
		/// </summary>
		protected internal void SetupImplicitDP(TElX509Certificate Certificate, TElDistributionPoint DP)
		{
			DP.Included = (byte)TSBDistcPointIncludedFlags.dpipFULLNAME;
			DP.Name.Clear();
			DP.Name.Add();
			DP.Name[0].NameType = TSBGeneralName.gnDirectoryName;
			DP.Name[0].DirectoryName.Assign(Certificate.IssuerRDN);
			if ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiIssuerAlternativeName)) == (int)(TSBExtensionIncludedFlags.eiIssuerAlternativeName))
			{
				int i;
				for(i = 0; i <= Certificate.Extensions.IssuerAlternativeName.Content.Count - 1; i++)
				{
					DP.Name.Add();
					// Index i + 1, because slot 0 already holds the issuer DN.
					DP.Name[i + 1].Assign(Certificate.Extensions.IssuerAlternativeName.Content[i]);
					
				}
			}
		}
		
		/// <summary>
		/// Collects CRLs for Certificate into Storage, one distribution point at a time. For each
		/// name of a point it searches the shared CRL cache, then Storage when that cache is
		/// disabled, then the known CRL storages, and tries a download when nothing fresh is found.
		/// The first name that yields a CRL finishes that point. The returned string holds the
		/// location of the latest download attempt, emptied when that attempt yields nothing.
		/// </summary>
		protected internal string RetrieveCRLs(TElX509Certificate Certificate, TElX509Certificate CACertificate, TElCustomCRLStorage Storage,
			DateTime ValidityMoment, ref int Reason)
		{
			TElCustomCRLRetriever Retriever;
			TElCustomCRLRetriever NewRetriever = null;
			TElDistributionPoint DistPoint = null;
			TElDistributionPoint ImplicitDistPoint;
			TElGeneralName Name;
			int i, j, k;
			bool Found;
			TElGeneralNames GNames = null;
			
			TElCertificateRevocationList Crl = null;
			int cnt;
			TElCustomCRLStorage Implicit;
			TElRDNConverter Conv;
			object Tmp;
			int firstIdx;
			bool isImplicit;
			
			string Result = "";
			string SourceString = null;
			Found = false;
			isImplicit = false;
			Implicit = new TElMemoryCRLStorage();
			ImplicitDistPoint = new TElDistributionPoint();
			try
			{
				// A certificate without a CRL Distribution Points extension gives cnt 0, leaving
				// only the implicit pass when it is enabled.
				if ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiCRLDistributionPoints)) != 0)
					cnt = Certificate.Extensions.CRLDistributionPoints.Count;
				else
					cnt = 0;
					
				if (FLookupCRLByNameIfDPNotPresent)
				{
					SetupImplicitDP(Certificate, ImplicitDistPoint);
					// With implicit lookup, one extra pass follows the explicit points. Example:
					// two explicit points give passes 0, 1 and 2. Pass 2 uses the implicit point
					// only if neither explicit point produced a CRL, because isImplicit becomes
					// true after any success.
					firstIdx = 1;
				}
				else
					firstIdx = 0;
					
				for (i = 0; i <= cnt - 1 + firstIdx; i++)
				{
					GetDefaultLogger().AddLogEntry("Processing distribution point #" + SBStrUtils.__Global.IntToStr(i + 1));
					if (i < cnt)
						DistPoint = Certificate.Extensions.CRLDistributionPoints[i];
					else if (!isImplicit)
						DistPoint = ImplicitDistPoint;
					else 
						break;
						
					if (DistPoint != null)
					{
						// The distribution point's own names are preferred; its CRL issuer names
						// are used only when it has none.
						if (DistPoint.Name != null && DistPoint.Name.Count > 0)
							GNames = DistPoint.Name;
						else if (DistPoint.CRLIssuer != null && DistPoint.CRLIssuer.Count > 0)
							GNames = DistPoint.CRLIssuer;
						else
							GNames = null;
							
						if (GNames != null)
						{
							Found = false;
							for (j = 0; j <= GNames.Count - 1; j++)
							{
								Name = GNames[j];

								if (Name != null)
								{
									GetDefaultLogger().AddLogEntry("Looking for the CRL in the cache");
									// Expired entries are purged from the shared cache before each
									// lookup.
									FCRLManager.PurgeExpiredCRLs();
									
									Crl = FindMatchingCRL(Certificate, DistPoint, FCRLManager.CRLCache, ValidityMoment);
									if ((Crl == null) && (!FCRLManager.CRLCache.Enabled))
										Crl = FindMatchingCRL(Certificate, DistPoint, Storage, ValidityMoment);
										
									if (Crl == null)
									{
										/* Discern our Known storages */
										for(k = 0; k <= FKnownCRLs.Count - 1; k++)
										{
											Crl = FindMatchingCRL(Certificate, DistPoint, ((TElCustomCRLStorage)(FKnownCRLs[k])), ValidityMoment);
											if (Crl != null)
											{
												break;
											}
										}
									}
										
									// A CRL whose NextUpdate is earlier than the moment is treated
									// as missing, and a fresh download is attempted.
									if (Crl == null || Crl.NextUpdate < ValidityMoment)
									{
										switch(Name.NameType)
										{
											case TSBGeneralName.gnUniformResourceIdentifier :
												SourceString = Name.UniformResourceIdentifier;
												break;
											case TSBGeneralName.gnDirectoryName :
												Conv = new TElRDNConverter();
												Conv.Separator = ",";
												Conv.InsertSeparatorPrefix = false;
												try
												{
													SourceString = Conv.SaveToDNString(Name.DirectoryName);
												}
												finally 
												{
													Tmp = Conv;
													SBUtils.__Global.FreeAndNil(ref Tmp);
													Conv = (TElRDNConverter)Tmp;
												}
												break;
											default :
												SourceString = "";
												break;
										}
										GetDefaultLogger().AddLogEntry("No suitable CRL found in the cache, using access point: " + SourceString);
										
										if (SourceString != "")
										{
											Result = SourceString;
											Retriever = GetCRLRetriever(Name.NameType, SourceString);
											try
											{
												NewRetriever = Retriever;
												// A handler may swap or clear the lent retriever.
												// The original retriever is still returned to the
												// pool in the finally block.
												TriggerBeforeCRLRetrieverUse(Certificate, CACertificate, Name.NameType, SourceString, ref NewRetriever);
												
												if (NewRetriever != null)
												{
													GetDefaultLogger().AddLogEntry("Retrieving CRL from " + SourceString);
													try 
													{
														Crl = NewRetriever.GetCRL(Certificate, CACertificate, Name.NameType, SourceString);
														Found = (Crl != null);
													}
													catch (Exception E)
													{
														if (SBUtils.__Global.DefaultExceptionHandler(E))
															throw;

														GetDefaultLogger().AddLogEntry("Failed to retrieve CRL: " + E.Message);
														
														Crl = null;
														TriggerCRLError(Certificate, SourceString, NewRetriever, (int)TSBCRLError.ceUnableToRetrieveCRL);
														Reason |= (int)TSBCertificateValidityReason.cvrCRLValidationFailed;
													}
												}
												else
												{
													GetDefaultLogger().AddLogEntry("Access point type not supported/disabled");
													Crl = null;
													TriggerCRLError(Certificate, SourceString, null, (int)TSBCRLError.ceTypeNotSupported);
													Reason |= (int)TSBCertificateValidityReason.cvrCRLValidationFailed;
												}
											}
											finally
											{
												if (Retriever != null)
													FCRLRetrievers.Add(Retriever);
											}
											if (Crl != null)
											{
												GetDefaultLogger().AddLogEntry("CRL obtained");
												TriggerCRLRetrieved(Certificate, CACertificate, Name.NameType, SourceString, Crl);
												// A downloaded CRL goes into the shared cache as
												// well as into Storage, so later validations can
												// find it without a download.
												FCRLManager.CRLCache.Add(Crl);
												Storage.Add(Crl);
												if (Found)
												{
													Tmp = Crl;
													SBUtils.__Global.FreeAndNil(ref Tmp);
													Crl = (TElCertificateRevocationList)Tmp;
													Found = false;
												}
												isImplicit = true;
												Found = true;
												break;
											}
											else
												Result = "";
										}
									}
									else
									{
										GetDefaultLogger().AddLogEntry("CRL found in the cache");
										Storage.Add(Crl);
										Found = true;
										isImplicit = true;
										break;
									}
								}
							}
							// A mandatory check fails when an explicit distribution point produced
							// no CRL, and the exception text names the last source tried. The
							// implicit pass never throws here.
							if (!Found && MandatoryCRLCheck && (i < cnt))
							{
								Result = "";
								TriggerCRLError(Certificate, "", null, (int)TSBCRLError.ceMissingDistributionPoint);
								throw new EElValidationFailedInternalError(
									(int)TSBCRLError.ceMissingDistributionPoint, 
									"CRL Retrieval failed from " + SourceString);
							}
						}
						else
						{
							GetDefaultLogger().AddLogEntry("Unsupported/disabled CRL source");
						}
					}
				}
				// OnCRLNeeded is raised only when no distribution point produced anything. CRLs in
				// the storage the handler leaves are copied into Storage.
				if (Storage.Count == 0)
				{
					TriggerCRLNeeded(Certificate, CACertificate, ref Implicit);
                        for(int i_1 = 0; i_1 <= Implicit.Count - 1; i_1++)
					{
						Storage.Add(Implicit[i_1]);
					}
				}
			}
			finally
			{
				Tmp = Implicit;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				Implicit = (TElCustomCRLStorage)Tmp;
				Tmp = ImplicitDistPoint;
				SBUtils.__Global.FreeAndNil(ref Tmp);
				ImplicitDistPoint = (TElDistributionPoint)Tmp;
			}
			return Result;
		}// RetrieveCRLs

		/// <summary>
		/// Checks that an OCSP response is properly signed and that its signer may vouch for the
		/// certificate. A response signed by CACertificate itself passes with no extra policy
		/// checks. Otherwise the embedded signer must be linked to the CA by issuer name, by an
		/// issuer found through FindCA whose public key equals the CA's, or by an authority key
		/// identifier equal to the CA's subject key identifier. Failing all three,
		/// OnOCSPResponseSignerValid decides. A response already on FValidationStack returns false
		/// at once.
		/// </summary>
		protected internal bool ValidateOCSP(TElCustomCertStorage AdditionalCertificates, TElX509Certificate Certificate, TElX509Certificate CACertificate,
			TElOCSPResponse Response, DateTime ValidityMoment, ref int Reason)
		{
			TElX509CertificateValidator Self = this;

			bool Result = false;

			TElX509Certificate SignerCertificate;
			TSBCertificateValidity Val;
			bool trusted;
			bool valid, found;
			bool basedOnCA;
			TElCustomCertStorage TmpCertStorage;
			TElX509Certificate FoundCA;
			bool Trusted = false;
			var SignerPubKeyBlob = new byte[0];
			var CACertPubKeyBlob = new byte[0];

			
			Val = TSBCertificateValidity.cvInvalid;

			/* Check if this response is already being currently validated */
			if (FValidationStack.IndexOf(Response) > -1)
			{
				Val = TSBCertificateValidity.cvStorageError;
				return Result;
			}

			FValidationStack.Add(Response);
			try
			{
				/* At first, check if the default CA can be used as a signer */
				if (Response.IsSignerCertificate(CACertificate))
				{
					Self.GetDefaultLogger().AddLogEntry("OCSP response is signed with the CA certificate");
					SignerCertificate = CACertificate;
					basedOnCA = false;
				}
				else
				{
					Self.GetDefaultLogger().AddLogEntry("OCSP response is signed with a dedicated certificate");
					SignerCertificate = Response.GetSignerCertificate();
					if (SignerCertificate != null)
					{
						// A signer whose issuer name equals the CA's subject or the CA's own
						// issuer is accepted as related without further tests.
						valid = SBRDN.__Global.CompareRDN(SignerCertificate.IssuerRDN, CACertificate.SubjectRDN) || 
							SBRDN.__Global.CompareRDN(SignerCertificate.IssuerRDN, CACertificate.IssuerRDN);
						found = false;
						trusted = false;

						if (!valid)
						{
							/* Check if certificate is issued by the CA in question */
							trusted = false;
							FoundCA = FindCA(AdditionalCertificates, SignerCertificate, ref Trusted);
							// The response's embedded certificates are searched only when it
							// carries more than one certificate.
							if (FoundCA == null && Response.Certificates.Count > 1)
							{
								FoundCA = FindCA(Response.Certificates, SignerCertificate, ref Trusted);
							}
							if (FoundCA != null && CACertificate != null)
							{
								FoundCA.GetPublicKeyBlob(out SignerPubKeyBlob);
								CACertificate.GetPublicKeyBlob(out CACertPubKeyBlob);
								// The CA found for the signer counts as the expected CA when its
								// public key blob equals CACertificate's.
								trusted = SBUtils.__Global.CompareMem(SignerPubKeyBlob, CACertPubKeyBlob);
								SBUtils.__Global.ReleaseArray(ref SignerPubKeyBlob);
								SBUtils.__Global.ReleaseArray(ref CACertPubKeyBlob);
							}
							
							if (!trusted)
							{
								/* Check if AuthorityKeyIdentifier exists */
							    found = ((SignerCertificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiAuthorityKeyIdentifier)) == (int)(TSBExtensionIncludedFlags.eiAuthorityKeyIdentifier)) &&
							    		((CACertificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiSubjectKeyIdentifier)) == (int)(TSBExtensionIncludedFlags.eiSubjectKeyIdentifier)) &&
							    			SBUtils.__Global.CompareContent(SignerCertificate.Extensions.AuthorityKeyIdentifier.Value, CACertificate.Extensions.SubjectKeyIdentifier.Value);
							}
						}
						
						if (!(found || trusted) && !valid)
						{
							Self.GetDefaultLogger().AddLogEntry("The credentials of the OCSP signing certificate are wrong and require explicit confirmation from user");
							valid = false; /* that will be a confirmation */
							// valid is reset to false before the event, so without a handler the
							// signer is rejected and the method returns false.
							TriggerOCSPResponseSignerValid(Certificate, CACertificate, Response, SignerCertificate, ref valid);
							if (!valid)
							{
								/* no confirmation */
								SignerCertificate = null;
							}
						}
					}
					basedOnCA = true;
				}
				if (SignerCertificate != null)
				{
					Self.GetDefaultLogger().AddLogEntry("Checking OCSP response signature");
					if (Response.Validate(SignerCertificate) != TSBOCSPStatus.osSuccess)
						return Result;

					Self.GetDefaultLogger().AddLogEntry("OCSP signature is OK");						

					// A trusted signer is accepted directly. Otherwise its chain is validated with
					// a nested InternalValidate at the response's ProducedAt time. That is skipped
					// when the signer is already being validated higher up the stack, or carries
					// ocsp-nocheck and is inside its validity period.
					if (!CheckIfTrusted(SignerCertificate))
					{
						/* Now validate the signer certificate against our CA */
						if (!(CertificatePresentInStack(SignerCertificate) || HasOCSPNoCheckExtension(SignerCertificate, ValidityMoment)))
						{
							Self.GetDefaultLogger().AddLogEntry("Validating OCSP signer chain");
							if (AdditionalCertificates == null)
							{
								InternalValidate(SignerCertificate, Response.Certificates, false, Response.ProducedAt, ref Val, ref Reason);
							}
							else
							{
								// Caller certificates and the response's certificates are merged
								// into one temporary storage for the nested validation.
								TmpCertStorage = new TElMemoryCertStorage((Component)null);
								try
								{
									AdditionalCertificates.ExportTo(TmpCertStorage);
									Response.Certificates.ExportTo(TmpCertStorage);
									InternalValidate(SignerCertificate, TmpCertStorage, false, Response.ProducedAt, ref Val, ref Reason);
								}
								finally
								{
									object Tmp = TmpCertStorage;
									SBUtils.__Global.FreeAndNil(ref Tmp);
									TmpCertStorage = (TElCustomCertStorage)Tmp;
								}
							}
						}
						else
						{
							Val = TSBCertificateValidity.cvOk;
							Self.GetDefaultLogger().AddLogEntry("OCSP signing certificate is already present in the validation stack or has ocsp-no-check extension, skipping further processing");
						}
						Result = Val == TSBCertificateValidity.cvOk;
						if (Result)
						{
							Self.GetDefaultLogger().AddLogEntry("OCSP response validated successfully, just performing a couple of further policy checks");
							// The key-usage policy applies only to delegated signers, unless
							// IgnoreRevocationKeyUsage is set. A present key usage must allow
							// digital signature or non-repudiation, and a present extended key
							// usage must include OCSP signing.
							if (basedOnCA) 
							{
								if ((SignerCertificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage))
								{
									if (!(SignerCertificate.Extensions.KeyUsage.DigitalSignature || SignerCertificate.Extensions.KeyUsage.NonRepudiation) &&
										!FIgnoreRevocationKeyUsage)
									{
										Val = TSBCertificateValidity.cvInvalid;
										Reason |= (int)TSBCertificateValidityReason.cvrRevocation_KeyUsageInvalid;
										Result = false;
									}
								}
								if ((SignerCertificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiExtKeyUsage))
								{
									if (!SignerCertificate.Extensions.ExtendedKeyUsage.OCSPSigning &&
										!FIgnoreRevocationKeyUsage)
									{
										Val = TSBCertificateValidity.cvInvalid;
										Reason |= (int)TSBCertificateValidityReason.cvrRevocation_KeyUsageInvalid;
										Result = false;
									}
								}
								if (!Result)
								{
									Self.GetDefaultLogger().AddLogEntry("Policy checks failed");
								}
							}
						}
					}
					else
					{
						Self.GetDefaultLogger().AddLogEntry("OCSP response signed by a trusted certificate, skipping further validation");
						Result = true;
					}
				}
			}
			finally
			{
				// Removal in finally keeps the stack balanced after early returns and exceptions.
				FValidationStack.Remove(Response);
			}
			return Result;
		} // TElX509CertificateValidator.ValidateOCSP

		/// <summary>
		/// Checks a CRL's signature and signer. The signer is located by FindSignerCertificate from
		/// the CRL issuer name and, when present, the authority key identifier. A trusted signer is
		/// accepted after the signature check. An untrusted one has its chain validated with a
		/// nested InternalValidate at the CRL's ThisUpdate, and a present key usage must include
		/// CRL signing unless IgnoreRevocationKeyUsage is set. A CRL already on FValidationStack, a
		/// missing signer or a bad signature gives false.
		/// </summary>
		protected internal bool ValidateCRL(TElCustomCertStorage AdditionalCertificates, TElCertificateRevocationList CRL, DateTime ValidityMoment,
			ref int Reason)
		{
			TElX509CertificateValidator Self = this;

			TElX509Certificate SignerCertificate;
			bool Trusted;
			TSBCertificateValidity Val;
			
			bool Result = false;
			
			Self.GetDefaultLogger().CRLValidationBegin(CRL, ValidityMoment);
			try
			{
				Trusted = false;
				Val = TSBCertificateValidity.cvInvalid;
				
				if (FValidationStack.IndexOf(CRL) > -1)
				{
					/* Validation of CRL is already in course. It is unlikely, but 
						this situation may arise in case of long validation chains. */
					Val = TSBCertificateValidity.cvStorageError;
					return Result;
				}

				FValidationStack.Add(CRL);
				try
				{
					/* At first, check if there is a matching X.509v3 extension */
					if ((CRL.Extensions.Included & (int)(TCRLIncludedExtension.ieAuthorityKeyIdentifier)) == (int)(TCRLIncludedExtension.ieAuthorityKeyIdentifier))
					{
						SignerCertificate = FindSignerCertificate(AdditionalCertificates, CRL.Issuer, CRL.Extensions.AuthorityKeyIdentifier.KeyIdentifier, ref Trusted);
					}
					else
					{
						SignerCertificate = FindSignerCertificate(AdditionalCertificates, CRL.Issuer, SBUtils.__Global.EmptyArray(), ref Trusted);
					}

					if (SignerCertificate != null)
					{
						if (CRL.Validate(SignerCertificate) != 0)
						{
							Self.GetDefaultLogger().AddLogEntry("Failed to validate CRL signature");
							return Result;
						}

						if (!Trusted)
						{
							// A signer already being validated higher up is accepted without
							// recursing, which stops endless recursion when a signer's own checks
							// lead back to it.
							if (!CertificatePresentInStack(SignerCertificate))
							{
								Self.GetDefaultLogger().AddLogEntry("Validating CRL signer chain");
								InternalValidate(SignerCertificate, AdditionalCertificates, false, CRL.ThisUpdate, ref Val, ref Reason);
							}
							else
							{
								Self.GetDefaultLogger().AddLogEntry("CRL signing certificate is already present in the validation stack, so performing no further validation");
								Val = TSBCertificateValidity.cvOk;
							}
							
							Result = Val == TSBCertificateValidity.cvOk;
							
							if (Result)
							{
								Self.GetDefaultLogger().AddLogEntry("CRL validated successfully, just performing a couple of further policy checks");
								if ((SignerCertificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage))
								{
									if (!SignerCertificate.Extensions.KeyUsage.CRLSign &&
										!FIgnoreRevocationKeyUsage)
									{
										Val = TSBCertificateValidity.cvInvalid;
										Reason |= (int)TSBCertificateValidityReason.cvrRevocation_KeyUsageInvalid;
										Result = false;
									}
								}
								if (!Result)
								{
									Self.GetDefaultLogger().AddLogEntry("Policy checks failed");
								}
							}
						}
						else
						{
							Self.GetDefaultLogger().AddLogEntry("CRL signer is trusted, no further validation is needed");
							Result = true;
						}
					}
					else
					{
						Self.GetDefaultLogger().AddLogEntry("CRL signing certificate was not found");
					}
				}
				finally
				{
					FValidationStack.Remove(CRL);
				}
			}
			finally
			{
				Self.GetDefaultLogger().CRLValidationEnd(CRL, Result, Reason);
			}
			return Result;
		} // TElX509CertificateValidator.ValidateCRL

		/* Core validation routine. Among other things, it does the following:
		   	- Multiple chain aggregation (searches all CA certificates and processes 
		   	all the possible chains in a cross-certification scenario)
		   	- Caching of validation results
		   	- CA, CRL and OCSP retrieval for every certificate it encounters
		   	- Revocation checking according to the chosen preference
		   	- Certificate validation
		*/
		protected internal void InternalValidate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, 
			bool CompleteChainValidation, DateTime ValidityMoment, 
			ref TSBCertificateValidity Validity, ref int Reason)
		{

			// ValidationResults holds the certificates of the current tree level, starting with
			// Certificate alone. Each pass processes them, and the CA candidates that should
			// continue are appended to PrevValidationResults, which becomes the next level.
			// CurValidationResults collects the merged result of each certificate in the level,
			// and Piece holds the per-CA results of one certificate. The walk ends when a level is
			// empty or processing asks to stop.
			TElX509CertificateValidator SELF = this;
			TElX509ChainEntryValidationResultList ValidationResults;
			TElX509ChainEntryValidationResultList PrevValidationResults;
			TElX509ChainEntryValidationResultList CurValidationResults;
			TElX509ChainEntryValidationResultList Piece;
			TElX509ChainEntryValidationResultList Tmp;

			TElX509CACertificateList CACertificates;
			TElX509Certificate CACertificate, Cert = null;
			bool Trusted = false;
			bool DoContinue;
			// FirstValidTrustedCAResult holds a cvOk result from a trusted CA when the strategy or
			// settings require the walk to go on past it. Each such result overwrites the previous
			// one.
			TSBCertificateValidity ResultValidity, FirstValidTrustedCAResultValidity;
			int ResultReason, FirstValidTrustedCAResultReason;
			TSBCertificateValidity PartialValidity;
			int PartialReason;
			TSBCertificateValidity Temp1;
			bool proceed, strategyAllows, validityAllows;
			TElGeneralNames AltName;
			object FreeTmp;
			
			PartialValidity = TSBCertificateValidity.cvOk;
			PartialReason = 0;
			AltName = null;
			
			Temp1 = TSBCertificateValidity.cvOk;

			// A null certificate, or one already on the validation stack, gives cvStorageError.
			// The stack case arises when revocation checks recurse back to a certificate that is
			// still being validated.
			if (Certificate == null)
			{
				Validity = TSBCertificateValidity.cvStorageError;
				return;
			}

			if (FValidationStack.IndexOf(Certificate) > -1)
			{
				Validity = TSBCertificateValidity.cvStorageError;
				return;
			}
			
			/* First of all check our cache */
			if (FCacheValidationResults && IsCertificateInCache(Certificate, ValidityMoment, ref Temp1, ref PartialReason))
			{
				// On a cache hit the stored result is returned before the certificate is pushed on
				// the stack or its chain is imported.
				SELF.GetDefaultLogger().AddLogEntry("Certificate found in the cache, skipping the validation routine");
				Validity = Temp1;
				Reason = PartialReason;
				return;
			}

			CACertificates = new TElX509CACertificateList();
			ValidationResults = new TElX509ChainEntryValidationResultList();
			PrevValidationResults = new TElX509ChainEntryValidationResultList();
			Piece = new TElX509ChainEntryValidationResultList();
			CurValidationResults = new TElX509ChainEntryValidationResultList();

			FValidationStack.Add(Certificate);
			try
			{
				ValidationResults.Add(Certificate, TSBCertificateValidity.cvOk, 0, false, true, false);
				
				if (Certificate.Chain != null)
				{
					// The certificate's own chain is imported into FChainCertificates, which
					// FindCA searches, and stays there for nested validations in the same run.
					FChainCertificates.ImportFrom(Certificate.Chain, false);
				}
				bool do_break = false;
				FirstValidTrustedCAResultValidity = TSBCertificateValidity.cvInvalid;
				FirstValidTrustedCAResultReason = 0;

				// currPathLen counts the levels above Certificate and is passed to
				// CheckCAExtensions for the path length constraint.
				int currPathLen = 0;
				
				while (true)
				{
					if (ValidationResults.Count == 0)
						break;
					
					SELF.GetDefaultLogger().AddLogEntry("Starting validation of certificate tree level #" + SBStrUtils.__Global.IntToStr(currPathLen) + " (total entries: " + SBStrUtils.__Global.IntToStr(ValidationResults.Count) + ")");
					CurValidationResults.Clear();
					PrevValidationResults.Clear();
					for (int ctr = 0; ctr <= ValidationResults.Count - 1; ctr++)
					{
						SELF.GetDefaultLogger().AddLogEntry("Processing tree level #" + SBStrUtils.__Global.IntToStr(currPathLen) + " entry #" + SBStrUtils.__Global.IntToStr(ctr + 1));
						Cert = ValidationResults[ctr].Certificate;
						Piece.Clear();
						Trusted = false;
						
						TriggerBeforeProcessing(Cert, ValidationResults[ctr].Validity, ValidationResults[ctr].Reason);
						SELF.GetDefaultLogger().CertificateProcessingBegin(Cert, ValidationResults[ctr].Validity, ValidationResults[ctr].Reason);
						
						/* Store all used certificates */
						AddUsedCertificate(Cert);

						// PartialValidity and PartialReason start from the result this certificate
						// received when its child at the previous level was validated against it.
						// Certificate itself starts with cvOk and no reason bits.
						PartialValidity = ValidationResults[ctr].Validity;
						PartialReason = ValidationResults[ctr].Reason;
						// Within this loop, DoContinue set to true means the remaining checks for
						// Cert are skipped. FilterResults later reuses the variable to say whether
						// any CA branch goes on.
						DoContinue = false;

						if (CertificateIsBlocked(Cert))
						{
							SELF.GetDefaultLogger().AddLogEntry("Certificate is blocked");
							PartialValidity = TSBCertificateValidity.cvInvalid;
							PartialReason |= (int)(TSBCertificateValidityReason.cvrBlacklisted);
							// A blocked certificate is checked any further only when
							// ValidateInvalidCertificates is set.
							if (!FValidateInvalidCertificates)
							{
								DoContinue = true;
							}
						}

						if (!DoContinue)
						{
							Trusted = CheckIfTrusted(Cert);
						}

						if (Trusted)
						{
							SELF.GetDefaultLogger().AddLogEntry("Certificate is explicitly trusted");
						}

						// The validity period is checked for untrusted certificates, and for
						// trusted ones when CheckValidityPeriodForTrusted is set. A trusted
						// certificate that passes, or is exempt from, the period check ends its
						// branch here unless ForceCompleteChainValidationForTrusted is set.
						if (!DoContinue && (!Trusted || CheckValidityPeriodForTrusted))
						{
							SELF.GetDefaultLogger().AddLogEntry("Checking validity period");
							CheckValidityPeriod(Cert, ValidityMoment, ref PartialValidity, ref PartialReason);
							if (Trusted && (PartialValidity == TSBCertificateValidity.cvOk) && !FForceCompleteChainValidationForTrusted)
							{
								DoContinue = true;
							}
						} else if (!FForceCompleteChainValidationForTrusted)
							DoContinue = true;

						if ((PartialValidity == TSBCertificateValidity.cvInvalid) && !FValidateInvalidCertificates)
						{
							DoContinue = true;
						}

						CACertificates.Clear();
						// Self-signed certificates and trusted certificates that end the walk get
						// a single null CA entry, so the CA loop below runs exactly once for them.
						if (Cert.SelfSigned || (Trusted && !FForceCompleteChainValidationForTrusted))
						{
							CACertificate = null;
							CACertificates.Add((TElX509Certificate)null, false, false);
							SELF.GetDefaultLogger().AddLogEntry("Certificate is self-signed or trusted, no chain validation will be performed");
						}
						else
						{
							SELF.GetDefaultLogger().AddLogEntry("Certificate is not self-signed, so looking for its CA(s)");
							FindCA(AdditionalCertificates, Cert, CACertificates);
							
							// OnCACertificateFound may veto candidates. i advances only when the
							// current entry is kept, because Remove shifts the rest down.
							for (int i = 0; i < CACertificates.Count; )
							{
								if (!TriggerCACertificateFound(Cert, CACertificates[i].Certificate, CACertificates[i].Trusted))
								{
									CACertificates.Remove(i);
								}
								else
									++i;
							}
							if (CACertificates.Count == 0)
							{
								SELF.GetDefaultLogger().AddLogEntry("No CA certificates have been found");
								
								CACertificate = null;
								TriggerCACertificateNeeded(Cert, ref CACertificate);
								if (CACertificate != null)
								{
									FCachedCACertificates.Add(CACertificate, false);
								}

								// The entry is added even when the handler supplied nothing, so
								// the CA loop runs once and records the missing issuer as
								// cvrChain_TooShort.
								CACertificates.Add(CACertificate, false, true);
							}
							else
							{
								SELF.GetDefaultLogger().AddLogEntry(SBStrUtils.__Global.IntToStr(CACertificates.Count) + " CA certificate(s) have been found:");
								{
									for(int i = 1; i <= CACertificates.Count; i++)
									{
										string Suffix;
										if (CACertificates[i - 1].Trusted)
											Suffix = " (trusted)";
										else
											Suffix = "";
										SELF.GetDefaultLogger().AddLogEntry("  - " + __Global.GetCertIdentifierForLogger(CACertificates[i - 1].Certificate) + Suffix);
									}
								}
							}
						}
						
						if (CACertificates.Count == 0)
						{
							SELF.GetDefaultLogger().AddLogEntry("WARNING: Inconsistent state reached. CA list is empty while it shouldn't.");
						}
						
						for (int ctr_1 = 0; ctr_1 <= CACertificates.Count - 1; ctr_1++)
						{
							CACertificate = CACertificates[ctr_1].Certificate;
							SELF.GetDefaultLogger().AddLogEntry("Processing CA certificate " + SBStrUtils.__Global.IntToStr(ctr_1 + 1) + " of " + SBStrUtils.__Global.IntToStr(CACertificates.Count) + " (" + __Global.GetCertIdentifierForLogger(CACertificate) + ")");
							// Each CA candidate starts from the certificate's own partial result,
							// so candidates do not influence one another.
							ResultValidity = PartialValidity;
							ResultReason = PartialReason;
							
							TriggerBeforeValidation(Cert, CACertificate);
							SELF.GetDefaultLogger().CertificateValidationBegin(Cert, CACertificate, ResultValidity, ResultReason);
							if (CACertificate != null)
							{
								Trusted = CACertificates[ctr_1].Trusted;
								if (Trusted)
								{
									SELF.GetDefaultLogger().AddLogEntry("The processed CA certificate is explicitly trusted");
								}
								else
								{
									SELF.GetDefaultLogger().AddLogEntry("The processed CA certificate is not explicitly trusted");
								}
							}
							else
							{
								SELF.GetDefaultLogger().AddLogEntry("CA entry is NULL, meaning this certificate is either self-signed (OK), or we were unable to retrieve a CA certificate for it (not that good)");
							}

							if (!DoContinue)
							{
								if (Cert.SelfSigned)
								{
									SELF.GetDefaultLogger().AddLogEntry("Certificate is self-signed and is a CA for itself");
									CACertificate = Cert;
									// A self-signed certificate is verified with its own key. It
									// becomes cvOk only if trusted, otherwise cvSelfSigned, which
									// ImplicitlyTrustSelfSignedCertificates then upgrades to cvOk.
									if (!Cert.Validate())
									{
										SELF.GetDefaultLogger().AddLogEntry("Certificate signature is invalid");
										ResultReason |= (int)(TSBCertificateValidityReason.cvrSignatureWrong);
										ResultValidity = TSBCertificateValidity.cvInvalid;
									}
									else
									{
										SELF.GetDefaultLogger().AddLogEntry("Certificate signature is OK");
										if (Trusted)
										{
											ResultValidity = TSBCertificateValidity.cvOk;
										}
										else
										{
											ResultValidity = TSBCertificateValidity.cvSelfSigned;
										}
									}				
									if (FImplicitlyTrustSelfSignedCertificates && (ResultValidity == TSBCertificateValidity.cvSelfSigned))
									{
										ResultValidity = TSBCertificateValidity.cvOk;
									}

								}
								else if (CACertificate == null)
								{
									SELF.GetDefaultLogger().AddLogEntry("CA certificate not found for this certificate, can't proceed with chain validation");
									SELF.GetDefaultLogger().AddLogEntry("(certificate expected: " + Cert.IssuerRDN.SaveToDNString() + ")");
									// cant proceed if CA was not retrieved
									ResultValidity = TSBCertificateValidity.cvInvalid;
									ResultReason |= (int)(TSBCertificateValidityReason.cvrChain_TooShort);
								}
								else
								{
									// A CA was found, so any inherited too-short bit is cleared.
									// The 0xFFFF mask also clears every reason bit above the low
									// 16.
									ResultReason &= ~(int)(TSBCertificateValidityReason.cvrChain_TooShort) & 0xFFFF;
										
									// CA extensions are checked before the signature; a policy
									// failure means the signature is not checked against this CA.
									SELF.GetDefaultLogger().AddLogEntry("Checking CA certificate extensions");
										
									// Check CA certificate extensions
									if (!CheckCAExtensions(Cert, CACertificate, currPathLen, ref AltName))
									{
										ResultValidity = TSBCertificateValidity.cvInvalid;
										ResultReason |= (int)(TSBCertificateValidityReason.cvrIncompatible_Policy);
									}
									else if (!Cert.ValidateWithCA(CACertificate))
									{
										SELF.GetDefaultLogger().AddLogEntry("Certificate signature is invalid");
										ResultReason |= (int)(TSBCertificateValidityReason.cvrSignatureWrong);
										ResultValidity = TSBCertificateValidity.cvInvalid;
									}
								}

								// Revocation is checked for each certificate that is not
								// self-signed, and for self-signed ones only under
								// ForceRevocationCheckForRoot. Each method is skipped once the
								// result is already invalid, unless ValidateInvalidCertificates is
								// set.
								if (Cert.SelfSigned ? FForceRevocationCheckForRoot : true)
								{
									/* Check revocation status if asked to */
									SELF.GetDefaultLogger().AddLogEntry("Running revocation check");
									bool tempCrlExists = false;
									bool tempOcspExists = false;

									// rcpCheckBoth runs CRL then OCSP. The two preferences below
									// run their first method and fall back to the other when it
									// had no information for the certificate or set its failure
									// bit.
									if (FRevocationCheckPreference == TSBX509RevocationCheckPreference.rcpCheckBoth)
									{
										SELF.GetDefaultLogger().AddLogEntry("Revocation check preference: CRL and OCSP");
										if (CheckCRL && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
										{
											PerformCRLCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempCrlExists);
										}
										if (CheckOCSP && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
										{
											PerformOCSPCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempOcspExists);
										}
									}
									else if (FRevocationCheckPreference == TSBX509RevocationCheckPreference.rcpCheckOCSPIfAvailable)
									{
										SELF.GetDefaultLogger().AddLogEntry("Revocation check preference: OCSP then CRL");
										if (CheckOCSP && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
										{
											PerformOCSPCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempOcspExists);
										}
										if (!tempOcspExists || 
											((ResultReason & (int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed)) == 
												(int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed)))
										{
											SELF.GetDefaultLogger().AddLogEntry("OCSP check was not possible or unsuccessful, proceeding with CRL check");
											if (CheckCRL && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
											{
												PerformCRLCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempCrlExists);
											}
										}
									}
									else if (FRevocationCheckPreference == TSBX509RevocationCheckPreference.rcpCheckCRLIfAvailable)
									{
										SELF.GetDefaultLogger().AddLogEntry("Revocation check preference: CRL then OCSP");
										if (CheckCRL && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
										{
											PerformCRLCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempCrlExists);
										}
										if (!tempCrlExists ||
											((ResultReason & (int)(TSBCertificateValidityReason.cvrCRLValidationFailed)) == 
												(int)(TSBCertificateValidityReason.cvrCRLValidationFailed)))
										{
											SELF.GetDefaultLogger().AddLogEntry("CRL check was not possible or unsuccessful, proceeding with OCSP check");
											if (CheckOCSP && ((ResultValidity != SBX509.TSBCertificateValidity.cvInvalid) || FValidateInvalidCertificates))
											{
												PerformOCSPCheck(AdditionalCertificates, Cert, CACertificate, ValidityMoment, ref ResultValidity, ref ResultReason, ref tempOcspExists);
											}
										}
									}
									
									// MandatoryRevocationCheck applies only when neither specific
									// check is mandatory, and it invalidates the certificate when
									// each revocation source it had failed. A failed CRL source
									// with no OCSP source makes it invalid. Both sources with only
									// the CRL failing do not. With no source at all the result is
									// left unchanged.
									if (MandatoryRevocationCheck && !(MandatoryCRLCheck || MandatoryOCSPCheck))
									{
										if ((tempCrlExists && !tempOcspExists && 
											((ResultReason & (int)(TSBCertificateValidityReason.cvrCRLValidationFailed)) == 
												(int)(TSBCertificateValidityReason.cvrCRLValidationFailed)))
											|| (tempOcspExists && !tempCrlExists &&
												((ResultReason & (int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed)) == 
													(int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed)))
											|| (tempOcspExists && tempCrlExists && 
												((ResultReason & (int)(TSBCertificateValidityReason.cvrCRLValidationFailed)) == (int)(TSBCertificateValidityReason.cvrCRLValidationFailed)) &&
												((ResultReason & (int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed)) == (int)(TSBCertificateValidityReason.cvrOCSPResponseValidationFailed))))
										{
											ResultValidity = TSBCertificateValidity.cvInvalid;
											SELF.GetDefaultLogger().AddLogEntry("Failed to retrieve adequate revocation information");
										}
									}
									SELF.GetDefaultLogger().AddLogEntry("Revocation check completed");
								}
							}
							
							// The walk continues above this CA only when the certificate validated
							// cleanly against it or a complete chain was requested.
							// OnAfterCertificateValidation may change that decision.
							proceed = (ResultValidity == TSBCertificateValidity.cvOk) || CompleteChainValidation;

							// For a self-signed certificate CACertificate was set to Cert for the
							// signature check. Resetting it gives the Piece entry a null
							// certificate, which AppendResults drops, so the branch ends.
							if (CACertificate == Cert)
							{
								CACertificate = null;
							}
							
							SELF.GetDefaultLogger().CertificateValidationEnd(Cert, CACertificate, ResultValidity, ResultReason);
							TriggerAfterValidation(Cert, CACertificate, ref ResultValidity, ref ResultReason, ref proceed);

							Piece.Add(CACertificate, ResultValidity, ResultReason, Trusted, proceed, true);
						}
						
						// FilterResults merges the per-CA results into the certificate's own
						// result and removes the CA entries that should not continue.
						FilterResults(Piece, Cert, CompleteChainValidation, ref PartialValidity, ref PartialReason, ref Trusted, ref DoContinue);
					    
					    CurValidationResults.Add(Cert, PartialValidity, PartialReason, Trusted, DoContinue, false);
					    
					    int terminate;
					    // The pessimistic and no-cross-certification strategies stop the whole
					    // validation at the first certificate whose merged result is not cvOk,
					    // unless a complete chain was requested.
					    if (PartialValidity != TSBCertificateValidity.cvOk)
					    {
						    switch(FCrossCertificationValidationStrategy)
						    {
						    	case TSBX509CrossCertificationValidationStrategy.csvsPessimistic:
									terminate = 1;
									break;
								case TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification:
									terminate = 1;
									break;
								default:
									terminate = 0;
									break;
						    }
					    }
						else
						{
							terminate = 0;
						}
						
						if (terminate != 0 && !CompleteChainValidation)
						{
							SELF.GetDefaultLogger().AddLogEntry("Current level CA validity is not OK. Current processing strategy instructs us to terminate the validation process.");
							Validity = PartialValidity;
							Reason = PartialReason;
							PrevValidationResults.Clear();
							do_break = true;
						}
					    else if ((PartialValidity == TSBCertificateValidity.cvOk) && Trusted)
					    {
					    	// A cleanly validated certificate with a trusted CA ends the walk
					    	// under the optimistic, smart and no-cross-certification strategies,
					    	// unless a complete chain is required. Otherwise its result is
					    	// remembered for the check after the loop.
					    	SELF.GetDefaultLogger().AddLogEntry("At least one CA certificate is trusted");
					        int decide;
						    if (!(FForceCompleteChainValidationForTrusted || CompleteChainValidation))
						    {
							    switch(FCrossCertificationValidationStrategy)
							    {
									case TSBX509CrossCertificationValidationStrategy.csvsOptimistic :
										decide = 1;
										break;
									case TSBX509CrossCertificationValidationStrategy.csvsSmart :
										decide = 1;
										break;
									case TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification :
										decide = 1;
										break;
									default :
										decide = 0;
										break;
								}
							}
							else
							{
								decide = 0;
							}
							if (decide != 0)
							{
						    	SELF.GetDefaultLogger().AddLogEntry("We are instructed not to perform chain validation for it");
								Validity = PartialValidity;
								Reason = PartialReason;
								PrevValidationResults.Clear();

								do_break = true;
							}
							else
							{
						    	SELF.GetDefaultLogger().AddLogEntry("But we are instructed to continue the validation until the whole chain is processed");
								FirstValidTrustedCAResultValidity = PartialValidity;
								FirstValidTrustedCAResultReason = PartialReason;
							}
						}

						SELF.GetDefaultLogger().CertificateProcessingEnd(Cert, PartialValidity, PartialReason);

						// OnAfterCertificateProcessing receives whether the walk continues and may
						// stop or resume it.
						DoContinue = !do_break;
						TriggerAfterProcessing(Cert, ref PartialValidity, ref PartialReason, ref DoContinue);
						do_break = !DoContinue;

						if (FCacheValidationResults)
						{
							AddCertificateToCache(Cert, ValidityMoment, PartialValidity, PartialReason);
						}

						if (do_break)
						{
							SELF.GetDefaultLogger().AddLogEntry("Terminating CA validation loop");
							break;
						}
						// Reached only when not stopping: the CA entries that continue join the
						// next level.
						AppendResults(Piece, PrevValidationResults);
					}
					
					SELF.GetDefaultLogger().AddLogEntry("Finished processing tree level #" + SBStrUtils.__Global.IntToStr(currPathLen));
					SELF.GetDefaultLogger().AddLogEntry("Generating cumulative 'per-level' results out of " + SBStrUtils.__Global.IntToStr(CurValidationResults.Count) + " individual results");
					
					DoContinue = false;
					// The level's per-certificate results are merged with the same strategy rules
					// as the per-CA results.
					FilterResults(CurValidationResults, null, CompleteChainValidation, ref PartialValidity, ref PartialReason, ref Trusted, ref DoContinue);
					
					SELF.GetDefaultLogger().AddLogEntry("Level validity is " + SELF.GetDefaultLogger().GetValidityString(PartialValidity) + ", reason is " + SELF.GetDefaultLogger().GetValidityReasonString(PartialReason) + "; flagging that as interim final validity.");
					// Cert is the last certificate processed; it equals Certificate only on the
					// first level, whose merged result becomes the answer. At higher levels,
					// reasons are OR-ed in, and a cvOk answer becomes cvChainUnvalidated if the
					// level is not cvOk. Example under the smart strategy: a cvOk leaf with an
					// issuer level of cvInvalid and cvrHasExpired gives cvChainUnvalidated with
					// cvrHasExpired.
					if (Cert == Certificate)
					{
						Validity = PartialValidity;
						Reason = PartialReason;
					}
					else
					{
						if ((Validity == TSBCertificateValidity.cvOk) && (PartialValidity != TSBCertificateValidity.cvOk))
						{
							Validity = TSBCertificateValidity.cvChainUnvalidated;
						}
						if (PartialReason != 0)
						{
							Reason |= PartialReason;
						}
					}
					
					if (do_break)
					{
						SELF.GetDefaultLogger().AddLogEntry("Terminating main validation loop");
						break;
					}

					// The next level becomes current, and the finished level's list is reused for
					// the following level after being cleared at the start of the pass.
					Tmp = ValidationResults;
					ValidationResults = PrevValidationResults;
					PrevValidationResults = Tmp;
					currPathLen++;

					SELF.GetDefaultLogger().AddLogEntry("Proceeding to tree level #" + SBStrUtils.__Global.IntToStr(currPathLen) + " with " + SBStrUtils.__Global.IntToStr(ValidationResults.Count) + " certificates");
				}
				
				// After the walk, a remembered trusted result replaces the answer outright under
				// the optimistic, smart and no-cross-certification strategies. Under other
				// strategies it does so only when the answer is cvOk or cvChainUnvalidated.
				if (FirstValidTrustedCAResultValidity == TSBCertificateValidity.cvOk)
				{
					SELF.GetDefaultLogger().AddLogEntry("One of intermediary CA certificates is trusted, checking if we can pass that as the final validation result");
					switch(CrossCertificationValidationStrategy)
					{
						case TSBX509CrossCertificationValidationStrategy.csvsOptimistic:
							strategyAllows = true;
							break;
						case TSBX509CrossCertificationValidationStrategy.csvsSmart:
							strategyAllows = true;
							break;
						case TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification:
							strategyAllows = true;
							break;
						default:
							strategyAllows = false;
							break;
					}
					
					if (strategyAllows)
					{
						Validity = FirstValidTrustedCAResultValidity;
						Reason = FirstValidTrustedCAResultReason;
						SELF.GetDefaultLogger().AddLogEntry("Yes, the chosen strategy allows us to do that");
					}
					else
					{
						switch(Validity)
						{
							case SBX509.TSBCertificateValidity.cvOk:
								validityAllows = true;
								break;
							case SBX509.TSBCertificateValidity.cvChainUnvalidated:
								validityAllows = true;
								break;
							default:
								validityAllows = false;
								break;
						}
						if (validityAllows)
						{
							Validity = FirstValidTrustedCAResultValidity;
							Reason = FirstValidTrustedCAResultReason;
							SELF.GetDefaultLogger().AddLogEntry("Yes, the chosen strategy and final validity allow us to do that");
						}
					}
				}
			}
			finally
			{
				// The certificate leaves the stack and the working lists are freed on every exit
				// path. FChainCertificates is left for the public entry points to clear.
				FValidationStack.Remove(Certificate);
				
				FreeTmp = ValidationResults;
				SBUtils.__Global.FreeAndNil(ref FreeTmp);
				ValidationResults = (TElX509ChainEntryValidationResultList)FreeTmp;
				FreeTmp = CurValidationResults;
				SBUtils.__Global.FreeAndNil(ref FreeTmp);
				CurValidationResults = (TElX509ChainEntryValidationResultList)FreeTmp;
				FreeTmp = Piece;
				SBUtils.__Global.FreeAndNil(ref FreeTmp);
				Piece = (TElX509ChainEntryValidationResultList)FreeTmp;
				FreeTmp = PrevValidationResults;
				SBUtils.__Global.FreeAndNil(ref FreeTmp);
				PrevValidationResults = (TElX509ChainEntryValidationResultList)FreeTmp;
				FreeTmp = CACertificates;
				SBUtils.__Global.FreeAndNil(ref FreeTmp);
				CACertificates = (TElX509CACertificateList)FreeTmp;
			}
		} // TElX509CertificateValidator.InternalValidate

		protected internal void FilterResults(TElX509ChainEntryValidationResultList ValidationResults, TElX509Certificate Certificate, 
			bool CompleteChainValidation, 
			ref TSBCertificateValidity Validity, ref int Reason, ref bool Trusted, ref bool DoContinue)
		{
			// Merges several chain entry results into one Validity, Reason, Trusted and
			// DoContinue, and prunes ValidationResults to the entries that go on to the next
			// level. Certificate is used only in log text. Under csvsNoCrossCertification the
			// first entry alone decides. Optimistic and smart prefer cvOk, then cvInvalid,
			// cvSelfSigned, cvChainUnvalidated and cvStorageError. Pessimistic prefers cvInvalid
			// and takes cvOk last.
			TElX509CertificateValidator SELF = this;

			int i;
			// Summaries:
			// FinalValidity[0] - cvOk
			// FinalValidity[1] - cvSelfSigned
			// FinalValidity[2] - cvInvalid
			// FinalValidity[3] - cvStorageError
			// FinalValidity[4] - cvChainUnvalidated
			var FinalValidity = new int[5];
			// FinalReasons accumulates the reasons of the entries sharing each validity value, and
			// the chosen validity's accumulated reasons become Reason.
			var FinalReasons = new int[5];

			string CertDescString;
			if (Certificate != null)
				CertDescString = " for certificate (" + __Global.GetCertIdentifierForLogger(Certificate) + ")";
			else
				CertDescString = "";
			SELF.GetDefaultLogger().AddLogEntry("Processing CA validation results" + CertDescString + " and getting cumulative validity figures");
			SELF.GetDefaultLogger().AddLogEntry("Total results to process: " + SBStrUtils.__Global.IntToStr(ValidationResults.Count));
			if (ValidationResults.Count > 1)
			{
				SELF.GetDefaultLogger().AddLogEntry("This is a cross-certification scenario: several different CAs were found");
				SELF.GetDefaultLogger().AddLogEntry(__Global.CrossCertificationValidationStrategyToStr(CrossCertificationValidationStrategy) + " strategy will be applied to construct the final validation result if conflicting intermediary results are encountered");
				if (FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification)
					SELF.GetDefaultLogger().AddLogEntry("As cross certification validation strategy is set to 'no cross certification', only the first CA validation result will be considered, and the rest will be discarded");
			} else if (ValidationResults.Count == 0)
			{
				SELF.GetDefaultLogger().AddLogEntry("The provided list is empty, meaning no CAs were found");
			}
			
			if ((ValidationResults.Count >= 1) && (FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsNoCrossCertification))
			{
				 // we shouldn't have entries other than one anyway
				Validity = ValidationResults[0].Validity;
				Reason = ValidationResults[0].Reason;
				Trusted = ValidationResults[0].Trusted;
				DoContinue = ValidationResults[0].DoContinue;
				SELF.GetDefaultLogger().AddLogEntry("Cumulative validity for this set of results is " + SELF.GetDefaultLogger().GetValidityString(Validity) + ", reason: " + SELF.GetDefaultLogger().GetValidityReasonString(Reason) + ", trusted: " + __Global.BoolToStr(Trusted, true) + ", continuing: " + __Global.BoolToStr(DoContinue, true));
				return;
			}
			if (ValidationResults.Count == 0)
			{
				Validity = TSBCertificateValidity.cvChainUnvalidated;
				Reason = (int)(TSBCertificateValidityReason.cvrChain_TooShort);
			}
			
			bool Outstanding = false;
			TSBCertificateValidity LastValidity, V;
			TSBCertificateValidity ft = TSBCertificateValidity.cvOk;
			int fr = 0;
			int uRes;
			LastValidity = TSBCertificateValidity.cvChainUnvalidated;
			for(V = TSBCertificateValidity.cvOk; (int)V <= (int)LastValidity; V++)
			{
				FinalValidity[(int)V] = 0;
				FinalReasons[(int)V] = 0;
			}
			for(i = 0; i <= ValidationResults.Count - 1; i++)
			{
				// Validity enum values index the arrays directly, in the order listed in the
				// summary above.
				FinalValidity[(int)ValidationResults[i].Validity]++;
				FinalReasons[(int)ValidationResults[i].Validity] = FinalReasons[(int)ValidationResults[i].Validity] + ValidationResults[i].Reason;
				// The first cvOk entry with a trusted CA is remembered in ft and fr.
				if (ValidationResults[i].Validity == TSBCertificateValidity.cvOk)
				{
					if (ValidationResults[i].Trusted)
					{
						if (!Outstanding)
						{
							Outstanding = true;
							ft = ValidationResults[i].Validity;
							fr = ValidationResults[i].Reason;
						}
					}
				}

			}
			switch(FCrossCertificationValidationStrategy)
			{
				case TSBX509CrossCertificationValidationStrategy.csvsOptimistic:
					uRes = 1;
					break;
				case TSBX509CrossCertificationValidationStrategy.csvsSmart:
					uRes = 1;
					break;
				default:
					uRes = 0;
					break;
			}
			// Example with one cvOk and one cvInvalid entry and no complete chain: optimistic or
			// smart answer cvOk and remove the invalid entry, while pessimistic answers cvInvalid
			// and clears the whole list.
			if (uRes != 0)
			{
				if (FinalValidity[(int)TSBCertificateValidity.cvOk] > 0)
				{
					Validity = TSBCertificateValidity.cvOk;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvInvalid] > 0)
				{
					Validity = TSBCertificateValidity.cvInvalid;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvSelfSigned] > 0)
				{
					Validity = TSBCertificateValidity.cvSelfSigned;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvChainUnvalidated] > 0)
				{
					Validity = TSBCertificateValidity.cvChainUnvalidated;
				}
				else
				{
					Validity = TSBCertificateValidity.cvStorageError;
				}
				Reason = FinalReasons[(int)Validity];
				if (!CompleteChainValidation)
				{
					for(i = 0; i < ValidationResults.Count; )
					{
						if (ValidationResults[i].Validity != TSBCertificateValidity.cvOk)
						{
							ValidationResults.Remove(i);
						}
						else
							++i;
					}
				}
			}
			else if (FCrossCertificationValidationStrategy == TSBX509CrossCertificationValidationStrategy.csvsPessimistic)
			{
				if (FinalValidity[(int)TSBCertificateValidity.cvInvalid] > 0)
				{
					Validity = TSBCertificateValidity.cvInvalid;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvSelfSigned] > 0)
				{
					Validity = TSBCertificateValidity.cvSelfSigned;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvChainUnvalidated] > 0)
				{
					Validity = TSBCertificateValidity.cvChainUnvalidated;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvStorageError] > 0)
				{
					Validity = TSBCertificateValidity.cvStorageError;
				}
				else if (FinalValidity[(int)TSBCertificateValidity.cvOk] > 0)
				{
					Validity = TSBCertificateValidity.cvOk;
				}
				else
				{
					Validity = TSBCertificateValidity.cvStorageError;
				}
				Reason = FinalReasons[(int)Validity];


				if ((Validity != TSBCertificateValidity.cvOk) && !CompleteChainValidation)
				{
					ValidationResults.Clear();
				}
			}
			// When the answer is cvOk and a trusted cvOk entry exists, Trusted is set and that
			// entry's reason is used. Otherwise Trusted keeps the value the caller passed in.
			if ((Validity == TSBCertificateValidity.cvOk) && Outstanding)
			{
				Trusted = true;
				Validity = ft;
				Reason = fr;
			}

			DoContinue = false;
			// Entries not marked to continue are removed; DoContinue reports whether any remain.
			for(i = 0; i < ValidationResults.Count; )
			{
				if (!ValidationResults[i].DoContinue)
					ValidationResults.Remove(i);
				else
				{
					++i;
					DoContinue = true;
				}
			}

			SELF.GetDefaultLogger().AddLogEntry("Validation results processing finished, leaving " + SBStrUtils.__Global.IntToStr(ValidationResults.Count) + " next-level CA entries");
			SELF.GetDefaultLogger().AddLogEntry("Cumulative validity for this batch " + SELF.GetDefaultLogger().GetValidityString(Validity) + ", reason: " + SELF.GetDefaultLogger().GetValidityReasonString(Reason) + ", trusted: " + __Global.BoolToStr(Trusted, true) + ", continuing: " + __Global.BoolToStr(DoContinue, true));
		} // TElX509CertificateValidator.FilterResults

		/// <summary>
		/// Copies the CA entries of Piece into Total, skipping null certificates, which mark a
		/// self-signed end or a missing issuer.
		/// </summary>
		protected internal void AppendResults(TElX509ChainEntryValidationResultList Piece, TElX509ChainEntryValidationResultList Total)
		{
			int i;

			for(i = 0; i <= Piece.Count - 1; i++)
			{
				if (Piece[i].Certificate != null)
					Total.Add(Piece[i].Certificate, Piece[i].Validity, Piece[i].Reason, Piece[i].Trusted, Piece[i].DoContinue, true);
			}
		} // TElX509CertificateValidator.AppendResults

		/// <summary>
		/// Reports whether a certificate equal to Cert is currently on the validation stack; CRLs
		/// and OCSP responses on the stack are ignored.
		/// </summary>
		protected internal bool CertificatePresentInStack(TElX509Certificate Cert)
		{
			int i;
			
			bool Result = false;
			
			for (i = 0; i <= FValidationStack.Count - 1; i++)
			{
				if ((FValidationStack[i] is TElX509Certificate) && ((TElX509Certificate)(FValidationStack[i])).Equals(Cert))
				{
					Result = true;
					break;
				}
			}
			
			return Result;
		}

		/// <summary>
		/// True only when Cert carries the ocsp-nocheck extension and is within its validity period
		/// at ValidityMoment. ValidateOCSP then skips validating the signer's chain.
		/// </summary>
		protected internal bool HasOCSPNoCheckExtension(TElX509Certificate Cert, DateTime ValidityMoment)
		{
			TElX509CertificateValidator Self = this;
			TSBCertificateValidity certValidity;	
			int temp;
			
			bool Result = false;
			
			certValidity = TSBCertificateValidity.cvOk;
			temp = 0;
			Self.CheckValidityPeriod(Cert, ValidityMoment, ref certValidity, ref temp);
			
			if ((Cert.Extensions != null) && ((Cert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiOcspNoCheck)) == (int)(TSBExtensionIncludedFlags.eiOcspNoCheck) && (certValidity == TSBCertificateValidity.cvOk)))
			{
				Result = true;
			}

			return Result;
		}

		// TElX509CertificateValidator.__ctor
		public TElX509CertificateValidator()
		{
			// Defaults make both CRL and OCSP revocation checks mandatory, check validity periods
			// for trusted certificates, force complete chains and root revocation checks, use
			// system storages, and apply the smart cross-certification strategy.
			this.FTrustedCertificates = new ArrayList();
			this.FBlockedCertificates = new ArrayList();
			this.FKnownCertificates = new ArrayList();
			this.FKnownCRLs = new ArrayList();
			this.FKnownOCSPResponses = new ArrayList();
			this.FChainCertificates = new TElMemoryCertStorage();
			this.FCachedCACertificates = new TElMemoryCertStorage();
			this.FUsedCertificates = new TElMemoryCertStorage();
			this.FUsedCRLs = new TElMemoryCRLStorage();
			this.FUsedOCSPResponses = new ArrayList();

			this.FCRLRetrievers = new ArrayList();
			this.FOCSPClients = new ArrayList();
			this.FCertificateRetrievers = new ArrayList();

			this.FCheckCRL = true;
			this.FCheckOCSP = true;
			
			this.FMandatoryCRLCheck = true;
			this.FMandatoryOCSPCheck = true;
			this.FMandatoryRevocationCheck = true;
			this.FCheckValidityPeriodForTrusted = true;
			this.FIgnoreCAKeyUsage = false;
			this.FIgnoreCABasicConstraints = false;
			this.FIgnoreCANameConstraints = false;
			this.FIgnoreRevocationKeyUsage = false;
			this.FIgnoreSSLKeyUsage = false;
			this.FIgnoreBadOCSPChains = false;
			this.FValidateInvalidCertificates = false;
			this.FForceCompleteChainValidationForTrusted = true;
			this.FForceRevocationCheckForRoot = true;
			this.FOfflineMode = false;
			this.FRevocationCheckPreference = TSBX509RevocationCheckPreference.rcpCheckBoth;
			this.FLookupCRLByNameIfDPNotPresent = false;

			this.FUseSystemStorages = true;
			this.FDisposed = false;
            
			// Each AddRef here is paired with a Release in Destroy.
			this.FCRLManager = SBCRLStorage.__Global.CRLManagerAddRef();
			this.FOCSPClientManager = SBOCSPClient.__Global.OCSPClientManagerAddRef();
			this.FCertRetrieverManager = SBCertRetriever.__Global.CertificateRetrieverManagerAddRef();
			this.FValidationStack = new ArrayList();

			FRevocationMomentGracePeriod = 60;
			FImplicitlyTrustSelfSignedCertificates = false;
			FPromoteLongOCSPResponses = false;
			FSkipSubjectNameIfAltNameExists = true;
			FLogger = null;
			FInternalLogger = new TElX509CertificateValidatorLogger();
			// 5 mins
			FCacheValidityTime = 5 * 60 * 1000;

			FCacheValidationResults = true;
			FCrossCertificationValidationStrategy = TSBX509CrossCertificationValidationStrategy.csvsSmart;
		} // TElX509CertificateValidator.__ctor

		// TElX509CertificateValidator.Destroy
		public override void Destroy()
		{
			// Tears down owned objects. ClearUsedValidationInfo runs before the used lists are
			// freed, because it frees the owned OCSP copies they hold. The shared managers are
			// released to balance the constructor's AddRef calls.
			TElX509CertificateValidator Self = this;
			object Tmp;

			Tmp = FWinStorageTrust;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FWinStorageTrust = (TElWinCertStorage)Tmp;

			Tmp = FWinStorageCA;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FWinStorageCA = (TElWinCertStorage)Tmp;

			Tmp = FWinStorageBlocked;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FWinStorageBlocked = (TElWinCertStorage)Tmp;

			Tmp = FValidationStack;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FValidationStack = (System.Collections.ArrayList)Tmp;

			Self.DeleteStorages();

			Self.DeleteCRLRetrievers();
			Self.DeleteOCSPClients();
			Self.DeleteCertificateRetrievers();
			Self.ClearUsedValidationInfo();

			Tmp = FUsedCertificates;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FUsedCertificates = (TElMemoryCertStorage)Tmp;

			Tmp = FUsedCRLs;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FUsedCRLs = (TElMemoryCRLStorage)Tmp;

			Tmp = FUsedOCSPResponses;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FUsedOCSPResponses = (ArrayList)Tmp;

			SBCRLStorage.__Global.CRLManagerRelease();
			SBOCSPClient.__Global.OCSPClientManagerRelease();
			SBCertRetriever.__Global.CertificateRetrieverManagerRelease();
			
			Tmp = FInternalLogger;
			SBUtils.__Global.FreeAndNil(ref Tmp);
			FInternalLogger = (TElX509CertificateValidatorLogger)Tmp;
			
			base.Destroy();
		} // TElX509CertificateValidator.Destroy
		
		/// <summary>
		/// Creates each system storage only once, read-only and preloaded. The trust storage
		/// combines the Root, Trust, TrustedPublisher, AuthRoot and TrustedPeople stores. The CA
		/// storage reads CA, UserDS and ADDRESSBOOK, and the blocked storage reads Disallowed.
		/// </summary>
		public void InitializeWinStorages()
		{
			if (FWinStorageTrust == null)
			{
				FWinStorageTrust = new TElWinCertStorage();
				FWinStorageTrust.ReadOnly = true;
				FWinStorageTrust.SystemStores.BeginUpdate();
				FWinStorageTrust.SystemStores.Add("Root");
				FWinStorageTrust.SystemStores.Add("Trust");
				FWinStorageTrust.SystemStores.Add("TrustedPublisher");
				FWinStorageTrust.SystemStores.Add("AuthRoot");
				FWinStorageTrust.SystemStores.Add("TrustedPeople");
				FWinStorageTrust.SystemStores.EndUpdate();
				FWinStorageTrust.PreloadCertificates();
			}
			if (FWinStorageCA == null)
			{
				FWinStorageCA = new TElWinCertStorage();
				FWinStorageCA.ReadOnly = true;
				FWinStorageCA.SystemStores.BeginUpdate();
				FWinStorageCA.SystemStores.Add("CA");
				FWinStorageCA.SystemStores.Add("UserDS");
				FWinStorageCA.SystemStores.Add("ADDRESSBOOK");
				FWinStorageCA.SystemStores.EndUpdate();
				FWinStorageCA.PreloadCertificates();
			}
			if (FWinStorageBlocked == null)
			{
				FWinStorageBlocked = new TElWinCertStorage();
				FWinStorageBlocked.ReadOnly = true;
				FWinStorageBlocked.SystemStores.BeginUpdate();
				FWinStorageBlocked.SystemStores.Add("Disallowed");
				FWinStorageBlocked.SystemStores.EndUpdate();
				FWinStorageBlocked.PreloadCertificates();
			}
		}

		/// <summary>
		/// Main entry point. It records the moment for cache lookups, prepares system storages if
		/// enabled, and resets the result to cvOk with no reasons. It then clears the chain
		/// certificates and used-item records and runs InternalValidate.
		/// </summary>
		public void Validate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, 
			bool CompleteChainValidation, DateTime ValidityMoment,
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;
			
			FCurrentValidityMoment = ValidityMoment;

			if (Self.UseSystemStorages)
			{
				Self.InitializeWinStorages();
			}

			Validity = TSBCertificateValidity.cvOk;
			Reason = 0;
			FChainCertificates.Clear();
			Self.ClearUsedValidationInfo();

			Self.InternalValidate(Certificate, AdditionalCertificates, CompleteChainValidation, ValidityMoment, ref Validity, ref Reason);

		} // TElX509CertificateValidator.Validate

		/// <summary>
		/// Validates at the current UTC time, with no extra certificates and without requiring a
		/// complete chain.
		/// </summary>
		public void Validate(TElX509Certificate Certificate, ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;
			
			Self.Validate(Certificate, (TElCustomCertStorage)null, false, System.DateTime.UtcNow, ref Validity, ref Reason);
		} // TElX509CertificateValidator.Validate

		/// <summary>
		/// Checks the e-mail binding and key usages of a certificate that is not explicitly
		/// trusted, then runs Validate. If a check fails and no OnAfterCertificateValidation
		/// handler sets proceed, the method returns with that failure. Validate resets Validity and
		/// Reason, so a failure that a handler let through does not appear in the final result.
		/// </summary>
		public void ValidateForSMIME(TElX509Certificate Certificate, string EMailAddress, 
			TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, DateTime ValidityMoment,
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;
			TElAlternativeNameExtension an;
			bool fnd;
			int ctr;
			string Address;
			
			Validity = TSBCertificateValidity.cvOk;
			Reason = 0;

			if (Self.UseSystemStorages)
			{
				Self.InitializeWinStorages();
			}
			
			EMailAddress = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(EMailAddress));
			
			if (!Self.CheckIfTrusted(Certificate))
			{
				// fnd starts true, so an empty address, a certificate without a subject
				// alternative name, or one without RFC822 names passes. Once an RFC822 name is
				// seen, one of them must match after trimming and lower-casing.
				fnd = true;
				if ((EMailAddress != "") && ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName)) == (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName)))
				{
					an = Certificate.Extensions.SubjectAlternativeName;
					if (an.Content.Count > 0)
					{
						ctr = 0;
						do
						{
							// FindNameByType searches from ctr. The loop resumes one past each
							// non-matching hit and ends when the search returns -1.
							ctr = an.Content.FindNameByType(TSBGeneralName.gnRFC822Name, ctr);
							if (ctr != -1)
							{
								fnd = false;
								Address = an.Content[ctr].RFC822Name;
								Address = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(Address));
								if (Address == EMailAddress)
								{
									fnd = true;
									break;
								}
								ctr++;
							}
						}
						while(!(ctr == -1));
					}
				}
				if (fnd)
				{
					// Key usage, when present, must allow digital signature or non-repudiation,
					// and extended key usage, when present, must include e-mail protection. The
					// extended key usage check is skipped if a handler let a key usage failure
					// through.
					bool proceed = false;
					if ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage))
					{
						if (!(Certificate.Extensions.KeyUsage.DigitalSignature || Certificate.Extensions.KeyUsage.NonRepudiation))
						{
							Validity = TSBCertificateValidity.cvInvalid;
							Reason |= (int)(TSBCertificateValidityReason.cvrUsageInvalid);
							proceed = false;
							TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
							if (!proceed)
							{
								return;
							}
						}
					}
					if (!proceed && (Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiExtKeyUsage))
					{
						if (!Certificate.Extensions.ExtendedKeyUsage.EmailProtection)
						{
							Validity = TSBCertificateValidity.cvInvalid;
							Reason |= (int)(TSBCertificateValidityReason.cvrUsageInvalid);
							proceed = false;
							TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
							if (!proceed)
							{
								return;
							}
						}
					}
				}
				if (!fnd)
				{
					Validity = TSBCertificateValidity.cvInvalid;
					Reason |= (int)(TSBCertificateValidityReason.cvrNameMismatch);
					bool proceed = false;
					TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
					if (!proceed)
					{
						return;
					}
				}
			}
			Self.Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ValidityMoment, ref Validity, ref Reason);
		} // TElX509CertificateValidator.ValidateForSMIME

		public void ValidateForSSL(TElX509Certificate Certificate, string DomainName, string IPAddress, TSBHostRole HostRole,
			TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, DateTime ValidityMoment,
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;

			Self.ValidateForSSL(Certificate, DomainName, IPAddress, HostRole, AdditionalCertificates, CompleteChainValidation,
				ValidityMoment, false, ref Validity, ref Reason);
		} // TElX509CertificateValidator.ValidateForSSL
		
		/// <summary>
		/// Checks that the certificate names the host and has suitable key usages, unless it is
		/// explicitly trusted, then runs InternalValidate. With InternalValidation set, the chain
		/// certificates and used-item records of an outer validation are kept.
		/// </summary>
		public void ValidateForSSL(TElX509Certificate Certificate, string DomainName, string IPAddress, TSBHostRole HostRole,
			TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation, DateTime ValidityMoment, bool InternalValidation, 
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;
			
			Self.FCurrentValidityMoment = ValidityMoment;
			Validity = TSBCertificateValidity.cvOk;
			Reason = 0;

			if (Self.UseSystemStorages)
			{
				Self.InitializeWinStorages();
			}
			
			
			string tempDomain, an;
			int ctr;
			bool altNameExists, fnd, proceed;
			string aname;
			byte[] ipBytes, an1;
			TElAlternativeNameExtension altName;

			// The domain is also converted to its ASCII (Punycode) form, so an internationalized
			// name can match certificate entries in either form.
			string UnicodeDomainName = SBPunycode.__Global.ToASCII(SBStrUtils.__Global.StringTrim(DomainName));

			DomainName = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(DomainName));
			IPAddress = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(IPAddress));
			if (!Self.CheckIfTrusted(Certificate))
			{
				altNameExists = ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName)) == (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName));
				fnd = false;
				if (altNameExists)
				{
					altName = Certificate.Extensions.SubjectAlternativeName;
					if (altName.Content.Count > 0)
					{
						if (!SBStrUtils.__Global.StringIsEmpty(DomainName))
						{
							ctr = 0;
							do
							{
								ctr = altName.Content.FindNameByType(TSBGeneralName.gnDNSName, ctr);
								if (ctr != -1)
								{
									aname = altName.Content[ctr].DNSName;
									tempDomain = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(aname));
									// Each DNS name is trimmed and lower-cased, then matched with
									// DomainNameMatchesCertSN against both forms of the requested
									// domain.
									if (SBStrUtils.__Global.DomainNameMatchesCertSN(DomainName, tempDomain) || SBStrUtils.__Global.DomainNameMatchesCertSN(UnicodeDomainName, tempDomain))
									{
										fnd = true;
										break;
									}
									ctr++;
								}
							}
							while(!(ctr == -1));
						}
						// The IP address is compared only when no DNS name matched, and both sides
						// are converted to octets before comparing.
						if (!(fnd || SBStrUtils.__Global.StringIsEmpty(IPAddress)))
						{
							ipBytes = SBX509Ext.__Global.IPAddressToOctets(IPAddress);
							if (ipBytes != null ? ipBytes.Length != 0 : false)
							{
								ctr = 0;
								for( ; ; )
								{
									ctr = altName.Content.FindNameByType(TSBGeneralName.gnIPAddress, ctr);
									if (ctr == -1)
										break;
									an1 = SBX509Ext.__Global.IPAddressToOctets(altName.Content[ctr].IpAddress);
									if (an1 != null ? an1.Length != 0 : false)
									{
										fnd = SBUtils.__Global.CompareContent(ipBytes, an1);
										SBUtils.__Global.ReleaseArray(ref an1);
										if (fnd)
											break;
									}
									ctr++;
								}
								SBUtils.__Global.ReleaseArray(ref ipBytes);
							}
						}
					}
				}
				
                // The subject common name is checked when there is no subject alternative name, or
                // when nothing matched and SkipSubjectNameIfAltNameExists is off. It is compared
                // as a domain and then as an IP address.
                if (!altNameExists || (!FSkipSubjectNameIfAltNameExists && !fnd))
                {
					an = Certificate.SubjectName.CommonName;
					tempDomain = SBStrUtils.__Global.StringToLower(SBStrUtils.__Global.StringTrim(an));

					fnd = !SBStrUtils.__Global.StringIsEmpty(DomainName) && 
						(SBStrUtils.__Global.DomainNameMatchesCertSN(DomainName, tempDomain) || SBStrUtils.__Global.DomainNameMatchesCertSN(UnicodeDomainName, tempDomain));
						
					if (!(fnd || SBStrUtils.__Global.StringIsEmpty(IPAddress)))
					{
						ipBytes = SBX509Ext.__Global.IPAddressToOctets(IPAddress);
						if (ipBytes != null ? ipBytes.Length != 0 : false)
						{
							an1 = SBX509Ext.__Global.IPAddressToOctets(an);
							if (an1 != null ? an1.Length != 0 : false)
							{
								fnd = SBUtils.__Global.CompareContent(ipBytes, an1);
								SBUtils.__Global.ReleaseArray(ref an1);
							}
							SBUtils.__Global.ReleaseArray(ref ipBytes);
						}
					}
                }
				
				if (fnd)
				{
					proceed = false;
					// Key usage, when present and not ignored, must allow digital signature. For
					// client and peer roles it must also allow key encipherment or key agreement.
					if (!FIgnoreSSLKeyUsage && ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage)))
					{
						if (!Certificate.Extensions.KeyUsage.DigitalSignature || 
							((HostRole == TSBHostRole.hrClient || HostRole == TSBHostRole.hrPeer) && 
							!(Certificate.Extensions.KeyUsage.KeyEncipherment || Certificate.Extensions.KeyUsage.KeyAgreement)))
						{
							Validity = TSBCertificateValidity.cvInvalid;
							Reason |= (int)(TSBCertificateValidityReason.cvrUsageInvalid);
							proceed = false;
							TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
							if (!proceed)
							{
								return;
							}
							proceed = true;
						}
					}
					// Extended key usage, when present and not ignored, must include server
					// authentication for client and peer roles and client authentication for
					// server and peer roles, so a peer needs both. It is skipped when a handler
					// let a key usage failure through.
					if (!proceed && !FIgnoreSSLKeyUsage && ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)))
					{
						if (
							((HostRole == TSBHostRole.hrClient || HostRole == TSBHostRole.hrPeer) && !Certificate.Extensions.ExtendedKeyUsage.ServerAuthentication) 
								|| ((HostRole == TSBHostRole.hrServer || HostRole == TSBHostRole.hrPeer) 
									&& !Certificate.Extensions.ExtendedKeyUsage.ClientAuthentication)
							)
						{
							Validity = TSBCertificateValidity.cvInvalid;
							Reason |= (int)(TSBCertificateValidityReason.cvrUsageInvalid);
							proceed = false;
							TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
							if (!proceed)
							{
								return;
							}
						}
					}
				}
				if (!fnd)
				{
					Validity = TSBCertificateValidity.cvInvalid;
					Reason |= (int)(TSBCertificateValidityReason.cvrNameMismatch);
					proceed = false;
					TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
					if (!proceed)
					{
						return;
					}
				}
			}

			// The result is reset before chain validation, so name and usage failures that a
			// handler let through are not carried into the final answer.
			Validity = TSBCertificateValidity.cvOk;
			Reason = 0;
			if (!InternalValidation)
			{
				FChainCertificates.Clear();
				Self.ClearUsedValidationInfo();
			}
			Self.InternalValidate(Certificate, AdditionalCertificates, CompleteChainValidation, ValidityMoment, ref Validity, ref Reason);
		} // TElX509CertificateValidator.ValidateForSSL

		/// <summary>
		/// Requires key usage with digital signature or non-repudiation and an extended key usage
		/// whose only purpose is time stamping. An extended key usage listing time stamping plus
		/// one other purpose has TotalUsageCount 2 and fails. Unless a handler lets it through, a
		/// failure returns before Validate runs.
		/// </summary>
		public void ValidateForTimestamping(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, 
			bool CompleteChainValidation, DateTime ValidityMoment,
			ref TSBCertificateValidity Validity, ref int Reason)
		{
			TElX509CertificateValidator Self = this;

			Validity = TSBCertificateValidity.cvOk;
			Reason = 0;
			
			bool temp_local = (Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage)
																				&& (Certificate.Extensions.KeyUsage.DigitalSignature || Certificate.Extensions.KeyUsage.NonRepudiation);
			bool temp_local_2 = ((Certificate.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiExtKeyUsage)) == (int)(SBX509.TSBExtensionIncludedFlags.eiExtKeyUsage)) &&
					(Certificate.Extensions.ExtendedKeyUsage.TotalUsageCount == 1) && Certificate.Extensions.ExtendedKeyUsage.TimeStamping;
			
			bool temp_local_3 = temp_local && temp_local_2;
			
			if (!(temp_local_3))
			{
				Validity = TSBCertificateValidity.cvInvalid;
				Reason |= (int)(TSBCertificateValidityReason.cvrUsageInvalid);
				bool proceed = false;
				Self.TriggerAfterValidation(Certificate, null, ref Validity, ref Reason, ref proceed);
				if (!proceed)
				{
					return;
				}
			}
			Self.Validate(Certificate, AdditionalCertificates, CompleteChainValidation, ValidityMoment, ref Validity, ref Reason);
		} // TElX509CertificateValidator.ValidateForTimestamping
		
		/// <summary>
		/// Adds a caller storage once; null and already-listed storages are ignored. The validator
		/// does not free it.
		/// </summary>
		public void AddTrustedCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null && FTrustedCertificates.IndexOf(Storage) == -1)
			{
 				FTrustedCertificates.Add(Storage);
			}
		} // TElX509CertificateValidator.AddTrustedCertificates

		/// <summary>
		/// Only empties the list; the storages themselves are not freed.
		/// </summary>
		public void ClearTrustedCertificates()
		{
			FTrustedCertificates.Clear();
		} // TElX509CertificateValidator.ClearTrustedCertificates

		public void AddBlockedCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null && FBlockedCertificates.IndexOf(Storage) == -1)
			{
				FBlockedCertificates.Add(Storage);
			}
		} // TElX509CertificateValidator.AddBlockedCertificates

		public void ClearBlockedCertificates()
		{
			FBlockedCertificates.Clear();
		} // TElX509CertificateValidator.ClearBlockedCertificates

		public void AddKnownCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null && FKnownCertificates.IndexOf(Storage) == -1)
				FKnownCertificates.Add(Storage);
		} // TElX509CertificateValidator.AddKnownCertificates

		public void ClearKnownCertificates()
		{
			FKnownCertificates.Clear();
		} // TElX509CertificateValidator.ClearKnownCertificates

		public void AddKnownCRLs(TElCustomCRLStorage Storage)
		{
			if (Storage != null && FKnownCRLs.IndexOf(Storage) == -1)
			{
				FKnownCRLs.Add( Storage);
			}
		} // TElX509CertificateValidator.AddKnownCRLs

		public void ClearKnownCRLs()
		{
			FKnownCRLs.Clear();
		} // TElX509CertificateValidator.ClearKnownCRLs

		/// <summary>
		/// Stores a copy of the response owned by the validator, so the caller may free its own. No
		/// duplicate check is made.
		/// </summary>
		public void AddKnownOCSPResponses(TElOCSPResponse Response)
		{
			TElOCSPResponse respClone;
			
			respClone = new TElOCSPResponse();
			respClone.Assign(Response);

			FKnownOCSPResponses.Add(respClone);
		} // TElX509CertificateValidator.AddKnownOCSPResponses

		public void ClearKnownOCSPResponses()
		{
			int i;
			{
				for(i = 0; i <= FKnownOCSPResponses.Count - 1; i++)
				{
					((TElOCSPResponse)(FKnownOCSPResponses[i])).Free();
				}
			}
			FKnownOCSPResponses.Clear();
		} // TElX509CertificateValidator.ClearKnownOCSPResponses

		/// <summary>
		/// Empties the process-wide cache shared by all validators, under its write lock.
		/// </summary>
		public static void ResetCertificateCache()
		{
			TElCacheCertStorage CertCache;

			CertCache = __Global.GetCertificateCache();
			CertCache.BeginWrite();
			try 
			{
				CertCache.Clear();
			}
			finally 
			{
				CertCache.EndWrite();
			}
		} // TElX509CertificateValidator.ResetCertificateCache

		/// <summary>
		/// For each cached certificate, removes results whose LastValidatedTime plus
		/// CacheValidityTime milliseconds is earlier than ClearMoment, then drops certificates left
		/// with no results. Both loops run backwards so removals do not shift entries not yet
		/// visited. Example: a result validated at 10:00:00 with CacheValidityTime 300000 is
		/// removed for any ClearMoment after 10:05:00.
		/// </summary>
		public static void ClearOutdatedCacheRecords(DateTime ClearMoment, int CacheValidityTime)
		{
			TElCacheCertStorage CertCache;
			TElX509CachedCertificate CachedCert;
			TElX509CertificateValidationResult ValItem;
			int i, j;

			CertCache = __Global.GetCertificateCache();
			CertCache.BeginWrite();
			try 
			{
				// The early return still releases the write lock through finally.
				if (CertCache.Count == 0)
					return;
					
				for (i = CertCache.Count - 1; i >= 0; --i) 
				{
					CachedCert = (TElX509CachedCertificate)(CertCache[i]);
					if (CachedCert.ValidationResultCount > 0) 
					{
						for (j = CachedCert.ValidationResultCount - 1; j >= 0; --j) 
						{
							ValItem = CachedCert[j];

							if (SBUtils.__Global.DateTimeCompare(ClearMoment, SBUtils.__Global.DateTimeAddMillis(ValItem.LastValidatedTime, CacheValidityTime)) > 0)
							{
								CachedCert.RemoveValidationResult(j);
							}
						}
					}

					if (CachedCert.GetValidationResultCount() == 0)
						((TElMemoryCertStorage)CertCache).Remove(i);

				}
			}
			finally 
			{
				CertCache.EndWrite();
			}
		} // TElX509CertificateValidator.ClearOutdatedCacheRecords

		/// <summary>
		/// Contents are reset at the start of the next public validation.
		/// </summary>
		public TElMemoryCertStorage UsedCertificates
		{
			get 
			{
				return FUsedCertificates;
			}
		}

		public TElMemoryCRLStorage UsedCRLs
		{
			get 
			{
				return FUsedCRLs;
			}
		}

		public ArrayList UsedOCSPResponses
		{
			get 
			{
				return FUsedOCSPResponses;
			}
		}

		public TElWinCertStorage WinStorageTrust
		{
			get 
			{
				return FWinStorageTrust;
			}
		}

		public TElWinCertStorage WinStorageCA
		{
			get 
			{
				return FWinStorageCA;
			}
		}

		public TElWinCertStorage WinStorageBlocked
		{
			get 
			{
				return FWinStorageBlocked;
			}
		}
		
		/// <summary>
		/// Setting null makes GetDefaultLogger use InternalLogger.
		/// </summary>
		public TElX509CertificateValidatorLogger Logger
		{
			get {
				return FLogger;
			}

			set 
			{
				
				FLogger = value;
			}
		}
		
		public TElX509CertificateValidatorLogger InternalLogger
		{
			get 
			{
				return FInternalLogger;
			}
		}
		
		public bool IgnoreSystemTrust
		{
			get 
			{
				return FIgnoreSystemTrust;
			}
			set {
				FIgnoreSystemTrust = value;
			}
		}

		public bool UseSystemStorages
		{
			get {
				return FUseSystemStorages;
			}
			set {
				FUseSystemStorages = value;
			}
		}

		public bool CheckCRL
		{
			get 
			{
				return FCheckCRL;
			}
			set {
				FCheckCRL = value;
			}
		}

		public bool CheckOCSP
		{
			get 
			{
				return FCheckOCSP;
			}
			set {
				FCheckOCSP = value;
			}
		}

		public bool CheckValidityPeriodForTrusted
		{
			get 
			{
				return FCheckValidityPeriodForTrusted;
			}
			set {
				FCheckValidityPeriodForTrusted = value;
			}
		}

		public bool IgnoreCAKeyUsage
		{
			get 
			{
				return FIgnoreCAKeyUsage;
			}
			set {
				FIgnoreCAKeyUsage = value;
			}
		}

		public bool IgnoreRevocationKeyUsage
		{
			get 
			{
				return FIgnoreRevocationKeyUsage;
			}
			set {
				FIgnoreRevocationKeyUsage = value;
			}
		}
		
		public bool IgnoreSSLKeyUsage
		{
			get 
			{
				return FIgnoreSSLKeyUsage;
			}
			set {
				FIgnoreSSLKeyUsage = value;
			}
		}

		public bool IgnoreBadOCSPChains
		{
			get 
			{
				return FIgnoreBadOCSPChains;
			}
			set {
				FIgnoreBadOCSPChains = value;
			}
		}

		public bool IgnoreCABasicConstraints
		{
			get 
			{
				return FIgnoreCABasicConstraints;
			}
			set {
				FIgnoreCABasicConstraints = value;
			}
		}

		public bool IgnoreCANameConstraints
		{
			get 
			{
				return FIgnoreCANameConstraints;
			}
			set {
				FIgnoreCANameConstraints = value;
			}
		}

		public bool MandatoryCRLCheck
		{
			get 
			{
				return FMandatoryCRLCheck;
			}
			set {
				FMandatoryCRLCheck = value;
			}
		}

		public bool MandatoryOCSPCheck
		{
			get 
			{
				return FMandatoryOCSPCheck;
			}
			set {
				FMandatoryOCSPCheck = value;
			}
		}

		public bool MandatoryRevocationCheck
		{
			get 
			{
				return FMandatoryRevocationCheck;
			}
			set {
				FMandatoryRevocationCheck = value;
			}
		}

		public bool ValidateInvalidCertificates
		{
			get 
			{
				return FValidateInvalidCertificates;
			}
			set {
				FValidateInvalidCertificates = value;
			}
		}

		public bool ForceCompleteChainValidationForTrusted
		{
			get 
			{
				return FForceCompleteChainValidationForTrusted;
			}
			set {
				FForceCompleteChainValidationForTrusted = value;
			}
		}

		public bool ForceRevocationCheckForRoot
		{
			get 
			{
				return FForceRevocationCheckForRoot;
			}
			set {
				FForceRevocationCheckForRoot = value;
			}
		}

		/// <summary>
		/// In offline mode GetCertificateRetriever, GetOCSPClient and GetCRLRetriever return null.
		/// Online fetching then happens only if a Before...Use handler supplies a retriever or
		/// client.
		/// </summary>
		public bool OfflineMode
		{
			get 
			{
				return FOfflineMode;
			}
			set {
				FOfflineMode = value;
			}
		}

		/// <summary>
		/// In seconds; used by FindMatchingOCSP.
		/// </summary>
		public int RevocationMomentGracePeriod
		{
			get 
			{
				return FRevocationMomentGracePeriod;
			}
			set {
				FRevocationMomentGracePeriod = value;
			}
		}

		public bool ImplicitlyTrustSelfSignedCertificates
		{
			get 
			{
				return FImplicitlyTrustSelfSignedCertificates;
			}
			set {
				FImplicitlyTrustSelfSignedCertificates = value;
			}
		}

		public bool PromoteLongOCSPResponses 
		{
			get { return FPromoteLongOCSPResponses; }
			set { FPromoteLongOCSPResponses = value; }
		}

		public TSBX509RevocationCheckPreference RevocationCheckPreference 
		{
			get { return FRevocationCheckPreference; }
			set { FRevocationCheckPreference = value; }
		}

		public bool LookupCRLByNameIfDPNotPresent 
		{
			get { return FLookupCRLByNameIfDPNotPresent; }
			set { FLookupCRLByNameIfDPNotPresent = value; }
		}
		
		public bool SkipSubjectNameIfAltNameExists 
		{
			get { return FSkipSubjectNameIfAltNameExists; }
			set { FSkipSubjectNameIfAltNameExists = value; }
		}
		
		public TSBX509CrossCertificationValidationStrategy CrossCertificationValidationStrategy 
		{
			get { return FCrossCertificationValidationStrategy; }
			set { FCrossCertificationValidationStrategy = value; }
		}
		
		/// <summary>
		/// In milliseconds; added to a cached result's LastValidatedTime to decide freshness.
		/// </summary>
		public int CacheValidityTime 
		{
			get { return FCacheValidityTime; }
			set { FCacheValidityTime = value; }
		}
		
		public bool CacheValidationResults 
		{
			get { return FCacheValidationResults; }
			set { FCacheValidationResults = value; }
		}

		/// <summary>
		/// Event accessors combine delegates, so several handlers may be attached. For by-reference
		/// arguments, each handler sees the value left by the previous one.
		/// </summary>
		public event TSBCRLNeededEvent OnCRLNeeded
		{
			add { FOnCRLNeeded = (TSBCRLNeededEvent)Delegate.Combine(FOnCRLNeeded, value); }
			remove { FOnCRLNeeded = (TSBCRLNeededEvent)Delegate.Remove(FOnCRLNeeded, value); }
		}

		public event TSBCRLRetrievedEvent OnCRLRetrieved
		{
			add { FOnCRLRetrieved = (TSBCRLRetrievedEvent)Delegate.Combine(FOnCRLRetrieved, value); }
			remove { FOnCRLRetrieved = (TSBCRLRetrievedEvent)Delegate.Remove(FOnCRLRetrieved, value); }
		}

		public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse
		{
			add { FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent)Delegate.Combine(FOnBeforeCRLRetrieverUse, value); }
			remove { FOnBeforeCRLRetrieverUse = (TSBBeforeCRLRetrieverUseEvent)Delegate.Remove(FOnBeforeCRLRetrieverUse, value); }
		}

		public event TSBBeforeCertificateRetrieverUseEvent OnBeforeCertificateRetrieverUse
		{
			add { FOnBeforeCertificateRetrieverUse = (TSBBeforeCertificateRetrieverUseEvent)Delegate.Combine(FOnBeforeCertificateRetrieverUse, value); }
			remove { FOnBeforeCertificateRetrieverUse = (TSBBeforeCertificateRetrieverUseEvent)Delegate.Remove(FOnBeforeCertificateRetrieverUse, value); }
		}

		public event TSBCACertificateRetrievedEvent OnCACertificateRetrieved
		{
			add { FOnCACertificateRetrieved = (TSBCACertificateRetrievedEvent)Delegate.Combine(FOnCACertificateRetrieved, value); }
			remove { FOnCACertificateRetrieved = (TSBCACertificateRetrievedEvent)Delegate.Remove(FOnCACertificateRetrieved, value); }
		}

		public event TSBBeforeOCSPClientUseEvent OnBeforeOCSPClientUse
		{
			add { FOnBeforeOCSPClientUse = (TSBBeforeOCSPClientUseEvent)Delegate.Combine(FOnBeforeOCSPClientUse, value); }
			remove { FOnBeforeOCSPClientUse = (TSBBeforeOCSPClientUseEvent)Delegate.Remove(FOnBeforeOCSPClientUse, value); }
		}

		public event TSBBeforeCertificateValidationEvent OnBeforeCertificateValidation
		{
			add { FOnBeforeCertificateValidation = (TSBBeforeCertificateValidationEvent)Delegate.Combine(FOnBeforeCertificateValidation, value); }
			remove { FOnBeforeCertificateValidation = (TSBBeforeCertificateValidationEvent)Delegate.Remove(FOnBeforeCertificateValidation, value); }
		}

		public event TSBAfterCertificateValidationEvent OnAfterCertificateValidation
		{
			add { FOnAfterCertificateValidation = (TSBAfterCertificateValidationEvent)Delegate.Combine(FOnAfterCertificateValidation, value); }
			remove { FOnAfterCertificateValidation = (TSBAfterCertificateValidationEvent)Delegate.Remove(FOnAfterCertificateValidation, value); }
		}

		public event TSBCACertificateNeededEvent OnCACertificateNeeded
		{
			add { FOnCACertificateNeeded = (TSBCACertificateNeededEvent)Delegate.Combine(FOnCACertificateNeeded, value); }
			remove { FOnCACertificateNeeded = (TSBCACertificateNeededEvent)Delegate.Remove(FOnCACertificateNeeded, value); }
		}

		public event TSBAfterCRLUseEvent OnAfterCRLUse
		{
			add { FOnAfterCRLUse = (TSBAfterCRLUseEvent)Delegate.Combine(FOnAfterCRLUse, value); }
			remove { FOnAfterCRLUse = (TSBAfterCRLUseEvent)Delegate.Remove(FOnAfterCRLUse, value); }
		}

		public event TSBAfterOCSPResponseUseEvent OnAfterOCSPResponseUse
		{
			add { FOnAfterOCSPResponseUse = (TSBAfterOCSPResponseUseEvent)Delegate.Combine(FOnAfterOCSPResponseUse, value); }
			remove { FOnAfterOCSPResponseUse = (TSBAfterOCSPResponseUseEvent)Delegate.Remove(FOnAfterOCSPResponseUse, value); }
		}

		public event TSBOCSPResponseSignerValidEvent OnOCSPResponseSignerValid
		{
			add { FOnOCSPResponseSignerValid = (TSBOCSPResponseSignerValidEvent)Delegate.Combine(FOnOCSPResponseSignerValid, value); }
			remove { FOnOCSPResponseSignerValid = (TSBOCSPResponseSignerValidEvent)Delegate.Remove(FOnOCSPResponseSignerValid, value); }
		}

		public event TSBCertificateValidatorCRLErrorEvent OnCRLError
		{
			add { FOnCRLError = (TSBCertificateValidatorCRLErrorEvent)Delegate.Combine(FOnCRLError, value); }
			remove { FOnCRLError = (TSBCertificateValidatorCRLErrorEvent)Delegate.Remove(FOnCRLError, value); }
		}

		public event TSBCertificateValidatorOCSPErrorEvent OnOCSPError
		{
			add { FOnOCSPError = (TSBCertificateValidatorOCSPErrorEvent)Delegate.Combine(FOnOCSPError, value); }
			remove { FOnOCSPError = (TSBCertificateValidatorOCSPErrorEvent)Delegate.Remove(FOnOCSPError, value); }
		}

		/* Methods */
		private void FindCAInArray(ArrayList Src, TElX509CACertificateList Dest, bool Trusted)
		{
			int i;
			for(i = 0; i <= Src.Count - 1; i++)
			{
				Dest.Add(Src[i] as TElX509Certificate, Trusted, true);
			}

		} // TElX509CertificateValidator.FindCAInArray

		/// <summary>
		/// Adds each certificate in Storage that IsIssuerCertificate accepts as Certificate's
		/// issuer, with the given trust flag. A null storage or a self-signed certificate adds
		/// nothing.
		/// </summary>
		private void FindCAInStorage(TElCustomCertStorage Storage, bool Trusted,
			TElX509Certificate Certificate, TElX509CACertificateList Res)
		{
			if (Storage == null)
				return;
				
			if (Certificate.SelfSigned)
				return;
			
			for(int i = 0; i <= Storage.Count - 1; i++)
			{
				if (SBCustomCertStorage.__Global.IsIssuerCertificate(Certificate, Storage[i], true))
				{
					Res.Add(Storage[i], Trusted, true);
				}
			}
		} // TElX509CertificateValidator.FindCAInStorage

		/// <summary>
		/// Checks a version 3 CA candidate's extensions; all three checks run, so each violation is
		/// logged. Basic constraints must be present, critical and mark a CA, and CurrPathLen may
		/// not exceed a set path length. Example: a CA with path length 0 passes at level 0, having
		/// issued Certificate directly, and fails one level higher. Name constraints, when present,
		/// must accept the subject DN and alternative names. Key usage, when present, must allow
		/// certificate signing.
		/// </summary>
		private bool CheckCAExtensions(TElX509Certificate Cert, TElX509Certificate CACert,
			int CurrPathLen, ref TElGeneralNames AltName)
		{
			TElX509CertificateValidator SELF = this;

			bool Result = true;
			
			if (!SELF.IgnoreCABasicConstraints && CACert.Version >= 3)
			{
				if (!(((CACert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiBasicConstraints)) == (int)(TSBExtensionIncludedFlags.eiBasicConstraints) &&
					CACert.Extensions.BasicConstraints.Critical) && CACert.Extensions.BasicConstraints.CA))
				{
					Result = false;
				}
				/* Check pathlen constraint */
				else if (CACert.Extensions.BasicConstraints.PathLenConstraint != -1)
				{
					if (CurrPathLen > CACert.Extensions.BasicConstraints.PathLenConstraint)
						Result = false;
				}
				if (!Result)
				{
					SELF.GetDefaultLogger().AddLogEntry("Basic constraints are violated");
				}
			}

			if (!FIgnoreCANameConstraints && CACert.Version >= 3)
			{
				if ((CACert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiNameConstraints)) == (int)(TSBExtensionIncludedFlags.eiNameConstraints))
				{
					if ((Cert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName)) == (int)(TSBExtensionIncludedFlags.eiSubjectAlternativeName))
					{
						// AltName is handed back to the caller as a side effect, and is set only
						// when the CA has name constraints.
						AltName = Cert.Extensions.SubjectAlternativeName.Content;
					}
					else
					{
						AltName = null;
					}
					if (!CACert.Extensions.NameConstraints.AreNamesAcceptable(Cert.SubjectRDN, AltName))
					{
						Result = false;
						SELF.GetDefaultLogger().AddLogEntry("Name constraints are violated");
					}
				}
			}

			if (!SELF.IgnoreCAKeyUsage && 
				(CACert.Version >= 3 && ((CACert.Extensions.Included & (int)(TSBExtensionIncludedFlags.eiKeyUsage)) == (int)(TSBExtensionIncludedFlags.eiKeyUsage))    
					&& !CACert.Extensions.KeyUsage.KeyCertSign))
			{
				Result = false;
				SELF.GetDefaultLogger().AddLogEntry("Key usage is violated");
			}

			return Result;
		} // TElX509CertificateValidator.CheckCAExtensions

	}
}
