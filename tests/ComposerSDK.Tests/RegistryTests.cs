/*
 * Registry and argument checks on an XGate built with two buses and never started, so no frames go
 * out. Refusals return false or null and leave a message in LatestErrorInfo, while an address
 * outside 1 to 255 throws. Each test gets a fresh XGate.
 */
using System;
using System.Collections.Generic;
using ComposerSDK;
using Xunit;

namespace ComposerSDK.Tests
{
    /// <summary>
    /// Device registry and argument checks: no controller needed, nothing is started.
    /// </summary>
    public class RegistryTests
    {
        private readonly XGate fXGate = new XGate("127.0.0.1", 2);

        [Fact]
        public void EachAddMethodAddsOnAFreeAddress()
        {
            Assert.True(fXGate.AddXIOPort(1, 0));
            Assert.True(fXGate.AddXMXP1O5(2, 0));
            Assert.True(fXGate.AddXMatrixPort(3, 1));
            Assert.True(fXGate.AddTera(4, 1));
            Assert.True(fXGate.Add600U(5, 0));
            Assert.True(fXGate.Add800U(6, 0));
            Assert.True(fXGate.Add900U(7, 1));
            // AddDevice returns the new device, and an S2 subtype still reports DevType.PTL900U.
            // Once removed, address 8 can be used again, here on bus 1.
            Assert.Equal(DevType.PTL900U, fXGate.AddDevice(8, 0, PTLDevType.PTL900U, (int)PTL900UType.PTL900U_S2).DevMajorType);
            Assert.True(fXGate.RemoveDevice(8));
            Assert.True(fXGate.Add600U(8, 1));
        }

        [Fact]
        public void ATakenAddressOrABusPastTheCountIsRefused()
        {
            Assert.True(fXGate.Add600U(9, 0));
            // Addresses are unique across buses: 9 on bus 0 blocks 9 on bus 1. With two buses the
            // valid indexes are 0 and 1, so 2 is refused, and AddDevice returns null for it.
            Assert.False(fXGate.Add900U(9, 1));
            Assert.Contains("已经存在设备", fXGate.LatestErrorInfo);
            Assert.False(fXGate.AddTera(10, 2));
            Assert.Contains("busIndex参数越界", fXGate.LatestErrorInfo);
            Assert.Null(fXGate.AddDevice(10, 2, PTLDevType.PTL600U, 1));
        }

        [Fact]
        public void AnAddressOutside1To255Throws()
        {
            // Unlike a taken address, an address of 0 or 256 throws instead of returning false.
            Assert.Throws<ArgumentOutOfRangeException>(() => fXGate.Add600U(0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => fXGate.AddDevice(256, 0, PTLDevType.PTL900U, 1));
        }

        [Fact]
        public void AddDeviceMakesABoardForEntryPointTypes4And5()
        {
            // The fifth argument overrides the device type: 4 turns a PTL600U request into an
            // XMatrixPort, and 5 turns a PTLScanner request into an XMXP1O5.
            Assert.Equal(DevType.PTLXMatrixPort, fXGate.AddDevice(11, 0, PTLDevType.PTL600U, 1, 4).DevMajorType);
            Assert.Equal(DevType.PTLXMXP1O5, fXGate.AddDevice(12, 0, PTLDevType.PTLScanner, 1, 5).DevMajorType);
        }

        [Fact]
        public void RemoveDeviceOfAnUnknownAddressReturnsFalse()
        {
            Assert.False(fXGate.RemoveDevice(13));
            Assert.Contains("不存在设备", fXGate.LatestErrorInfo);
        }

        [Fact]
        public void BadArgumentsAndWrongDeviceTypesReturnFalse()
        {
            fXGate.Add600U(14, 0);
            fXGate.AddXIOPort(15, 0);
            // Rank 2 is out of range for a 600U, whose rows are ranks 0 and 1; light index 10 is
            // out of range for an X-IOPort.
            Assert.False(fXGate.Display600U(14, 2, "x"));
            Assert.Contains("rankIndex", fXGate.LatestErrorInfo);
            Assert.False(fXGate.Clear600U(14, 2));
            Assert.Contains("rankIndex", fXGate.LatestErrorInfo);
            Assert.False(fXGate.Display700U(15, 10));
            Assert.Contains("lightIndex", fXGate.LatestErrorInfo);
            // Content and quantity lists of different lengths are refused, as is a long-location
            // list of two against a single entry.
            Assert.False(fXGate.Display900U(14, new List<string> { "01", "02" }, new List<int> { 1 }));
            Assert.Contains("相同", fXGate.LatestErrorInfo);
            Assert.False(fXGate.Display900U(14, new List<string> { "" }, new List<string> { "" }, new List<string> { "" }, new List<int> { 0 }, new List<string> { "01" }, new List<int> { 1 }, 0, 0, false, 0, new List<string> { "A", "B" }));
            Assert.Contains("长库位数量", fXGate.LatestErrorInfo);
            // A display call meant for another unit type is refused by type: here a light tower on
            // a 600U and a title on an X-IOPort.
            Assert.False(fXGate.Display700U(14, 0));
            Assert.Contains("不是灯塔接入器", fXGate.LatestErrorInfo);
            Assert.False(fXGate.Display600U(15, "title"));
            Assert.Contains("不是600类型设备", fXGate.LatestErrorInfo);
        }
    }
}
