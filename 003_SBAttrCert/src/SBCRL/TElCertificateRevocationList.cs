/*
 * Loads, inspects, edits and verifies an X.509 certificate revocation list. LoadFromBuffer accepts
 * raw DER or base64 text. It parses the outer three-field sequence and passes the tbsCertList to
 * ParseCertList and ParseRevokedCertificates, which fill the issuer, update times, version,
 * extensions and revocation items. It also keeps the signed TBS bytes, the signature and the whole
 * encoded list in FCRLBinary. SaveToBuffer and the PEM savers copy out FCRLBinary, the bytes kept
 * by the last successful load, while Add and Remove change only the in-memory item list. Validate
 * matches the issuer against a certificate's subject and verifies the signature over FTBS with
 * that certificate's key, and most methods report status as integer codes where 0 means success.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBRDN;
using SBX509;
using SBASN1;
using SBASN1Tree;
using SBAlgorithmIdentifier;
using System.ComponentModel;
using SBHashFunction;
using SBPublicKeyCrypto;
using SBPEM;
using SBCustomCrypto;
using SBCryptoProv;
using SBEncoding;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace SBCRL
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElCertificateRevocationList : TSBControlBase
	{
		
		/// <summary>
		/// Issuer name parsed from the tbsCertList; also the reference that Add, Remove, IndexOf
		/// and Validate match certificates against, attribute by attribute.
		/// </summary>
		protected SBRDN.TElRelativeDistinguishedName FIssuer;
		protected DateTime FThisUpdate;
		protected DateTime FNextUpdate;
		/// <summary>
		/// Reset to 0 by LoadFromBuffer and set to 2 only when an explicit version integer is
		/// found; list and entry extensions are rejected unless it is 2.
		/// </summary>
		protected int FVersion;
		protected string FLocation;
		/// <summary>
		/// Owned TElRevocationItem objects; ClearList and both Remove overloads free them before
		/// dropping them from the list.
		/// </summary>
		protected ArrayList FItems;
		protected byte[] FSignature;
		protected  SBAlgorithmIdentifier.TElAlgorithmIdentifier FSignatureAlgorithm;
		protected TElCRLExtensions FExtensions;
		
		/// <summary>
		/// Exact encoded bytes of the tbsCertList, header included, cut from the input; Validate
		/// verifies the signature over these bytes.
		/// </summary>
		protected byte[] FTBS;
		/// <summary>
		/// Whole encoded list as last loaded; an empty array means nothing is loaded, which
		/// CRLSize, SaveToBuffer and GetCRLHash all rely on.
		/// </summary>
		protected byte[] FCRLBinary;
		
		/// <summary>
		/// Walks the tbsCertList fields with one running index i, because version and nextUpdate
		/// are optional and shift the positions of later fields. It returns 0 or an error code:
		/// 8705 for a malformed structure, 8706 when the algorithm identifier cannot be built, 8709
		/// when extensions appear without version 2.
		/// </summary>
		protected int ParseCertList(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			int result;
			int i;

			result = 8705;

			if (((Tag.TagId != SBASN1.__Global.SB_ASN1_SEQUENCE)) || (Tag.Count < 1))
				return result;

			i = 0;
			// A leading primitive field is read as the version; only an INTEGER with one content
			// byte equal to 1 or 2 is accepted, and either value records FVersion as 2.
			if (!Tag.GetField(i).IsConstrained)
			{
				if ((Tag.GetField(i).TagId != SBASN1.__Global.SB_ASN1_INTEGER) || 
				(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content == null) || (SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content.Length != 1) || ((SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content[0] != 2) && (SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content[0] != 1)))
					return result;

				FVersion = 2;
				i = i + 1;
			}

			// An identifier left from an earlier load is freed before CreateFromTag replaces it.
			if (FSignatureAlgorithm != null)
			{
				object Obj = FSignatureAlgorithm;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FSignatureAlgorithm = (SBAlgorithmIdentifier.TElAlgorithmIdentifier)Obj;
			}

			try
			{
				FSignatureAlgorithm = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)));
			}
			catch (Exception E)
			{
				// An exception from CreateFromTag becomes error 8706 unless
				// DefaultExceptionHandler asks for it to be rethrown.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;

				result = 8706;
				return result;
			}

			// Reset to 8705 so that every early return below reports a malformed structure.
			result = 8705;

			i = i + 1;
			if (i >= Tag.Count)
				return result;

			if (!Tag.GetField(i).IsConstrained)
				return result;

			if (!FIssuer.LoadFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)), false))
				return result;
				
			i = i + 1;
			if (i >= Tag.Count)
				return result;

			if (Tag.GetField(i).IsConstrained)
				return result;

			// thisUpdate is mandatory and must be a primitive UTCTime or GeneralizedTime; any
			// other tag ends parsing with 8705.
			if ((Tag.GetField(i).TagId == SBASN1.__Global.SB_ASN1_UTCTIME))
			{
				FThisUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content), false);
			}
			else if ((Tag.GetField(i).TagId == SBASN1.__Global.SB_ASN1_GENERALIZEDTIME))
			{
				FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content));
			}
			else
			{
				return result;
			}

			i = i + 1;

			// Once thisUpdate is read the list counts as valid, so every later early return
			// reports success.
			result = 0;
			
			if (i >= Tag.Count)
			{
                // MinValue marks a missing nextUpdate; SaveCertList reads the same value back as
                // "omit the field".
                FNextUpdate = DateTime.MinValue;
				return result;
			}

			// A primitive field here is taken as nextUpdate; a primitive field of any other type
			// ends parsing with success and the remaining fields are not read.
			if (!Tag.GetField(i).IsConstrained)
			{
				if ((Tag.GetField(i).TagId == SBASN1.__Global.SB_ASN1_UTCTIME))
				{
					FNextUpdate = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content), false);
				}
				else if ((Tag.GetField(i).TagId == SBASN1.__Global.SB_ASN1_GENERALIZEDTIME))
				{
					FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)).Content));
				}
				else return result;

				i = i + 1;
			}

			if (i >= Tag.Count)
				return result;
	
			// The revoked list is recognised only as a constructed SEQUENCE, and any error while
			// parsing it is returned as is.
			if ((Tag.GetField(i).IsConstrained) && (Tag.GetField(i).TagId == SBASN1.__Global.SB_ASN1_SEQUENCE))
			{
				result = ParseRevokedCertificates(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)));
				if (result != 0)
					return result;
				i = i + 1;
			}

			if (i >= Tag.Count)
				return result;

			// Only a constructed field with tag 160 is taken as the extensions wrapper; anything
			// else ends parsing with success. A version 1 list carrying this field fails with
			// 8709.
			if ((Tag.GetField(i).IsConstrained) && (Tag.GetField(i).TagId == 160))
			{
				if (FVersion != 2)
				{
					result = 8709;
					return result;
				}
				FExtensions.LoadFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i)));
			}
			else return result;
		
			result = 0;
			
			return result;
		}
		
		/// <summary>
		/// Each child must be a SEQUENCE holding a serial INTEGER, a revocation time and optional
		/// extensions. The first malformed entry stops parsing with 8705, and items appended before
		/// it stay in FItems.
		/// </summary>
		protected int ParseRevokedCertificates(TElASN1ConstrainedTag Tag)
		{
			int result;
			int i;
			TElASN1ConstrainedTag Entry;
			DateTime Time = DateTime.MinValue;
			byte[] Number;
			TElRevocationItem Item;

			result = 8705;

			if (Tag.TagId != SBASN1.__Global.SB_ASN1_SEQUENCE)
				return result;

			for (i = 0; i <= (Tag.Count - 1); ++i)
			{
				if ((!Tag.GetField(i).IsConstrained) || (Tag.GetField(i).TagId != SBASN1.__Global.SB_ASN1_SEQUENCE))
					return result;

				Entry = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(i));
				// An entry needs at least the serial and the date, so fewer than two fields is
				// rejected.
				if (Entry.Count < 2)
					return result;

				if ((Entry.GetField(0).IsConstrained) || (Entry.GetField(0).TagId != SBASN1.__Global.SB_ASN1_INTEGER))
					return result;

				// The serial is kept as the raw INTEGER content bytes with no numeric conversion,
				// so leading zero bytes survive a load and save.
				Number = SBASN1Tree.TElASN1CustomTag.op_Implicit(Entry.GetField(0)).Content;

				if ((!Entry.GetField(1).IsConstrained) && (Entry.GetField(1).TagId == SBASN1.__Global.SB_ASN1_UTCTIME))
				{
					Time = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Entry.GetField(1)).Content), false);
				}
				else if ((!Entry.GetField(1).IsConstrained) && (Entry.GetField(1).TagId == SBASN1.__Global.SB_ASN1_GENERALIZEDTIME))
				{
					Time = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(SBASN1Tree.TElASN1CustomTag.op_Implicit(Entry.GetField(1)).Content));
				}
				else
				{
					return result;
				}

				// Entry extensions sit in a third field and are allowed only in a version 2 list;
				// otherwise 8709 is returned before any item is created.
				if ((Entry.Count == 3) && (FVersion != 2))
				{
					result = 8709;
					return result;
				}

				Item = new TElRevocationItem();
				if (Entry.Count == 3)
				{
					result = Item.Extensions.LoadFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Entry.GetField(2)));
				}

				Item.SerialNumber = Number;
				Item.RevocationDate = Time;
				FItems.Add(Item);
			}

			result = 0;
			return result;
		}

		/// <summary>
		/// Builds a tbsCertList into Tag in field order: version, signature algorithm, issuer,
		/// thisUpdate, then nextUpdate, revoked entries and extensions only when present.
		/// FSignatureAlgorithm must be non-null, as SaveToTag is called on it directly.
		/// </summary>
		protected void SaveCertList(SBASN1Tree.TElASN1ConstrainedTag Tag, SBX509.TElX509Certificate Certificate)
		{
			byte[] Bytes = null;

			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;

			SBASN1Tree.TElASN1SimpleTag Int = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			Int.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
			
			{
				// The version is always written as content byte 1, which ParseCertList reads back
				// as FVersion 2.
				Bytes = SBUtils.__Global.GetByteArrayFromByte(1);
				
				Int.Content = Bytes;
				
				SBUtils.__Global.ReleaseArray(ref Bytes);
			}

			SBASN1Tree.TElASN1ConstrainedTag SignatureStruct = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
			FSignatureAlgorithm.SaveToTag(SignatureStruct);

			// SignatureStruct is reused as the holder for each constructed field added after the
			// algorithm.
			SignatureStruct = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
			FIssuer.SaveToTag(SignatureStruct);			

			SBASN1Tree.TElASN1SimpleTag Time = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			// Years below 2050 are written as UTCTime and later years as GeneralizedTime; for
			// example 2049 gives UTCTime and 2050 gives GeneralizedTime. The same cutoff applies
			// to nextUpdate and to each revocation date.
			if (FThisUpdate.Year < 2050)
			{
				Time.TagId = SBASN1.__Global.SB_ASN1_UTCTIME;
				{
					Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToUTCTime(FThisUpdate, false);
					
					Time.Content = Bytes;
					
					SBUtils.__Global.ReleaseArray(ref Bytes);
				}
			}
			else
			{
				Time.TagId = SBASN1.__Global.SB_ASN1_GENERALIZEDTIME;
				{
					Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToGeneralizedTime(FThisUpdate);
					
					Time.Content = Bytes;
					
					SBUtils.__Global.ReleaseArray(ref Bytes);
				}	
			}

			// A MinValue nextUpdate is treated as absent and no field is written.
			if (FNextUpdate != DateTime.MinValue)
			{
				Time = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
				if (FNextUpdate.Year < 2050)
				{
					Time.TagId = SBASN1.__Global.SB_ASN1_UTCTIME;
					{
						Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToUTCTime(FNextUpdate, false);
						
						Time.Content = Bytes;
						
						SBUtils.__Global.ReleaseArray(ref Bytes);
					}
				}
				else
				{
					Time.TagId = SBASN1.__Global.SB_ASN1_GENERALIZEDTIME;
					{
						Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToGeneralizedTime(FNextUpdate);
						
						Time.Content = Bytes;
						
						SBUtils.__Global.ReleaseArray(ref Bytes);
					}
				}
			}

			// An empty item list leaves out the revoked-certificates SEQUENCE entirely rather than
			// writing an empty one.
			if (FItems.Count > 0)
			{
				SignatureStruct = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				SaveRevokedCertificates(SignatureStruct);
			}

			// Extensions are written when any known extension flag is set or any other extension
			// is held; the extension list goes inside a wrapper tagged 160.
			if ((FExtensions.Included != 0) || (FExtensions.OtherCount > 0))
			{
				SignatureStruct = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				SignatureStruct.TagId = 160;
				SignatureStruct = SBASN1Tree.TElASN1CustomTag.op_Implicit(SignatureStruct.GetField(SignatureStruct.AddField(true)));
				FExtensions.SaveToTag(SignatureStruct);
			}
		}
		
		/// <summary>
		/// Writes one SEQUENCE per item holding the serial, the revocation date and, when any are
		/// held, the item's extensions, in the order ParseRevokedCertificates expects.
		/// </summary>
		protected void SaveRevokedCertificates(TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;

			int i;
			TElASN1ConstrainedTag Cert, Ext;
			TElASN1SimpleTag Tmp;
			byte[] Bytes = null;
			
			for (i = 0; i <= (FItems.Count - 1); ++i)
			{
				Cert = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
				Cert.TagId = SBASN1.__Global.SB_ASN1_SEQUENCE;
				
				Tmp = SBASN1Tree.TElASN1CustomTag.op_Implicit(Cert.GetField(Cert.AddField(false)));
				Tmp.TagId = SBASN1.__Global.SB_ASN1_INTEGER;
				// The stored serial bytes are written unchanged, so a serial read by
				// ParseRevokedCertificates comes back out identical.
				Tmp.Content = (FItems[i] as TElRevocationItem).SerialNumber;

				Tmp = SBASN1Tree.TElASN1CustomTag.op_Implicit(Cert.GetField(Cert.AddField(false)));
				if ((FItems[i] as TElRevocationItem).RevocationDate.Year < 2050)
				{
					Tmp.TagId = SBASN1.__Global.SB_ASN1_UTCTIME;
					{
						Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToUTCTime((FItems[i] as TElRevocationItem).RevocationDate, false);
						
						Tmp.Content = Bytes;
						
						SBUtils.__Global.ReleaseArray(ref Bytes);
					}
				}
				else
				{
					Tmp.TagId = SBASN1.__Global.SB_ASN1_GENERALIZEDTIME;
					{
						Bytes = (byte[])(SBConstants.TByteArrayConst)SBUtils.__Global.DateTimeToGeneralizedTime((FItems[i] as TElRevocationItem).RevocationDate);
						
						Tmp.Content = Bytes;
						
						SBUtils.__Global.ReleaseArray(ref Bytes);
					}
				}

				if (((FItems[i] as TElRevocationItem).Extensions.Included != 0) || ((FItems[i] as TElRevocationItem).Extensions.OtherCount > 0))
				{
					Ext = SBASN1Tree.TElASN1CustomTag.op_Implicit(Cert.GetField(Cert.AddField(true)));
					(FItems[i] as TElRevocationItem).Extensions.SaveToTag(Ext);
				}
			}
		}
		
		/// <summary>
		/// Frees items from the end so that RemoveAt never shifts the remaining entries, then
		/// empties FCRLBinary so CRLSize drops to 0. Issuer, times and extensions are left as they
		/// are.
		/// </summary>
		protected void ClearList()
		{
            while (FItems.Count > 0)
            {
                (FItems[FItems.Count - 1] as TElRevocationItem).Free();
                FItems.RemoveAt(FItems.Count - 1);
            }
			
			SBUtils.__Global.SetLength(ref FCRLBinary, 0);
		}
		
		protected int GetCount()
		{
			int result;
			
			result = FItems.Count;
			return result;
		}
		
		/// <summary>
		/// 32767 is returned when no identifier has been loaded yet.
		/// </summary>
		protected int GetSignatureAlgorithm()
		{
			int result;

			if (FSignatureAlgorithm != null)
				result = FSignatureAlgorithm.Algorithm;
			else
				result = 32767;

			return result;
		}
		
		/// <summary>
		/// Zero whenever nothing has been loaded, or after Clear.
		/// </summary>
		protected int GetCRLSize()
		{
			int result;
			
			result = ((FCRLBinary != null) ? FCRLBinary.Length : 0);
			
			return result;
		}
		
		/// <summary>
		/// Index goes straight to the ArrayList, so an out-of-range value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public TElRevocationItem GetItems(int Index)
		{
			TElRevocationItem result;
			
			result = FItems[Index] as TElRevocationItem;

			return result;
		}

		/// <summary>
		/// FSignatureAlgorithm stays null until a load parses one, so Validate and SaveCertList
		/// need a successful load first.
		/// </summary>
		public TElCertificateRevocationList(Component Owner)
		{
			
			FIssuer = new SBRDN.TElRelativeDistinguishedName();
			FSignatureAlgorithm = null;
			FItems = new ArrayList();
			FExtensions = new TElCRLExtensions();
			FDisposed = false;
		}

        public TElCertificateRevocationList() : this(null)
        {
            
        }
		
		/// <summary>
		/// ClearList runs first so that every item is freed while FItems still exists; the
		/// algorithm identifier is freed only when one was loaded.
		/// </summary>
		public override void Destroy()
		{
			ClearList();

			object Obj = FItems;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FItems = (ArrayList)Obj;
			Obj = FIssuer;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FIssuer = (SBRDN.TElRelativeDistinguishedName)Obj;
			Obj = FExtensions;
			SBUtils.__Global.FreeAndNil(ref Obj);
			FExtensions = (TElCRLExtensions)Obj;

			if (FSignatureAlgorithm != null)
			{
				Obj = FSignatureAlgorithm;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FSignatureAlgorithm = (SBAlgorithmIdentifier.TElAlgorithmIdentifier)Obj;
			}

			base.Destroy();
		}

		/// <summary>
		/// Opens the file read-only with shared read access. If opening or detection throws and the
		/// handler does not rethrow, the result is 0.
		/// </summary>
		public static int DetectCRLFileFormat(string FileName)
		{
			int result;

			result = 0;
			
			FileStream f;

			try
			{
				f = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

				try
				{
                    result = DetectCRLFileFormat(f);
				}
				finally
				{
					f.Close();
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			
			return result;
        }
		
		/// <summary>
		/// Reads everything from the current position to the end and then restores Position, so the
		/// caller can load from the same place afterwards.
		/// </summary>
		public static int DetectCRLFileFormat(Stream Stream)
		{
			byte[] buf = null;

			int pos = (int)Stream.Position;
			int Len = (int)(Stream.Length - Stream.Position);

			SBUtils.__Global.SetLength(ref buf, Len);

			Stream.Read(buf, 0, Len);
			Stream.Position = pos;

			int result = DetectCRLFileFormat(buf);

			SBUtils.__Global.ReleaseArray(ref buf);

			return result;
		}

		/// <summary>
		/// Returns 1 when the bytes load as DER or base64, 2 when they load as PEM, and 0
		/// otherwise. Success is judged by CRLSize becoming nonzero; a throwaway instance is used
		/// and the finally block frees it even on the early returns.
		/// </summary>
		public static int DetectCRLFileFormat(byte[] Buffer)
		{
			int result;
			TElCertificateRevocationList crl;
			object Obj;
			
			result = 0;
			
			crl = new TElCertificateRevocationList(null);

			try
			{
				bool checked_ = false;

				try
				{
					crl.LoadFromBuffer(Buffer);
					if (crl.CRLSize > 0)
					{
						result = 1;
						return result;
					}
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}

				if (!checked_)
				{
					try
					{
						int res = crl.LoadFromBufferPEM(Buffer, "");
						// A PEM result of 7426 is counted as PEM; any other nonzero code is raised
						// as a PEM error and then caught below.
						if ((res != 0) && (res != 7426))
							SBPEM.__Global.RaisePEMError(res);

						if ((res == 7426)||(crl.CRLSize > 0))
						{
							result = 2;
							return result;
						}
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
					}
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
            }
            finally
            {
                Obj = crl;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

            return result;
		}

		/// <summary>
		/// Each attribute of FIssuer must occur with the same value under the same OID in the
		/// certificate's issuer name, otherwise -1 is returned; an empty FIssuer matches any
		/// certificate. A serial already in the list also gives -1. On success the item is dated
		/// with the current UTC time and its index is returned.
		/// </summary>
		public int Add(SBX509.TElX509Certificate Certificate)
		{

            SBUtils.__Global.CheckLicenseKey();

			TElRevocationItem Item;
			int i;
			int result;
			
			TElByteArrayList OIDs = new TElByteArrayList();
            try
            {
                for (i = 0; i <= (FIssuer.Count - 1); ++i)
                {
                    Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), OIDs);
                    if (OIDs.IndexOf(FIssuer[i]) < 0)
                    {
                        result = -1; // issuer not matches
                        return result;
                    }
                }
            }
            finally
            {
                object Obj = OIDs;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }


            for (i = 0; i <= (FItems.Count - 1); ++i)
                if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[i] as TElRevocationItem).FSerialNumber))
                {
                    result = -1;
                    return result;
                }
			
			Item = new TElRevocationItem();
            Item.FSerialNumber = SBX509.__Global.GetOriginalSerialNumber(Certificate);
			Item.FRevocationDate = DateTime.Now.ToUniversalTime();
			result = FItems.Add(Item);

			return result;
		}
		
		/// <summary>
		/// A serial equal by byte content to one already listed is refused with -1; no issuer check
		/// is made. New items are dated with the current UTC time.
		/// </summary>
		public int Add(byte[] SerialNumber)
		{
			int i, result;
			TElRevocationItem Item;

			for (i = 0; i <= (FItems.Count - 1); ++i)
			{
				if (SBUtils.__Global.CompareContent((FItems[i] as TElRevocationItem).FSerialNumber, SerialNumber))
				{
					result = -1;
					return result;
				}
			}

			Item = new TElRevocationItem();
            Item.FSerialNumber = SBUtils.__Global.CloneArray(SerialNumber);
			Item.FRevocationDate = DateTime.Now.ToUniversalTime();
			result = FItems.Add(Item);
			
			return result;
		}

		/// <summary>
		/// Copies by round-tripping Source's stored encoding, so only what Source last loaded is
		/// carried over and a load failure throws EElCRLError. Location is not part of the
		/// encoding, so it is copied separately.
		/// </summary>
		public void Assign(TElCertificateRevocationList Source)
		{
			byte[] Bytes;
			int result;
			
			Source.SaveToBuffer(out Bytes);

			result = this.LoadFromBuffer(Bytes);

			if (result != 0)
				throw new EElCRLError("Invalid CRL");

            this.Location = Source.Location;

			SBUtils.__Global.ReleaseArray(ref Bytes);
        }
		
		/// <summary>
		/// Uses the same issuer check as Add, then frees and removes only the first item whose
		/// serial matches the certificate.
		/// </summary>
		public bool Remove(SBX509.TElX509Certificate Certificate)
		{
			TElByteArrayList OIDs;
			int i;
			bool result;
			
			OIDs = new TElByteArrayList();
            try
            {
                for (i = 0; i <= (FIssuer.Count - 1); ++i)
                {
                    Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), OIDs);
                    if (OIDs.IndexOf(FIssuer[i]) < 0)
                    {
                        result = false;
                        return result;
                    }
                }
            }
            finally
            {
                object Obj = OIDs;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }


            for (i = 0; i <= (FItems.Count - 1); ++i)
				if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[i] as TElRevocationItem).FSerialNumber))
				{
					(FItems[i] as TElRevocationItem).Free();
					FItems.RemoveAt(i);
					result = true;
					return result;
				}
			
			result = false;
			
			return result;
		}
		
		/// <summary>
		/// Returns false without changing anything when Index is out of range.
		/// </summary>
		public bool Remove(int Index)
		{
			bool result;

			if ((Index >= 0) && (Index < FItems.Count))
			{
				(FItems[Index] as TElRevocationItem).Free();
				FItems.RemoveAt(Index);
				result = true;
			}
			else result = false;

			return result;
		}
		
		public bool IsPresent(SBX509.TElX509Certificate Certificate)
		{
            bool result = (this.IndexOf(Certificate) >= 0);
			return result;
		}
		
		/// <summary>
		/// Returns -1 when the certificate's issuer does not contain every FIssuer attribute or no
		/// serial matches; otherwise returns the index of the first matching item.
		/// </summary>
		public int IndexOf(SBX509.TElX509Certificate Certificate)
		{
			TElByteArrayList OIDs;
			int i;
			int result;
			
			result = -1;
			OIDs = new TElByteArrayList();
            try
            {
                for (i = 0; i <= (FIssuer.Count - 1); ++i)
                {
                    Certificate.IssuerRDN.GetValuesByOID(FIssuer.get_OIDs(i), OIDs);
                    if (OIDs.IndexOf(FIssuer[i]) < 0)
                    {
                        return result;
                    }
                }
            }
            finally
            {
                object Obj = OIDs;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

			for (i = 0; i <= (FItems.Count - 1); ++i)
			{
				if (SBX509.__Global.SerialNumberCorresponds(Certificate, (FItems[i] as TElRevocationItem).FSerialNumber))
				{
					result = i;
					break;
				}
			}
			
			return result;
		}
		
		public void Clear()
		{
			ClearList();
		}
		
		/// <summary>
		/// Resets the version, binary and items, then decodes Unicode or plain base64 input, or
		/// copies raw bytes. It expects one outer SEQUENCE of exactly three fields: tbsCertList,
		/// signature algorithm and signature. FCRLBinary is set only at the very end, so any
		/// failure leaves CRLSize at 0.
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer)
		{
            SBUtils.__Global.CheckLicenseKey();

			int result;
			SBASN1Tree.TElASN1ConstrainedTag ContainerTag, Tag;
			byte[] p = null;			
			int s, pos, tmp;
			TElAlgorithmIdentifier ai;
			object Obj;

			FVersion = 0;

			SBUtils.__Global.SetLength(ref FCRLBinary, 0);

			ClearList();			
			{
				// The decode buffer is sized to the input length, an upper bound for both base64
				// decoding and a plain copy.
				pos = ((Buffer != null) ? Buffer.Length : 0);
				
				SBUtils.__Global.SetLength(ref p, pos);
			}

			if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
			{
				SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref p, ref pos);
			}
			else if (SBPEM.__Global.IsBase64Sequence(Buffer))
			{
				SBEncoding.__Global.Base64Decode(Buffer, ref p, ref pos);
			}
			else
			{
				SBUtils.__Global.SBMove(Buffer, 0, p, 0, pos);
			}

			ContainerTag = SBASN1Tree.TElASN1ConstrainedTag.CreateInstance();
			try
			{
				result = 8705;
				// s is -1 on a parse failure; otherwise it is the length later used to cut
				// FCRLBinary from p.
				s = ContainerTag.LoadFromBufferSingle(p);
				if (s == -1)
				{
					return result;
				}

				if (ContainerTag.Count != 1)
				{
					return result;
				}

				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(ContainerTag.GetField(0));
				if ((!Tag.IsConstrained) || (Tag.TagId != SBASN1.__Global.SB_ASN1_SEQUENCE) || (Tag.Count != 3))
				{
					return result;
				}

				if (!Tag.GetField(0).IsConstrained)
				{
					return result;
				}

				result = ParseCertList(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
				if (result != 0)
				{
					return result;
				}

				// TagOffset and TagSize cut the TBS out of the decoded bytes as encoded, header
				// included, so the verified data matches what was signed.
				SBUtils.__Global.SetLength(ref FTBS, (int)Tag.GetField(0).TagSize);

				SBUtils.__Global.SBMove(p, (int)Tag.GetField(0).TagOffset, FTBS, 0, (FTBS != null) ? FTBS.Length : 0);

				// From here, signature-algorithm problems report 8708.
				result = 8708;

				if (!Tag.GetField(1).IsConstrained)
				{
					return result;
				}

				try
				{	
					ai = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)));
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
						
					return result;
				}

				// The outer signature algorithm must equal the one inside the TBS; on a mismatch
				// the temporary identifier is freed and 8708 is returned.
				if (!ai.Equals(FSignatureAlgorithm))
				{
				    Obj = ai;
				    SBUtils.__Global.FreeAndNil(ref Obj);
					return result;
				}

			    Obj = ai;
			    SBUtils.__Global.FreeAndNil(ref Obj);

				// The signature must be a primitive BIT STRING; otherwise the code reverts to
				// 8705.
				if ((Tag.GetField(2).IsConstrained) || (Tag.GetField(2).TagId != SBASN1.__Global.SB_ASN1_BIT_STRING))
				{
					result = 8705;
					return result;
				}
			
				FSignature = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(2)).Content;
				{
					// When the first byte is nonzero the content is kept whole.
					tmp = (FSignature != null) ? FSignature.Length : 0;
					
					// FSignature first byte contains amount of unused bits - just strip it
					if ((tmp > 0) && (FSignature[0] == 0))
						this.FSignature = SBUtils.__Global.CloneArray(FSignature, 1, tmp - 1);
				}
				
				// Keeps only the first s bytes, so data after the first element is not stored.
				FCRLBinary = SBUtils.__Global.CloneArray(p, 0, s);
				result = 0;
			}
			finally
			{
			    // Runs on every return path, freeing the parse tree and the decode buffer.
			    Obj = ContainerTag;
			    SBUtils.__Global.FreeAndNil(ref Obj);
				SBUtils.__Global.ReleaseArray(ref p);
			}

			return result;
		}
		
		/// <summary>
		/// Two-pass sizing: the first call with Size 0 only reports the needed length, the buffer
		/// is then allocated and the second call copies. On failure the buffer is emptied.
		/// </summary>
		public int SaveToBuffer(out byte[] Buffer)
		{
			int result;
			int Size;
			Buffer = null;
			Size = 0;
			SaveToBuffer(ref Buffer, ref Size);
			SBUtils.__Global.SetLength(ref Buffer, Size);
			result = SaveToBuffer(ref Buffer, ref Size);
			if (result == 0)
			{
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			else
			{
				SBUtils.__Global.SetLength(ref Buffer, 0);
			}

			return result;
		}

		/// <summary>
		/// Returns 8719 when nothing is loaded. If Size is smaller than the stored list, Size is
		/// set to the required length and 8717 is returned; for example a 500-byte list with Size 0
		/// yields Size 500.
		/// </summary>
		public int SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			int result;
			
			if ((FCRLBinary == null) || (FCRLBinary.Length == 0))
				result = 8719;
			else if (Size < FCRLBinary.Length)
			{
				Size = FCRLBinary.Length;
				result = 8717;
			}
			else
			{
				Size = FCRLBinary.Length;
				SBUtils.__Global.SBMove(FCRLBinary, 0, Buffer, 0, Size);
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Decode is called twice, once to learn DataSize and once to fill the buffer, which is
		/// then trimmed to the final size before parsing.
		/// </summary>
		public int LoadFromBufferPEM(byte[] Buffer, string Passphrase)
		{
			int result;
			string Header = null;
			int DataSize;
			
			DataSize = 0;
			byte[] Data = null;
			SBPEM.__Global.Decode(Buffer, ref Data, Passphrase, ref DataSize, ref Header);

			SBUtils.__Global.SetLength(ref Data, DataSize);
			result = SBPEM.__Global.Decode(Buffer, ref Data, Passphrase, ref DataSize, ref Header);
			if (result != 0)
			{
				return result;
			}

			SBUtils.__Global.SetLength(ref Data, DataSize);
			result = this.LoadFromBuffer(Data);
			SBUtils.__Global.ReleaseArray(ref Data);
			return result;
		}

		/// <summary>
		/// Same two-pass pattern as the DER SaveToBuffer, built on the PEM overload below.
		/// </summary>
		public int SaveToBufferPEM(out byte[] Buffer, string Passphrase = "")
		{
			int result;
			int Size;

			Buffer = null;
			Size = 0;
			SaveToBufferPEM(ref Buffer, ref Size, Passphrase);
			SBUtils.__Global.SetLength(ref Buffer, Size);
			result = SaveToBufferPEM(ref Buffer, ref Size, Passphrase);
			if (result == 0)
			{
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			else
			{
				SBUtils.__Global.SetLength(ref Buffer, 0);
			}

			return result;      
		}
		
		/// <summary>
		/// Wraps the stored DER bytes in PEM under the "X509 CRL" header, with Passphrase passed to
		/// the encoder; an encoder failure gives 8716.
		/// </summary>
		public int SaveToBufferPEM(ref byte[] Buffer, ref int Size, string Passphrase = "")
		{
			int result;
			byte[] Bytes;

			result = this.SaveToBuffer(out Bytes);
			if (result != 0)
				return result;

			if (!SBPEM.__Global.Encode(Bytes, ref Buffer, ref Size, "X509 CRL", false, Passphrase))
				{
					result = 8716;
				}

			SBUtils.__Global.ReleaseArray(ref Bytes);

			return result;
		}

		/// <summary>
		/// Count 0 means read to the end; any other value is capped at the bytes remaining. The
		/// buffer is trimmed to the count Read actually returned, and the stream is left after the
		/// bytes read.
		/// </summary>
		public int LoadFromStream(Stream Stream, int Count = 0)
		{
			int result;
			byte[] buf = null;

			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)SBUtils.__Global.Min((long)Count, Stream.Length - Stream.Position);
			
			SBUtils.__Global.SetLength(ref buf, Count);
			int tmp = Stream.Read(buf, 0, Count);
			SBUtils.__Global.SetLength(ref buf, tmp);
			result = LoadFromBuffer(buf);
			SBUtils.__Global.ReleaseArray(ref buf);
			return result;
		}

        /// <summary>
        /// Count 0 means read from the current position to the end of the stream.
        /// </summary>
        public int LoadFromStreamPEM(Stream Stream, string Passphrase = "", int Count = 0)
        {
            int result;
            byte[] buf = null;
            if (Count == 0)
                Count = (int) (Stream.Length - Stream.Position);
            SBUtils.__Global.SetLength(ref buf, Count);
            Stream.Read(buf, 0, (buf != null) ? buf.Length : 0);
            result = LoadFromBufferPEM(buf, Passphrase);
            SBUtils.__Global.ReleaseArray(ref buf);
            return result;
        }

		/// <summary>
		/// Issuers must match first. If neither list has bit 16 of Included set, the result is true
		/// regardless of CheckUpdateTime. If only one has it, the result is false. If both have it,
		/// every issuing-distribution-point field must match, and the update times are compared
		/// only when CheckUpdateTime is set.
		/// </summary>
		public bool SameCRL(TElCertificateRevocationList CRL, bool CheckUpdateTime)
		{
			bool result;

			TElIssuingDistributionPointCRLExtension ext1, ext2;

			result = false;
			
			if (SBRDN.__Global.CompareRDN(Issuer, CRL.Issuer))
			{
				if ((Extensions.Included & 16) == 0 && (CRL.Extensions.Included & 16) == 0)
				{
					result = true;
					return result;
				}

				if ((Extensions.Included & 16) != (CRL.Extensions.Included & 16))
					return result;
				ext1 = Extensions.IssuingDistributionPoint;
				ext2 = CRL.Extensions.IssuingDistributionPoint;

				if (ext1 == null || ext2 == null)
					return result;
				
				if ((ext1.FReasonFlags == ext2.FReasonFlags) && (ext1.FOnlyContainsUserCerts == ext2.FOnlyContainsUserCerts) &&
					(ext1.FOnlyContainsCACerts == ext2.FOnlyContainsCACerts) && (ext1.FOnlyContainsAttributeCerts == ext2.FOnlyContainsAttributeCerts) && (ext1.FIndirectCRL == ext2.FIndirectCRL))
				{
					result = ext1.FDistributionPoint.Equals(ext2.FDistributionPoint);
					if (CheckUpdateTime && result)
					{
						result = ((ThisUpdate == CRL.ThisUpdate) && (NextUpdate == CRL.NextUpdate));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns 8711 for a null certificate and 8707 when the certificate's subject, the
		/// expected signer, lacks any FIssuer attribute. A missing verifier or key material gives
		/// 8710, and a parameter-loading exception gives 8711. Verification then yields 0 or 8708,
		/// 8716 if it throws, or 8718 when no TBS is held.
		/// </summary>
		public int Validate(SBX509.TElX509Certificate Certificate)
		{
            SBUtils.__Global.CheckLicenseKey();

			int i;
			TElByteArrayList OIDs;
			TElPublicKeyCrypto Verify;
			SBCustomCrypto.TElKeyMaterial KeyMaterial;
			TElPublicKeyCryptoFactory pkcf;
			object Obj;
			int result;
			
			if (Certificate == null)
			{
				result = 8711;
				return result;
			}

			OIDs = new TElByteArrayList();
            try
            {
                result = 0;
                for (i = 0; i <= (FIssuer.Count - 1); ++i)
                {
                    Certificate.SubjectRDN.GetValuesByOID(FIssuer.get_OIDs(i), OIDs);
                    if (OIDs.IndexOf(FIssuer[i]) < 0)
                    {
                        result = 8707;
                        break;
                    }
                }
            }
            finally
            {
                Obj = OIDs;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }


            if (result != 0)
                return result;

            Verify = null;
			try
			{
				// The factory is created with no provider, freed right after creating the
				// verifier, and a failure here leaves Verify null.
				pkcf = new TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null);
				try
				{
					Verify = pkcf.CreateInstance(FSignatureAlgorithm.Algorithm);
				}
				finally
				{
					Obj = pkcf;
					SBUtils.__Global.FreeAndNil(ref Obj);
				}
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
			}
			
			if (Verify == null)
				result = 8710;

			if (result != 0)
				return result;

			try
			{
				if (Verify is TElRSAPublicKeyCrypto)
				{
					((TElRSAPublicKeyCrypto)Verify).UseAlgorithmPrefix = true;
				}
				try
				{
					KeyMaterial = Certificate.KeyMaterial;
					if (KeyMaterial == null)
					{
						result = 8710;
						return result;
					}
					// Algorithm parameters are loaded before the key material is attached.
					Verify.LoadParameters(FSignatureAlgorithm);
					Verify.KeyMaterial = KeyMaterial as TElPublicKeyMaterial;
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;

					result = 8711;
					return result;
				}
				
				if ((FTBS != null) && (FTBS.Length > 0))
				{
					try
					{
						if (Verify.VerifyDetached(FTBS, 0, FTBS.Length, FSignature, 0, (FSignature != null) ? FSignature.Length : 0) == 0)
						{
							result = 0;
						}
						else
						{
							result = 8708;
						}
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;

						result = 8716;
					}
				}
				else
				{
					result = 8718;
				}
			}
			finally
			{
				// The verifier is freed on every path, including the early return for missing key
				// material.
				Obj = Verify;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			
			return result;
		}
		
		/// <summary>
		/// Hashes the whole stored encoding, not just the TBS, with the algorithm chosen by Alg.
		/// </summary>
		public byte[] GetCRLHash(int Alg)
		{
			byte[] result;

			result = SBHashFunction.TElHashFunction.Hash(Alg, FCRLBinary, 0, (FCRLBinary != null) ? FCRLBinary.Length : 0); 

			return result;
		}
		
		/// <summary>
		/// Not part of the encoding; only Assign copies it.
		/// </summary>
		public string Location
		{
			get
			{
				string result;
				result = FLocation;
				return result;
			}
			set
			{
			    FLocation = value;
			}
		}
		
		/// <summary>
		/// Returns the owned object itself, so changes made through it alter the matching done by
		/// Add, Remove, IndexOf and Validate.
		/// </summary>
		public SBRDN.TElRelativeDistinguishedName Issuer
		{
			get
			{
				SBRDN.TElRelativeDistinguishedName result;
				result = FIssuer;
				return result;
			}
		}
		
		/// <summary>
		/// Setting this or NextUpdate changes only the field; FCRLBinary and saved output stay as
		/// last loaded.
		/// </summary>
		public System.DateTime ThisUpdate
		{
			get
			{
				DateTime result;
				result = FThisUpdate;
				return result;
			}
			set
			{
			    FThisUpdate = value;
			}
		}
		
		/// <summary>
		/// DateTime.MinValue means the list has no nextUpdate.
		/// </summary>
		public System.DateTime NextUpdate
		{
			get
			{
				DateTime result;
				result = FNextUpdate;
				return result;
			}
			set
			{
                FNextUpdate = value;
			}
		}
		
		public int SignatureAlgorithm
		{
			get
			{
				int result;
				result = GetSignatureAlgorithm();
				return result;
			}
		}
		
		public SBAlgorithmIdentifier.TElAlgorithmIdentifier SignatureAlgorithmIdentifier
		{
			get
			{
				TElAlgorithmIdentifier result;
				result = FSignatureAlgorithm;
				return result;
			}
		}

		/// <summary>
		/// Holds the signature bits with a leading zero unused-bits byte removed.
		/// </summary>
		public byte[] Signature
		{
			get
			{
				byte[] result;
				result = FSignature;
				return result;
			}
		}
		
		/// <summary>
		/// Empty until a load succeeds, in which case Validate returns 8718.
		/// </summary>
		public byte[] TBS
		{
			get
			{
				byte[] result;
				result = FTBS;
				return result;
			}
		}
		
		[IndexerName("Items")]
		public TElRevocationItem this[int Index]
		{
			get
			{
				TElRevocationItem result;
				result = GetItems(Index);
				return result;
			}
		}
		
		public int Count
		{
			get
			{
				int result;
				result = GetCount();
				return result;
			}
		}
		
		public TElCRLExtensions Extensions
		{
			get
			{
				TElCRLExtensions result;
				result = FExtensions;
				return result;
			}
		}
		
		/// <summary>
		/// Length of FCRLBinary; DetectCRLFileFormat treats a nonzero value as a successful load.
		/// </summary>
		public int CRLSize
		{
			get
			{
				int result;
				result = GetCRLSize();
				return result;
			}
		}

	}
}
