using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using SBASN1Tree;
using SBX509Ext;

namespace Security.Tests
{
	// The GSS-API loader of 003_SBAttrCert (SBGSSAPI, SBGSSAPIBase) on the system's libgssapi_krb5.
	public class PkiGssapiTests
	{
		[Fact]
		public void LinuxLoaderOpensTheSystemGssapiLibrary()
		{
			Type Utils = typeof(SBGSSAPI.TElGSSBaseMechanism).Assembly.GetType("SBGSSAPI.TElGSSAPIDllUtilsLinux");
			// FlattenHierarchy lets a public static member declared on a base class be found.
			Assert.Equal("Linux", Utils.GetMethod("CurrentOS", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Invoke(null, null));
			// true allows a non-public constructor.
			object Loader = Activator.CreateInstance(Utils, true);
			Func<string, object[], object> Call = (N, A) => Utils.GetMethod(N).Invoke(Loader, A);
			// A missing library yields a zero handle, not an exception, and ErrStr names it.
			Assert.Equal(IntPtr.Zero, Call("LoadLibrary", new object[] { "libgssapi_nosuch.so.9" }));
			Assert.Contains("libgssapi_nosuch", (string)Utils.GetProperty("ErrStr").GetValue(Loader));
			IntPtr Lib = (IntPtr)Call("LoadLibrary", new object[] { "libgssapi_krb5.so.2" });
			Assert.NotEqual(IntPtr.Zero, Lib);
			// GSS_C_NT_HOSTBASED_SERVICE is a gss_OID variable, a pointer to { OM_uint32 length; void *elements; }
			IntPtr Oid = Marshal.ReadIntPtr((IntPtr)Call("GetProcAddress", new object[] { Lib, "GSS_C_NT_HOSTBASED_SERVICE" }));
			byte[] Content = new byte[Marshal.ReadInt32(Oid)];
			// The elements pointer follows the 4-byte length at pointer alignment, offset 8 on a
			// 64-bit process.
			Marshal.Copy(Marshal.ReadIntPtr(Oid, IntPtr.Size), Content, 0, Content.Length);
			// 1.2.840.113554.1.2.1.4 (RFC 2744 4)
			Assert.Equal("060A2A864886F71201020104", BitConverter.ToString(SBGSSAPIBase.__Global.EncodeMechOID(Content)).Replace("-", ""));
			Assert.Equal(IntPtr.Zero, Call("GetProcAddress", new object[] { Lib, "gss_no_such_symbol" }));
			Assert.True((bool)Call("FreeLibrary", new object[] { Lib }));
		}
	}

	// Certificates made by openssl at test time: a CA and a leaf it signs, with the extensions the library reads.
	public class PkiCertFixture : IDisposable
	{
		/// <summary>
		/// A fresh directory per fixture keeps concurrent runs from sharing files.
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "pkitest-" + Guid.NewGuid().ToString("N"));

