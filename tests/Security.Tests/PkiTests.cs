using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Security.Tests
{
	// The GSS-API loader of 003_SBAttrCert (SBGSSAPI, SBGSSAPIBase) on the system's libgssapi_krb5.
	public class PkiGssapiTests
	{
		[Fact]
		public void LinuxLoaderOpensTheSystemGssapiLibrary()
		{
			Type Utils = typeof(SBGSSAPI.TElGSSBaseMechanism).Assembly.GetType("SBGSSAPI.TElGSSAPIDllUtilsLinux");
			Assert.Equal("Linux", Utils.GetMethod("CurrentOS", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Invoke(null, null));
			object Loader = Activator.CreateInstance(Utils, true);
			Func<string, object[], object> Call = (N, A) => Utils.GetMethod(N).Invoke(Loader, A);
			Assert.Equal(IntPtr.Zero, Call("LoadLibrary", new object[] { "libgssapi_nosuch.so.9" }));
			Assert.Contains("libgssapi_nosuch", (string)Utils.GetProperty("ErrStr").GetValue(Loader));
			IntPtr Lib = (IntPtr)Call("LoadLibrary", new object[] { "libgssapi_krb5.so.2" });
			Assert.NotEqual(IntPtr.Zero, Lib);
			// GSS_C_NT_HOSTBASED_SERVICE is a gss_OID variable: { OM_uint32 length; void *elements; }
			IntPtr Oid = (IntPtr)Call("GetProcAddress", new object[] { Lib, "GSS_C_NT_HOSTBASED_SERVICE" });
			byte[] Content = new byte[Marshal.ReadInt32(Oid)];
			Marshal.Copy(Marshal.ReadIntPtr(Oid, IntPtr.Size), Content, 0, Content.Length);
			// 1.2.840.113554.1.2.1.4 (RFC 2744 4)
			Assert.Equal("060A2A864886F71201020104", BitConverter.ToString(SBGSSAPIBase.__Global.EncodeMechOID(Content)).Replace("-", ""));
			Assert.Equal(IntPtr.Zero, Call("GetProcAddress", new object[] { Lib, "gss_no_such_symbol" }));
			Assert.True((bool)Call("FreeLibrary", new object[] { Lib }));
		}
	}
}
