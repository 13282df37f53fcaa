/*
 * Extends TPlISO_8859_8 with its own registration, alias list and description, and keeps all other
 * behaviour from the parent. Its MetaClass inherits from the parent's MetaClass, holds its own
 * singleton, and creates TPlISO_8859_8i objects through @new overloads that mirror the
 * constructors.
 */
using System;

#pragma warning disable 1591

namespace csISO_8859_8i
{
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_8859_8i : csISO_8859_8.TPlISO_8859_8
	{
		/// <summary>
		/// Creating a TPlISO_8859_8i instance runs this constructor and then, through the base
		/// constructor, the static constructor of TPlISO_8859_8, so both charsets end up
		/// registered.
		/// </summary>
		static TPlISO_8859_8i()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlISO_8859_8i.MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			string GetAliasesRet = default(string);
			// Replaces the parent's list entirely; the parent's names are not inherited.
			GetAliasesRet = "iso-8859-8-i" + ",logical,38598";
			return GetAliasesRet;
		}


		/// <summary>
		/// The category matches the parent's but is overridden anyway, so changing the parent's
		/// value does not change this one.
		/// </summary>
		public override string GetCategory()
		{
			string GetCategoryRet = default(string);
			GetCategoryRet = "Hebrew";
			return GetCategoryRet;
		}


		public override string GetDescription()
		{
			string GetDescriptionRet = default(string);
			GetDescriptionRet = "Hebrew-Logical (ISO-8859-8-i)";
			return GetDescriptionRet;
		}


		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			SBChSConvBase.TPlCharset.MetaClass GetMetaClassRet = default(SBChSConvBase.TPlCharset.MetaClass);
			GetMetaClassRet = csISO_8859_8i.TPlISO_8859_8i.MetaClass.fInstance;
			return GetMetaClassRet;
		}

		public TPlISO_8859_8i() : base()
		{
		}

		public TPlISO_8859_8i(int Shift) : base(Shift)
		{
		}

		public TPlISO_8859_8i(bool NoInit) : base(NoInit)
		{
		}
		/// <summary>
		/// Hides the parent's MetaClass, so its static fInstance and Instance are separate from the
		/// parent's.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : csISO_8859_8.TPlISO_8859_8.MetaClass
		{
			internal static readonly MetaClass fInstance;
			new public static MetaClass Instance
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
					return typeof(TPlISO_8859_8i);
				}
			}
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public MetaClass() : base()
			{
			}
			public override object @new()
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_8i();
				return newRet;
			}

			public override object @new(int Shift)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_8i(Shift);
				return newRet;
			}

			public override object @new(bool NoInit)
			{
				object newRet = default(object);
				newRet = new TPlISO_8859_8i(NoInit);
				return newRet;
			}



		}
	}
}
