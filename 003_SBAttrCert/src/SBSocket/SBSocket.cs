/*
 * Holds socket configuration objects: endpoint bindings, DNS resolution settings and buffer
 * settings. TElCustomSocketBinding stores a local address, port and reuse flag, and
 * TElClientSocketBinding adds a source port range. Both expose a MetaClass singleton that reports
 * the concrete type and builds a fresh instance of it. TElDNSSettings either hands name resolution
 * to SBSocket.Unit.ResolveHostName or runs its own resolver lookups, raising OnResolve after each
 * one. TElSocketSettings caches buffer and Nagle options and pushes each change to an attached
 * TElSocket right away.
 */
namespace SBSocket
{
	using System;
	using SBStrUtils;

	/// <summary>
	/// Base binding; a new instance has an empty interface address, port 0 and address reuse off.
	/// </summary>
	public class TElCustomSocketBinding  
	{
		protected internal int FPort;
		protected internal string FLocalIntfAddress;
		protected internal bool FReuseAddress;

		public TElCustomSocketBinding()
		{
			FLocalIntfAddress = SBStrUtils.Unit.EmptyString;
			FPort = 0;
			FReuseAddress = false;
		}

		/// <summary>
		/// A null Source leaves this object unchanged; subclasses call this first and then copy
		/// their own fields.
		/// </summary>
		public virtual void Assign(TElCustomSocketBinding Source)
		{
			if (Source != null)
			{
				FLocalIntfAddress = Source.FLocalIntfAddress;
				FPort = Source.FPort;
				FReuseAddress = Source.FReuseAddress;
			}
		}

		public string LocalIntfAddress
		{
			get
			{
				return FLocalIntfAddress;
			}
			set
			{
				FLocalIntfAddress = value;
			}
		}
		public int Port
		{
			get
			{
				return FPort;
			}
			set
			{
				FPort = value;
			}
		}
		public bool ReuseAddress
		{
			get
			{
				return FReuseAddress;
			}
			set
			{
				FReuseAddress = value;
			}
		}

		/// <summary>
		/// Virtual, so a call through a base-typed reference returns the meta class of the runtime
		/// subclass.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();
			
			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public virtual Type ActualType
			{
				get
				{
					return typeof(TElCustomSocketBinding);
				}
			}

			public virtual Object @new()
			{
				return new TElCustomSocketBinding();
			}
		}
	}
}

namespace SBSocket
{
	using System;
	using SBStrUtils;

	/// <summary>
	/// Adds a source port range for outgoing connections; both ends start at 0.
	/// </summary>
	public class TElClientSocketBinding : TElCustomSocketBinding  
	{
		protected internal int FPortRangeFrom;
		protected internal int FPortRangeTo;

		public TElClientSocketBinding()
		{
			FPortRangeFrom = 0;
			FPortRangeTo = 0;
		}

		public override void Assign(TElCustomSocketBinding Source)
		{
			base.Assign(Source);
			// The range is copied only when Source is also a client binding, so assigning a plain
			// TElCustomSocketBinding keeps this object's current range.
			if (Source is TElClientSocketBinding)
			{
				FPortRangeFrom = ((TElClientSocketBinding)Source).FPortRangeFrom;
				FPortRangeTo = ((TElClientSocketBinding)Source).FPortRangeTo;
			}
		}

		public int PortRangeFrom
		{
			get
			{
				return FPortRangeFrom;
			}
			set
			{
				FPortRangeFrom = value;
			}
		}
		public int PortRangeTo
		{
			get
			{
				return FPortRangeTo;
			}
			set
			{
				FPortRangeTo = value;
			}
		}

		public override TElCustomSocketBinding.MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		/// <summary>
		/// Hides the base nested class; fInstance and Instance are hidden too, so
		/// TElClientSocketBinding.MetaClass.Instance gives the subclass singleton.
		/// </summary>
		public new class MetaClass : TElCustomSocketBinding.MetaClass
		{
			internal static readonly new MetaClass fInstance = new MetaClass();
			
			public static new MetaClass Instance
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
					return typeof(TElClientSocketBinding);
				}
			}

