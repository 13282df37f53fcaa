/*
 * Three SASL client mechanisms built on TElSASLClient. Each turns a server challenge into a
 * response through ProcessChallenge and reports completion through GetComplete. The DIGEST-MD5
 * client parses the comma-separated challenge into name/value records and builds the digest
 * response in HTTP or SASL form depending on HTTPAuth; it caches the bytes so repeat calls return
 * them. The NTLM client hands each challenge to the SBHTTPAuth conversation state it keeps for its
 * lifetime. The XOAUTH2 client sends the user name and bearer token first and treats any later
 * challenge as a JSON error report. Credentials live in the base class's named-value indexer, and
 * each class has a singleton MetaClass that can create new instances.
 */
namespace SBSASL
{

using System;
using SBStringList;
using SBUtils;
using System.Globalization;
using System.Collections;
using System.Runtime.InteropServices;


using SBHTTPAuth;

using SBHTTPSConstants;

using SBStrUtils;

using SBRandom;

using SBHashFunction;
using SBJSON;


//******************************************************************************

// TElSASLDigestMD5Client

//******************************************************************************

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] public class TElSASLDigestMD5Client : TElSASLClient
{
	/// <summary>
	/// Counts successful responses; together with FMore it makes GetComplete true after the first
	/// one.
	/// </summary>
	internal int FStep;
	internal bool FMore;
	/// <summary>
	/// A nonzero value is a 1-based index into HTTPCommandStrings; 0 selects CustomRequestMethod
	/// instead.
	/// </summary>
	internal int FReqMethod;
	/// <summary>
	/// Last server nonce seen. A different nonce produces a fresh client nonce and resets the count
	/// to 1.
	/// </summary>
	internal string FSNonce;
	internal string FCNonce;
	internal int FCNonceCount;
	internal string FCRequest;
	/// <summary>
	/// Response bytes from the last successful ProcessChallenge. Once this is non-empty, every
	/// later call returns a copy of it without parsing the challenge.
	/// </summary>
	internal byte[] FCached;
	internal bool FHTTPAuth;
	/// <summary>
	/// Splits the challenge on commas, skipping empty pieces. It keeps only pieces that
	/// StringSplitPV divides into a name and a value, and trims both. Outer quotes are stripped
	/// only when the value is longer than 3 characters: "ab" (4 chars) becomes ab, while "a" keeps
	/// its quotes. The tokenizer is freed even if parsing throws.
	/// </summary>
	internal ArrayList ParseParamsLine(string Params)
	{
		ArrayList Result = default(ArrayList);
		string s = null;
		Result = new ArrayList();
		ParamRecord aRec = default(ParamRecord);
		string Name = null;
		string Value = null;
		TElStringTokenizer Toks = new TElStringTokenizer();
		try
		{
			Toks.ReturnEmptyTokens = false;
			Toks.Delimiters = ",";
			Toks.SourceString = Params;
			while (true)
			{
                if (!Toks.GetNext(ref s))
                {
                    break;
                }
				if (SBStrUtils.__Global.StringSplitPV(s, out Name, out Value))
				{
					aRec = new ParamRecord();
					aRec.Name = Name.Trim();
					aRec.Value = Value.Trim();
					if (aRec.Value.Length > 3 && aRec.Value.Substring(0, 1) == "\"" && aRec.Value.Substring(aRec.Value.Length - 1, 1) == "\"")
					{
						aRec.Value = aRec.Value.Substring(1, aRec.Value.Length - 2);
					}
					Result.Add(aRec);
				}
			}
		}
		finally
		{
			object _o1 = Toks;
			SBUtils.__Global.FreeAndNil(ref _o1);
			Toks = (TElStringTokenizer)_o1;
		}
		return Result;
	}
	
	/// <summary>
	/// Returns the index of the first record whose name matches ParamName, ignoring case under the
	/// invariant culture, or -1 when none does. With duplicate names the earliest wins.
	/// </summary>
	internal int GetParamsPos(string ParamName, ref ArrayList Params)
	{
		int Result = 0;
		Result = 0;
		while (!(Result >= Params.Count || ((ParamRecord)(Params[Result])).Name.ToLower(CultureInfo.InvariantCulture) == ParamName.ToLower(CultureInfo.InvariantCulture)))
        {
            Result++;
        }
		
		if (Result == Params.Count)
        {
            Result = -1;
        }

		return Result;
	}
	
	internal string GetPassword()
	{
		
		return this["Password"];
	}
	
	internal string GetUserName()
	{
		
		return this["UserName"];
	}
	
	internal string GetURI()
	{
		
		return this["URI"];
	}
	
	internal void SetPassword(string AValue)
	{
		
		this["Password"] = AValue;
	}
	
	internal void SetUserName(string AValue)
	{
		
		this["UserName"] = AValue;
	}
	
	internal void SetURI(string AValue)
	{
		
		this["URI"] = AValue;
	}
	
	protected internal override bool GetComplete()
	{
		bool Result = false;
		Result = (FStep >= 1) && !FMore;
		return Result;
	}
	
	protected internal override string GetMechanismName()
	{
		string Result = null;
		Result = "DIGEST-MD5";
		return Result;
	}
	
	/// <summary>
	/// Starts in HTTP form with request method 1, the first entry of HTTPCommandStrings, and with
	/// no cached response.
	/// </summary>
	public TElSASLDigestMD5Client() : base()
	{
		FStep = 0;
		FMore = true;
		FReqMethod = 1;
		FCNonce = "";
		FSNonce = "";
		FCNonceCount = 0;
		FCRequest = "";
		FCached = SBUtils.__Global.EmptyArray();
		FHTTPAuth = true;
	}

	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FSNonce);
		SBUtils.__Global.ReleaseString(ref FCNonce);
		SBUtils.__Global.ReleaseString(ref FCRequest);
		SBUtils.__Global.ReleaseArray(ref FCached);
		base.Destroy();
	}
	
	/// <summary>
	/// Builds the response text field by field while computing the digest. If realm or nonce is
	/// missing, it returns early with Response at its initial value and no state changed, so
	/// GetComplete stays false.
	/// </summary>
	public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
	{
		TElSASLDigestMD5Client _ = this;
		byte[] bInt0 = null;
		byte[] Resp1 = null;
		byte[] Resp2 = null;
		ArrayList Params = null;
		int Pos = 0;
		string chStr = SBUtils.__Global.StringOfBytes(Challenge);
		string NextResp = null;
		string Algorithm = null;
		string qop = null;
		string cnc = null;
		string HA2 = null;
		string Nonce = null;
		object hf = null;
		Response = SBUtils.__Global.BytesOfString(null);
		int tmp0 = 0;
		if (FCached != null)
		{
			tmp0 = FCached.Length;
		}
		else
		{
			tmp0 = 0;
		}
		if (tmp0 > 0)
		{
			Response = SBStrUtils.__Global.SBCopy(FCached);
			return;
		}

		Params = _.ParseParamsLine(chStr);
		NextResp = "username=\"" + _.UserName + "\", ";
		if ((Pos = _.GetParamsPos("realm", ref Params)) == -1)
		{
            return;
		}

		NextResp += "realm=\"" + ((ParamRecord)Params[Pos]).Value + "\", ";
		if ((Pos = _.GetParamsPos("nonce", ref Params)) == -1)
		{
            return;
		}

		NextResp += "nonce=\"" + ((ParamRecord)Params[Pos]).Value + "\", ";
		// A new server nonce starts 4 fresh random bytes, converted by BinaryToString, lowercased
		// and left-padded with zeros to 8 characters, with the count set to 1. The same nonce
		// again only raises the count.
		if (FSNonce != ((ParamRecord)Params[Pos]).Value)
		{
			FSNonce = ((ParamRecord)Params[Pos]).Value;
			FCNonceCount = 1;
			SBUtils.__Global.SetLength(ref bInt0, 4);
			SBRandom.__Global.SBRndGenerate(bInt0, 0, 4);
			FCNonce = SBUtils.__Global.BinaryToString(bInt0).ToLower(CultureInfo.InvariantCulture);
			while (FCNonce.Length < 8)
            {
                FCNonce = "0" + FCNonce;
            }
		}
		else
		{
			FCNonceCount++;
		}

		// The HTTP form names the field uri and the SASL form names it digest-uri; both take
		// RequestURI.
		if (_.HTTPAuth)
		{
			NextResp += "uri=\"" + _.RequestURI + "\", ";
		}
		else
		{
			NextResp += "digest-uri=\"" + _.RequestURI + "\", ";
		}

		if ((Pos = _.GetParamsPos("opaque", ref Params)) >= 0)
		{
            NextResp += "opaque=\"" + ((ParamRecord)Params[Pos]).Value + "\", ";
		}

		// An auth entry anywhere in the list wins; otherwise the first listed entry is taken. For
		// example, "auth-int,auth" gives auth, "auth-int,auth-conf" gives auth-int, and a missing
		// qop gives an empty string that leaves out the nc, cnonce and qop fields.
		if ((Pos = _.GetParamsPos("qop", ref Params)) != -1)
		{
			if ((("," + ((ParamRecord)Params[Pos]).Value + ",").IndexOf("auth,") >= 0))
            {
                qop = "auth";
            }
            else if (((ParamRecord)Params[Pos]).Value.IndexOf(',') >= 0)
            {
                qop = ((ParamRecord)Params[Pos]).Value.Substring(0, ((ParamRecord)Params[Pos]).Value.IndexOf(','));
            }
            else
            {
                qop = ((ParamRecord)Params[Pos]).Value;
            }
		}
		else
		{
            qop = "";
		}

		// Hashes user:realm:password. From here on, the variable Nonce holds the lowercase text of
		// this first digest, not the server nonce.
		Pos = _.GetParamsPos("realm", ref Params);
		Resp1 = SBUtils.__Global.BytesOfString(_.UserName + ":" + ((ParamRecord)Params[Pos]).Value + ":" + _.Password);

        hf = new TElHashFunction(28930, (SBCryptoProv.TElCustomCryptoProvider)null);
		((TElHashFunction)hf).Update(Resp1);
		Resp1 = ((TElHashFunction)hf).Finish();
		Nonce = SBUtils.__Global.BinaryToString(Resp1).ToLower(CultureInfo.InvariantCulture);
		// For md5-sess, the first digest is hashed again from its raw bytes followed by
		// :nonce:cnonce. The algorithm field is echoed only in HTTP form.
		if ((Pos = _.GetParamsPos("algorithm", ref Params)) != -1 && ((ParamRecord)Params[Pos]).Value.ToLower(CultureInfo.InvariantCulture) == "md5-sess")
		{
			if (FHTTPAuth)
			{
                NextResp += "algorithm=\"" + ((ParamRecord)Params[Pos]).Value + "\", ";
			}

			Pos = _.GetParamsPos("nonce", ref Params);
			Nonce = ":" + ((ParamRecord)Params[Pos]).Value + ":" + FCNonce;
			((TElHashFunction)hf).Reset();
			((TElHashFunction)hf).Update(Resp1);
			((TElHashFunction)hf).Update(SBUtils.__Global.BytesOfString(Nonce));
			Nonce = SBUtils.__Global.BinaryToString(((TElHashFunction)hf).Finish()).ToLower(CultureInfo.InvariantCulture);
		}

		((TElHashFunction)hf).Reset();
		// The second hash input is METHOD:uri in HTTP form. In SASL form it is AUTHENTICATE:uri,
		// with 32 zeros appended for auth-int and auth-conf, and it stays empty when qop is absent
		// or not recognised.
		if (FHTTPAuth)
		{
			if (_.RequestMethod != 0)
            {
                Algorithm = SBHTTPSConstants.__Global.HTTPCommandStrings[_.RequestMethod - 1] + ":" + _.RequestURI;
            }
            else
            {
                Algorithm = FCRequest + ":" + _.RequestURI;
            }
		}
		else if (SBStrUtils.__Global.LowerCase(qop) == "auth")
		{
            Algorithm = "AUTHENTICATE:" + _.RequestURI;
		}
		else if (SBStrUtils.__Global.LowerCase(qop) == "auth-int" || SBStrUtils.__Global.LowerCase(qop) == "auth-conf")
		{
            Algorithm = "AUTHENTICATE:" + _.RequestURI + ":00000000000000000000000000000000";
		}
		else
		{
            Algorithm = SBStrUtils.__Global.EmptyString;
		}

		Resp1 = SBUtils.__Global.BytesOfString(Algorithm);
		((TElHashFunction)hf).Update(Resp1);
		SBUtils.__Global.ReleaseArray(ref Resp1);
		HA2 = SBUtils.__Global.BinaryToString(((TElHashFunction)hf).Finish()).ToLower(CultureInfo.InvariantCulture);
		((TElHashFunction)hf).Reset();
		// The final input is first-digest:nonce:, then nc:cnonce:qop: only when qop is present,
		// then the second digest. Resp2 holds the single colon reused as every separator.
		Algorithm = ":";
		Resp1 = SBUtils.__Global.BytesOfString(Nonce);
		((TElHashFunction)hf).Update(Resp1);
		SBUtils.__Global.ReleaseArray(ref Resp1);
		Resp2 = SBUtils.__Global.BytesOfString(Algorithm);
		((TElHashFunction)hf).Update(Resp2);
		Pos = _.GetParamsPos("nonce", ref Params);
		Resp1 = SBUtils.__Global.BytesOfString(((ParamRecord)Params[Pos]).Value);
		((TElHashFunction)hf).Update(Resp1);
		SBUtils.__Global.ReleaseArray(ref Resp1);
		((TElHashFunction)hf).Update(Resp2);
		if (qop != "")
		{
			// The count is written in decimal and left-padded to 8 characters, so count 1 gives
			// 00000001.
			cnc = FCNonceCount.ToString();
			while (cnc.Length < 8)
            {
                cnc = "0" + cnc;
            }

			Resp1 = SBUtils.__Global.BytesOfString(cnc);
			((TElHashFunction)hf).Update(Resp1);
			SBUtils.__Global.ReleaseArray(ref Resp1);
			((TElHashFunction)hf).Update(Resp2);
			Resp1 = SBUtils.__Global.BytesOfString(FCNonce);
			((TElHashFunction)hf).Update(Resp1);
			SBUtils.__Global.ReleaseArray(ref Resp1);
			((TElHashFunction)hf).Update(Resp2);
			Resp1 = SBUtils.__Global.BytesOfString(qop);
			((TElHashFunction)hf).Update(Resp1);
			SBUtils.__Global.ReleaseArray(ref Resp1);
			((TElHashFunction)hf).Update(Resp2);
			NextResp += "qop=" + qop + ", cnonce=\"" + FCNonce + "\", nc=" + cnc + ", ";
		}

		SBUtils.__Global.ReleaseArray(ref Resp2);
		Resp1 = SBUtils.__Global.BytesOfString(HA2);
		((TElHashFunction)hf).Update(Resp1);
		SBUtils.__Global.ReleaseArray(ref Resp1);
		Algorithm = SBUtils.__Global.BinaryToString(((TElHashFunction)hf).Finish()).ToLower(CultureInfo.InvariantCulture);
		object s = hf;
        SBUtils.__Global.FreeAndNil(ref s);
		hf = s;
		// Only the HTTP form quotes the response value.
		if (FHTTPAuth)
		{
			NextResp += "response=\"" + Algorithm + "\"";
		}
		else
		{
            NextResp += "response=" + Algorithm;
		}

		// Caching the response and clearing FMore marks the exchange complete; the next call
		// returns these same bytes.
		Response = SBUtils.__Global.BytesOfString(NextResp);
		FCached = SBStrUtils.__Global.SBCopy(Response);
		FMore = false;
		FStep++;
	}

	/// <summary>
	/// Stored under the key Password through the base class indexer; UserName and RequestURI use
	/// the keys UserName and URI.
	/// </summary>
	public string Password
	{
		get
		{
            TElSASLDigestMD5Client _ = this;
			string result = _.GetPassword();
			return result;
		}
		set
		{
			TElSASLDigestMD5Client _ = this;
            _.SetPassword(value);
		}
	}

	public string UserName
	{
		get
		{
            TElSASLDigestMD5Client _ = this;
            string result = _.GetUserName();
			return result;
		}
		set
		{
			TElSASLDigestMD5Client _ = this;
            _.SetUserName(value);
		}
	}

	public string RequestURI
	{
		get
		{
            TElSASLDigestMD5Client _ = this;
			string result = _.GetURI();
			return result;
		}
		set
		{
			TElSASLDigestMD5Client _ = this;
            _.SetURI(value);
		}
	}

	/// <summary>
	/// A nonzero value selects HTTPCommandStrings[value - 1]; 0 makes ProcessChallenge use
	/// CustomRequestMethod.
	/// </summary>
	public int RequestMethod
	{
		get
		{
			return FReqMethod;
		}
		set
		{
			FReqMethod = value;
		}
	}

	public string CustomRequestMethod
	{
		get
		{
			return FCRequest;
		}
		set
		{
			FCRequest = value;
		}
	}

	/// <summary>
	/// True gives HTTP header syntax. False gives SASL syntax: digest-uri, an unquoted response
	/// value, no algorithm field and the AUTHENTICATE second input.
	/// </summary>
	public bool HTTPAuth
	{
		get
		{
			return FHTTPAuth;
		}
		set
		{
			FHTTPAuth = value;
		}
	}

	public override TElSASLClient.MetaClass GetMetaClass()
    {
        return TElSASLDigestMD5Client.MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] new public class MetaClass : TElSASLClient.MetaClass
    {
        internal static readonly TElSASLDigestMD5Client.MetaClass fInstance;
        public MetaClass() : base() {}
        #region Metaclass instance
        public static new TElSASLDigestMD5Client.MetaClass Instance 
        { 
            get { return fInstance; } 
        }
        public override Type ActualType 
        { 
            get { return typeof(TElSASLDigestMD5Client); } 
        }

        static MetaClass() { 
            fInstance = new TElSASLDigestMD5Client.MetaClass();
        }
        #endregion Metaclass instance
        
        
        #region Metaclass virtual method accessors
        public override object @new() 
        { 
            return (object) new TElSASLDigestMD5Client();
        }
        
        #endregion Metaclass virtual method accessors
    }
}


