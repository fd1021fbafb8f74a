using System;
using System.Collections.Generic;
using ComposerSDK;

namespace Example
{
    /// <summary>
    /// 调用方示例：一条总线上的 600U、900U 和 X-IOPort
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            XGate tXGate = new XGate(args.Length > 0 ? args[0] : "127.0.0.1", 1);
            // A null device means the error concerns the controller connection rather than a unit.
            tXGate.DeviceErrorCallback += (xgate, device, error) => Console.WriteLine("device error: " + (device == null ? "controller" : "unit " + device.Address) + ": " + error.Message);
            tXGate.PTL600UPressedCallback += (xgate, device) => Console.WriteLine("OK pressed: unit " + device.Address);
            tXGate.PickedInforCallback += (xgate, device, contents, quantities, fnPressed) => Console.WriteLine("picked: unit " + device.Address + ": " + string.Join(",", contents) + " = " + string.Join(",", quantities) + (fnPressed ? " (Fn)" : ""));
            tXGate.ScannedCodeCallback += (xgate, device, barcode) => Console.WriteLine("scanned: unit " + device.Address + ": " + barcode);

            tXGate.Add600U(1, 0);
            tXGate.EnableOKColector(1);
            tXGate.Add900U(2, 0, PTL900UType.PTL900U_P24);
            tXGate.AddXIOPort(3, 0);
            tXGate.EnableScanner(3);
            tXGate.Start();

            tXGate.Display600U(1, 0, "Hello", (byte)LightFlag.GreenOnAlways);
            tXGate.Display900U(2, new List<string> { "01", "02" }, new List<int> { 3, 4 }, (byte)LightFlag.BlueOnAlways);
            tXGate.Display700U(3, 0);

            Console.WriteLine("Press Enter to clear and close.");
            Console.ReadLine();
            tXGate.ClearAll();
            // ClearAll's frames reach the controller through the bus cycle, so the pause gives
            // them time to go out before Close ends communication.
            System.Threading.Thread.Sleep(500);
            tXGate.Close();
        }
    }
}