		public PkiCertFixture()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "leaf.ext"),
				"basicConstraints=critical,CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth,clientAuth\n" +
				"subjectAltName=DNS:www.example.com,email:admin@example.com,IP:192.0.2.7,URI:https://example.com/\n" +
				"crlDistributionPoints=URI:http://crl.example.com/ca.crl\nauthorityInfoAccess=OCSP;URI:http://ocsp.example.com/\n" +
				"subjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\ncertificatePolicies=1.2.3.4\n");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj /C=US/O=Test\\ Org/CN=Test\\ CA -sha256");
			// This has the same subject as ca.pem but a different key.
			Run("req -x509 -newkey rsa:2048 -nodes -keyout other.key -out other.pem -days 30 -subj /C=US/O=Test\\ Org/CN=Test\\ CA -sha256");
			Run("req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /C=DE/ST=Berlin/L=Berlin/O=Leaf\\ GmbH/OU=Web/CN=www.example.com/emailAddress=admin@example.com");
			Run("x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -set_serial 0x00DEADBEEF01 -days 10 -sha256 -extfile leaf.ext -out leaf.pem");
			Run("x509 -in leaf.pem -outform DER -out leaf.der");
			// a CA with name constraints
			Run("req -x509 -newkey rsa:2048 -nodes -keyout nc.key -out nc.pem -days 30 -subj /CN=NC -addext 'nameConstraints=critical,permitted;DNS:example.com,permitted;email:example.com,permitted;IP:192.0.2.0/255.255.255.0,excluded;DNS:bad.example.com'");
			Run("x509 -in nc.pem -outform DER -out nc.der");
			// an EC (P-256, ECDSA-SHA256) CA and leaf
			Run("req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout ecca.key -out ecca.pem -days 30 -subj /CN=EC\\ CA -sha256");
			Run("req -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout ecleaf.key -out ecleaf.csr -subj /CN=ec.example.com");
			Run("x509 -req -in ecleaf.csr -CA ecca.pem -CAkey ecca.key -set_serial 7 -days 10 -sha256 -out ecleaf.pem");
			// a CA database, the leaf revoked for key compromise, and a CRL
			File.WriteAllText(Path.Combine(Dir, "index.txt"), "");
			File.WriteAllText(Path.Combine(Dir, "crlnumber"), "05\n");
			File.WriteAllText(Path.Combine(Dir, "ca.cnf"), "[ca]\ndefault_ca=d\n[d]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=7\ncertificate=ca.pem\nprivate_key=ca.key\n");
			// Revocation is recorded in index.txt, which the next -gencrl lists.
			Run("ca -config ca.cnf -revoke leaf.pem -crl_reason keyCompromise");
			Run("ca -config ca.cnf -gencrl -out crl.pem");
			Run("crl -in crl.pem -outform DER -out crl.der");
		}

		public void Run(string Args)
		{
			// Arguments go through sh: relative paths resolve in Dir, and backslash-spaces keep
			// each -subj in one argument.
			var Psi = new ProcessStartInfo("/bin/sh", "-c \"openssl " + Args.Replace("\"", "\\\"") + "\"") { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (var P = Process.Start(Psi))
			{
				// stderr is kept for the failure message.
				string Err = P.StandardError.ReadToEnd();
				P.StandardOutput.ReadToEnd();
				// openssl has 60 seconds to exit.
				Assert.True(P.WaitForExit(60000));
				Assert.True(P.ExitCode == 0, "openssl " + Args + ": " + Err);
			}
		}

		public byte[] Read(string Name)
		{
			return File.ReadAllBytes(Path.Combine(Dir, Name));
		}

		public void Dispose()
		{
			Directory.Delete(Dir, true);
		}
	}

	// X.509 extensions of an openssl certificate read through TElCertificateExtensions and written back.
	public class PkiExtTests : IClassFixture<PkiCertFixture>
	{
		private readonly PkiCertFixture F;

		public PkiExtTests(PkiCertFixture Fixture)
		{
			F = Fixture;
		}

		[Fact]
		public void CertificateExtensionsAreReadAndWrittenAsOpensslWroteThem()
		{
			var Root = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(Root.LoadFromBuffer(F.Read("leaf.der")));
			// Field 0 is the certificate and its field 0 is the TBSCertificate.
			var Tbs = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Root.GetField(0)).GetField(0);
			// The extensions are the last TBS field, an explicit [3] wrapping the SEQUENCE.
			var List = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tbs.GetField(Tbs.Count - 1)).GetField(0);
			var E = new TElCertificateExtensions();
			Assert.True(E.LoadFromTag(List));
			Assert.Equal(1, E.OtherCount);
			Assert.True(E.BasicConstraints.Critical && !E.BasicConstraints.CA && E.KeyUsage.Critical);
			Assert.True(E.ExtendedKeyUsage.ServerAuthentication && E.ExtendedKeyUsage.ClientAuthentication && E.ExtendedKeyUsage.TotalUsageCount == 2);
			var San = E.SubjectAlternativeName.Content;
			Assert.Equal(new[] { TSBGeneralName.gnDNSName, TSBGeneralName.gnRFC822Name, TSBGeneralName.gnIPAddress, TSBGeneralName.gnUniformResourceIdentifier }, Enumerable.Range(0, San.Count).Select(i => San[i].NameType).ToArray());
			Assert.Equal("192.0.2.7", San[2].IpAddress);
			// The search begins at index 1 and returns -1 when nothing matches.
			Assert.Equal(2, San.FindNameByType(TSBGeneralName.gnIPAddress, 1));
			Assert.Equal(-1, San.FindNameByType(TSBGeneralName.gnDirectoryName, 0));
			Assert.Equal("http://crl.example.com/ca.crl", E.CRLDistributionPoints[0].Name[0].UniformResourceIdentifier);
			Assert.Equal("http://ocsp.example.com/", E.AuthorityInformationAccess[0].AccessLocation.UniformResourceIdentifier);
			// each value written again is the one openssl wrote
			var Written = TElASN1ConstrainedTag.CreateInstance();
			E.SaveToTag(Written);
			Assert.Equal(List.Count, Written.Count);
			for (int I = 0; I < List.Count; I++)
			{
				var Orig = (TElASN1ConstrainedTag)List.GetField(I);
				byte[] Oid = ((TElASN1SimpleTag)Orig.GetField(0)).Content;
				byte[] Value = ((TElASN1SimpleTag)Orig.GetField(Orig.Count - 1)).Content;
				// Extensions are matched by OID rather than position, so a different order on save
				// does not fail.
				var Again = Enumerable.Range(0, Written.Count).Select(j => (TElASN1ConstrainedTag)Written.GetField(j)).Single(t => ((TElASN1SimpleTag)t.GetField(0)).Content.SequenceEqual(Oid));
				Assert.Equal(Value, ((TElASN1SimpleTag)Again.GetField(Again.Count - 1)).Content);
				// Equal counts mean a critical flag is written only where openssl wrote one.
				Assert.Equal(Orig.Count, Again.Count);
			}
			// name constraints of a CA, against the leaf's names and others
			var NcRoot = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(NcRoot.LoadFromBuffer(F.Read("nc.der")));
			var NcTbs = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)NcRoot.GetField(0)).GetField(0);
			var NcList = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)NcTbs.GetField(NcTbs.Count - 1)).GetField(0);
			var Nc = new TElCertificateExtensions();
			Assert.True(Nc.LoadFromTag(NcList));
			Assert.True((Nc.Included & (int)SBX509.TSBExtensionIncludedFlags.eiNameConstraints) != 0);
			Assert.Equal(new[] { 3, 1 }, new[] { Nc.NameConstraints.PermittedCount, Nc.NameConstraints.ExcludedCount });
			Assert.True(Nc.NameConstraints.AreNamesAcceptable(null, San));
			TElGeneralNames Dns(string D) { var G = new TElGeneralNames(); G.Add(); G[0].NameType = TSBGeneralName.gnDNSName; G[0].DNSName = D; return G; }
			Assert.False(Nc.NameConstraints.AreNamesAcceptable(null, Dns("bad.example.com")));
			Assert.False(Nc.NameConstraints.AreNamesAcceptable(null, Dns("example.org")));
			// Permitted DNS names cover subdomains of any depth.
			Assert.True(Nc.NameConstraints.AreNamesAcceptable(null, Dns("a.b.example.com")));
			var NcOrig = (TElASN1ConstrainedTag)NcList.GetField(Enumerable.Range(0, NcList.Count).Single(i => ((TElASN1SimpleTag)((TElASN1ConstrainedTag)NcList.GetField(i)).GetField(0)).Content.SequenceEqual((byte[])SBX509Ext.__Global.SB_CERT_OID_NAME_CONSTRAINTS)));
			// Value must be the exact DER content openssl wrote.
			Assert.Equal(((TElASN1SimpleTag)NcOrig.GetField(NcOrig.Count - 1)).Content, Nc.NameConstraints.Value);
			// a directory name and an IPv6 address survive a round of their own
			var Names = new TElGeneralNames();
			Names.Add();
			Names[0].NameType = TSBGeneralName.gnDirectoryName;
			// Tag 0x0C is UTF8String.
			Names[0].DirectoryName.Add(SBConstants.__Global.SB_CERT_OID_COMMON_NAME, SBUtils.__Global.BytesOfString("Test CA"), 0x0C);
			Names.Add();
			Names[1].IpAddress = "2001:db8::1";
			Names[1].NameType = TSBGeneralName.gnIPAddress;
			var T = TElASN1ConstrainedTag.CreateInstance();
			Names.SaveToTag(T);
			byte[] Der = null; int Size = 0;
			// The first call, with a null buffer, only reports the size and the second writes.
			T.SaveToBuffer(ref Der, ref Size); Der = new byte[Size]; T.SaveToBuffer(ref Der, ref Size);
			var R = TElASN1ConstrainedTag.CreateInstance();
			Assert.True(R.LoadFromBuffer(Der));
			var Back = new TElGeneralNames();
			Back.LoadFromTag((TElASN1ConstrainedTag)R.GetField(0));
			Assert.True(Back.Equals(Names));
			// The address reads back in lowercase compressed form.
			Assert.Equal("2001:db8::1", Back[1].IpAddress);
		}
	}
}