//******************************************************************************

// TElSASLNTLMClient

//******************************************************************************

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] public class TElSASLNTLMClient : TElSASLClient
{
	/// <summary>
	/// Conversation state from AuthInit. It is passed by reference to every AuthConverse call and
	/// released by AuthTerm in Destroy.
	/// </summary>
	internal AUTH_SEQ FASeq;
	internal int FStep;
	internal bool FMore;
	internal string GetPassword()
	{
		
		return this["Password"];
	}
	
	internal string GetUserName()
	{
		
		return this["UserName"];
	}
	
	internal void SetPassword(string AValue)
	{
		
		this["Password"] = AValue;
	}
	
	internal void SetUserName(string AValue)
	{
		
		this["UserName"] = AValue;
	}
	
	/// <summary>
	/// Up to the second call, completion follows the FMore flag that AuthConverse sets; from the
	/// third call on it is true.
	/// </summary>
	protected internal override bool GetComplete()
	{
		bool Result = false;
		Result = (FStep <= 2) ? !FMore : (bool)true;
		return Result;
	}
	
	protected internal override string GetMechanismName()
	{
		string Result = null;
		Result = "NTLM";
		return Result;
	}
	
	public TElSASLNTLMClient() : base()
	{
		FStep = 0;
		FMore = true;
		SBHTTPAuth.__Global.AuthInit(ref FASeq);
		FASeq.UUEncodeData = false;
	}
	
	public override void Destroy()
	{
		SBHTTPAuth.__Global.AuthTerm(ref FASeq);
		base.Destroy();
	}
	
	/// <summary>
	/// Each call passes the challenge and the current credentials to AuthConverse, which fills
	/// Response and updates FMore.
	/// </summary>
	public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
	{
		TElSASLNTLMClient _ = this;
		SBHTTPAuth.__Global.AuthConverse(ref FASeq, Challenge, out Response, ref FMore, "NTLM", _.GetUserName(), _.GetPassword());
		FStep++;
	}
	
	public string Password
	{
		get
		{
            TElSASLNTLMClient _ = this;
			string result = _.GetPassword();
			return result;
		}
		set
		{
			TElSASLNTLMClient _ = this;
            _.SetPassword(value);
		}
	}

	public string UserName
	{
		get
		{
            TElSASLNTLMClient _ = this;
			string result = _.GetUserName();
			return result;
		}
		set
		{
			TElSASLNTLMClient _ = this;
            _.SetUserName(value);
		}
	}
	
	public override TElSASLClient.MetaClass GetMetaClass()
    {
        return TElSASLNTLMClient.MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] new public class MetaClass : TElSASLClient.MetaClass
    {
        internal static readonly TElSASLNTLMClient.MetaClass fInstance;
        public MetaClass() : base() {}
        #region Metaclass instance
        public static new TElSASLNTLMClient.MetaClass Instance 
        { 
            get { return fInstance; } 
        }
        public override Type ActualType 
        { 
            get { return typeof(TElSASLNTLMClient); } 
        }

        static MetaClass() { 
            fInstance = new TElSASLNTLMClient.MetaClass();
        }
        #endregion Metaclass instance
        
        
        #region Metaclass virtual method accessors
        public override object @new() 
        { 
            return (object) new TElSASLNTLMClient();
        }
        
        #endregion Metaclass virtual method accessors
    }
}


