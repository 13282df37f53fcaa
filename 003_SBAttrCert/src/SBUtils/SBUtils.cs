/*
 * Routes .NET disposal into two virtual hooks: Destroy when disposing explicitly, DestroyUnmanaged
 * otherwise. Each object runs a hook at most once, because a flag is set in a finally block even
 * if the hook throws. TSBDisposableBase does this for plain objects, and the two Component
 * subclasses then pass on to Component's own disposal. TElDisposalHelper applies the rule to an
 * outside target.
 */
using System;

namespace SBUtils
{ 
	using System;
    using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TSBDisposableBase : System.IDisposable
	{
		protected bool FDisposed;
		/// <summary>
		/// Disposing is true when called from Dispose(); false selects DestroyUnmanaged instead.
		/// </summary>
		protected virtual void Dispose(bool Disposing)
		{
			if (FDisposed == false)
			{
				try
				{
					if (Disposing)
					{
						Destroy();
					}
					else
					{
						DestroyUnmanaged();
					}
				}
				
				finally
				{
					// Set in finally, so a throwing Destroy still marks the object disposed and
					// later calls do nothing.
					FDisposed = true;
				}
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		
		public TSBDisposableBase()
		{
			FDisposed = false;
		}
		
		public virtual void Destroy()
		{
		}
		
		
		public virtual void DestroyUnmanaged()
		{
		}
		
		public void Free()
		{
			Dispose();
		}
	}
	

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElDisposalHelper
	{
		private bool FDisposed;
		public TElDisposalHelper()
		{
			FDisposed = false;
		}
		
		/// <summary>
		/// The helper's own flag guards repeat calls, so one helper suits one target; a null target
		/// leaves the flag unset. With Disposing false, only IElDisposalTargetEx targets get a
		/// call.
		/// </summary>
		public void DisposeOfMe(IElDisposalTarget Target, bool Disposing)
		{
			if ((FDisposed == false) && (Target != null))
			{
				try
				{
					if (Disposing)
					{
						Target.Destroy();
					}
					else
					if ((Disposing == false) && ((Target as IElDisposalTargetEx) != null))
						((IElDisposalTargetEx)Target).DestroyUnmanaged();
				}
				
				finally
				{
					FDisposed = true;
				}
			}
		}		
	}
	

	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TSBControlBase : System.ComponentModel.Component
	{
		private object FTag;
		protected bool FDisposed;
		protected override void Dispose(bool Disposing)
		{
			if (FDisposed == false)
			{
				try
				{
					if (Disposing)
					{
						Destroy();
					}
					else
					{
						DestroyUnmanaged();
					}
				}
				
				finally
				{
					FDisposed = true;
					// Runs after the flag is set, so Component disposal happens once even when a
					// hook throws.
					base.Dispose(Disposing);
				}
			}
		}
		
		public TSBControlBase()
		{
			FDisposed = false;
		}
		
		public virtual void Destroy()
		{
		}
		
		
		public virtual void DestroyUnmanaged()
		{
		}
		
		public void Free()
		{
			Dispose();
		}

		[System.ComponentModel.DefaultValue(null)]
		public object Tag
		{
			get { return FTag; }
			set { FTag = value; }
		}
		
		public bool IsDisposed
		{
			get {return FDisposed;}
		}
	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TSBComponentBase : System.ComponentModel.Component
	{
		private object FTag;
		protected bool FDisposed;
		protected override void Dispose(bool Disposing)
		{
			if (FDisposed == false)
			{
				try
				{
					if (Disposing)
					{
						Destroy();
					}
					else
					{
						DestroyUnmanaged();
					}
				}
				
				finally
				{
					FDisposed = true;
					base.Dispose(Disposing);
				}
			}
		}
		
		public TSBComponentBase()
		{
			FDisposed = false;
		}
		
		public virtual void Destroy()
		{
		}
		
		
		public virtual void DestroyUnmanaged()
		{
		}
		
		public void Free()
		{
			Dispose();
		}

		[System.ComponentModel.DefaultValue(null)]
		public object Tag
		{
			get { return FTag; }
			set { FTag = value; }
		}
		
		public bool IsDisposed
		{
			get {return FDisposed;}
		}
	}
}