			public override Object @new()
			{
				return new TElClientSocketBinding();
			}
		}
	}
}

namespace SBSocket
{
	using System;

	using SBUtils;

	using SBDNSSEC;

	using SBDNSSECTypes;

	using SBStringList;

	using System.Net;

	using SBStrUtils;

	/// <summary>
	/// DNS configuration that also performs lookups. It owns the FServers list and frees it in
	/// Destroy. Its three events report key requests, key validation and every lookup result.
	/// </summary>
	public class TElDNSSettings : TSBDisposableBase  
	{
		/// <summary>
		/// Passed with FUseSecurity to CheckLookupResult, which decides whether a lookup counts as
		/// successful; the default is set in the constructor.
		/// </summary>
		internal byte FAllowStatuses;
		internal bool FEnabled;
		internal ushort FPort;
		internal TElStringList FServers;
		internal ushort FQueryTimeout;
		internal ushort FTotalTimeout;
		internal bool FUseIPv6;
		internal bool FUseSecurity;
		internal TSBDNSKeyNeededEvent FOnKeyNeeded;
		internal TSBDNSKeyValidateEvent FOnKeyValidate;
		internal TSBDNSResolveEvent FOnResolve;

		/// <summary>
		/// Adapters with resolver-event signatures: they drop the incoming Sender and re-raise
		/// through the Do methods, so handlers see this settings object as the sender.
		/// </summary>
		internal void HandleKeyNeeded(
			Object Sender, string Owner, ushort KeyTag, byte Algorithm,
			ref TElDNSPublicKeyRecord Key, ref bool ReleaseKey)
		{
			DoKeyNeeded(Owner, KeyTag, Algorithm, ref Key, ref ReleaseKey);
		}
		internal void HandleKeyValidate(Object Sender, TElDNSPublicKeyRecord Key, ref bool Valid)
		{
			DoKeyValidate(Key, ref Valid);
		}
		/// <summary>
		/// Copies the contents into the owned list rather than replacing the reference, so the
		/// caller keeps ownership of Value and Servers always returns the same instance.
		/// </summary>
		internal void SetServers(TElStringList Value)
		{
			FServers.Assign(Value);
		}
		/// <summary>
		/// With no handler attached, the ref parameters come back unchanged.
		/// </summary>
		protected virtual void DoKeyNeeded(
			string Owner, ushort KeyTag, byte Algorithm, ref TElDNSPublicKeyRecord Key,
			ref bool ReleaseKey)
		{
			if (FOnKeyNeeded != null)
				FOnKeyNeeded(this, Owner, KeyTag, Algorithm, ref Key, ref ReleaseKey);
		}
		protected virtual void DoKeyValidate(TElDNSPublicKeyRecord Key, ref bool Valid)
		{
			if (FOnKeyValidate != null)
				FOnKeyValidate(this, Key, ref Valid);
		}
		protected virtual void DoResolve(
			string HostName, TElDNSResourceRecordSet Response, int ResolveResult, byte SecurityStatus)
		{
			if (FOnResolve != null)
				FOnResolve(this, HostName, Response, ResolveResult, SecurityStatus);
		}

		/// <summary>
		/// Port 53 is the standard DNS port; the timeouts are 3 * 1000 = 3000 and 15 * 1000 =
		/// 15000, and as ushort fields neither can go above 65535.
		/// </summary>
		public TElDNSSettings()
		{
			FAllowStatuses = 11;
			FEnabled = false;
			FPort = 53;
			FServers = new TElStringList();
			FQueryTimeout = 3 * 1000;
			FTotalTimeout = 15 * 1000;
			FUseIPv6 = false;
			FUseSecurity = true;
		}

		public override void Destroy()
		{
			// The owned server list is freed before the base class is torn down.
			object value = FServers;
			SBUtils.Unit.FreeAndNil(ref value);
			FServers = (TElStringList)value;
			base.Destroy();
		}

