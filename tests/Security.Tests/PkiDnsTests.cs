using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using SBDNSSECTypes;

namespace Security.Tests
{
	// DNS resource records and DNSSEC signatures of 003_SBAttrCert (SBDNSSECTypes, SBDNSSECUtils).
	public class PkiDnsTests
	{
		// Writes a record (owner, type, class, TTL, RDATA length, RDATA) and reads it back into a fresh one.
		private static T RoundTrip<T>(T Rec) where T : TElDNSResourceRecord, new()
		{
			Rec.ResourceClass = 1;
			Rec.Prepare(Rec.Name, 3600);
			byte[] Wire = Rec.Data;
			T Back = new T();
			Back.Name = Rec.Name;
			ushort Off = (ushort)(Rec.Name.Length + 2 + 8);
			Assert.Equal(Rec.ResourceCode, SBUtils.__Global.SwapUInt16(Wire, Off - 8));
			Back.Read(Wire, ref Off);
			Assert.Equal(Wire.Length, Off);
			return Back;
		}

		[Fact]
		public void EachRecordTypeIsWrittenAndReadBack()
		{
			var A = RoundTrip(new TElDNSIPv4AddressRecord { Name = "www.example.com", Address = "192.0.2.7" });
			Assert.Equal("192.0.2.7", A.Address);
			Assert.Equal("ns1.example.com", RoundTrip(new TElDNSNameServerRecord { Name = "example.com", HostName = "ns1.example.com" }).HostName);
			Assert.Equal("web.example.com", RoundTrip(new TElDNSCanonicalNameRecord { Name = "www.example.com", Domain = "web.example.com" }).Domain);
			var Soa = RoundTrip(new TElDNSStartOfAuthorityRecord { Name = "example.com", Server = "ns1.example.com", Person = "admin.example.com", Serial = 2024010101, Refresh = 7200, RefreshRetry = 900, Expire = 1209600, MinimumTTL = 300 });
			Assert.Equal(new object[] { "ns1.example.com", "admin.example.com", 2024010101u, 7200u, 900u, 1209600u, 300u }, new object[] { Soa.Server, Soa.Person, Soa.Serial, Soa.Refresh, Soa.RefreshRetry, Soa.Expire, Soa.MinimumTTL });
			var Wks = new TElDNSWellKnownServiceRecord { Name = "example.com", Address = "192.0.2.1", Protocol = 6 };
			Wks[25] = true; Wks[80] = true;
			Wks = RoundTrip(Wks);
			Assert.True(Wks[25] && Wks[80] && !Wks[81] && !Wks[500]);
			Assert.Equal("7.2.0.192.in-addr.arpa", RoundTrip(new TElDNSDomainNamePointerRecord { Name = "host.example.com", Domain = "7.2.0.192.in-addr.arpa" }).Domain);
			var Hinfo = RoundTrip(new TElDNSHostInfoRecord { Name = "host.example.com", CPU = "ARM64", OS = "Linux" });
			Assert.Equal("ARM64/Linux", Hinfo.CPU + "/" + Hinfo.OS);
			var Minfo = RoundTrip(new TElDNSMailInfoRecord { Name = "list.example.com", MailboxForErrors = "errors.example.com", ResponsibleMailbox = "owner.example.com" });
			Assert.Equal("errors.example.com/owner.example.com", Minfo.MailboxForErrors + "/" + Minfo.ResponsibleMailbox);
			var Mx = RoundTrip(new TElDNSMailExchangeRecord { Name = "example.com", Preference = 10, Exchange = "mail.example.com" });
			Assert.Equal("10 mail.example.com", Mx.Preference + " " + Mx.Exchange);
			var Txt = new TElDNSTextStringsRecord { Name = "example.com" };
			Txt.Add("v=spf1 -all"); Txt.Add("hello world");
			Txt = RoundTrip(Txt);
			Assert.Equal(new[] { "v=spf1 -all", "hello world" }, new[] { Txt[0], Txt[1] });
			Assert.Equal("2001:db8::8:800:200c:417a", RoundTrip(new TElDNSIPv6AddressRecord { Name = "www.example.com", Address = "2001:DB8::8:800:200C:417A" }).Address);
			var Srv = RoundTrip(new TElDNSServiceLocationRecord { Name = "_sip._tcp.example.com", Priority = 1, Weight = 5, Port = 5060, Target = "sip.example.com" });
			Assert.Equal("sip/tcp/example.com 1 5 5060 sip.example.com", Srv.Service + "/" + Srv.Protocol + "/" + Srv.Domain + " " + Srv.Priority + " " + Srv.Weight + " " + Srv.Port + " " + Srv.Target);
			var Ds = RoundTrip(new TElDNSDelegationSignerRecord { Name = "example.com", KeyTag = 60485, Algorithm = 8, DigestType = 2, Digest = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray() });
			Assert.Equal(new object[] { (ushort)60485, (byte)8, (byte)2, (byte)32 }, new object[] { Ds.KeyTag, Ds.Algorithm, Ds.DigestType, Ds.Digest[31] });
			// RRSIG's Prepare gives the signed part of its RDATA (without the signature)
			var Sig0 = new TElDNSSignatureRecord { Name = "example.com", CoveredType = TSBDNSResourceType.dnsIPv4Address, Algorithm = 8, Labels = 2, OriginalTTL = 3600, Expiration = new DateTime(2030, 1, 2, 3, 4, 5), Inception = new DateTime(2020, 1, 1), KeyTag = 12345, Signer = "example.com", Signature = new byte[] { 1, 2, 3 } };
			Sig0.Prepare(Sig0.Name, 0);
			byte[] SigWire = Be(Sig0.Data.Length + 3, 2).Concat(Sig0.Data).Concat(Sig0.Signature).ToArray();
			var Sig = new TElDNSSignatureRecord { Name = "example.com" };
			ushort SigOff = 0;
			Sig.Read(SigWire, ref SigOff);
			Assert.Equal(new object[] { (ushort)1, (byte)2, new DateTime(2030, 1, 2, 3, 4, 5), (ushort)12345, "example.com", 3 }, new object[] { Sig.CoveredCode, Sig.Labels, Sig.Expiration, Sig.KeyTag, Sig.Signer, Sig.Signature.Length });
			var Key = RoundTrip(new TElDNSPublicKeyRecord { Name = "example.com", Flags = 257, Algorithm = 8, PublicKey = new byte[] { 3, 1, 0, 1, 0xC5, 0x11 } });
			Assert.True(Key.ZoneKey && Key.SecureEntryPoint);
			Assert.Equal(new TElDNSPublicKeyRecord { Flags = 257, Algorithm = 8, PublicKey = new byte[] { 3, 1, 0, 1, 0xC5, 0x11 } }.KeyTag, Key.KeyTag);
			var N3p = RoundTrip(new TElDNSNextSecure3ParamRecord { Name = "example.com", Algorithm = 1, Iterations = 10, Salt = new byte[] { 0xAA, 0xBB } });
			Assert.Equal(new object[] { (byte)1, (ushort)10, 2 }, new object[] { N3p.Algorithm, N3p.Iterations, N3p.Salt.Length });
			// NSEC and NSEC3 keep their type bitmaps as written.
			var Nsec = new TElDNSNextSecureRecord { Name = "a.example.com", NextDomainName = "b.example.com" };
			Nsec[1] = true; Nsec[46] = true;
			Nsec.ResourceClass = 1;
			Nsec.Prepare(Nsec.Name, 300);
			Assert.True(Nsec[46] && Nsec.get_ResourceByType(TSBDNSResourceType.dnsIPv4Address) && !Nsec[2]);
			// RFC 4034 4.1.2: window 0, 6 bytes, A (1) and RRSIG (46)
			Assert.Equal(Name("b.example.com").Concat(new byte[] { 0, 6, 0x40, 0, 0, 0, 0, 2 }), Nsec.Data.Skip(Nsec.Data.Length - 23));
			// NSEC3 with one low type code: a 1-byte bitmap in window 0
			var Nsec3 = new TElDNSNextSecure3Record { Name = "a.example.com", NextOwnerName = new byte[] { 0xCC } };
			Nsec3[1] = true;
			Nsec3.Prepare(Nsec3.Name, 300);
			Assert.Equal(new byte[] { 1, 0xCC, 0, 1, 0x40 }, Nsec3.Data.Skip(Nsec3.Data.Length - 5));
			Assert.Throws<SBDNSSECUtils.EElDNSSECError>(() => new TElDNSIPv4AddressRecord { Name = "x", Address = "300.1.1.1" }.Prepare("x", 1));
		}

