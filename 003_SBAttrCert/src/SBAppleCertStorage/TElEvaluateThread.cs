/*
 * Evaluates trust for one certificate through the Apple Security Framework on a worker thread and
 * reports a readable verdict. The constructor stores the owner and a certificate handle. Execute
 * builds a basic X.509 policy and a trust object, installs an empty custom anchor set, evaluates,
 * and turns either the result or an OSStatus error into text. A ShowResult handler, if set,
 * receives that text and the raw result; then the policy and trust handles are released and the
 * owner is notified.
 */
namespace SBAppleCertStorage
{
	using SBAppleCommon;
	using SBThreading;

	using System.Runtime.InteropServices;

	using System;

	using SBAppleCertStorage;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElEvaluateThread : SBThreading.TElThread
	{
		private TElAppleCertStorage FOwner;
		private System.IntPtr FCert;
		private System.IntPtr FTrust;
		private System.IntPtr FPolicy;
		private SB_SecTrustResultType FRes;
		private string FResStr;
		private TElEvaluationResultEvent FShowResult;

		/// <summary>
		/// Fills FResStr from FRes. A value with no matching case leaves FResStr as it was, which
		/// is empty unless set earlier.
		/// </summary>
		private void ResToStr()
		{
			switch (FRes) {
				case SB_SecTrustResultType.SB_kSecTrustResultInvalid: FResStr = "Invalid settings or result"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultProceed: FResStr = "Valid (implicitly or excplicitly by user)"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultDeny: FResStr = "Not valid (implicitly or excplicitly by user)"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultUnspecified: FResStr = "Implicitly valid (user intent wasnot explicitly specified)"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultRecoverableTrustFailure: FResStr = "Not valid (trust policy failure; user could set as trusted explicitly)"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultFatalTrustFailure: FResStr = "Not valid (trust failure; user could not set as trusted explicitly)"; break;
				case SB_SecTrustResultType.SB_kSecTrustResultOtherError: FResStr = "Not trust evaluation error"; break;
			}
		}

		protected override void Execute()
		{

			FPolicy = TElAppleCommon.SB_SecPolicyCreateBasicX509();

			int status = TElAppleCommon.SB_SecTrustCreateWithCertificates(FCert, FPolicy, ref FTrust);
			// A zero status with a null trust handle also counts as failure, so evaluation never
			// runs on a null handle.
			if ((status != 0) || (FTrust == System.IntPtr.Zero)) {
				if (status != 0)
					FResStr = "Failed to validate certificate due to Apple Security Framework error: " + SBStrUtils.__Global.IntToStr(status) + " " + TElAppleCommon.GetOSStatusString(status);
				else
					FResStr = "Failed to validate certificate due to Apple Security Framework error: No result objects from Apple Security Framework API";
			}
			else {
				System.IntPtr kCFTypeArrayCallBacks = TElAppleCommon.SB_kCFTypeArrayCallBacks();
				// Builds an empty CFArray (no values, count zero) with the standard CFType
				// callbacks to serve as the custom anchor list.
				System.IntPtr sbCerts = TElAppleCommon.SB_CFArrayCreate(TElAppleCommon.SB_kCFAllocatorDefault(), System.IntPtr.Zero, 0, kCFTypeArrayCallBacks);
				status = TElAppleCommon.SB_SecTrustSetAnchorCertificates(FTrust, sbCerts);
				if (status == 0) {
					// Passing false keeps the system's built-in anchors in use alongside the empty
					// custom list.
					status = TElAppleCommon.SB_SecTrustSetAnchorCertificatesOnly(FTrust, false);
					if (status != 0)
						FResStr = "Failed to validate certificate due to Apple Security Framework error: " + SBStrUtils.__Global.IntToStr(status) + " " + TElAppleCommon.GetOSStatusString(status);
					else {		
						// On success FRes receives the verdict. On any failure branch FRes keeps
						// its prior value and only FResStr describes the error.
						status = TElAppleCommon.SB_SecTrustEvaluate(FTrust, ref FRes);
						if (status != 0)
							FResStr = "Failed to validate certificate due to Apple Security Framework error: " + SBStrUtils.__Global.IntToStr(status) + " " + TElAppleCommon.GetOSStatusString(status);
						else
							ResToStr();
					}
				}
				else
					FResStr = "Failed to validate certificate due to Apple Security Framework error: " + SBStrUtils.__Global.IntToStr(status) + " " + TElAppleCommon.GetOSStatusString(status);
			}

			// The handler runs before the handles are released and before the owner is notified.
			if (FShowResult != null)
				DoShowResult();

			TElAppleCommon.FreeCF(FPolicy);
			// Zeroing after release means a later Destroy sees zero rather than a released handle.
			FPolicy = System.IntPtr.Zero;
			TElAppleCommon.FreeCF(FTrust);
			FTrust = System.IntPtr.Zero;
			FOwner.OnThreadTerminate(this);
		}

		protected void DoShowResult()
		{
			if (FShowResult != null)
				FShowResult(this, FResStr, FRes);
		}

		/// <summary>
		/// FCert is stored as given and is never released by this class.
		/// </summary>
		public TElEvaluateThread(TElAppleCertStorage owner, System.IntPtr cert)  : 
			base(true)
		{
			FOwner = owner;
			FCert = cert;
			FTrust = System.IntPtr.Zero;
			FPolicy = System.IntPtr.Zero;
			FResStr = "";
		}

		/// <summary>
		/// Repeats Execute's cleanup and owner notification, so calling it after Execute notifies
		/// the owner again.
		/// </summary>
		public void Destroy()
		{
			TElAppleCommon.FreeCF(FPolicy);
			FPolicy = System.IntPtr.Zero;
			TElAppleCommon.FreeCF(FTrust);
			FTrust = System.IntPtr.Zero;
			FOwner.OnThreadTerminate(this);
		}

		public TElEvaluationResultEvent ShowResult { get { return FShowResult; } set { FShowResult = value;} } 

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBThreading.TElThread.MetaClass
		{
			internal static readonly MetaClass fInstance;

			public MetaClass():base()
			{
			}
			public new static MetaClass Instance {
				get { return fInstance;}
			}

			public override System.Type ActualType { get { return typeof(TElEvaluateThread); } }
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public object @new(TElAppleCertStorage owner, System.IntPtr cert)
			{
				return(new TElEvaluateThread(owner, cert));
			}
		}

		public override SBThreading.TElThread.MetaClass GetMetaClass()
		{
			// Every call returns the same shared instance, created in the static constructor.
			return TElEvaluateThread.MetaClass.fInstance;
		}
	}
}