		/// <summary>
		/// Copies configuration only; event handlers are not copied. Source is dereferenced without
		/// a check, so it must not be null.
		/// </summary>
		public virtual void Assign(TElDNSSettings Source)
		{
			FAllowStatuses = Source.FAllowStatuses;
			FEnabled = Source.FEnabled;
			FPort = Source.FPort;
			FServers.Assign(Source.FServers);
			FQueryTimeout = Source.FQueryTimeout;
			FTotalTimeout = Source.FTotalTimeout;
			FUseIPv6 = Source.FUseIPv6;
			FUseSecurity = Source.FUseSecurity;
		}

		/// <summary>
		/// Returns an address for HostName, or null when no acceptable address is found. IPv6 is
		/// tried only when UseIPv6 is true.
		/// </summary>
		public IPAddress ResolveHostName(string HostName, bool UseIPv6)
		{
			int lookupResult;
			TElDNSResolver resolver;
			TElDNSResourceRecordSet records;
			byte securityStatus;
			IPAddress result;

			

			// When the custom resolver is disabled, the library's ordinary resolution runs, and
			// none of this object's events are raised.
			if (!FEnabled)
				result = SBSocket.Unit.ResolveHostName(HostName, UseIPv6);
			else
			{
				
				
				
				
				
				// Try to use this string as an IP address.
				try
				{
					result = IPAddress.Parse(HostName);
					if (result.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && !UseIPv6)
						result = null;
					else
						return result;
				}
				catch (Exception E)
				{
					// A non-literal name makes Parse throw; DefaultExceptionHandler decides
					// whether to rethrow or fall through to DNS.
					if (SBUtils.Unit.DefaultExceptionHandler(E))
						throw;
					result = null;
				}

				

				// Kept null until creation so the outer finally can always free it, even if
				// CreateResolver throws.
				resolver = null;
				try
				{
					// Create the resolver.
					resolver = SBSocket.Unit.CreateResolver(this);

					records = new TElDNSResourceRecordSet();
					try
					{
						// If we must and can resolvr an IPv6 address do this.
						if ((SBSocket.Unit.OSSupportsIPv6 & UseIPv6).GetValueOrDefault())
						{
							// Resolve the AAAA record.
							lookupResult = resolver.Lookup(HostName,
								TSBDNSResourceType.dnsIPv6Address, records, out securityStatus);
							// Raised after every lookup, with the raw result and security status,
							// whether or not the lookup succeeded.
							DoResolve(HostName, records, lookupResult, securityStatus);
							
							// Check if lookup was successful.
							if (SBSocket.Unit.CheckLookupResult(FUseSecurity, FAllowStatuses, lookupResult, securityStatus))
							{
								// Macke an IPAddress instance.
								try
								{
									// Only the first record is used. A successful AAAA lookup
									// returns here; a failed check or an unparsable address falls
									// through to the A lookup.
									result = IPAddress.Parse(((TElDNSIPv6AddressRecord) records[0]).Address);
									return result;
								}
								catch (Exception E)
								{
									if (SBUtils.Unit.DefaultExceptionHandler(E))
										throw;
									result = null;
								}
							}
						}

						// Runs when IPv6 was not requested or not supported, or when the AAAA path
						// did not return.
						lookupResult = resolver.Lookup(HostName,
							TSBDNSResourceType.dnsIPv4Address, records, out securityStatus);
						DoResolve(HostName, records, lookupResult, securityStatus);

						// Check if lookup was successful.
						if (SBSocket.Unit.CheckLookupResult(FUseSecurity, FAllowStatuses, lookupResult, securityStatus))
						{
							// Macke an IPAddress instance.
							try
							{
								// If the check fails, result keeps its earlier value, which on
								// this path is null.
								result = IPAddress.Parse(((TElDNSIPv4AddressRecord) records[0]).Address);
							}
							catch (Exception E)
							{
								if (SBUtils.Unit.DefaultExceptionHandler(E))
									throw;
								result = null;
							}
						}

					}
					finally
					{
						// The record set is freed even if a lookup or parse throws, and before the
						// resolver is freed.
						object value = records;
						SBUtils.Unit.FreeAndNil(ref value);
						records = (TElDNSResourceRecordSet)value;
					}
				}
				finally
				{
					object value = resolver;
					SBUtils.Unit.FreeAndNil(ref value);
					resolver = (TElDNSResolver)value;
				}
			}
			return result;
		}

