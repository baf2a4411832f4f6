using System;
using System.Runtime.InteropServices;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Platform;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// NativeBuffer/SwapBuffer (Galvoza.Core RTP and PTZ packets), DualString and TimeStamp.
	/// </summary>
	public class BufferTests
	{
		[Fact]
		public void SwapBuffer_NetworkOrder_WritesBigEndianAndReadsBack()
		{
			SwapBuffer net = new SwapBuffer(true, 16);
			net.WriteUInt32Swapped(0x01020304u, 0);
			net.WriteInt16Swapped(-2, 4);
			net.WriteDoubleSwapped(1.5, 8);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFE }, net.ReadBytes(0, 6));
			Assert.Equal(0x01020304u, net.ReadUInt32Swapped(0));
			Assert.Equal((short)-2, net.ReadInt16Swapped(4));
			Assert.Equal(1.5, net.ReadDoubleSwapped(8));

			// Host order leaves the bytes as BitConverter gives them.
			byte[] raw = new byte[4];
			SwapBuffer host = new SwapBuffer(false, raw, 4);
			host.WriteUInt32Swapped(0x01020304u, 0);
			Assert.Equal(BitConverter.GetBytes(0x01020304u), raw);
		}

		private static readonly ManualResetEvent sm_freed = new ManualResetEvent(false);
		private static object sm_freedParam;

		private static void Free(IntPtr ptr, object userParam)
		{
			Marshal.FreeHGlobal(ptr);
			sm_freedParam = userParam;
			sm_freed.Set();
		}

		[Fact]
		public void NativeBuffer_ExternalMemory_BoundsAndRelease()
		{
			WriteAndDrop();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.True(sm_freed.WaitOne(TimeSpan.FromSeconds(5)));
			Assert.Equal("user", sm_freedParam);
		}

		private static void WriteAndDrop()
		{
			NativeBuffer buf = new NativeBuffer(Marshal.AllocHGlobal(16), 16, Free, "user");
			buf.WriteInt32(0x11223344, 12);
			Assert.Equal(0x11223344, buf.ReadInt32(12));
			buf.WriteBytes(new byte[] { 9, 8, 7 }, 0, 1, 2);
			Assert.Equal(new byte[] { 9, 8 }, buf.ReadBytes(1, 2));
			// The range off..off+count-1 must lie inside the buffer.
			Assert.Throws<ArgumentException>(() => buf.ReadInt32(13));
			Assert.Throws<ArgumentException>(() => buf.GetOffset(-1, 1));
			Assert.Throws<ArgumentNullException>(() => new NativeBuffer(IntPtr.Zero, 4, Free, null));
			// A managed array may be used whole or in part, not beyond its length.
			Assert.Equal(8, new NativeBuffer(new byte[8]).Size);
			Assert.Throws<ArgumentException>(() => new NativeBuffer(new byte[8], 9));
		}

		[Fact]
		public void DualString_HoldsNativeAnsiCopy()
		{
			DualString s = new DualString("cam-01");
			Assert.Equal("cam-01", Mem.ToString(s.Native));
			byte[] bytes = new byte[3];
			Mem.Copy(s.Native, bytes, 0, 3);
			Assert.Equal(new byte[] { (byte)'c', (byte)'a', (byte)'m' }, bytes);
		}

		[Fact]
		public void TimeStamp_ConvertsBetween90kHz8kHzAndTicks()
		{
			Assert.Equal(90, TimeStamp.FromMilliSeconds(1).RtpTicks90Khz);
			Assert.Equal(90, TimeStamp.FromRtpTicks8Khz(8).RtpTicks90Khz);
			Assert.Equal(8, TimeStamp.FromRtpTicks90Khz(90).RtpTicks8Khz);
			Assert.Equal(0.5, TimeStamp.FromRtpTicks90Khz(45).Milliseconds);
			Assert.Equal(TimeSpan.FromSeconds(2).Ticks, TimeStamp.FromTimeSpan(TimeSpan.FromSeconds(2)).Ticks);
		}
	}
}
