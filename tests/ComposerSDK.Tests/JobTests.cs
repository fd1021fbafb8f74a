using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ComposerSDK;
using Xunit;

// Port 502 is fixed in the code: one stand-in serves every test, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComposerSDK.Tests
{
    /// <summary>
    /// One test a job, through XGate and OleXGate as a caller uses them, against the stand-in
    /// controller on 127.0.0.1:502. Each test uses its own unit addresses.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Static, so the listener is opened once for the whole run and shared by every test
        /// instance; TextWriter.Null discards the stub's console log.
        /// </summary>
        private static readonly XGateStub.XGateStub fStub = new XGateStub.XGateStub("127.0.0.1", TextWriter.Null);
        private static readonly Encoding gb2312 = Encoding.GetEncoding("gb2312");
        /// <summary>
        /// Taken when the instance is built, before any of this test's frames are sent; with
        /// parallel runs disabled, writes past this index belong to this test.
        /// </summary>
        private readonly int fStart = fStub.GetWrites().Count;
        private readonly XGate fXGate = new XGate("127.0.0.1", 1);
        /// <summary>
        /// Each event as text, with the count of writes the stand-in had received when it was raised.
        /// </summary>
        private readonly List<KeyValuePair<string, int>> fEvents = new List<KeyValuePair<string, int>>();

        public JobTests()
        {
            // A null device, which marks an error on the controller connection, is logged as
            // address 0.
            fXGate.DeviceErrorCallback += (xgate, device, error) => Raised("error " + (device == null ? 0 : device.Address) + " " + error.Message);
            fXGate.PTL600UPressedCallback += (xgate, device) => Raised("press " + device.Address);
            fXGate.ScannedCodeCallback += (xgate, device, code) => Raised("scan " + device.Address + " " + code);
            fXGate.PickedInforCallback += (xgate, device, contents, quantities, fn) => Raised("pick " + device.Address + " " + string.Join(",", contents) + " " + string.Join(",", quantities) + (fn ? " fn" : ""));
        }

        public void Dispose()
        {
            fXGate.Close();
        }

        private void Raised(string text)
        {
            // Callbacks and the polling test thread both touch fEvents, hence the lock here and in
            // Event and Count.
            lock (fEvents) fEvents.Add(new KeyValuePair<string, int>(text, fStub.GetWrites().Count));
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            // Polls every 20 ms until the condition holds or eight seconds pass; a false result on
            // timeout is left to the caller's assertion.
            for (DateTime tEnd = DateTime.Now.AddSeconds(8); DateTime.Now < tEnd; Thread.Sleep(20))
            {
                if (condition()) return true;
            }
            return false;
        }

        /// <summary>
        /// The first write to the unit whose PDU starts with hex, among those received from the
        /// from-th write on (by default, since the test began).
        /// </summary>
        private byte[] Written(int unit, string hex, int from = -1)
        {
            byte[] tPdu = null;
            // Prefixes are compared as BitConverter text, so "06-00-10" matches any PDU beginning
            // 06 00 10. With fStart = 12 and from left at -1, the first 12 writes are skipped.
            WaitUntil(() => (tPdu = fStub.GetWrites().Skip(from < 0 ? fStart : from).Where(w => w.Key == unit)
                .Select(w => w.Value).FirstOrDefault(p => BitConverter.ToString(p).StartsWith(hex))) != null);
            Assert.True(tPdu != null, "unit " + unit + " got no " + hex);
            return tPdu;
        }

        private KeyValuePair<string, int> Event(string prefix)
        {
            KeyValuePair<string, int> tEvent = default(KeyValuePair<string, int>);
            // default(KeyValuePair) has a null Key, so a non-null Key means an event with the
            // prefix was found.
            WaitUntil(() => { lock (fEvents) return (tEvent = fEvents.FirstOrDefault(e => e.Key.StartsWith(prefix))).Key != null; });
            Assert.True(tEvent.Key != null, "no event " + prefix);
            return tEvent;
        }

        private int Count(string prefix)
        {
            lock (fEvents) return fEvents.Count(e => e.Key.StartsWith(prefix));
        }

        /// <summary>
        /// Lets at least one whole bus cycle pass: each frame is queued after the last one arrived.
        /// </summary>
        private void TwoCycles(Action queue, int unit, string hex)
        {
            // The mark is taken before each queue call, so the second frame found was sent after
            // the first one arrived. Tests use this to give a poll that would raise an unwanted
            // event time to run before they count events.
            for (int i = 0; i < 2; i++)
            {
                int tMark = fStub.GetWrites().Count;
                queue();
                Written(unit, hex, tMark);
            }
        }

        [Fact]
        public void AfterStartAQueuedDisplayReachesTheController()
        {
            fXGate.Add600U(20, 0);
            fXGate.Display600U(20, 0, "go");
            Assert.True(fXGate.Start());
            // A display queued before Start is sent once connected: the PDU ends in length 02 and
            // the bytes 67 6F of "go".
            Written(20, "10-00-01-00-00-00-00-02-67-6F");
            fXGate.Close();
            // Only connections whose remote port is 502 are checked, which covers the XGate's own
            // end of the link. The same XGate is then started again, and the length byte 05 below
            // is the five characters of "again".
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
                c => c.RemoteEndPoint.Port == XGateStub.XGateStub.Port && c.State == TcpState.Established);
            int tMark = fStub.GetWrites().Count;
            fXGate.Display600U(20, 0, "again");
            Assert.True(fXGate.Start());
            Written(20, "10-00-01-00-00-00-00-05", tMark);
        }

        [Fact]
        public void NoControllerRaisesAGatewayError()
        {
            XGate tXGate = new XGate("127.0.0.2", 1);
            Exception tError = null;
            bool tNullDevice = false;
            tXGate.DeviceErrorCallback += (xgate, device, error) => { tNullDevice = device == null; tError = error; };
            tXGate.Add600U(1, 0);
            tXGate.Start();
            try
            {
                Assert.True(WaitUntil(() => tError != null));
                Assert.True(tNullDevice);
                Assert.Contains("网络连接超时", tError.Message);
            }
            finally
            {
                tXGate.Close();
            }
        }

        [Fact]
        public void LockAndUnlockFramesReachTheUnit()
        {
            fXGate.Add600U(21, 0);
            fXGate.Start();
            fXGate.LockDevice(21);
            // Lock is a single-register write of 1 to register 0x20, and unlock writes 0 there.
            Written(21, "06-00-20-00-01");
            fXGate.UnLockDevice(new List<int> { 21 });
            Written(21, "06-00-20-00-00");
        }

        [Fact]
        public void DisplayAllAndClearAllSendEachDevicesPatternAndClear()
        {
            fXGate.Add600U(22, 0);
            fXGate.Add900U(23, 0);
            fXGate.AddXIOPort(24, 0);
            fXGate.AddTera(25, 0);
            fXGate.AddXMatrixPort(26, 0);
            fXGate.AddXMXP1O5(27, 0);
            fXGate.Start();
            fXGate.DisplayAll();
            // Each DisplayAll frame carries the unit's address: the 600U text ends in 32 32, the
            // ASCII digits of 22, and the 900U frame ends in 00 17, which is 23.
            Written(22, "10-00-01-00-00-20-00-0D-41-64-72-65-73-73-20-69-73-3A-20-32-32");
            Written(23, "10-00-00-00-00-0A-03-20-01-00-AD-00-17");
            Written(24, "06-00-13-00-01");
            // The Tera header holds one 0x20 byte, so subtracting one leaves the 0x20 bytes after
            // it, and their count must equal the address 25.
            Assert.Equal(25, Written(25, "10-00-00-00-20-65-03").Count(b => b == 0x20) - 1);
            Written(26, "10-00-01-00-00-00-00-04-41-64-32-36");
            Written(27, "10-00-01-00-00-20-00-04-41-64-32-37");
            Written(27, "06-00-1A-00-32");
            // ClearAll clears 600U, XMatrixPort and XMXP1O5 with a single-register write of 0 to
            // register 0, and clears 900U and Tera with a block write ending 0A 00; the X-IOPort
            // gets 0 in register 0x13.
            fXGate.ClearAll();
            Written(22, "06-00-00-00-00");
            Written(23, "10-00-00-00-00-0A-00");
            Written(24, "06-00-13-00-00");
            Written(25, "10-00-00-00-00-0A-00");
            Written(26, "06-00-00-00-00");
            Written(27, "06-00-00-00-00");
        }

        [Fact]
        public void A600UShowsARowClearsItAndShowsTitleSubtitleAndDescription()
        {
            fXGate.Add600U(28, 0);
            fXGate.Start();
            // The 30-character row is cut to 20 (length byte 0x14). Rank 1 goes to register 2,
            // just as rank 0 goes to register 1. The colour 0x40 and the last argument 1 fill
            // bytes 5 and 6.
            fXGate.Display600U(28, 1, "Row of more than 20 characters", 0x40, 1);
            Assert.Equal("Row of more than 20 ", Encoding.ASCII.GetString(Written(28, "10-00-02-00-00-40-01-14"), 8, 20));
            fXGate.Clear600U(28, 0);
            Written(28, "06-00-01-00-00");
            fXGate.Display600U(28, "标题", "副标题", "描述", 2, 1, 0x20);
            byte[] tPdu = Written(28, "10-00-01-00-10");
            byte[] tText = gb2312.GetBytes("标题\0副标题\0描述\0\u0002");
            // The title form sets byte 4 to 0x10. The text fills the PDU from byte 9 on: the
            // gb2312 parts, each ended by a zero, then the byte 2 from the call. Byte 5 holds the
            // text's length plus 3.
            Assert.Equal(tText.Length + 3, tPdu[5]);
            Assert.Equal(tText, tPdu.Skip(9).ToArray());
        }

        [Fact]
        public void AnOKPressIsReportedOnceAndClearedOnlyWhileCollecting()
        {
            fXGate.Add600U(29, 0);
            fXGate.EnableOKColector(29);
            fXGate.Start();
            // Enabling collection makes a clear write of 0 to register 0x10 once the bus runs; the
            // stub drops its held press on that write.
            Written(29, "06-00-10-00-00");
            fStub.Execute("press 29");
            // A second clear must come after the write count recorded at the press event, showing
            // the press is cleared after it is reported.
            Written(29, "06-00-10-00-00", Event("press 29").Value);
            TwoCycles(() => fXGate.Display600U(29, 0, "x"), 29, "10-00-01");
            // Polls during those two cycles raised no second press event.
            Assert.Equal(1, Count("press 29"));
            fXGate.DesableOKColector(29);
            TwoCycles(() => fXGate.Display600U(29, 0, "x"), 29, "10-00-01");
            // With collection off no clear is sent, so the stub would report this press on any
            // poll, yet the count stays at one.
            fStub.Execute("press 29");
            TwoCycles(() => fXGate.Display600U(29, 0, "x"), 29, "10-00-01");
            Assert.Equal(1, Count("press 29"));
        }

        [Fact]
        public void LightTowersOnXIOPortAndXMXP1O5()
        {
            fXGate.AddXIOPort(30, 0);
            fXGate.AddXMXP1O5(31, 0);
            fXGate.Start();
            fXGate.Display700U(30, 0);
            // On the X-IOPort, light index n goes to register 0x10 + n as value 1; the 0x21 flag
            // given for index 1 does not appear in the frame.
            Written(30, "06-00-10-00-01");
            fXGate.Display700U(30, 1, 0x21);
            Written(30, "06-00-11-00-01");
            fXGate.Clear700U(30, 0);
            Written(30, "06-00-10-00-00");
            fXGate.Display700U(31, 0, 0x01);
            // On the XMXP1O5, light index n goes to register 0x11 + n. Flag 0x01 is written as
            // 0x21, and index 2 with no flag is written as 0x20 to register 0x13.
            Written(31, "06-00-11-00-21");
            fXGate.Display700U(31, 2);
            Written(31, "06-00-13-00-20");
            fXGate.Clear700U(31, 0);
            Written(31, "06-00-11-00-00");
        }

        [Fact]
        public void A900UTaskOfThreeLinesIsPickedAsTwoZonesThenOne()
        {
            fXGate.Add900U(32, 0);
            fXGate.Start();
            fXGate.Display900U(32, new List<string> { "01", "02", "03" }, new List<int> { 5, 6, 7 }, 0x20);
            // The first frame shows the first two lines; the stub's reply for quantities 5 and 6
            // is then reported with both contents.
            Written(32, "10-00-00-00-00-0A-03-20-02-01-01-00-05-02-00-06");
            fStub.Execute("pick 32 5 6");
            Assert.Equal("pick 32 01,02 5,6", Event("pick 32").Key);
            // Once that zone is picked, the third line is sent on its own. Picking it clears the
            // unit with a 16-byte clear frame.
            Written(32, "10-00-00-00-00-0A-03-20-21-00-03-00-07");
            fStub.Execute("pick 32 7");
            Event("pick 32 03 7");
            Assert.Equal(16, Written(32, "10-00-00-00-00-0A-00").Length);
        }

        [Fact]
        public void S424AndS2FramesCarryTheSerialCodeAndTheName()
        {
            fXGate.Add900U(33, 0, PTL900UType.PTL900U_S424);
            fXGate.Add900U(34, 0, PTL900UType.PTL900U_S2);
            fXGate.Start();
            fXGate.Display900U(33, new List<string> { "SN1234" }, new List<string> { "A" }, new List<int> { 9 });
            // The S424 frame ends in the serial code's length 06 and its ASCII bytes, with the
            // quantity 9 last as 00 09.
            Assert.EndsWith("06-53-4E-31-32-33-34-0A-00-09", BitConverter.ToString(Written(33, "10-00-00-00-01-0E-03")));
            fXGate.Display900U(34, new List<string> { "名称" }, new List<string> { "描述" }, new List<string> { "个" }, new List<int> { 1 }, new List<string> { "xB" }, new List<int> { 4 });
            // Expected tail of the S2 frame, built with gb2312 from the call's arguments.
            byte[] tEntry = gb2312.GetBytes("名称\0描述\0\u0001个0B  \u000B\0\u0004");
            Assert.EndsWith(BitConverter.ToString(tEntry), BitConverter.ToString(Written(34, "10-00-00-00-01")));
        }

        [Fact]
        public void AnFnLongPressEndsTheTaskAndClear900USendsTheClear()
        {
            fXGate.Add900U(35, 0);
            fXGate.Start();
            fXGate.Display900U(35, new List<string> { "01", "02" }, new List<int> { 1, 2 });
            fXGate.Display900U(35, new List<string> { "03" }, new List<int> { 3 });
            // Both tasks are queued before the first frame goes out, and that frame's count byte
            // is 02, the first call's two lines.
            Written(35, "10-00-00-00-00-0A-03-00-02");
            fStub.Execute("pick 35 1 fn");
            Assert.Equal("pick 35 01 1 fn", Event("pick 35").Key);
            Written(35, "10-00-00-00-00-0A-03-00-01-00-03-00-03");
            fXGate.Clear900U(35);
            // Clear900U's clear frame is 7 bytes, shorter than the 16-byte clear sent when a task
            // is picked to the end.
            Assert.Equal(7, Written(35, "10-00-00-00-00-0A-00").Length);
        }

        [Fact]
        public void TeraDisplaysItsFlagsAndClears()
        {
            fXGate.AddTera(36, 0);
            fXGate.Start();
            fXGate.DisplayTera(36, new List<byte> { 1, 2, 3 });
            // The three flags appear in the frame in the order given, followed by 00.
            Written(36, "10-00-00-00-20-65-03-01-02-03-00");
            fXGate.ClearTera(36);
            Written(36, "10-00-00-00-00-0A-00");
        }

        [Fact]
        public void AScannedCodeIsReportedAndClearedOnlyWhileScanning()
        {
            fXGate.AddXIOPort(37, 0);
            fXGate.EnableScanner(37);
            fXGate.Start();
            // As with OK collection, enabling the scanner makes a clear write, here of 0 to
            // register 0x02, which empties the stub's held code.
            Written(37, "06-00-02-00-00");
            fStub.Execute("scan 37 ABC123");
            KeyValuePair<string, int> tScan = Event("scan 37");
            Assert.Equal("scan 37 ABC123", tScan.Key);
            // Another clear write follows the reported scan.
            Written(37, "06-00-02-00-00", tScan.Value);
            fXGate.DesableScanner(37);
            TwoCycles(() => fXGate.Display700U(37, 0), 37, "06-00-10-00-01");
            // With scanning off the stub keeps XYZ and would return it on a poll, yet no second
            // scan event is raised.
            fStub.Execute("scan 37 XYZ");
            TwoCycles(() => fXGate.Display700U(37, 0), 37, "06-00-10-00-01");
            Assert.Equal(1, Count("scan 37"));
        }

        [Fact]
        public void AUnitSwitchedOffRaisesADeviceErrorOnItsThirdFailure()
        {
            fXGate.Add600U(38, 0);
            fXGate.EnableOKColector(38);
            fXGate.Start();
            Written(38, "06-00-10-00-00");
            fStub.Execute("off 38");
            try
            {
                // The stub stops answering unit 38. Once failures accumulate the error event
                // comes, and the statistics text must then show 3 to 9 failures for address 38.
                Event("error 38");
                Assert.True(WaitUntil(() => Regex.IsMatch(fXGate.GetCommuStatics(), "地址:38 +通信故障次数:[3-9]")));
            }
            finally
            {
                // Switched back on so the shared stub is not left with a silent unit.
                fStub.Execute("on 38");
            }
        }

        [Fact]
        public void LightFlagsAgreeWithTheirParts()
        {
            // Green on a 100 ms timer at a 1:1 ratio must compose to GreenOnQuickFlash.
            Assert.Equal((byte)LightFlag.GreenOnQuickFlash, XGate.AssOutGetLightFlag(LightSel.LightGreen, LightOnOffTimer.Timer100ms, LightOnOffRatio.RatioP1V1));
        }

        [Fact]
        public void OleXGateDisplaysOn600UAnd900U()
        {
            int tPressed = 0;
            // The native pointer made from this delegate does not keep the delegate alive, which
            // is why GC.KeepAlive follows the press check.
            Ole600UPressedCallback tCallback = (ip, address) => tPressed = address;
            OleXGate tOle = new OleXGate();
            // The full pointer: on a 64-bit process it may not fit in 32 bits.
            tOle.Initialize("127.0.0.1", 1, 0, 0, 0, Marshal.GetFunctionPointerForDelegate(tCallback).ToInt64(), 0, 0, 0);
            tOle.Add600U(0, 39);
            tOle.Add900U(0, 40, (int)PTL900UType.PTL900U_P24);
            tOle.Enable600UOKCollect(39);
            tOle.StartCommunication();
            try
            {
                tOle.Display600U(39, "ole", 0x120);
                Written(39, "10-00-01-00-00-20-00-03-6F-6C-65");
                fStub.Execute("press 39");
                Assert.True(WaitUntil(() => tPressed == 39));
                GC.KeepAlive(tCallback);
                tOle.Display900U_Pmn(40, new[] { "01", "02", "" }, new[] { 1, 2, 0 }, 2, 0x20, 0);
                Written(40, "10-00-00-00-00-0A-03-20-02-00-01-00-01-02-00-02");
            }
            finally
            {
                tOle.StopCommunication();
            }
        }
    }
}
