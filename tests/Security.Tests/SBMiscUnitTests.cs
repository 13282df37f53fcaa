using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SBDynStruct;
using SBLicenseManager;
using SBTimer;
using SBUtils;
using Xunit;
using System.Collections.Generic;
using SBDictionary;
using SBExprEval;

namespace Security.Tests
{
	public class SBMiscUnitTests
	{
		private class Packet : TElDynStruct
		{
			public byte B; public int I; public long L; public long Q; public byte[] A; public IntPtr P;
			public Packet() : base(1, 8, 4) { }
			protected override void DoSerialize()
			{
				WriteByte(B); WriteInt(I); WriteLongInt(L); WriteInt64(Q); WriteArray(A); WritePtr(P);
			}
			protected override void DoDeserialize()
			{
				B = ReadByte(); I = ReadInt(); L = ReadLongInt(); Q = ReadInt64(); A = ReadArray(3); P = ReadPtr();
			}
		}

		private class ShortPacket : TElDynStruct
		{
			public short S; public int I;
			public ShortPacket() : base(1, 8, 4) { }
			protected override void DoSerialize() { WriteShort(S); WriteInt(I); }
		}

		[Fact]
		public void DynStructPacksAndUnpacks()
		{
			Packet p = new Packet { B = 7, I = -2, L = 0x01020304, Q = 0x1122334455667788, A = new byte[] { 9, 8, 7 }, P = new IntPtr(0x55) };
			byte[] packed = p.Serialize();
			Assert.Equal(28, p.Size);
			Assert.Equal(new byte[] { 7, 0xFE, 0xFF, 0xFF, 0xFF, 4, 3, 2, 1, 0x88, 0x77, 0x66, 0x55, 0x44, 0x33, 0x22, 0x11, 9, 8, 7, 0x55, 0, 0, 0, 0, 0, 0, 0 }, packed);
			IntPtr ptr = p.GetPointer();
			Assert.Equal(-2, Marshal.ReadInt32(ptr, 1));
			Packet q = new Packet();
			q.Deserialize(packed);
			Assert.Equal((p.B, p.I, p.L, p.Q, p.P), (q.B, q.I, q.L, q.Q, q.P));
			Assert.Equal(p.A, q.A);
			p.Dispose();
		}

		[Fact]
		public void DynStructPacksShortsInTheSameByteOrderAsInts()
		{
			ShortPacket p = new ShortPacket { S = 0x0102, I = 0x03040506 };
			Assert.Equal(new byte[] { 2, 1, 6, 5, 4, 3 }, p.Serialize());
			Assert.Equal(0x0102, Marshal.ReadInt16(p.GetPointer()));
			p.Dispose();
		}

		[Fact]
		public void TimerThreadTicksUntilTerminated()
		{
			TTimerThread t = new TTimerThread();
			int ticks = 0;
			ManualResetEvent finished = new ManualResetEvent(false);
			t.OnTimer += s => Interlocked.Increment(ref ticks);
			t.OnFinish += s => finished.Set();
			t.Interval = 30;
			t.Thread = new Thread(t.Execute) { IsBackground = true };
			t.Enabled = true;
			t.Thread.Start();
			DateTime until = DateTime.UtcNow.AddSeconds(10);
			while (Volatile.Read(ref ticks) < 3 && DateTime.UtcNow < until)
				Thread.Sleep(10);
			Assert.True(ticks >= 3);
			t.TerminateNow = true;
			t.Enabled = false;
			Assert.True(finished.WaitOne(5000));
		}

		[Fact]
		public void LicenseManagerTakesKeyFromStringAndFileAndCheckStillRefuses()
		{
			TElSBLicenseManager m = new TElSBLicenseManager();
			m.LicenseKey = "0123456789ABCDEF";
			Assert.Equal("0123456789ABCDEF", m.LicenseKey);
			Assert.ThrowsAny<ESecureBlackboxError>(() => SBUtils.__Global.CheckLicenseKey());

			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".key");
			try
			{
				File.WriteAllText(file, "FEDCBA9876543210");
				m.LicenseKeyFile = file;
				Assert.Equal(file, m.LicenseKeyFile);
				Assert.Equal("FEDCBA9876543210", m.LicenseKey);
				Assert.ThrowsAny<ESecureBlackboxError>(() => SBUtils.__Global.CheckLicenseKey());
			}
			finally
			{
				File.Delete(file);
			}
		}
	}

	public class SBDictionaryExprTests
	{
		[Fact]
		public void DictionaryAddFindRemove()
		{
			TElDictionary d = new TElDictionary();
			List<object> deleted = new List<object>();
			d.OnDeleteValue += (s, v) => deleted.Add(v);
			for (int i = 0; i < 100; i++)
				Assert.True(d.Add("k" + i, i));
			Assert.False(d.Add("k5", -1));
			Assert.True(d.Add(new byte[] { 1, 2 }, "bytes"));
			Assert.Equal(101, d.Count);
			for (int i = 0; i < 100; i++)
				Assert.Equal(i, d.GetItem("k" + i));
			Assert.Equal("bytes", d.GetItem(new byte[] { 1, 2 }));
			d.SetItem("k5", 55);
			Assert.True(d.Remove("k7"));
			Assert.False(d.Remove("k7"));
			Assert.False(d.ContainsKey("k7"));
			Assert.True(d.Remove(new byte[] { 1, 2 }));
			Assert.Equal(new object[] { 7, "bytes" }, deleted);
			object v = null;
			Assert.True(d.TryGetValue("k5", ref v));
			Assert.Equal(55, v);
			Assert.True(d.Add("new", 1));
			Assert.Equal(100, d.Count);
		}

		[Fact]
		public void ExpressionWithVariablesAndFunctionsThroughEvents()
		{
			TElBuiltinExpressionEvaluator e = new TElBuiltinExpressionEvaluator();
			e.OnVariableNeeded += (object s, string name, ref object value) => value = name == "x" ? (object)4.0 : null;
			e.OnFunctionCall += (object s, string name, object[] args, ref object value) =>
				value = name == "Twice" ? (object)(2 * Convert.ToDouble(args[0])) : null;
			e.Variables.Add("y", 3.0);
			e.Expression = "Twice(x) + y * 2 - Abs(-1)";
			Assert.Equal(13.0, e.ResultValue);
			e.Expression = "x > 3 and StringContains('abc', \"b\")";
			Assert.Equal(true, e.ResultValue);
			Assert.ThrowsAny<EElExprEvalError>(() => e.Expression = "1 2");
			Assert.ThrowsAny<EElExprEvalError>(() => e.Expression = "(1 + 2");
		}

		[Fact]
		public void NotBindsTighterThanAndAndAndTighterThanOr()
		{
			TElBuiltinExpressionEvaluator e = new TElBuiltinExpressionEvaluator();
			e.Expression = "true or false and false";
			Assert.Equal(true, e.ResultValue);
			e.Expression = "not true and false";
			Assert.Equal(false, e.ResultValue);
		}
	}
}
