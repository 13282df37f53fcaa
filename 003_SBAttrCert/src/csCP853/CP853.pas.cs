/*
 * Describes an IBM-853 charset built on TPlASCII and registers it with the shared charset list the
 * first time the type is used. The nested MetaClass is the object that gets registered: it reports
 * the concrete type and creates instances through the three constructors of TPlCP853.
 */
namespace csCP853
{
using SBChSConvBase;
using System.Runtime.InteropServices;

//----------------------------------------------------------------------------//
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TPlCP853 : TPlASCII
{
	static TPlCP853()
	{
		// This runs in the static constructor, so registration happens only once something first
		// touches TPlCP853.
		SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
	}
	
	protected internal  override string  GetAliases()
	{
		string Result;
		// All aliases are returned in a single comma-separated string.
		Result = "ibm853,ibm-853,dos-853,cp853,853";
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
		Result = "DOS Multilingual Latin (IBM-853)";
		return Result;
	}
	
	public override TPlCharset.MetaClass GetMetaClass()
	{
		return TPlCP853.MetaClass.Instance;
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
				return typeof(TPlCP853);
			}
		}
		
		public override System.Object @new()
		{
			System.Object Result;
			Result = new TPlCP853();
			return Result;
		}
		
		public override System.Object @new(int Shift)
		{
			System.Object Result;
			Result = new TPlCP853(Shift);
			return Result;
		}
		
		public override System.Object @new(bool NoInit)
		{
			System.Object Result;
			Result = new TPlCP853(NoInit);
			return Result;
		}
		

		}
		
		
		public TPlCP853() : 
				base()
		{
		}
		
		public TPlCP853(int Shift) : 
				base(Shift)
		{
		}
		
		public TPlCP853(bool NoInit) : 
				base(NoInit)
		{
		}
		}

}