		// New DNSSEC records carry their own type: a set finds an RRSIG and copies a DS whole.
		[Fact]
		public void NewDnssecRecordsCarryTheirOwnTypeInASet()
		{
			var Set = new TElDNSResourceRecordSet();
			Set.Add(new TElDNSSignatureRecord { Name = "example.com", CoveredType = TSBDNSResourceType.dnsIPv4Address });
			Assert.Equal(0, Set.FindSignature("example.com", TSBDNSResourceType.dnsIPv4Address, 0));
			var Ds = Set[Set.AddCopy(new TElDNSDelegationSignerRecord { Name = "example.com", KeyTag = 60485 })] as TElDNSDelegationSignerRecord;
			Assert.Equal(60485, Ds.KeyTag);
		}

		// Canonical RRset bytes of RFC 4034 3.1.8.1, built by hand: RRSIG RDATA without the signature, then the records in order.
		private static byte[] Name(string N)
		{
			var Ms = new MemoryStream();
			foreach (string L in N.Split('.')) { Ms.WriteByte((byte)L.Length); Ms.Write(Encoding.ASCII.GetBytes(L), 0, L.Length); }
			Ms.WriteByte(0);
			return Ms.ToArray();
		}

		private static byte[] Be(long V, int Len)
		{
			return Enumerable.Range(0, Len).Select(i => (byte)(V >> (8 * (Len - 1 - i)))).ToArray();
		}

