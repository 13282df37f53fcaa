using System;
using System.IO;
using System.Text;
using SBX509;
using SBX509Ext;

// Prints the subject, issuer, validity and extensions of a certificate file (DER or PEM).
class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 1)
		{
			Console.Error.WriteLine("usage: CertificateInfo.exe CERTIFICATE-FILE");
			// Exit codes are 2 for wrong usage, 1 when the file holds no certificate, and 0 after
			// printing.
			return 2;
		}
		byte[] Data = File.ReadAllBytes(args[0]);
		TElX509Certificate Cert = new TElX509Certificate();
		try
		{
			// Only the first 64 bytes are searched for a PEM header. Math.Min keeps a shorter
			// file, even an empty one, in range, and anything without the header is loaded as DER.
			if (Encoding.ASCII.GetString(Data, 0, Math.Min(Data.Length, 64)).Contains("-----BEGIN"))
			{
				if (Cert.LoadFromBufferPEM(Data, "") != 0)
				{
					Console.Error.WriteLine("not a PEM certificate: " + args[0]);
					return 1;
				}
			}
			else
				Cert.LoadFromBuffer(Data);
		}
		catch (EElCertificateError)
		{
			Console.Error.WriteLine("not a certificate: " + args[0]);
			return 1;
		}

		Console.WriteLine("Subject:    " + Cert.SubjectRDN.SaveToDNString());
		Console.WriteLine("Issuer:     " + Cert.IssuerRDN.SaveToDNString());
		Console.WriteLine("Valid from: " + Cert.ValidFrom.ToString("u"));
		Console.WriteLine("Valid to:   " + Cert.ValidTo.ToString("u"));
		Console.WriteLine("Extensions:");
		TElCertificateExtensions Ext = Cert.Extensions;
		foreach (TSBExtensionIncludedFlags Flag in Enum.GetValues(typeof(TSBExtensionIncludedFlags)))
			if ((Ext.Included & (int)Flag) != 0)
				Console.WriteLine("  " + Flag.ToString().Substring(2));
		if ((Ext.Included & (int)TSBExtensionIncludedFlags.eiBasicConstraints) != 0)
			Console.WriteLine("    CA: " + Ext.BasicConstraints.CA);
		if ((Ext.Included & (int)TSBExtensionIncludedFlags.eiSubjectAlternativeName) != 0)
		{
			TElGeneralNames Names = Ext.SubjectAlternativeName.Content;
			for (int i = 0; i < Names.Count; i++)
				if (Names[i].NameType == TSBGeneralName.gnDNSName)
					Console.WriteLine("    DNS: " + Names[i].DNSName);
		}
		for (int i = 0; i < Ext.OtherCount; i++)
			Console.WriteLine("  " + SBStrUtils.__Global.OIDToStr(Ext.get_OtherExtensions(i).OID) + (Ext.get_OtherExtensions(i).Critical ? " (critical)" : ""));
		return 0;
	}
}
