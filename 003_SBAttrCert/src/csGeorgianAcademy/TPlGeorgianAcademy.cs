/*
 * Describes the Georgian Academy charset as a TPlASCII subclass and registers its metaclass on
 * first use of the type. The metaclass creates instances via three @new overloads and names
 * TPlGeorgianAcademy as its ActualType.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGeorgianAcademy
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlGeorgianAcademy : SBChSConvBase.TPlASCII
	{
		static TPlGeorgianAcademy()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		/// <summary>
		/// Returns a single name with no comma, so this class contributes exactly one alias.
		/// </summary>
		protected internal override string GetAliases()
		{
			return "georgian-academy";
		}

		public override string GetCategory()
		{
			return "South European";
		}

		public override string GetDescription()
		{
			return "Georgian (Academy)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return csGeorgianAcademy.TPlGeorgianAcademy.MetaClass.fInstance;
		}

		#region MetaClass

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass: SBChSConvBase.TPlASCII.MetaClass
		{
			internal static readonly TPlGeorgianAcademy.MetaClass fInstance = new TPlGeorgianAcademy.MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public override Type ActualType
			{
				get { return typeof(TPlGeorgianAcademy); }
			}

			public override object @new()
			{
				return new TPlGeorgianAcademy();
			}

			public override object @new(int Shift)
			{
				return new TPlGeorgianAcademy(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlGeorgianAcademy(NoInit);
			}

		}

		#endregion

		/// <summary>
		/// Uses the implicit base() rather than base(false).
		/// </summary>
		public TPlGeorgianAcademy()
		{

		}

		public TPlGeorgianAcademy(int Shift)
			: base(Shift)
		{

		}

		public TPlGeorgianAcademy(bool NoInit)
			: base(NoInit)
		{

		}
	}
}
