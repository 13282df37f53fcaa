/*
 * Describes an IBM-500 table-based charset and registers it with the shared charset list the first
 * time the type is used. The nested MetaClass is the object that gets registered: it reports the
 * concrete type and creates instances through the three constructors of TPlCP500.
 */
namespace csCP500
{
using SBChSConvBase;
using System.Runtime.InteropServices;

//----------------------------------------------------------------------------//
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TPlCP500 : TPlTableCharset
{
	static TPlCP500()
	{
		// This runs in the static constructor, so the charset is registered only once something
		// first touches TPlCP500.
		SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
	}
	
	protected internal  override string  GetAliases()
	{
		string Result;
		// All aliases are returned in a single comma-separated string.
		Result = "ibm500,ebcdic-cp-be,ebcdic-cp-ch,ibm-500,cp500,csIBM500,500";
		return Result;
	}
	
	public override string  GetCategory()
	{
		string Result;
		Result = "Central European";
		return Result;
	}
	
	public override string  GetDescription()
	{
		string Result;
		Result = "Baltic (IBM-500)";
		return Result;
	}
	
	public override TPlCharset.MetaClass GetMetaClass()
	{
		return TPlCP500.MetaClass.Instance;
	}
	
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class MetaClass : TPlTableCharset.MetaClass
	{

public static MetaClass Instance
	{
		get
		{
			return fInstance;
		}
	}

/// <summary>
/// This singleton is the instance passed to RegisterCharset.
/// </summary>
internal static readonly MetaClass fInstance = new MetaClass();
		public override System.Type ActualType
		{
			get
			{
				return typeof(TPlCP500);
			}
		}
		
		public override System.Object @new()
		{
			System.Object Result;
			Result = new TPlCP500();
			return Result;
		}
		
		public override System.Object @new(int Shift)
		{
			System.Object Result;
			Result = new TPlCP500(Shift);
			return Result;
		}
		
		public override System.Object @new(bool NoInit)
		{
			System.Object Result;
			Result = new TPlCP500(NoInit);
			return Result;
		}
		

		}
		
		
		public TPlCP500() : 
				base()
		{
		}
		
		public TPlCP500(int Shift) : 
				base(Shift)
		{
		}
		
		public TPlCP500(bool NoInit) : 
				base(NoInit)
		{
		}
		}


}
