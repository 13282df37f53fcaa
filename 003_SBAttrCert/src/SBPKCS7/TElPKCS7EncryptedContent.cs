/*
 * Holds the encrypted content of a PKCS#7 structure as an ordered list of ASN.1 data sources,
 * along with the content type and the encryption algorithm and parameter bytes. Content can be
 * built part by part, or set as one buffer, which frees and replaces every existing part. Reading
 * EncryptedContent concatenates all parts in list order. The object owns its parts:
 * ClearContentParts and Destroy free each one before the list is emptied or released.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;

namespace SBPKCS7
{
	using SBASN1Tree;
	using SBASN1;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7EncryptedContent : TSBDisposableBase
	{
		internal Byte[] FContentType;
		internal Byte[] FContentEncryptionAlgorithm;
		internal Byte[] FContentEncryptionAlgorithmParams;
		internal bool FUseImplicitContentEncoding;
		internal ArrayList FEncryptedContentParts;

		/// <summary>
		/// Copies the caller's source into a new data source, so the list holds its own object; the
		/// result is the new part's index.
		/// </summary>
		internal int AddContentPart(TElASN1DataSource DataSource)
		{
			int Result;
			TElASN1DataSource tmp;
			tmp = new TElASN1DataSource();
			DataSource.Clone(tmp);
			Result = FEncryptedContentParts.Add(tmp);
			return Result;
		}

		internal int AddContentPart(Byte[] Value)
		{
			int Result;
			TElASN1DataSource tmp;
			tmp = new TElASN1DataSource();
			tmp.Init(Value);
			Result = FEncryptedContentParts.Add(tmp);
			return Result;
		}

		/// <summary>
		/// Appends an empty data source for the caller to fill through the indexer; the result is
		/// its index.
		/// </summary>
		public int AddContentPart()
		{
			int Result;
			Result = FEncryptedContentParts.Add(new TElASN1DataSource());
			return Result;
		}

		internal int GetEncryptedContentPartCount()
		{
			int Result;
			Result = FEncryptedContentParts.Count;
			return Result;
		}

		internal Byte[] GetEncryptedContent()
		{
			Byte[] Result;
			int i;
			int stop;
			// Starting from an empty array means zero parts yield an empty buffer, not null.
			Result = SBUtils.__Global.EmptyArray();
			stop = FEncryptedContentParts.Count - 1;
			i = 0;
			if (i <= stop)
			{
				// Incrementing stop turns it into an exclusive bound, so the loop runs exactly
				// Count times.
				stop++;
				do
				{
					// Parts are joined in list order, so parts of 3 and 5 bytes give an 8-byte
					// result; each step copies the whole accumulated buffer again.
					Result = SBUtils.__Global.SBConcatArrays(Result, (FEncryptedContentParts[i] as TElASN1DataSource).ToBuffer());
					++i;
				}
				while (!(i == stop));
			}
			return Result;
		}

		internal void SetEncryptedContent(Byte[] Value)
		{
			// Setting replaces rather than appends: the old parts are freed first, leaving exactly
			// one part holding Value.
			ClearContentParts();
			AddContentPart(Value);
		}

		internal TElASN1DataSource GetDataSource()
		{
			TElASN1DataSource Result;
			// When the list is empty, an empty part is created first, so the result is always part
			// 0 and never an index error.
			if (GetEncryptedContentPartCount() == 0)
				FEncryptedContentParts.Add(new TElASN1DataSource());
			Result = GetEncryptedContentPart(0);
			return Result;
		}

		internal void SetContentType(Byte[] V)
		{
			// A copy is stored, so later changes to the caller's array do not reach this object.
			FContentType = SBUtils.__Global.CloneArray(V);
		}

		internal void SetContentEncryptionAlgorithm(Byte[] V)
		{
			FContentEncryptionAlgorithm = SBUtils.__Global.CloneArray(V);
		}

		internal void SetContentEncryptionAlgorithmParams(Byte[] V)
		{
			FContentEncryptionAlgorithmParams = SBUtils.__Global.CloneArray(V);
		}

		public TElASN1DataSource GetEncryptedContentPart(int Index)
		{
			TElASN1DataSource Result;
			// An index outside the list makes ArrayList throw ArgumentOutOfRangeException.
			Result = FEncryptedContentParts[Index] as TElASN1DataSource;
			return Result;
		}

		public TElPKCS7EncryptedContent() : base()
		{
			FEncryptedContentParts = new ArrayList();
			FUseImplicitContentEncoding = false;
		}

		public override void Destroy()
		{
			ClearContentParts();
			object tmp = FEncryptedContentParts;
			// The list goes through an object temporary because a ref argument must match the
			// parameter type exactly.
			SBUtils.Unit.FreeAndNil(ref tmp);
			FEncryptedContentParts = (ArrayList)(tmp);
			SBUtils.Unit.ReleaseArrays(ref FContentType, ref FContentEncryptionAlgorithm, ref FContentEncryptionAlgorithmParams);
			base.Destroy();
		}

		public void ClearContentParts()
		{
			int i;
			int stop;
			stop = FEncryptedContentParts.Count - 1;
			i = 0;
			if (i <= stop)
			{
				stop++;
				do
				{
					(FEncryptedContentParts[i] as TElASN1DataSource).Free();
					++i;
				}
				while (!(i == stop));
			}
			FEncryptedContentParts.Clear();
		}

		public Byte[] ContentType
		{
			get
			{
				// Returns the stored array itself, not a copy, unlike the setter.
				return FContentType;
			}

			set
			{
				this.SetContentType(value);
			}
		}

		public Byte[] ContentEncryptionAlgorithm
		{
			get
			{
				return FContentEncryptionAlgorithm;
			}

			set
			{
				this.SetContentEncryptionAlgorithm(value);
			}
		}

		public Byte[] ContentEncryptionAlgorithmParams
		{
			get
			{
				return FContentEncryptionAlgorithmParams;
			}

			set
			{
				this.SetContentEncryptionAlgorithmParams(value);
			}
		}

		public Byte[] EncryptedContent
		{
			get
			{
				// Builds a new concatenated buffer on every call.
				Byte[] Result = GetEncryptedContent();
				return Result;
			}

			set
			{
				this.SetEncryptedContent(value);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("EncryptedContentParts")]
		public TElASN1DataSource this[int Index]
		{
			get
			{
				TElASN1DataSource Result = GetEncryptedContentPart(Index);
				return Result;
			}
		}

		public int EncryptedContentPartCount
		{
			get
			{
				int Result = GetEncryptedContentPartCount();
				return Result;
			}
		}

		public TElASN1DataSource DataSource
		{
			get
			{
				TElASN1DataSource Result = GetDataSource();
				return Result;
			}
		}

		public bool UseImplicitContentEncoding
		{
			get
			{
				return FUseImplicitContentEncoding;
			}

			set
			{
				FUseImplicitContentEncoding = value;
			}
		}
	}
}