		/// <summary>
		/// Combine and Remove let several handlers be attached; all of them run when the event is
		/// raised.
		/// </summary>
		protected internal event TSBDNSKeyNeededEvent OnKeyNeeded
		{
			add
			{
				FOnKeyNeeded = Delegate.Combine(FOnKeyNeeded, value) as TSBDNSKeyNeededEvent;
			}
			remove
			{
				FOnKeyNeeded = Delegate.Remove(FOnKeyNeeded, value) as TSBDNSKeyNeededEvent;
			}
		}

		protected internal event TSBDNSKeyValidateEvent OnKeyValidate
		{
			add
			{
				FOnKeyValidate = Delegate.Combine(FOnKeyValidate, value) as TSBDNSKeyValidateEvent;
			}
			remove
			{
				FOnKeyValidate = Delegate.Remove(FOnKeyValidate, value) as TSBDNSKeyValidateEvent;
			}
		}

		protected internal event TSBDNSResolveEvent OnResolve
		{
			add
			{
				FOnResolve = Delegate.Combine(FOnResolve, value) as TSBDNSResolveEvent;
			}
			remove
			{
				FOnResolve = Delegate.Remove(FOnResolve, value) as TSBDNSResolveEvent;
			}
		}

		public byte AllowStatuses
		{
			get
			{
				return FAllowStatuses;
			}
			set
			{
				FAllowStatuses = value;
			}
		}
		/// <summary>
		/// Off by default, so ResolveHostName uses the ordinary path until this is set.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return FEnabled;
			}
			set
			{
				FEnabled = value;
			}
		}
		
		public ushort Port
		{
			get
			{
				return FPort;
			}
			set
			{
				FPort = value;
			}
		}
		/// <summary>
		/// The setter copies the list contents through SetServers; the getter returns the owned
		/// list itself.
		/// </summary>
		public TElStringList Servers
		{
			get
			{
				return FServers;
			}
			set
			{
				SetServers(value);
			}
		}
		public ushort QueryTimeout
		{
			get
			{
				return FQueryTimeout;
			}
			set
			{
				FQueryTimeout = value;
			}
		}
		public ushort TotalTimeout
		{
			get
			{
				return FTotalTimeout;
			}
			set
			{
				FTotalTimeout = value;
			}
		}
		public bool UseIPv6
		{
			get
			{
				return FUseIPv6;
			}
			set
			{
				FUseIPv6 = value;
			}
		}
		public bool UseSecurity
		{
			get
			{
				return FUseSecurity;
			}
			set
			{
				FUseSecurity = value;
			}
		}
	}
}

namespace SBSocket
{
	/// <summary>
	/// Option cache for a socket. Each setter stores the value and, when a socket is attached,
	/// applies it to the socket at once, so the cache and the socket stay in step for changes made
	/// here.
	/// </summary>
	public class TElSocketSettings  
	{
		private TElSocket FSocket;
		private bool FAutoAdjustBuffersSize;
		private int FMinBufferSize;
		private int FMaxBufferSize;
		private double FBuffersAdjustStep;
		private int FRecvBufferSize;
		private int FSendBufferSize;
		private bool FUseNagle;

		bool GetAutoAdjustBuffersSize()
		{
			bool result;

			

			result = FAutoAdjustBuffersSize;

			return result;
		}

		/// <summary>
		/// Every setter below follows this pattern: store first, then push to FSocket if there is
		/// one.
		/// </summary>
		void SetAutoAdjustBuffersSize(bool Value)
		{
			

			FAutoAdjustBuffersSize = Value;
			if (FSocket != null)
				FSocket.AutoAdjustBuffersSize = Value;
		}

		int GetMinBufferSize()
		{
			int result;

			

			result = FMinBufferSize;

			return result;
		}

