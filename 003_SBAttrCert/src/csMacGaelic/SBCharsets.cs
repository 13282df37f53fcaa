using SBChSConvBase;
using SBUtils;
using System;
using System.Runtime.InteropServices;
using Unit = SBChSConvBase.Unit;

#if !NETCF
using RBS = System.Resources.ResourceManager;
#endif

namespace csMacGaelic
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacGaelic : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-gaelic,macgaelic";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "North European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Gaelic (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacGaelic.MetaClass.fInstance;
		}
		
		static TPlMacGaelic()
		{
			Unit.RegisterCharset(TPlMacGaelic.MetaClass.Instance);
		}
		
		public TPlMacGaelic() : base()
		{
		}
		
		public TPlMacGaelic(int Shift) : base(Shift)
		{
		}
		
		public TPlMacGaelic(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacGaelic);
				}
			}
			
			public override object @new()
			{
				return new TPlMacGaelic();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacGaelic(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacGaelic(NoInit);
			}
			
		}
}
}

namespace csMacGreek
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacGreek : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-greek,10006,macgreek";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "South European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Greek (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacGreek.MetaClass.fInstance;
		}
		
		static TPlMacGreek()
		{
			Unit.RegisterCharset(TPlMacGreek.MetaClass.Instance);
		}
		
		public TPlMacGreek() : base()
		{
		}
		
		public TPlMacGreek(int Shift) : base(Shift)
		{
		}
		
		public TPlMacGreek(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacGreek);
				}
			}
			
			public override object @new()
			{
				return new TPlMacGreek();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacGreek(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacGreek(NoInit);
			}
			
		}
}
}

namespace csMacCroatian
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacCroatian : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-croatian,10082,maccroatian";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "Central European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Croatian (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacCroatian.MetaClass.fInstance;
		}
		
		static TPlMacCroatian()
		{
			Unit.RegisterCharset(TPlMacCroatian.MetaClass.Instance);
		}
		
		public TPlMacCroatian() : base()
		{
		}
		
		public TPlMacCroatian(int Shift) : base(Shift)
		{
		}
		
		public TPlMacCroatian(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacCroatian);
				}
			}
			
			public override object @new()
			{
				return new TPlMacCroatian();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacCroatian(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacCroatian(NoInit);
			}
			
		}
}
}

namespace csMacCyrillic
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacCyrillic : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-cyrillic,10007,maccyrillic,maccyr,x-mac-ukraine,10017,macukraine,macukr";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "Cyrillic";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Cyrillic (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacCyrillic.MetaClass.fInstance;
		}
		
		static TPlMacCyrillic()
		{
			Unit.RegisterCharset(TPlMacCyrillic.MetaClass.Instance);
		}
		
		public TPlMacCyrillic() : base()
		{
		}
		
		public TPlMacCyrillic(int Shift) : base(Shift)
		{
		}
		
		public TPlMacCyrillic(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacCyrillic);
				}
			}
			
			public override object @new()
			{
				return new TPlMacCyrillic();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacCyrillic(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacCyrillic(NoInit);
			}
			
		}
}
}

namespace csMacRomanian
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacRomanian : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-romanian,10010,macromania";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "South European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Romanian (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacRomanian.MetaClass.fInstance;
		}
		
		static TPlMacRomanian()
		{
			Unit.RegisterCharset(TPlMacRomanian.MetaClass.Instance);
		}
		
		public TPlMacRomanian() : base()
		{
		}
		
		public TPlMacRomanian(int Shift) : base(Shift)
		{
		}
		
		public TPlMacRomanian(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacRomanian);
				}
			}
			
			public override object @new()
			{
				return new TPlMacRomanian();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacRomanian(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacRomanian(NoInit);
			}
			
		}
}
}

namespace csMacThai
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacThai : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-thai,10021,macthai";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "South-West Asian";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Thai (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacThai.MetaClass.fInstance;
		}
		
		static TPlMacThai()
		{
			Unit.RegisterCharset(TPlMacThai.MetaClass.Instance);
		}
		
		public TPlMacThai() : base()
		{
		}
		
		public TPlMacThai(int Shift) : base(Shift)
		{
		}
		
		public TPlMacThai(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacThai);
				}
			}
			
			public override object @new()
			{
				return new TPlMacThai();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacThai(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacThai(NoInit);
			}
			
		}
}
}

namespace csMacIcelandic
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacIcelandic : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "x-mac-icelandic,10079,maciceland";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "Central European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Icelandic (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacIcelandic.MetaClass.fInstance;
		}
		
		static TPlMacIcelandic()
		{
			Unit.RegisterCharset(TPlMacIcelandic.MetaClass.Instance);
		}
		
		public TPlMacIcelandic() : base()
		{
		}
		
		public TPlMacIcelandic(int Shift) : base(Shift)
		{
		}
		
		public TPlMacIcelandic(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacIcelandic);
				}
			}
			
			public override object @new()
			{
				return new TPlMacIcelandic();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacIcelandic(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacIcelandic(NoInit);
			}
			
		}
}
}

namespace csMacRoman
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TPlMacRoman : TPlASCII
	{
		
		protected internal override string GetAliases()
		{
			string Result = "macintosh,x-mac-roman,csMacintosh,mac,macroman,applemac,10000";
			return Result;
		}
		
		public override string GetCategory()
		{
			string Result = "Western European";
			return Result;
		}
		
		public override string GetDescription()
		{
			string Result = "Roman (Mac)";
			return Result;
		}
		
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlMacRoman.MetaClass.fInstance;
		}
		
		static TPlMacRoman()
		{
			Unit.RegisterCharset(TPlMacRoman.MetaClass.Instance);
		}
		
		public TPlMacRoman() : base()
		{
		}
		
		public TPlMacRoman(int Shift) : base(Shift)
		{
		}
		
		public TPlMacRoman(bool NoInit) : base(NoInit)
		{
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TPlASCII.MetaClass
		{
			#region constructor
			public MetaClass()
			{
			}
			#endregion
			
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return MetaClass.fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TPlMacRoman);
				}
			}
			
			public override object @new()
			{
				return new TPlMacRoman();
			}
			
			public override object @new(int Shift)
			{
				return new TPlMacRoman(Shift);
			}
			
			public override object @new(bool NoInit)
			{
				return new TPlMacRoman(NoInit);
			}
			
		}
}
}