		// Two A records and their RRSIG by Key; Sign gets the canonical bytes of RFC 4034 3.1.8.1.
		private static TElDNSResourceRecordSet SignedSet(TElDNSPublicKeyRecord Key, Func<byte[], byte[]> Sign)
		{
			var Set = new TElDNSResourceRecordSet();
			foreach (string Ip in new[] { "192.0.2.20", "192.0.2.3" })
			{
				var A = (TElDNSIPv4AddressRecord)Set.Add(TSBDNSResourceType.dnsIPv4Address);
				A.Name = "WWW.example.com"; A.ResourceClass = 1; A.TimeToLive = 60; A.Address = Ip;
			}
			var Sig = (TElDNSSignatureRecord)Set.Add(TSBDNSResourceType.dnsSignature);
			DateTime Inc = new DateTime(DateTime.UtcNow.Year - 1, 1, 1, 0, 0, 0, DateTimeKind.Utc), Exp = Inc.AddYears(3);
			Sig.Name = "www.example.com"; Sig.ResourceClass = 1; Sig.CoveredType = TSBDNSResourceType.dnsIPv4Address; Sig.Algorithm = Key.Algorithm; Sig.Labels = 3;
			Sig.OriginalTTL = 3600; Sig.Inception = Inc; Sig.Expiration = Exp; Sig.KeyTag = Key.KeyTag; Sig.Signer = "example.com";
			long Epoch(DateTime D) => (long)(D - new DateTime(1970, 1, 1)).TotalSeconds;
			byte[] Signed = Be(1, 2).Concat(new byte[] { Key.Algorithm, 3 }).Concat(Be(3600, 4)).Concat(Be(Epoch(Exp), 4)).Concat(Be(Epoch(Inc), 4)).Concat(Be(Key.KeyTag, 2)).Concat(Name("example.com"))
				.Concat(new[] { "192.0.2.3", "192.0.2.20" }.SelectMany(Ip => Name("www.example.com").Concat(Be(1, 2)).Concat(Be(1, 2)).Concat(Be(3600, 4)).Concat(Be(4, 2)).Concat(Ip.Split('.').Select(byte.Parse)))).ToArray();
			Sig.Signature = Sign(Signed);
			return Set;
		}

		[Fact]
		public void RrsigOverAnRrsetVerifiesWithItsDnskey()
		{
			using (var Rsa = new RSACryptoServiceProvider(1024))
			using (var Dsa = new DSACryptoServiceProvider(1024))
			{
				RSAParameters P = Rsa.ExportParameters(false);
				var Key = new TElDNSPublicKeyRecord { Name = "example.com", Flags = 256, Protocol = 3, Algorithm = 8, PublicKey = new[] { (byte)P.Exponent.Length }.Concat(P.Exponent).Concat(P.Modulus).ToArray() };
				var Set = SignedSet(Key, D => Rsa.SignData(D, "SHA256"));
				var Sig = (TElDNSSignatureRecord)Set[2];
				Assert.Equal(0, Set.Verify(Sig, Key));
				// a changed record, or a key of another tag, fails
				((TElDNSIPv4AddressRecord)Set[0]).Address = "192.0.2.21";
				Assert.Equal(SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_SIGNATURE, Set.Verify(Sig, Key));
				Key.Flags = 257;
				Assert.Equal(SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_KEY, Set.Verify(Sig, Key));
				// DSA (RFC 2536): key T, Q, P, G, Y; signature T, R, S
				DSAParameters Q = Dsa.ExportParameters(false);
				byte T = (byte)((Q.P.Length - 64) / 8);
				var DKey = new TElDNSPublicKeyRecord { Name = "example.com", Flags = 256, Protocol = 3, Algorithm = 3, PublicKey = new[] { T }.Concat(Q.Q).Concat(Q.P).Concat(Q.G).Concat(Q.Y).ToArray() };
				var DSet = SignedSet(DKey, D => new[] { T }.Concat(Dsa.SignData(D)).ToArray());
				Assert.Equal(0, DSet.Verify((TElDNSSignatureRecord)DSet[2], DKey));
				((TElDNSIPv4AddressRecord)DSet[1]).Address = "192.0.2.4";
				Assert.Equal(SBDNSSECConsts.__Global.SB_DNS_VERIFY_INVALID_SIGNATURE, DSet.Verify((TElDNSSignatureRecord)DSet[2], DKey));
			}
		}
	}
}
