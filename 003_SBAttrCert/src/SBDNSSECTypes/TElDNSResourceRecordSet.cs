/*
 * Holds an ordered list of DNS resource records and checks DNSSEC signatures over them. Records
 * are created by type through CreateResourceByType, either appended or inserted, and can be
 * searched by name, type, key tag or signer. Verify collects the records that a signature covers
 * from earlier in the same list, prepares and sorts them, writes the signature and records into
 * one stream, and hands that stream to an RSA or DSA checker that returns a verify code from
 * SBDNSSECConsts. OwnRecords decides whether Clear, Delete and Destroy free the records they drop;
 * Remove never frees.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBStrUtils;
using SBConstants;
using SBDNSSECConsts;
using SBDNSSECUtils;
namespace SBDNSSECTypes
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElDNSResourceRecordSet : TSBDisposableBase
	{
		/// <summary>
		/// Backing list of TElDNSResourceRecord objects in insertion order, or in data order after
		/// Sort; created by the constructor and freed in Destroy.
		/// </summary>
		protected internal ArrayList FList = null;

		/// <summary>
		/// When true, the set frees records it drops through Clear, Delete and Destroy; the
		/// constructor turns it on, and Verify turns it off on its temporary set so shared records
		/// survive.
		/// </summary>
		protected internal bool FOwnRecords = false;

		protected internal int GetCount()
		{
			int result = 0;
			result = FList.Count;
			return result;
		}

		/// <summary>
		/// Uses an 'as' cast, so a slot holding a non-record yields null; an out-of-range index
		/// throws from ArrayList.
		/// </summary>
		protected internal TElDNSResourceRecord GetItem(int Index)
		{
			TElDNSResourceRecord result = default(TElDNSResourceRecord);
			result = FList[Index] as TElDNSResourceRecord;
			return result;
		}

		/// <summary>
		/// Maps each numeric resource type 1 to 19 to its record subclass; any other value gets a
		/// plain TElDNSResourceRecord, so unknown types still load without failing.
		/// </summary>
		protected virtual TElDNSResourceRecord CreateResourceByType(TSBDNSResourceType ResourceType)
		{
			TElDNSResourceRecord result = default(TElDNSResourceRecord);
			switch ((int)ResourceType)
			{
				case 1:
					result = new TElDNSIPv4AddressRecord();
					break;
				case 2:
					result = new TElDNSNameServerRecord();
					break;
				case 3:
					result = new TElDNSCanonicalNameRecord();
					break;
				case 4:
					result = new TElDNSStartOfAuthorityRecord();
					break;
				case 5:
					result = new TElDNSWellKnownServiceRecord();
					break;
				case 6:
					result = new TElDNSDomainNamePointerRecord();
					break;
				case 7:
					result = new TElDNSHostInfoRecord();
					break;
				case 8:
					result = new TElDNSMailInfoRecord();
					break;
				case 9:
					result = new TElDNSMailExchangeRecord();
					break;
				case 10:
					result = new TElDNSTextStringsRecord();
					break;
				case 11:
					result = new TElDNSIPv6AddressRecord();
					break;
				case 12:
					result = new TElDNSServiceLocationRecord();
					break;
				case 13:
					result = new TElDNSExtensionsRecord();
					break;
				case 14:
					result = new TElDNSDelegationSignerRecord();
					break;
				case 15:
					result = new TElDNSSignatureRecord();
					break;
				case 16:
					result = new TElDNSNextSecureRecord();
					break;
				case 17:
					result = new TElDNSPublicKeyRecord();
					break;
				case 18:
					result = new TElDNSNextSecure3Record();
					break;
				case 19:
					result = new TElDNSNextSecure3ParamRecord();
					break;
				default:
					result = new TElDNSResourceRecord();
					break;
			}
			// Set after construction so every result, including the plain fallback record, carries
			// exactly the type that was asked for.
			result.ResourceType = ResourceType;
			return result;
		}

		/// <summary>
		/// Checks an RSA signature over Data using the RFC 3110 key layout in Key.PublicKey:
		/// exponent length, exponent, then modulus. Returns 0 on success or a verify code: 42775
		/// for an unreadable key, 42773 for an algorithm it does not handle, 42776 or 42777 from
		/// the verifier. The key material, verifier and signature stream are each freed in their
		/// own finally block.
		/// </summary>
		protected int VerifyRSA(System.IO.Stream Data, TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
		{
			int result = 0;
			SBPublicKeyCrypto.TElRSAKeyMaterial KeyMaterial = new SBPublicKeyCrypto.TElRSAKeyMaterial();
			SBPublicKeyCrypto.TElRSAPublicKeyCrypto Verifier = default(SBPublicKeyCrypto.TElRSAPublicKeyCrypto);
			ushort length = 0;
			System.IO.Stream s = null;
			Exception E = default(Exception);
			object Obj = null;
			try
			{
				try
				{
					// A leading zero byte means the exponent length follows as a two-byte value;
					// otherwise that first byte is itself the length.
					if ((int)Key.PublicKey[0] == 0)
					{
						// For bytes 00 01 01 the length is 257, so the exponent spans offsets 3 to
						// 259 and the modulus starts at 260 and runs to the end.
						length = SBUtils.Unit.SwapUInt16(Key.PublicKey, 1);
						KeyMaterial.LoadPublic(Key.PublicKey, length + 3, Key.PublicKey.Length - length - 3, Key.PublicKey, 3, length);
					}
					else
					{
						// For a first byte of 3 the exponent spans offsets 1 to 3 and the modulus
						// is everything from offset 4 on.
						length = Key.PublicKey[0];
						KeyMaterial.LoadPublic(Key.PublicKey, length + 1, Key.PublicKey.Length - length - 1, Key.PublicKey, 1, length);
					}
				}
				catch (Exception __exception)
				{
					E = __exception;
					if (SBUtils.Unit.DefaultExceptionHandler(E))
					{
						throw;
					}
					// A parse failure becomes the invalid-key code unless DefaultExceptionHandler
					// returns true, in which case the exception propagates.
					result = 42775;
					return result;
				}
				// result is reused here as the algorithm value passed to the RSA crypto
				// constructor; only DNSSEC algorithms 1, 5, 7, 8 and 10 get one.
				switch (Signature.Algorithm)
				{
					case 1:
						result = 2;
						break;
					case 5:
					case 7:
						result = 3;
						break;
					case 8:
						result = 8;
						break;
					case 10:
						result = 10;
						break;
					default:
						result = 42773;
						return result;
				}
				// The chosen value in result is consumed here, and result is overwritten below by
				// the verification outcome.
				Verifier = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(result, null);
				try
				{
					Verifier.InputEncoding = SBPublicKeyCrypto.TSBPublicKeyCryptoEncoding.pkeBinary;
					Verifier.KeyMaterial = KeyMaterial;
					try
					{
						s = new MemoryStream();
						try
						{
							s.Write(Signature.Signature, 0, Signature.Signature.Length);
							s.Position = 0;
							// The verifier's return value indexes mt, so 0 to 3 map to success,
							// invalid signature, invalid key and verify failed; a value outside
							// that range throws and is handled by the catch below.
							result = mt[(int)Verifier.VerifyDetached(Data, s, 0, 0)];
						}
						finally
						{
							Obj = s;
							SBUtils.Unit.FreeAndNil(ref Obj);
							s = null;
						}
					}
					catch (Exception __exception)
					{
						E = __exception;
						if (SBUtils.Unit.DefaultExceptionHandler(E))
						{
							throw;
						}
						result = 42777;
						return result;
					}
				}
				finally
				{
					Obj = Verifier;
					SBUtils.Unit.FreeAndNil(ref Obj);
					Verifier = null;
				}
			}
			finally
			{
				Obj = KeyMaterial;
				SBUtils.Unit.FreeAndNil(ref Obj);
				KeyMaterial = null;
			}
			return result;
		}

		/// <summary>
		/// New sets own their records, so anything added is freed by Clear, Delete or Destroy.
		/// </summary>
		public TElDNSResourceRecordSet()
			: base()
		{
			FList = new ArrayList();
			FOwnRecords = true;
		}

		/// <summary>
		/// Clear runs first so owned records are freed while the list still exists.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			object Obj = FList;
			SBUtils.Unit.FreeAndNil(ref Obj);
			FList = null;
			base.Destroy();
		}

		/// <summary>
		/// The new record is created by CreateResourceByType, appended, and returned so the caller
		/// can fill it in.
		/// </summary>
		public TElDNSResourceRecord Add(TSBDNSResourceType ResourceType)
		{
			TElDNSResourceRecord result = default(TElDNSResourceRecord);
			TElDNSResourceRecord Resource = default(TElDNSResourceRecord);
			Resource = CreateResourceByType(ResourceType);
			
			FList.Add(Resource);
			
			result = Resource;

			return result;
		}

		/// <summary>
		/// Stores the caller's object itself, not a copy; when OwnRecords is true the set will
		/// later free it. Returns its index.
		/// </summary>
		public int Add(TElDNSResourceRecord ResourceRecord)
		{
			int result = 0;
			result = FList.Add(ResourceRecord);
			return result;
		}

		/// <summary>
		/// Builds a fresh record of the same type and copies the source into it, so the stored
		/// record is independent of the argument.
		/// </summary>
		public int AddCopy(TElDNSResourceRecord ResourceRecord)
		{
			int result = 0;
			TElDNSResourceRecord Res = default(TElDNSResourceRecord);
			Res = CreateResourceByType(ResourceRecord.ResourceType);

			Res.Assign(ResourceRecord);

			result = FList.Add(Res);
			return result;
		}

		/// <summary>
		/// Existing records are cleared first, and freed if owned; each source record is then
		/// rebuilt by type and copied, so both sets end up with separate objects.
		/// </summary>
		public virtual void Assign(TElDNSResourceRecordSet Source)
		{
			int I = 0;
			Clear();

			int stop_3 = Source.Count - 1;
			for (I = 0; I <= stop_3; I++)
			{
				Add(Source[I].ResourceType).Assign(Source[I]);
			}
		}

		/// <summary>
		/// Does nothing on an empty list; otherwise it frees every non-null record when owned, then
		/// empties the list in either case.
		/// </summary>
		public void Clear()
		{
			int I = 0;
			TElDNSResourceRecord TMPRes = default(TElDNSResourceRecord);
			object Obj = null;
			if (FList.Count > 0)
			{
				if (FOwnRecords)
				{
					int stop_4 = FList.Count - 1;
					// Walks from the end backwards.
					for (I = stop_4; I >= 0; I--)
					{
						if (FList[I] != null)
						{
							TMPRes = FList[I] as TElDNSResourceRecord;
							// The slot is cleared before the record is freed, so the list never
							// points at a freed object.
							FList[I] = null;
							Obj = TMPRes;
							SBUtils.Unit.FreeAndNil(ref Obj);
							TMPRes = null;
						}
					}
				}
				FList.Clear();
			}
		}

		/// <summary>
		/// The record is fetched before removal so it can still be freed after the slot is gone; a
		/// bad index throws from ArrayList before anything changes.
		/// </summary>
		public void Delete(int Index)
		{
			TElDNSResourceRecord TMPRes = default(TElDNSResourceRecord);

			TMPRes = GetItem(Index);
			FList.RemoveAt(Index);

			if (FOwnRecords)
			{
				object Obj = TMPRes;
				SBUtils.Unit.FreeAndNil(ref Obj);
				TMPRes = null;
			}
		}

		/// <summary>
		/// Returns the index of the first record at or after Start with the given type and a name
		/// equal to Criteria ignoring case, or -1 when there is none; each Find method below scans
		/// this way and stops at the first match.
		/// </summary>
		public int Find(string Criteria, TSBDNSResourceType ResourceType, int Start)
		{
			int result = 0;
			int I = 0;
			result = -1;
			// A Start at or past the end gives -1 without scanning; a negative Start is not caught
			// here and throws on the first list access.
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_5 = FList.Count - 1;
			for (I = Start; I <= stop_5; I++)
			{
				if ((((FList[I] as TElDNSResourceRecord).ResourceType == ResourceType) && (SBStrUtils.Unit.SameText((FList[I] as TElDNSResourceRecord).Name, Criteria))))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		public int FindAny(TSBDNSResourceType ResourceType, int Start)
		{
			int result = 0;
			int I = 0;
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_6 = FList.Count - 1;
			for (I = Start; I <= stop_6; I++)
			{
				if ((FList[I] as TElDNSResourceRecord).ResourceType == ResourceType)
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Looks for a public key record (type 17, which CreateResourceByType builds as
		/// TElDNSPublicKeyRecord) with a matching owner name, key tag and algorithm.
		/// </summary>
		public int FindKey(string Owner, ushort KeyTag, byte Algorithm, int Start)
		{
			int result = 0;
			int I = 0;
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_7 = FList.Count - 1;
			for (I = Start; I <= stop_7; I++)
			{
				// The type test comes first, so the casts to TElDNSPublicKeyRecord are reached
				// only for key records.
				if (((((int)(FList[I] as TElDNSResourceRecord).ResourceType == 17) && (SBStrUtils.Unit.SameText((FList[I] as TElDNSResourceRecord).Name, Owner))) && ((FList[I] as TElDNSPublicKeyRecord).KeyTag == KeyTag)) && ((FList[I] as TElDNSPublicKeyRecord).Algorithm == Algorithm))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Matches type 15 signature records whose name and signer both equal Criteria, that is,
		/// records signed by their own owner, covering CoveredType.
		/// </summary>
		public int FindSelfSignedSignature(string Criteria, TSBDNSResourceType CoveredType, int Start)
		{
			int result = 0;
			int I = 0;
			TElDNSResourceRecord Res = default(TElDNSResourceRecord);
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_8 = FList.Count - 1;
			for (I = Start; I <= stop_8; I++)
			{
				Res = FList[I] as TElDNSResourceRecord;
				if (((((int)Res.ResourceType == 15) && (SBStrUtils.Unit.SameText(Res.Name, Criteria))) && ((Res as TElDNSSignatureRecord).CoveredType == CoveredType)) && (SBStrUtils.Unit.SameText((Res as TElDNSSignatureRecord).Signer, Criteria)))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Matches the first signature record for Criteria covering CoveredType, whoever the signer
		/// is.
		/// </summary>
		public int FindSignature(string Criteria, TSBDNSResourceType CoveredType, int Start)
		{
			int result = 0;
			int I = 0;
			TElDNSResourceRecord Res = default(TElDNSResourceRecord);
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_9 = FList.Count - 1;
			for (I = Start; I <= stop_9; I++)
			{
				Res = FList[I] as TElDNSResourceRecord;
				if ((((int)Res.ResourceType == 15) && (SBStrUtils.Unit.SameText(Res.Name, Criteria))) && ((Res as TElDNSSignatureRecord).CoveredType == CoveredType))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Adds the key's tag and algorithm to the match, so it finds the signature made with that
		/// particular key; Key must not be null.
		/// </summary>
		public int FindSignature(string Criteria, TSBDNSResourceType CoveredType, TElDNSPublicKeyRecord Key, int Start)
		{
			int result = 0;
			int I = 0;
			TElDNSResourceRecord Res = default(TElDNSResourceRecord);
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_10 = FList.Count - 1;
			for (I = Start; I <= stop_10; I++)
			{
				Res = FList[I] as TElDNSResourceRecord;
				if ((((((int)Res.ResourceType == 15) && (SBStrUtils.Unit.SameText(Res.Name, Criteria))) && ((Res as TElDNSSignatureRecord).CoveredType == CoveredType)) && ((Res as TElDNSSignatureRecord).KeyTag == Key.KeyTag)) && ((Res as TElDNSSignatureRecord).Algorithm == Key.Algorithm))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// The opposite of FindSelfSignedSignature: the signer must differ from the owner name.
		/// </summary>
		public int FindSignatureByUpperLevel(string Criteria, TSBDNSResourceType CoveredType, int Start)
		{
			int result = 0;
			int I = 0;
			TElDNSResourceRecord Res = default(TElDNSResourceRecord);
			result = -1;
			if (Start >= FList.Count)
			{
				return result;
			}
			int stop_11 = FList.Count - 1;
			for (I = Start; I <= stop_11; I++)
			{
				Res = FList[I] as TElDNSResourceRecord;
				// The negated SameText is the only difference from the self-signed search above.
				if (((((int)Res.ResourceType == 15) && (SBStrUtils.Unit.SameText(Res.Name, Criteria))) && ((Res as TElDNSSignatureRecord).CoveredType == CoveredType)) && (!SBStrUtils.Unit.SameText((Res as TElDNSSignatureRecord).Signer, Criteria)))
				{
					return I;
				}
			}
			result = -1;
			return result;
		}

		/// <summary>
		/// Returns -1 when the record is not in the list.
		/// </summary>
		public int IndexOf(TElDNSResourceRecord Resource)
		{
			int result = 0;
			result = FList.IndexOf(Resource);
			return result;
		}

		/// <summary>
		/// Same as Add by type, but places the new record at Index, shifting later records up;
		/// Index equal to Count appends.
		/// </summary>
		public TElDNSResourceRecord Insert(int Index, TSBDNSResourceType ResourceType)
		{
			TElDNSResourceRecord result = default(TElDNSResourceRecord);
			TElDNSResourceRecord Resource = default(TElDNSResourceRecord);
			Resource = CreateResourceByType(ResourceType);
			
			FList.Insert(Index, Resource);
			
			result = Resource;
			return result;
		}

		/// <summary>
		/// Unlinks the record without freeing it, whatever OwnRecords says, so the caller takes it
		/// back; returns its former index or -1.
		/// </summary>
		public int Remove(TElDNSResourceRecord Resource)
		{
			int result = 0;
			result = FList.IndexOf(Resource);
			if (result >= 0)
			{
				FList.RemoveAt(result);
			}
			return result;
		}

		/// <summary>
		/// Reorders the list in place by raw record data, using TElDNSResourceRecordComparer.
		/// </summary>
		public void Sort()
		{
			FList.Sort(new TElDNSResourceRecordComparer());
		}

		
		private static readonly int[] ms = new int[] {0, 42776, 42775, 42777};
		/// <summary>
		/// Lookup from the verifier's 0 to 3 outcome to verify codes: success, invalid signature,
		/// invalid key, verify failed.
		/// </summary>
		private static readonly int[] mt = new int[] {0, 42776, 42775, 42777}; 
		/// <summary>
		/// Verifies Signature, which must be a member of this set, against Key. Returns 0 or a
		/// verify code: no key, invalid key, no signature, no signed records, unknown algorithm, or
		/// whatever Validate or the algorithm checker reports.
		/// </summary>
		public int Verify(TElDNSSignatureRecord Signature, TElDNSPublicKeyRecord Key)
		{
			int result = 0;
			int I = 0;
			int SigPos = 0;
			TElDNSResourceRecordSet Records = default(TElDNSResourceRecordSet);
			string Owner = "";
			System.IO.Stream s = null;
			object Obj = null;

			if (Key == null)
			{
				result = 42774;
				return result;
			}

			// The key is rejected unless algorithm, owner name (ignoring case) and key tag all
			// match the signature and it is a zone key; an empty or null public key is rejected
			// the same way.
			bool ByListCond = (((Signature.Algorithm != Key.Algorithm) | (string.Compare(Signature.Signer, Key.Name, true) != 0)) | (Signature.KeyTag != Key.KeyTag)) | (!Key.ZoneKey);
			
			int ByListCond2 = Key.PublicKey != null ? Key.PublicKey.Length : 0;
			if (ByListCond | (ByListCond2 == 0))
			{
				result = 42775;
				return result;
			}

			// Only records before the signature in the list are treated as covered, so a signature
			// must come after the records it signs.
			SigPos = FList.IndexOf(Signature);
			if (SigPos < 0)
			{
				result = 42768;
				return result;
			}

			// Any nonzero code from the signature's own Validate is returned unchanged, before any
			// records are gathered.
			result = Signature.Validate();
			if (result != 0)
			{
				return result;
			}
			Records = new TElDNSResourceRecordSet();
			try
			{
				// The temporary set only references this set's records, so freeing it in the
				// finally block leaves them alive.
				Records.OwnRecords = false;
				
				// Keeps records whose code equals the signature's covered code and whose name
				// matches the signature's name, ignoring case.
				int stop_13 = SigPos - 1;
				for (I = 0; I <= stop_13; I++)
				{
					if ((this[I].ResourceCode == Signature.CoveredCode) && (string.Compare(this[I].Name, Signature.Name, true) == 0))
					{
						Records.Add(this[I]);
					}
				}
				if (Records.Count == 0)
				{
					result = 42769;
					return result;
				}
				
				// The owner name is lowercased with the invariant culture before it is passed to
				// Prepare.
				Owner = Signature.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				// When the signature covers fewer labels than the owner name has, the records were
				// matched through a wildcard, so the owner is rebuilt as "*." plus the labels
				// ExtractLabels keeps.
				if (Signature.Labels < SBDNSSECUtils.Unit.LabelCount(Owner))
				{
					Owner = "*." + SBDNSSECUtils.Unit.ExtractLabels(Owner, Signature.Labels);
				}
				int stop_14 = Records.Count - 1;
				for (I = 0; I <= stop_14; I++)
				{
					// Prepare is called on the same objects this set holds, because Records only
					// references them.
					Records[I].Prepare(Owner, Signature.OriginalTTL);
				}
				SBUtils.Unit.ReleaseString(ref Owner);
				
				// Sorting after Prepare puts the records in the byte order they are written in.
				Records.Sort();

				s = new System.IO.MemoryStream();
				try
				{
					// The signature record is prepared with its signer name and original TTL and
					// written first; the covered records follow it in the same stream.
					Signature.Prepare(Signature.Signer, Signature.OriginalTTL);
					Signature.Write(s);

					int stop_15 = Records.Count - 1;
					for (I = 0; I <= stop_15; I++)
					{
						Records[I].Write(s);
					}

					s.Position = 0;

					// RSA algorithms go to VerifyRSA and algorithms 3 and 6 go to VerifyDSA; any
					// other value gives the unknown-algorithm code without touching the key.
					switch (Signature.Algorithm)
					{
						case 1:
						case 5:
						case 7:
						case 8:
						case 10:
							result = VerifyRSA(s, Signature as TElDNSSignatureRecord, Key);
							break;
						case 3:
						case 6:
							result = VerifyDSA(s, Signature as TElDNSSignatureRecord, Key);
							break;
						default:
							result = 42773;
							break;
					}
				}
				finally
				{
					Obj = s;
					SBUtils.Unit.FreeAndNil(ref Obj);
					s = null;
				}
			}
			finally
			{
				Obj = Records;
				SBUtils.Unit.FreeAndNil(ref Obj);
				Records = null;
			}
			return result;
		}

		/// <summary>
		/// Returns the shared MetaClass instance, which can report the type and create new empty
		/// sets.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// Filled once by the static constructor below, so Instance is never null once the
			/// class has been used.
			/// </summary>
			internal static readonly MetaClass fInstance = default(MetaClass);

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public virtual System.Type ActualType
			{
				get
				{
					return typeof(TElDNSResourceRecordSet);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();

			}


			/// <summary>
			/// The constructor of a meta class.
			/// </summary>
			public MetaClass() 
				: base() 
			{ }
			/// <summary>
			/// Creates an empty set that owns its records, the same as the public constructor.
			/// </summary>
			public virtual object @new()
			{
				return new TElDNSResourceRecordSet();
			}
		}


        /// <summary>
        /// Number of records currently in the list.
        /// </summary>
        public int Count {  get { return GetCount(); } }


        /// <summary>
        /// Read-only access by position; there is no setter, so records are replaced through Delete
        /// and Insert.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public TElDNSResourceRecord this[int Index] { get { return GetItem(Index); } }

		/// <summary>
		/// Can be switched at any time; it takes effect on the next Clear, Delete or Destroy.
		/// </summary>
		public bool OwnRecords
		{
			get
			{
				return FOwnRecords;
			}
			set
			{
				FOwnRecords = value;
			}
		}

	}

	/// <summary>
	/// Orders records by their Data bytes alone, compared one byte at a time as unsigned values;
	/// type and name play no part.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElDNSResourceRecordComparer : IComparer
	{
		public int Compare(object Item1, object Item2)
		{
			int result = 0;
			TElDNSResourceRecord R1 = default(TElDNSResourceRecord);
			TElDNSResourceRecord R2 = default(TElDNSResourceRecord);
			int I = 0;
			int Len1 = 0;
			int Len2 = 0;
			result = 0;
			R1 = Item1 as TElDNSResourceRecord;
			R2 = Item2 as TElDNSResourceRecord;

			
			// Null data counts as length 0, so such a record sorts before any record with data and
			// ties with another empty one.
			int ByListCond = R1.Data != null ? R1.Data.Length : 0;
			Len1 = ByListCond;

			
			int ByListCond2 = R2.Data != null ? R2.Data.Length : 0;
			Len2 = ByListCond2;


			I = 0;
			// The first differing byte decides: {1,3} against {1,2,9} stops at index 1 and returns
			// 1.
			while ((I < Len1) && (I < Len2))
			{

				if (R1.Data[I] < R2.Data[I])
				{
					result = -1;
					return result;
				}
				else if (R1.Data[I] > R2.Data[I])
				{
					result = 1;
					return result;
				}
				I++;
			}
			// When one array is a prefix of the other, the shorter sorts first: {1,2} against
			// {1,2,3} gives -1; equal arrays give 0.
			if ((I == Len1) && (I < Len2))
			{
				result = -1;
			}
			else if ((I == Len2) && (I < Len1))
			{
				result = 1;
			}
			
			R1 = null;
			R2 = null;
			return result;
		}
	}
}

namespace SBDNSSECConsts
{

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		/// <summary>
		/// DNSSEC algorithm numbers as carried in key and signature records; Verify dispatches on
		/// these values.
		/// </summary>
		public const int SB_DNS_ALGORITHM_RSAMD5 = 1;

		public const int SB_DNS_ALGORITHM_DH = 2;

		public const int SB_DNS_ALGORITHM_DSASHA1 = 3;

		public const int SB_DNS_ALGORITHM_ECC = 4;

		public const int SB_DNS_ALGORITHM_RSASHA1 = 5;

		public const int SB_DNS_ALGORITHM_DSA_NSEC3_SHA1 = 6;

		public const int SB_DNS_ALGORITHM_RSASHA1_NSEC3_SHA1 = 7;

		public const int SB_DNS_ALGORITHM_RSASHA256 = 8;

		public const int SB_DNS_ALGORITHM_RSASHA512 = 10;

		public const int SB_DNS_ALGORITHM_INDIRECT = 252;

		public const int SB_DNS_ALGORITHM_PRIVATEDNS = 253;

		public const int SB_DNS_ALGORITHM_PRIVATEOID = 254;

		/* DNS_DIGESTS */
		public const int SB_DNS_DIGEST_SHA1 = 1;

		public const int SB_DNS_DIGEST_SHA256 = 2;

		/// <summary>
		/// Result, verify and error codes share this numeric area: lookup results from 42752,
		/// verify codes from 42768, general errors from 42800.
		/// </summary>
		public const int SB_DNS_CODE_BASE = 42752;

		/* error codes */
		public const int SB_DNS_RESULT_SUCCESS = 0;

		public const int SB_DNS_RESULT_FIRST = 42752;

		public const int SB_DNS_RESULT_NAME_NOT_FOUND = SB_DNS_RESULT_FIRST;

		public const int SB_DNS_RESULT_INFO_NOT_FOUND = SB_DNS_RESULT_FIRST + 1;

		public const int SB_DNS_RESULT_SERVER_FAILURE = SB_DNS_RESULT_FIRST + 2;

		public const int SB_DNS_RESULT_TIMEOUT = SB_DNS_RESULT_FIRST + 3;

		public const int SB_DNS_RESULT_LAST = SB_DNS_RESULT_TIMEOUT;

		/* verify error codes */
		public const int SB_DNS_VERIFY_SUCCESS = 0;

		/// <summary>
		/// Verify and VerifyRSA return codes from this range, counted up from this base; 0 means
		/// success.
		/// </summary>
		public const int SB_DNS_VERIFY_FIRST = 42768;

		public const int SB_DNS_VERIFY_NO_SIGNATURE = SB_DNS_VERIFY_FIRST;

		public const int SB_DNS_VERIFY_NO_SIGNED_RECORDS = SB_DNS_VERIFY_FIRST + 1;

		public const int SB_DNS_VERIFY_INVALID_SIGNER = SB_DNS_VERIFY_FIRST + 2;

		public const int SB_DNS_VERIFY_SIGNATURE_EXPIRED = SB_DNS_VERIFY_FIRST + 3;

		public const int SB_DNS_VERIFY_SIGNATURE_NOT_YET_VALID = SB_DNS_VERIFY_FIRST + 4;

		public const int SB_DNS_VERIFY_UNKNOWN_ALGORITHM = SB_DNS_VERIFY_FIRST + 5;

		public const int SB_DNS_VERIFY_NO_KEY = SB_DNS_VERIFY_FIRST + 6;

		public const int SB_DNS_VERIFY_INVALID_KEY = SB_DNS_VERIFY_FIRST + 7;

		public const int SB_DNS_VERIFY_INVALID_SIGNATURE = SB_DNS_VERIFY_FIRST + 8;

		public const int SB_DNS_VERIFY_FAILED = SB_DNS_VERIFY_FIRST + 9;

		public const int SB_DNS_VERIFY_NOT_CHECKED = SB_DNS_VERIFY_FIRST + 10;

		public const int SB_DNS_VERIFY_TIMEOUT = SB_DNS_VERIFY_FIRST + 11;

		public const int SB_DNS_VERIFY_INSECURE = SB_DNS_VERIFY_FIRST + 12;

		public const int SB_DNS_VERIFY_INDETERMINATE = SB_DNS_VERIFY_FIRST + 13;

		public const int SB_DNS_VERIFY_BOGUS = SB_DNS_VERIFY_FIRST + 14;

		public const int SB_DNS_VERIFY_LAST = SB_DNS_VERIFY_BOGUS;

		/// <summary>
		/// Error codes from this base upward, with a gap after +17 before the codes at +32 to +34.
		/// </summary>
		public const int SB_DNS_ERROR_BASE = 42800;

		public const int SB_DNS_OUT_OF_BUFFER = SB_DNS_ERROR_BASE;

		public const int SB_DNS_INVALID_MESSAGE_SIZE = SB_DNS_ERROR_BASE + 1;

		public const int SB_DNS_INVALID_RESOURCE_TYPE = SB_DNS_ERROR_BASE + 2;

		public const int SB_DNS_INVALID_OPERATION_CODE = SB_DNS_ERROR_BASE + 3;

		public const int SB_DNS_INVALID_RESPONSE_CODE = SB_DNS_ERROR_BASE + 4;

		public const int SB_DNS_UNKNOWN_QUESTION_CLASS = SB_DNS_ERROR_BASE + 5;

		public const int SB_DNS_INVALID_IPv4_DATA_SIZE = SB_DNS_ERROR_BASE + 6;

		public const int SB_DNS_INVALID_IPv6_DATA_SIZE = SB_DNS_ERROR_BASE + 7;

		public const int SB_DNS_INVALID_INDEX = SB_DNS_ERROR_BASE + 8;

		public const int SB_DNS_INVALID_WKS_DATA_SIZE = SB_DNS_ERROR_BASE + 9;

		public const int SB_DNS_INVALID_PUBLIC_KEY_DATA_SIZE = SB_DNS_ERROR_BASE + 10;

		public const int SB_DNS_INVALID_SIGNATURE_DATA_SIZE = SB_DNS_ERROR_BASE + 11;

		public const int SB_DNS_INVALID_DELEGATION_SIGNER_DATA_SIZE = SB_DNS_ERROR_BASE + 12;

		public const int SB_DNS_INVALID_SERVICE_LOCATION_FORMAT = SB_DNS_ERROR_BASE + 13;

		public const int SB_DNS_SIGNATURE_NOT_FOUND = SB_DNS_ERROR_BASE + 14;

		public const int SB_DNS_NO_RESOURCE_DATA = SB_DNS_ERROR_BASE + 15;

		public const int SB_DNS_INVALID_IPv4_ADDRESS = SB_DNS_ERROR_BASE + 16;

		public const int SB_DNS_INVALID_IPv6_ADDRESS = SB_DNS_ERROR_BASE + 17;

		public const int SB_DNS_ERROR_UNASSIGNED_HANDLER = SB_DNS_ERROR_BASE + 32;

		public const int SB_DNS_ERROR_TIMEOUT = SB_DNS_ERROR_BASE + 33;

		public const int SB_DNS_ERROR_SECURITY_FAILURE = SB_DNS_ERROR_BASE + 34;

		public const string SDNSErrorOutOfBuffer = "Out of buffer. Offset: {0}. Buffer size: {1}";

		public const string SDNSErrorInvalidMessageSize = "Invalid DNS message size: {0} (expected at least 12 bytes)";

		public const string SDNSErrorUnknownQuestionClass = "Unknown question class: {0} (0x{0:x4})";

		public const string SDNSErrorInvalidIPv4DataSize = "Invalid IPv4 (A) record data size: {0} (expected 4 bytes)";

		public const string SDNSErrorInvalidIPv6DataSize = "Invalid IPv6 (AAAA) record data size: {0} (expected 16 bytes)";

		public const string SDNSErrorInvalidIndex = "Invalid index value: {0}";

		public const string SDNSErrorInvalidWKSDataSize = "Invalid Well-Known-Service (WKS) record data size: {0} (expected at least 5 bytes)";

		public const string SDNSErrorInvalidPublicKeyDataSize = "Invalid Public Key (DNSKEY) record data size: {0} (expected at least 4 bytes)";

		public const string SDNSErrorInvalidSignatureDataSize = "Invalid Signature (RRSIG) record data size: {0} (expected at least 19 bytes)";

		public const string SDNSErrorInvalidDelegationSignerDataSize = "Invalid Delegation Signer (DS) record data size: {0} (expected at least 4 bytes)" +
			"";

		public const string SDNSErrorInvalidServiceLocationFormat = "Invalid Service Location name format: {0} (expected _SERVICE._PROTOCOL.DOMAIN.NAME)" +
			"";

		public const string SDNSErrorInvalidIPv4Address = "Invalid IPv4 address: {0}";

		public const string SDNSErrorInvalidIPv6Address = "Invalid IPv6 address or unsupported format: {0}";

		public const string SDNSErrorInvalidVerificationCode = "Invalid verification code: {0}";

		public const string SDNSErrorSecurityFailure = "Host name was resolved with unacceptable security status: {0}";

		public const string SDNSErrorInvalidSecurityStatus = "Invalid security status: {0}";


		public const string SDNSErrorInvalidResourceType = "Invalid resource type";

		public const string SDNSErrorInvalidOperationCode = "Invalid operation code";

		public const string SDNSErrorInvalidResponseCode = "Invalid response code";

		public const string SDNSErrorSocketError = "Socket error";

		public const string SDNSErrorSocketTimeout = "Socket timed out";

		public const string SDNSErrorSignatureNotFound = "The signature not found in the message";

		public const string SDNSErrorNoResourceData = "No resource data to store into the stream";

		public const string SDNSErrorNoServers = "DNS server(s) not specified";

		public const string SDNSErrorVerifyFailure = "Internal error while verifying signatures";

		public const string SDNSErrorUnassignedHandler = "DNS key validation handler is not assigned. Please handle the OnDNSKeyValidate event and implement proper key validation code there.";

		public const string SDNSErrorTimeout = "Timeout occured while resolving a host name";
	}

	/// <summary>
	/// Derives from __Global so every constant can also be reached through Unit.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