//******************************************************************************

// TElSASLXOAuth2Client

//******************************************************************************

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] public class TElSASLXOAuth2Client : TElSASLClient
{
	/// <summary>
	/// Set as soon as the initial response is built, so GetComplete is already true before the
	/// server answers.
	/// </summary>
	internal bool FComplete;
	internal string GetAccessToken()
	{
		
		return this["AccessToken"];
	}
	
	internal string GetUserName()
	{
		
		return this["UserName"];
	}
	
	internal void SetAccessToken(string Value)
	{
		
		this["AccessToken"] = Value;
	}
	
	internal void SetUserName(string Value)
	{
		
		this["UserName"] = Value;
	}
	
	protected internal override bool GetComplete()
	{
		bool Result = false;
		Result = FComplete;
		return Result;
	}
	
	protected internal override string GetMechanismName()
	{
		string Result = null;
		Result = "XOAUTH2";
		return Result;
	}
	
	public TElSASLXOAuth2Client() : base()
	{
		FComplete = false;
	}

    /// <summary>
    /// The first call sends user=name, a 0x01 byte, auth=Bearer token, then two 0x01 bytes, with
    /// both values read through RequestValue. Any later call parses the challenge as JSON.
    /// Unparsable input, a non-object or an object without a status field raises error 47702;
    /// otherwise it raises 47703 with the status number, so this branch always ends in an
    /// EElSASLError.
    /// </summary>
    public override void ProcessChallenge(byte[] Challenge, out byte[] Response)
    {
        string userName = null;
        string accessToken = null;
        string resp = null;
        TElJsonEntity aEntity = null;
        int status = 0;
        
        if (!FComplete)
        {
            userName = RequestValue("UserName");
            accessToken = RequestValue("AccessToken");

            resp = "user=" + userName + "\x01" + "auth=Bearer "
                + accessToken + "\x01" + "\x01";

            SBUtils.__Global.ReleaseString(ref userName);
            SBUtils.__Global.ReleaseString(ref accessToken);

            Response = SBUtils.__Global.BytesOfString(resp);
            SBUtils.__Global.ReleaseString(ref resp);
            FComplete = true;
        }
        else
        {
            try
            {
                aEntity = TElJsonEntity.Read(Challenge);
            }
            catch (Exception)
            {
                throw new EElSASLError(47702,
                "Failed to parse server response");
            }
            try
            {
                if (!(aEntity is TElJsonObject) || !((aEntity as TElJsonObject).ValueExists("status")))
                {
                    throw new EElSASLError(47702,
                    "Failed to parse server response");
                }
                status = (int)((aEntity as TElJsonObject).GetIntegerValue("status"));
                throw new EElSASLError(47703,
                String.Format("Authentication failed with status {0}", status));
            }
            finally
            {
                // The parsed entity is freed whether or not the checks above throw.
                object _o1 = aEntity;
                SBUtils.__Global.FreeAndNil(ref _o1);
                aEntity = (TElJsonEntity)_o1;
            }
        }
    }

	/// <summary>
	/// Stored under the key AccessToken; ProcessChallenge reads it back through RequestValue with
	/// the same key.
	/// </summary>
	public string AccessToken
	{
		get
		{
            TElSASLXOAuth2Client _ = this;
			string result = _.GetAccessToken();
			return result;
		}
		set
		{
			TElSASLXOAuth2Client _ = this;
            _.SetAccessToken(value);
		}
	}

	public string UserName
	{
		get
		{
            TElSASLXOAuth2Client _ = this;
			string result = _.GetUserName();
			return result;
		}
		set
		{
			TElSASLXOAuth2Client _ = this;
            _.SetUserName(value);
		}
	}
	
	public override TElSASLClient.MetaClass GetMetaClass()
    {
        return TElSASLXOAuth2Client.MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] new public class MetaClass : TElSASLClient.MetaClass
    {
        internal static readonly TElSASLXOAuth2Client.MetaClass fInstance;
        public MetaClass() : base() {}
        #region Metaclass instance
        public static new TElSASLXOAuth2Client.MetaClass Instance 
        { 
            get { return fInstance; } 
        }
        public override Type ActualType 
        { 
            get { return typeof(TElSASLXOAuth2Client); } 
        }

        static MetaClass() { 
            fInstance = new TElSASLXOAuth2Client.MetaClass();
        }
        #endregion Metaclass instance
        
        
        #region Metaclass virtual method accessors
        public override object @new() 
        { 
            return (object) new TElSASLXOAuth2Client();
        }
        
        #endregion Metaclass virtual method accessors
    }
}


//******************************************************************************

// ParamRecord

//******************************************************************************

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] internal class ParamRecord
{
	/// <summary>
	/// One name/value pair from a parsed challenge, trimmed, with outer quotes removed when the
	/// value is longer than 3 characters.
	/// </summary>
	public string Name;
	public string Value;
}
}
