using System;
using System.Runtime.InteropServices;
using SBConstants;

namespace SBCryptoProv
{
	/// <summary>
	/// Names of key properties (SB_KEYPROP_*) and context properties (SB_CTXPROP_*) that keys and
	/// contexts take through GetKeyProp/SetKeyProp and TElCPParameters.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class __Global
	{
		/// <summary>
		/// Declared static readonly, not const, because C# const accepts only built-in types and
		/// TByteArrayConst is built from a string through a conversion.
		/// </summary>
		public static readonly TByteArrayConst SB_KEYPROP_DH_G = (TByteArrayConst)"dh-g";
		public static readonly TByteArrayConst SB_KEYPROP_DH_P = (TByteArrayConst)"dh-p";
		public static readonly TByteArrayConst SB_KEYPROP_DH_PEER_Y = (TByteArrayConst)"dh-peer-y";
		public static readonly TByteArrayConst SB_KEYPROP_DH_X = (TByteArrayConst)"dh-x";
		public static readonly TByteArrayConst SB_KEYPROP_EC_A = (TByteArrayConst)"ec-a";
		public static readonly TByteArrayConst SB_KEYPROP_EC_B = (TByteArrayConst)"ec-b";
		public static readonly TByteArrayConst SB_KEYPROP_EC_BP = (TByteArrayConst)"ec-bp";
		public static readonly TByteArrayConst SB_KEYPROP_EC_COMPRESS_POINTS = (TByteArrayConst)"ec-compress-points";
		public static readonly TByteArrayConst SB_KEYPROP_EC_CURVE = (TByteArrayConst)"ec-curve";
		public static readonly TByteArrayConst SB_KEYPROP_EC_CURVE_INT = (TByteArrayConst)"ec-curve-int";
		public static readonly TByteArrayConst SB_KEYPROP_EC_D = (TByteArrayConst)"ec-d";
		public static readonly TByteArrayConst SB_KEYPROP_EC_FIELD = (TByteArrayConst)"ec-field";
		public static readonly TByteArrayConst SB_KEYPROP_EC_FIELD_BITS = (TByteArrayConst)"ec-field-bits";
		public static readonly TByteArrayConst SB_KEYPROP_EC_FIELD_INT = (TByteArrayConst)"ec-field-int";
		public static readonly TByteArrayConst SB_KEYPROP_EC_FIELD_TYPE = (TByteArrayConst)"ec-field-type";
		public static readonly TByteArrayConst SB_KEYPROP_EC_FIELD_TYPE_INT = (TByteArrayConst)"ec-field-type-int";
		public static readonly TByteArrayConst SB_KEYPROP_EC_H = (TByteArrayConst)"ec-h";
		public static readonly TByteArrayConst SB_KEYPROP_EC_HYBRID_POINTS = (TByteArrayConst)"ec-hybrid-points";
		public static readonly TByteArrayConst SB_KEYPROP_EC_K1 = (TByteArrayConst)"ec-k1";
		public static readonly TByteArrayConst SB_KEYPROP_EC_K2 = (TByteArrayConst)"ec-k2";
		public static readonly TByteArrayConst SB_KEYPROP_EC_K3 = (TByteArrayConst)"ec-k3";
		public static readonly TByteArrayConst SB_KEYPROP_EC_M = (TByteArrayConst)"ec-m";
		public static readonly TByteArrayConst SB_KEYPROP_EC_N = (TByteArrayConst)"ec-n";
		public static readonly TByteArrayConst SB_KEYPROP_EC_P = (TByteArrayConst)"ec-p";
		public static readonly TByteArrayConst SB_KEYPROP_EC_Q = (TByteArrayConst)"ec-q";
		public static readonly TByteArrayConst SB_KEYPROP_EC_QX = (TByteArrayConst)"ec-qx";
		public static readonly TByteArrayConst SB_KEYPROP_EC_QY = (TByteArrayConst)"ec-qy";
		public static readonly TByteArrayConst SB_KEYPROP_EC_SEED = (TByteArrayConst)"ec-seed";
		public static readonly TByteArrayConst SB_KEYPROP_EC_SUBGROUP_BITS = (TByteArrayConst)"ec-subgroup-bits";
		public static readonly TByteArrayConst SB_KEYPROP_EC_X = (TByteArrayConst)"ec-x";
		public static readonly TByteArrayConst SB_KEYPROP_EC_Y = (TByteArrayConst)"ec-y";
		public static readonly TByteArrayConst SB_KEYPROP_ELGAMAL_G = (TByteArrayConst)"elgamal-g";
		public static readonly TByteArrayConst SB_KEYPROP_ELGAMAL_P = (TByteArrayConst)"elgamal-p";
		public static readonly TByteArrayConst SB_KEYPROP_ELGAMAL_X = (TByteArrayConst)"elgamal-x";
		public static readonly TByteArrayConst SB_KEYPROP_ELGAMAL_Y = (TByteArrayConst)"elgamal-y";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_1994_A = (TByteArrayConst)"gost-r3410-1994-a";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_1994_P = (TByteArrayConst)"gost-r3410-1994-p";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_1994_Q = (TByteArrayConst)"gost-r3410-1994-q";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_1994_X = (TByteArrayConst)"gost-r3410-1994-x";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_1994_Y = (TByteArrayConst)"gost-r3410-1994-y";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET = (TByteArrayConst)"gost-r3410-digest-paramset";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_ENCRYPTION_PARAMSET = (TByteArrayConst)"gost-r3410-encryption-paramset";
		public static readonly TByteArrayConst SB_KEYPROP_GOST_R3410_PARAMSET = (TByteArrayConst)"gost-r3410-paramset";
		/// <summary>
		/// This is the key-level name. Its context-level counterpart is SB_CTXPROP_HASH_ALGORITHM
		/// below, and the two are not interchangeable.
		/// </summary>
		public static readonly TByteArrayConst SB_KEYPROP_HASH_ALGORITHM = (TByteArrayConst)"hash-algorithm";
		public static readonly TByteArrayConst SB_CTXPROP_GOSTR3411_1994_PARAMSET = (TByteArrayConst)"ctx-gostr3411-1994-paramset";
		/// <summary>
		/// Context property names carry the ctx- prefix. This keeps ctx-hash-algorithm distinct
		/// from the key property hash-algorithm, so a name never belongs to both a key and a
		/// context.
		/// </summary>
		public static readonly TByteArrayConst SB_CTXPROP_HASH_ALGORITHM = (TByteArrayConst)"ctx-hash-algorithm";
	}

	/// <summary>
	/// Unit and Global add no members of their own. They inherit the static fields of __Global, so
	/// each constant can also be reached as Unit.Name or Global.Name.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Global : __Global
	{
	}
}