		void SetMinBufferSize(int Value)
		{
			

			FMinBufferSize = Value;
			if (FSocket != null)
				FSocket.MinBufferSize = Value;
		}

		int GetMaxBufferSize()
		{
			int result;

			

			result = FMaxBufferSize;

			return result;
		}

		void SetMaxBufferSize(int Value)
		{
			

			FMaxBufferSize = Value;
			if (FSocket != null)
				FSocket.MaxBufferSize = Value;
		}

		double GetBuffersAdjustStep()
		{
			double result;

			

			result = FBuffersAdjustStep;

			return result;
		}

		void SetBuffersAdjustStep(double Value)
		{
			

			FBuffersAdjustStep = Value;
			if (FSocket != null)
				FSocket.BuffersAdjustStep = Value;
		}

		int GetSendBufferSize()
		{
			int result;

			

			result = FSendBufferSize;

			return result;
		}

		void SetSendBufferSize(int Value)
		{
			

			FSendBufferSize = Value;
			if (FSocket != null)
				FSocket.SendBufferSize = Value;
		}

		int GetRecvBufferSize()
		{
			int result;

			

			result = FRecvBufferSize;

			return result;
		}

		void SetRecvBufferSize(int Value)
		{
			

			FRecvBufferSize = Value;
			if (FSocket != null)
				FSocket.RecvBufferSize = Value;
		}

		bool GetUseNagle()
		{
			bool result;

			

			result = FUseNagle;

			return result;
		}

		void SetUseNagle(bool Value)
		{
			

			FUseNagle = Value;
			// Nagle goes through IntSetUseNagle rather than a socket property.
			if (FSocket != null)
				FSocket.IntSetUseNagle(Value);
		}

		/// <summary>
		/// With a socket, the current buffer options are read from it. FUseNagle is never read from
		/// the socket, so it starts false either way.
		/// </summary>
		public TElSocketSettings(TElSocket Socket)
		{
			

			FSocket = Socket;
			if (FSocket != null)
			{
				FAutoAdjustBuffersSize = FSocket.AutoAdjustBuffersSize;
				FMinBufferSize = FSocket.MinBufferSize;
				FMaxBufferSize = FSocket.MaxBufferSize;
				FBuffersAdjustStep = FSocket.BuffersAdjustStep;
				FRecvBufferSize = FSocket.RecvBufferSize;
				FSendBufferSize = FSocket.SendBufferSize;
			}
			else
			{
				// Defaults without a socket: minimum 8192, maximum 512 * 1024 = 524288, step 0.15,
				// and send/receive sizes of 0.
				FAutoAdjustBuffersSize = false;
				FMinBufferSize = 8192;
				FMaxBufferSize = 512 * 1024;
				FBuffersAdjustStep = 0.15;
				FRecvBufferSize = 0;
				FSendBufferSize = 0;
			}
		}

		public bool AutoAdjustBuffersSize
		{
			get
			{
				return GetAutoAdjustBuffersSize();
			}
			set
			{
				SetAutoAdjustBuffersSize(value);
			}
		}
		public int MinBufferSize
		{
			get
			{
				return GetMinBufferSize();
			}
			set
			{
				SetMinBufferSize(value);
			}
		}
		public int MaxBufferSize
		{
			get
			{
				return GetMaxBufferSize();
			}
			set
			{
				SetMaxBufferSize(value);
			}
		}
		public double BuffersAdjustStep
		{
			get
			{
				return GetBuffersAdjustStep();
			}
			set
			{
				SetBuffersAdjustStep(value);
			}
		}
    
		public int SendBufferSize
		{
			get
			{
				return GetSendBufferSize();
			}
			set
			{
				SetSendBufferSize(value);
			}
		}
		public int RecvBufferSize
		{
			get
			{
				return GetRecvBufferSize();
			}
			set
			{
				SetRecvBufferSize(value);
			}
		}
		public bool UseNagle
		{
			get
			{
				return GetUseNagle();
			}
			set
			{
				SetUseNagle(value);
			}
		}
	}
}
