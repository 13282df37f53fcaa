/*
 * Describes an IBM-737 charset built on TPlASCII and registers it with the shared charset list the
 * first time the type is used. The nested MetaClass is the object that gets registered: it reports
 * the concrete type and creates instances through the three constructors of TPlCP737.
 */
namespace csCP737
{
using SBChSConvBase;
using System.Runtime.InteropServices;

//----------------------------------------------------------------------------//
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TPlCP737 : TPlASCII
{
	static TPlCP737()
	{
		// This runs in the static constructor, so registration happens only once something first
		// touches TPlCP737.
		SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
	}
	
	protected internal  override string  GetAliases()
	{
		string Result;
		// All aliases are returned in a single comma-separated string.
		Result = "ibm737,ibm-737,cp737,737";
		return Result;
	}
	
	public override string  GetCategory()
	{
		string Result;
		Result = "South European";
		return Result;
	}
	
	public override string  GetDescription()
	{
		string Result;
		Result = "Greek (IBM-737)";
		return Result;
	}
	
	public override TPlCharset.MetaClass GetMetaClass()
	{
		return TPlCP737.MetaClass.Instance;
	}
	
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class MetaClass : TPlASCII.MetaClass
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
				return typeof(TPlCP737);
			}
		}
		
		public override System.Object @new()
		{
			System.Object Result;
			Result = new TPlCP737();
			return Result;
		}
		
		public override System.Object @new(int Shift)
		{
			System.Object Result;
			Result = new TPlCP737(Shift);
			return Result;
		}
		
		public override System.Object @new(bool NoInit)
		{
			System.Object Result;
			Result = new TPlCP737(NoInit);
			return Result;
		}
		

		}
		
		
		public TPlCP737() : 
				base()
		{
		}
		
		public TPlCP737(int Shift) : 
				base(Shift)
		{
		}
		
		public TPlCP737(bool NoInit) : 
				base(NoInit)
		{
		}
		}


}
