using System;
using System.Runtime.InteropServices;
using SBChSConvBase;
using System.Collections.Generic;
using SBUtils;
using Unit = SBChSConvBase.Unit;

#if !NETCF
using RBS = System.Resources.ResourceManager;
#endif

namespace SBChSConv
{
	#region TPlCharsetInfo
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TPlCharsetInfo
	{
		#region ctor
		public TPlCharsetInfo() : base()
		{
		}
		#endregion

		#region properties
		public string Aliases
		{
			get
			{
				return this.fAliases;
			}
			set
			{
				this.fAliases = value;
			}
		}

		public string Category
		{
			get
			{
				return this.fCategory;
			}
			set
			{
				this.fCategory = value;
			}
		}

		public event TCharsetCreateProc CreateProc
		{
			add
			{
				this.fCreateProc = Delegate.Combine(this.fCreateProc, value) as TCharsetCreateProc;
			}
			remove
			{
				this.fCreateProc = Delegate.Remove(this.fCreateProc, value) as TCharsetCreateProc;
			}
		}

		public string Description
		{
			get
			{
				return this.fDescription;
			}
			set
			{
				this.fDescription = value;
			}
		}

		public TPlCharset.MetaClass Handle
		{
			get
			{
				return this.fHandle;
			}
			set
			{
				this.fHandle = value;
			}
		}

		public string Name
		{
			get
			{
				return this.fName;
			}
			set
			{
				this.fName = value;
			}
		}
		#endregion

		#region fields
		internal string fAliases;
		internal string fCategory;
		internal TCharsetCreateProc fCreateProc;
		internal string fDescription;
		internal TPlCharset.MetaClass fHandle;
		internal string fName;
		#endregion
	}
	#endregion
}
