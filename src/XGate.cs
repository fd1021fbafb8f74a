/*
 * Fronts one networked controller, reached by IP address, that owns a fixed set of buses. Each bus
 * holds pick-to-light devices keyed by an address from 1 to 255, and that address is unique across
 * all the buses. Callers register devices with the Add methods, then call Start to run each bus's
 * worker, and then drive devices by address through the Display, Clear, Lock and Enable methods.
 * Each of these methods finds the device by address, checks its concrete type and trims or cleans
 * the input before handing it to the device object. Failures return false and leave a message in
 * LatestErrorInfo. Device activity comes back through the internal On…Callback methods, which log
 * and then raise the public events.
 */
#pragma warning disable 1591

using ComposerSDK.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace ComposerSDK
{
    /// <summary>
    /// Gateway object for one controller; it owns the bus list and the event hooks, and every
    /// per-device operation goes through its address lookup.
    /// </summary>
    public class XGate
    {
        /// <summary>
        /// Static, so one counter is shared by every XGate in the process rather than one per
        /// controller.
        /// </summary>
        public static int G_CommuFrameCount = 0;
        /// <summary>
        /// Failing methods overwrite this with a human-readable reason; successful calls never
        /// reset it, so after a true result it may still hold an older message.
        /// </summary>
        private string fLatestErrorInfo = string.Empty;
        /// <summary>
        /// Created once in the constructor with busCount entries; bus indices passed to the Add
        /// methods are positions in this list.
        /// </summary>
        private List<Bus> fBuses;


        /// <summary>
        /// Read-only view of the most recent failure text; it is empty until some call fails.
        /// </summary>
        public string LatestErrorInfo
        {
            get { return fLatestErrorInfo; }
        }

        /// <summary>
        /// Set only by the constructor and used as the prefix of every log key and error message,
        /// e.g. "IP.address" for device-level log lines.
        /// </summary>
        private string fIPAddress = string.Empty;
        public string IPAddress
        {
            get { return fIPAddress; }
        }

        /// <summary>
        /// Fixed value with no setter; it does not depend on constructor arguments.
        /// </summary>
        public int Port
        {
            get { return 502; }
        }


        private int fBusCount = 2;

        /// <summary>
        /// Backing value for the receive timeout, kept between 300 and 1000 by the property setter.
        /// </summary>
        private int fSocketReceiveTimeOut = 350;
        /// <summary>
        /// Clamped on assignment: 200 becomes 300, 1500 becomes 1000, and 500 is stored as is; the
        /// constructor's timeout argument passes through this setter too.
        /// </summary>
        public int SocketReceiveTimeOut
        {
            get { return fSocketReceiveTimeOut; }
            set
            {
                fSocketReceiveTimeOut = value;
                if (fSocketReceiveTimeOut < 300) fSocketReceiveTimeOut = 300;
                if (fSocketReceiveTimeOut > 1000) fSocketReceiveTimeOut = 1000;
            }
        }

        /// <summary>
        /// Backing value for the connect wait, kept between 300 and 5000 by the setter.
        /// </summary>
        private int fSocketConnectWatiTimeout = 3000;
        /// <summary>
        /// Clamped on assignment: 100 becomes 300, 8000 becomes 5000; values inside the range are
        /// kept unchanged.
        /// </summary>
        public int SocketConnectWatiTimeout
        {
            get { return fSocketConnectWatiTimeout; }
            set
            {
                fSocketConnectWatiTimeout = value;
                if (fSocketConnectWatiTimeout < 300) fSocketConnectWatiTimeout = 300;
                if (fSocketConnectWatiTimeout > 5000) fSocketConnectWatiTimeout = 5000;
            }
        }

        /// <summary>
        /// Builds busCount empty buses up front; with busCount 0 or less the list stays empty, so
        /// every later Add call fails its busIndex check.
        /// </summary>
        public XGate(string ipAddress, int busCount, int timeout = 350)
        {
            this.fBuses = new List<Bus>();
            this.fIPAddress = ipAddress;
            this.fBusCount = busCount;
            this.SocketReceiveTimeOut = timeout;
            // Buses are named from 1 rather than 0, so index 0 is "总线1" and index 1 is "总线2".
            for (int i = 0; i < busCount; i++)
            {
                // Each bus receives a reference back to this gateway, which lets its devices reach
                // the On…Callback methods.
                Bus tNewBus = new Bus(this, "总线" + (i + 1).ToString());
                fBuses.Add(tNewBus);
            }
        }

        #region 内部函数
        /// <summary>
        /// Searches the buses in list order and returns the first device with that address, or
        /// null; the Add methods rely on it to keep addresses unique across all buses, not just
        /// within one.
        /// </summary>
        private Device AssInFindDevice(int address)
        {
            Device tDevice = null;
            foreach (Bus tBus in fBuses)
            {
                tDevice = tBus.FindDevice(address);
                if (tDevice != null) return tDevice;
            }
            return null;
        }
        #endregion

        #region 对灯光控制的操作。
        /// <summary>
        /// Combines the three light selections with bitwise OR into one flag byte; if two enums
        /// shared a bit value, the result could not tell them apart.
        /// </summary>
        public static byte AssOutGetLightFlag(LightSel tLightSel, LightOnOffTimer tLightOnOffTimer, LightOnOffRatio tLightOnOffRatio)
        {
            return (byte)((byte)tLightSel | (byte)tLightOnOffTimer | (byte)tLightOnOffRatio);
        }
        #endregion

        #region 事件回调函数管理
        /// <summary>
        /// Subscribers receive the gateway, the device, and parallel arrays of contents and picked
        /// quantities, plus whether the function key was pressed.
        /// </summary>
        public delegate void PickedInforCallbackHandler(XGate xgate, Device PTLDevice, string[] contents, int[] pickedQuantities, bool FnPressed);
        public event PickedInforCallbackHandler PickedInforCallback;
        /// <summary>
        /// Does nothing, not even logging, when no handler is attached; PTLDevice, contents and
        /// pickedQuantities must be non-null because they are dereferenced for the log line.
        /// </summary>
        internal void OnPickedInforCallback(Device PTLDevice, string[] contents, int[] pickedQuantities, bool FnPressed)
        {
            //判断，是否还有对象勾子函数再处理它。
            if (PickedInforCallback != null)
            {
                //仅记录日志！
                string[] strQuantities = new string[pickedQuantities.Length];
                // Converts the quantities to strings only for the log text, e.g. {3,0,12} is
                // logged as "3,0,12".
                for (int i = 0; i < pickedQuantities.Length; i++)
                    strQuantities[i] = pickedQuantities[i].ToString();
                // The log key is "IP.address", so each device's entries can be grouped separately.
                Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "引发 PickedInforCallback 事件：行列码：" + string.Join(",", contents) + "，数量：" + string.Join(",", strQuantities), LogLevel.Information);

                //执行
                try
                {
                    // Handler exceptions are caught and logged as warnings instead of reaching the
                    // internal caller; as with any multicast delegate, a throwing handler stops
                    // the handlers after it in the invocation list from running.
                    PickedInforCallback(this, PTLDevice, contents, pickedQuantities, FnPressed);
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "PickedInforCallback 事件处理完成", LogLevel.Information);
                }
                catch (Exception e)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "PickedInforCallback 事件处理失败：" + e, LogLevel.Warning);
                }
            }
        }


        public delegate void ScannedCodeCallbackHandler(XGate xgate, Device PTLDevice, string barcode);
        public event ScannedCodeCallbackHandler ScannedCodeCallback;
        /// <summary>
        /// Raised with the scanned barcode text; like the pick event, it only logs and invokes when
        /// at least one handler is attached.
        /// </summary>
        internal void OnScannedCodeCallback(Device PTLDevice, string barcode)
        {
            //判断，是否还有对象勾子函数再处理它。
            if (ScannedCodeCallback != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "引发 ScannedCodeCallback 事件：" + barcode, LogLevel.Information);

                //执行
                try
                {
                    // The barcode is passed through unchanged; any exception from a handler is
                    // logged at warning level and swallowed.
                    ScannedCodeCallback(this, PTLDevice, barcode);
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "ScannedCodeCallback 事件处理完成", LogLevel.Information);
                }
                catch (Exception e)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "ScannedCodeCallback 事件处理失败：" + e, LogLevel.Warning);
                }
            }
        }


        public delegate void PTL600UPressedCallbackHandler(XGate xgate, Device PTLDevice);
        public event PTL600UPressedCallbackHandler PTL600UPressedCallback;
        /// <summary>
        /// Carries no payload besides the device, so handlers have to query the device itself for
        /// any further detail.
        /// </summary>
        internal void OnPTL600UPressedCallback(Device PTLDevice)
        {
            //判断，是否还有对象勾子函数再处理它。
            if (PTL600UPressedCallback != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "引发 PTL600UPressedCallback 事件", LogLevel.Information);

                //执行
                try
                {
                    // Handler failures are caught and logged so they do not propagate back to the
                    // device code that raised the event.
                    PTL600UPressedCallback(this, PTLDevice);
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "PTL600UPressedCallback 事件处理完成", LogLevel.Information);
                }
                catch (Exception e)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + PTLDevice.Address, "PTL600UPressedCallback 事件处理失败：" + e, LogLevel.Warning);
                }
            }
        }


        public delegate void DeviceErrorCallbackHandler(XGate xgate, Device PTLDevice, Exception error);
        public event DeviceErrorCallbackHandler DeviceErrorCallback;
        /// <summary>
        /// Unlike the other raisers, it accepts a null device, for errors that belong to the
        /// controller as a whole; error must be non-null because its Message is read.
        /// </summary>
        internal void OnDeviceErrorCallback(Device PTLDevice, Exception error)
        {
            //判断，是否还有对象勾子函数再处理它。
            if (DeviceErrorCallback != null)
            {
                // The log key falls back to the bare IP address when no device is given, and
                // becomes "IP.address" otherwise.
                string tKey = IPAddress;
                if (PTLDevice != null) tKey = IPAddress + "." + PTLDevice.Address;

                //仅记录日志！
                Logger.Instance.Write(tKey, "引发 DeviceErrorCallback 事件：" + error.Message, LogLevel.Error);

                //执行
                try
                {
                    // Both the raise and the completion are logged at Error level, and a handler
                    // exception is logged at Error rather than Warning.
                    DeviceErrorCallback(this, PTLDevice, error);
                    //仅记录日志！
                    Logger.Instance.Write(tKey, "DeviceErrorCallback 事件处理完成", LogLevel.Error);
                }
                catch (Exception e)
                {
                    //仅记录日志！
                    Logger.Instance.Write(tKey, "DeviceErrorCallback 事件处理失败：" + e, LogLevel.Error);
                }
            }
        }
        #endregion

        #region 引擎管理

        /// <summary>
        /// Guards Start and Close so that repeated calls do nothing until the opposite call has
        /// run.
        /// </summary>
        private bool fStarted = false;
        /// <summary>
        /// 启动所有总线上的工作线程。(会话线程)
        /// </summary>
        public bool Start()
        {
            //仅记录日志！
            Logger.Instance.Write(IPAddress, "调用 Start", LogLevel.Information);

            // A second Start while already started only writes the log entry and returns true.
            if (fStarted == false)
            {
                foreach (Bus tBus in fBuses)
                {
                    // A worker stopped by Close has left its bus, so a new one takes its place.
                    if (tBus.Worker == null) new BusWorker(tBus);
                    // Only buses that hold devices at this moment get their worker started; a
                    // device added later to a bus that was empty here leaves that bus's worker
                    // idle until Close and Start run again.
                    if (tBus.Devices.Count > 0)
                    {
                        tBus.Worker.Start();
                    }
                }

                // Set even if no bus had devices, so a later Start will not retry until Close
                // runs.
                fStarted = true;
            }
            // Always true; the result does not reflect whether any worker actually started.
            return true;
        }
        /// <summary>
        /// 关闭所有总线上的工作线程。(会话线程)
        /// </summary>
        public bool Close()
        {
            //仅记录日志！
            Logger.Instance.Write(IPAddress, "调用 Close", LogLevel.Information);

            // Stop is called on every bus's worker, including buses whose worker Start never
            // started because they had no devices.
            if (fStarted)
            {
                foreach (Bus tBus in fBuses)
                {
                    tBus.Worker.Stop();
                }
                this.fStarted = false;
                // Blocks the calling thread for 2000 ms after signalling the workers, so Close
                // always takes at least two seconds when the gateway was started.
                Thread.Sleep(2000);
            }
            return true;
        }
        #endregion

        #region 设备管理 串口connect状态下 && 设备add。
        /// <summary>
        /// 动态添加一台电子标签设备（若电子标签在router控制下，设置busIndex为router中的总线序号。）
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="busIndex">所属总线</param>
        /// <param name="tDevTypeMajor">类型</param>
        /// <returns>添加后找到的设备</returns>
        public Device AddDevice(int address, int busIndex, PTLDevType tDevTypeMajor, int tDevTypeSub, int entryPointDevType= 0)
        {
            // An address outside 1..255 throws instead of returning false; all the Add methods
            // share this rule.
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");

            // An address already in use anywhere on the gateway skips creation, and the existing
            // device is returned whatever its type.
            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                // The major type picks the Add method and tDevTypeSub is cast to that family's
                // subtype enum; entryPointDevType can redirect 600U, 700U and scanner requests to
                // the matrix or XMXP1O5 port classes.
                switch (tDevTypeMajor)
                {
                    case PTLDevType.PTL600U: // 内置入口板是 4（矩阵），5（XMXP1O5）
                        if (entryPointDevType == (int)DevType.PTLXMatrixPort)
                            AddXMatrixPort(address, busIndex);
                        else if (entryPointDevType == (int)DevType.PTLXMXP1O5)
                            AddXMXP1O5(address, busIndex);
                        else
                            Add600U(address, busIndex, (PTL600UType)tDevTypeSub);
                        break;
                    case PTLDevType.PTL700U:  // 内置入口板是 4（矩阵），5（XMXP1O5）
                        if (entryPointDevType == (int)DevType.PTLXMatrixPort)
                            AddXMatrixPort(address, busIndex);
                        else if (entryPointDevType == (int)DevType.PTLXMXP1O5)
                            AddXMXP1O5(address, busIndex);
                        else
                            AddXIOPort(address, busIndex, (PTLXIOPortType)tDevTypeSub);
                        break;
                    case PTLDevType.PTL800U:
                        Add800U(address, busIndex, (PTL800UType)tDevTypeSub);
                        break;
                    case PTLDevType.PTL900U:
                        Add900U(address, busIndex, (PTL900UType)tDevTypeSub);
                        break;
                    case PTLDevType.PTLScanner:  // 内置入口板是 4（矩阵），5（XMXP1O5）
                        if (entryPointDevType == (int)DevType.PTLXMatrixPort)
                            AddXMatrixPort(address, busIndex);
                        else if (entryPointDevType == (int)DevType.PTLXMXP1O5)
                            AddXMXP1O5(address, busIndex);
                        else
                            AddXIOPort(address, busIndex, (PTLXIOPortType)tDevTypeSub);
                        break;
                    case PTLDevType.PTLTera:
                        AddTera(address, busIndex);
                        break;
                    // An unknown major type adds nothing, so the lookup below returns null unless
                    // a device already exists at that address.
                    default: break;
                }
            }

            // Looks the device up again instead of using the Add methods' bool results; it returns
            // null when the add failed, for example because busIndex was out of range.
            tDevice = AssInFindDevice(address);
            return tDevice;
        }


        /// <summary>
        /// Returns false and sets LatestErrorInfo on a duplicate address or a bad busIndex; the
        /// duplicate check runs first, so a duplicate with a bad index reports the duplicate.
        /// </summary>
        public bool AddXIOPort(int address, int busIndex, PTLXIOPortType deviceType = PTLXIOPortType.XIOPort_P1L4)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                // busIndex must be 0..busCount-1; with two buses, index 2 is rejected.
                if (busIndex >= 0 && busIndex < fBuses.Count)
                {
                    // The device is built knowing its bus and is then registered with that same
                    // bus, so both must use the same index.
                    XIOPort tAssInDevice = new XIOPort(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTLXIOPort;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }

        /// <summary>
        /// Same checks and error texts as AddXIOPort; it creates an XMXP1O5 and tags it with the
        /// matching major type.
        /// </summary>
        public bool AddXMXP1O5(int address, int busIndex)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (busIndex >= 0 && busIndex < fBuses.Count)
                {
                    XMXP1O5 tAssInDevice = new XMXP1O5(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTLXMXP1O5;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }


        /// <summary>
        /// Same duplicate and busIndex rules as the other Add methods; it creates an XMatrixPort.
        /// </summary>
        public bool AddXMatrixPort(int address, int busIndex)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (busIndex >= 0 && busIndex < fBuses.Count)
                {
                    XMatrixPort tAssInDevice = new XMatrixPort(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTLXMatrixPort;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }

        /// <summary>
        /// Adds a Tera device; the same address-range exception, duplicate check and busIndex check
        /// apply.
        /// </summary>
        public bool AddTera(int address, int busIndex)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (busIndex >= 0 && busIndex < fBuses.Count)
                {
                    PTLTera tAssInDevice = new PTLTera(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTLTera;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }

        /// <summary>
        /// Besides the major type, it records deviceType on the device so later 600U calls can use
        /// the chosen variant.
        /// </summary>
        public bool Add600U(int address, int busIndex, PTL600UType deviceType = PTL600UType.PTL600U_P1102)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (fBuses.Count > busIndex && busIndex >= 0)
                {
                    PTL600U tAssInDevice = new PTL600U(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTL600U;
                    tAssInDevice.Device600UType = deviceType;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }



        /// <summary>
        /// Same validation as the other Add methods; the device's major type is set to the XIOPort
        /// value here.
        /// </summary>
        public bool Add800U(int address, int busIndex, PTL800UType deviceType = PTL800UType.PTL800U_P3N3)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (fBuses.Count > busIndex && busIndex >= 0)
                {
                    PTL800U tAssInDevice = new PTL800U(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTLXIOPort;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }

        /// <summary>
        /// Records deviceType as Device900UType, which the Display900U overloads read to choose
        /// between the S424, S2 and default display calls.
        /// </summary>
        public bool Add900U(int address, int busIndex, PTL900UType deviceType = PTL900UType.PTL900U_P24)
        {
            if (address < 1 || 255 < address) throw new ArgumentOutOfRangeException("address");
            bool br = false;

            Device tDevice = AssInFindDevice(address);
            if (tDevice == null)
            {
                if (fBuses.Count > busIndex && busIndex >= 0)
                {
                    PTL900U tAssInDevice = new PTL900U(fBuses[busIndex], address);
                    tAssInDevice.DevMajorType = DevType.PTL900U;
                    tAssInDevice.Device900UType = deviceType;

                    fBuses[busIndex].AddDevice(tAssInDevice);
                    br = true;
                }
                else
                {
                    fLatestErrorInfo = "控制器:" + IPAddress + "上 busIndex参数越界，请小于总线数量!";
                }
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 已经存在设备，请勿重复添加!";

            }
            return br;
        }


        /// <summary>
        /// 动态删除一台电子标签设备
        /// </summary>
        /// <param name="address">地址</param>
        public bool RemoveDevice(int address)
        {
            // Removes only the first match in bus order; since the Add methods keep addresses
            // unique, there is at most one.
            foreach (Bus tBus in fBuses)
            {
                Device tDevice = tBus.FindDevice(address);
                if (tDevice != null)
                {
                    // Removes the device straight from the bus's Devices list; no stop or clear
                    // command is sent to the device.
                    tBus.Devices.Remove(tDevice);
                    return true;
                }
            }

            // Reached only when no bus holds the address; the method then returns false.
            fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,无法删除设备!";
            return false;
        }
        #endregion

        #region 设备并行操作控制。

        /// <summary>
        /// 锁定指定的PTLDevice设备待命状态下在运行线程接收服务器指令的服务响应状态。
        /// </summary>
        /// <param name="address">指定的PTLDevice设备地址。</param>
        /// <returns></returns>
        public bool LockDevice(int address)
        {
            // An unknown address is silently ignored here: nothing is logged and no error text is
            // set.
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 LockDevice", LogLevel.Information);

                tDevice.Lock();
            }
            // Returns true whether or not the address matched, so the result can't be used to
            // detect an unknown address.
            return true;
        }

        /// <summary>
        /// 解锁指定的PTLDevice设备待命状态下在运行线程接收服务器指令的服务响应。
        /// </summary>
        /// <param name="address">指定的PTLDevice设备地址。</param>
        /// <returns></returns>
        public bool UnLockDevice(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 UnLockDevice", LogLevel.Information);

                tDevice.UnLock();
            }
            return true;
        }

        /// <summary>
        /// 锁定指定的PTLDevice设备待命状态下在运行线程接收服务器指令的服务响应状态。
        /// </summary>
        /// <param name="AddressList">指定的PTLDevice设备地址。</param>
        /// <returns></returns>
        public bool LockDevice(List<int> AddressList)
        {
            // Each address is looked up independently; unknown ones are skipped and the rest are
            // still locked.
            foreach (int address in AddressList)
            {
                Device tDevice = AssInFindDevice(address);
                if (tDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 LockDevice", LogLevel.Information);

                    tDevice.Lock();
                }
            }
            return true;
        }

        /// <summary>
        /// 解锁指定的PTLDevice设备待命状态下在运行线程接收服务器指令的服务响应。
        /// </summary>
        /// <param name="AddressList">指定的PTLDevice设备地址。</param>
        /// <returns></returns>
        public bool UnLockDevice(List<int> AddressList)
        {
            // Mirror of the list-based LockDevice, calling UnLock on each device that is found.
            foreach (int address in AddressList)
            {
                Device tDevice = AssInFindDevice(address);
                if (tDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 UnLockDevice", LogLevel.Information);

                    tDevice.UnLock();
                }
            }
            return true;
        }
        #endregion

        #region 设备操作 read || write 串口connect状态下。 display900U:open   document700U.
        /// <summary>
        /// 所有设备点亮
        /// </summary>
        public void DisplayAll()
        {
            //仅记录日志！
            Logger.Instance.Write(IPAddress, "调用 DisplayAll", LogLevel.Information);

            // Forwards to each bus in list order; what "display all" sends is decided by Bus.
            foreach (Bus tBus in fBuses)
            {
                tBus.DisplayAll();
            }
        }
		/// <summary>
        /// 所有设备清除显示
        /// </summary>
        public void ClearAll()
        {
            //仅记录日志！
            Logger.Instance.Write(IPAddress, "调用 ClearAll", LogLevel.Information);

            // Forwards the clear to every bus, whether or not its worker is running.
            foreach (Bus tBus in fBuses)
            {
                tBus.ClearAll();
            }
        }

        #region Display 600U
		/// <summary>
        /// 指示 600设备第rankIndex 点亮.
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="rankIndex">600设备的行号，（0,1）</param>
        /// <param name="contents">行内显示的数据。（每排最长 20 个字符）</param>
        /// <param name="lightflag">灯光模式</param>
        /// <param name="soundflag">是否显示音效</param>
        /// <returns></returns>
        public bool Display600U(int address, int rankIndex, string contents, Byte lightflag = 0, Byte soundflag = 0)
        {
            // Only rows 0 and 1 are accepted here; unlike Clear600U, -1 is not allowed.
            if (rankIndex < 0 || rankIndex > 1)
            {
                fLatestErrorInfo = "600U设备的rankIndex错误，必须为0或者1，";
                return false;
            }

            // Null content becomes an empty string, and anything longer than 20 characters keeps
            // only its first 20; this counts characters, not encoded bytes.
            contents = contents ?? string.Empty;
            if (contents.Length > 20) contents = contents.Substring(0, 20);

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display600U：" + contents, LogLevel.Information);

                // Three device classes accept a row display; they are tried in the order 600U,
                // matrix port, XMXP1O5, and the first cast that succeeds handles the call.
                PTL600U tAssInDevice = tDevice as PTL600U;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    tAssInDevice.DisplayInfo(rankIndex, contents, lightflag, soundflag);
                    return true;
                }//显示
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.DisplayInfo(rankIndex, contents, lightflag, soundflag);
                    return true;
                }//显示
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.DisplayInfo(rankIndex, contents, lightflag, soundflag);
                    return true;
                }//显示
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是600类型设备,Display600U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display600U函数调用无法成功执行!";
            }
            return false;
        }
		
		/// <summary>
		/// A single GB2312 encoder shared by all instances and used only to count bytes, where
		/// ASCII characters take 1 byte and Chinese characters take 2.
		/// </summary>
		static System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");

        /// <summary>
        /// 指示 600设备 显示
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="title">标题行</param>
        /// <param name="subTitle">副标题行</param>
        /// <param name="description">描述行</param>
        /// <param name="picture">图片表示</param>
        /// <param name="background">背景</param>
        /// <param name="lightflag">灯光模式</param>
        /// <param name="soundflag">是否显示音效</param>
        /// <returns></returns>
        public bool Display600U(int address, string title, string subTitle = "", string description = "", byte picture = 0, byte background = 0, byte lightflag = 0, byte soundflag = 0)
        {
            // Unlike the row-based overload, only a PTL600U is accepted; matrix and XMXP1O5 ports
            // fall through to the "not a 600 device" error.
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTL600U tAssInDevice = tDevice as PTL600U;
                if (tAssInDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display600U：" + title, LogLevel.Information);

                    // Null becomes an empty string and embedded NUL characters are removed before
                    // the length is measured.
                    title = title ?? string.Empty;
					title = title.Replace("\0", string.Empty);
					// Tries prefixes from the full length downwards and keeps the first one that
					// fits in 36 GB2312 bytes; a 20-Chinese-character title is 40 bytes, so
					// lengths 20 (40) and 19 (38) fail and 18 (36) is kept. An empty title skips
					// the loop.
					for(int left = title.Length; left > 0; left--)
					{
						var newTitle = title.Substring(0, left);
						if(gb2312.GetByteCount(newTitle) <= 36)
						{
							title = newTitle;
							break;
						}
					}
                    
					// The subtitle gets the same cleaning and 36-byte trimming as the title.
					subTitle = subTitle ?? string.Empty;
					subTitle = subTitle.Replace("\0", string.Empty);
					for(int left = subTitle.Length; left > 0; left--)
					{
						var newSubTitle = subTitle.Substring(0, left);
						if(gb2312.GetByteCount(newSubTitle) <= 36)
						{
							subTitle = newSubTitle;
							break;
						}
					}
					
					// The description gets the same cleaning, but its byte limit is 60.
					description = description ?? string.Empty;
					description = description.Replace("\0", string.Empty);
					// The byte limit is applied first, and the line limit is then applied only to
					// the prefix that fit.
					for(int left = description.Length; left > 0; left--)
					{
						var newDesciption = description.Substring(0, left);
						if(gb2312.GetByteCount(newDesciption) <= 60)
						{
							// Splits on '\n' only, so a "\r\n" ending leaves a trailing '\r' on
							// each line, which the Trim below removes.
							var lines = newDesciption.Split(new []{'\n'});
							// With more than three lines, only the first three are kept, trimmed
							// and joined with Environment.NewLine; "a\nb\nc\nd" becomes "a", "b",
							// "c" on three lines. Three or fewer lines are kept exactly as they
							// are.
							if(lines.Length > 3)
							{
								newDesciption = string.Empty;
								for(int i = 0; i < 3; i++)
								{
									newDesciption += lines[i].Trim() + Environment.NewLine;
								}
								newDesciption = newDesciption.Trim();
							}
							description = newDesciption;
							break;
						}
					}

                    // Gets the cleaned strings; picture, background and the flags are passed
                    // through without checks.
                    tAssInDevice.DisplayInfo(title, subTitle, description, picture, background, lightflag, soundflag);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是600类型设备,Display600U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display600U函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// 指示 600设备第rankIndex 消除.
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="rankIndex">600设备的行号，（-1,0,1）</param> //  行号选择 -1 表示所有行。
        /// <returns></returns>
        public bool Clear600U(int address, int rankIndex)
        {
            // Rows -1, 0 and 1 are accepted, where -1 means all rows; the range is checked before
            // the lookup, so a bad row is reported even for an unknown address.
            if (rankIndex < -1 || rankIndex > 1)
            {
                fLatestErrorInfo = "600U设备的rankIndex行号错误，必须为-1,0或者1，";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Clear600U", LogLevel.Information);

                PTL600U tAssInDevice = tDevice as PTL600U;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    tAssInDevice.ClearInfo(rankIndex);
                    return true;
                }
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.ClearInfo(rankIndex);
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.ClearInfo(rankIndex);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是600类型设备,Clear600U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Clear600U函数调用无法成功执行!";
            }
            return false;
        }
        #endregion

        #region Display 700U
        /// <summary>
        /// 指示 700设备 ------>信息指示。
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="lightIndex">灯的选择。有效范围（0 --- 9）.</param>
        /// <returns></returns>
        public bool Display700U(int address, int lightIndex)
        {
            // Light indices 0..9 are accepted; 10 or -1 fail before the lookup.
            if (lightIndex < 0 || lightIndex > 9)
            {
                fLatestErrorInfo = "700U的lightIndex错误，必须为 0 到 9";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display700U：灯索引：" + lightIndex, LogLevel.Information);

                XIOPort tAssInDevice = tDevice as XIOPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    // An XIOPort is driven with the value 1; a matrix port is not accepted by this
                    // method.
                    tAssInDevice.DisplayLightTower(lightIndex, 1);
                    return true;
                }//显示
                else if (tXMXP1O5 != null)
                {
                    // The XMXP1O5 gets bit 5 set, that is 32 (0x20), in place of the plain 1 used
                    // for XIOPort.
                    byte tempFlags = 1 << 5;
                    tXMXP1O5.DisplayLightTower(lightIndex, tempFlags);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是灯塔接入器X-IOPort类型设备,Display700U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display700U函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// 指示 700设备 ------>信息指示。
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="lightIndex">灯的选择。有效范围（0 --- 9）.</param>
        /// <param name="lightflag">是否闪烁</param>
        /// <returns></returns>
        public bool Display700U(int address, int lightIndex, byte lightflag)
        {
            // Same index check and device dispatch as the two-argument overload, with a
            // caller-supplied flag.
            if (lightIndex < 0 || lightIndex > 9)
            {
                fLatestErrorInfo = "700U的lightIndex错误，必须为 0 到 9";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display700U：灯索引：" + lightIndex + "，亮灭：" + lightflag, LogLevel.Information);

                XIOPort tAssInDevice = tDevice as XIOPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    // For an XIOPort the value is still 1 and lightflag isn't used; only the
                    // XMXP1O5 branch combines it.
                    tAssInDevice.DisplayLightTower(lightIndex, 1);
                    return true;
                }//显示
                else if (tXMXP1O5 != null)
                {
                    // Bit 5 is ORed with the caller's flag: lightflag 1 gives 33 (0x21), and
                    // lightflag 32 stays 32.
                    byte tempFlags = 1 << 5;
                    tempFlags |= lightflag;
                    tXMXP1O5.DisplayLightTower(lightIndex, tempFlags);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是灯塔接入器X-IOPort类型设备,Display700U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display700U函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// 指示 700设备 ------>信息消除。
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="lightIndex">灯的选择。有效范围（0 --- 9）.</param>
        /// <returns></returns>
        public bool Clear700U(int address, int lightIndex)
        {
            if (lightIndex < 0 || lightIndex > 9)
            {
                fLatestErrorInfo = "700U的lightIndex错误，必须为 0 到 9";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Clear700U：灯索引：" + lightIndex, LogLevel.Information);

                XIOPort tAssInDevice = tDevice as XIOPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    // Clearing writes 0 for that light index on either device class.
                    tAssInDevice.DisplayLightTower(lightIndex, 0);
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.DisplayLightTower(lightIndex, 0);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是灯塔接入器X-IOPort类型设备,Clear700U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Clear700U函数调用无法成功执行!";
            }
            return false;
        }
        #endregion

        #region Display 800U
        /// <summary>
        /// 指示 800设备 显示。
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="lightflag">灯光模式</param>
        /// <returns></returns>
        public bool Display800U(int address, byte lightflag)
        {
            return true;
        }


        public bool Clear800U(int address)
        {
            return true;
        }
        #endregion
        #region Display 900U

        #region S4-24
        /// <summary>
        /// 指示 900设备 ----> 拣货显示---四位精细数码管显示及算灯显示
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="skuinfo">库位信息数组。</param> //  行内显示的数据。每排最长 2 个字节。数组长度必须与quantities相同。
        /// <param name="quantities">点亮数量数组.</param>  //  每个精细数码管显示的数量。若没有，则传0。数组长度必须与skuinfo相同。
        /// <param name="lightflag">灯光模式</param>
        /// <param name="soundflag">是否显示音效</param>
        /// <param name="allowF1">是否允许F1键多扫</param>
        /// <returns></returns>
        public bool Display900U(int address, List<string> skuinfo, List<int> quantities, Byte lightflag = 0, Byte soundflag = 0, bool allowF1 = false)
        {
            // The two lists are parallel, one entry per position; differing counts fail before the
            // device is looked up. Null lists are not checked and would throw here.
            if (skuinfo.Count != quantities.Count)
            {
                fLatestErrorInfo = "对900U设备操作时，库位数量亮应该与拾取个数数量相同";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTL900U tAssInDevice = tDevice as PTL900U;
                if (tAssInDevice != null)
                {
                    // Quantities are turned into strings only for the log line.
                    string[] strQuantities = new string[quantities.Count];
                    for (int i = 0; i < quantities.Count; i++)
                        strQuantities[i] = quantities[i].ToString();
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display900U：行列码：" + string.Join(",", skuinfo.ToArray()) + "，数量：" + string.Join(",", strQuantities), LogLevel.Information);

                    // Rewrites the caller's skuinfo list in place, so after the call it holds the
                    // normalized two-character codes.
                    for (int i = 0; i < skuinfo.Count; i++)
                    {
                        string tTempSku = string.Empty;
                        skuinfo[i] = skuinfo[i] ?? string.Empty;
                        for (int j = 0; j < skuinfo[i].Length; j++)
                        {
                            char tTempChar = (skuinfo[i])[j];
                            // Hex digits in either case are kept and every other character becomes
                            // '0', so "x3" becomes "03".
                            if (('0' <= tTempChar && tTempChar <= '9') || ('a' <= tTempChar && tTempChar <= 'f') || ('A' <= tTempChar && tTempChar <= 'F'))
                                tTempSku += tTempChar;
                            else
                                tTempSku += '0';
                        }
                        // Pads on the left to two characters and then keeps the first two: "5"
                        // becomes "05", "" becomes "00", and "1234" becomes "12".
                        tTempSku = tTempSku.PadLeft(2, '0');
                        if (tTempSku.Length > 2) tTempSku = tTempSku.Substring(0, 2);
                        skuinfo[i] = tTempSku;
                    }

                    // The S424 variant also expects serial codes, so each position gets an empty
                    // one of matching count.
                    if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S424)
                    {
                        List<string> srcodeinfo = new List<string>();
                        for (int i = 0; i < skuinfo.Count; i++)
                        {
                            srcodeinfo.Add(string.Empty);
                        }
                        tAssInDevice.Display(srcodeinfo, skuinfo, quantities, lightflag, soundflag, allowF1);//显示
                    }

                    else if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S2)
                    {
                        // For the S2 variant, names, descriptions and units are empty, directions
                        // are 0, background is 0 and there is no long SKU list.
                        List<string> tNames = new List<string>();
                        List<string> tDescriptions = new List<string>();
                        List<string> tUnits = new List<string>();
                        List<int> tDirections = new List<int>();
                        for (int i = 0; i < skuinfo.Count; i++)
                        {
                            tNames.Add(string.Empty);
                            tDescriptions.Add(string.Empty);
                            tUnits.Add(string.Empty);
                            tDirections.Add(0);
                        }
                        tAssInDevice.Display(tNames, tDescriptions, tUnits, tDirections, skuinfo, quantities, lightflag, soundflag, allowF1, 0, null);//显示
                    }
                    else
                    {
                        // Any other 900U subtype uses the short form that takes only codes and
                        // quantities.
                        tAssInDevice.Display(skuinfo, quantities, lightflag, soundflag, allowF1);//显示
                    }
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是900U类型设备,Display900U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display900U函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// 指示 900设备 ----> 拣货显示---四位精细数码管显示及算灯显示
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="srcodeinfo">序列号信息数组。</param> // 行内显示的数据,12个字节. 数组长度必须与quantities相同。
        /// <param name="skuinfo">库位信息数组。</param> //  行内显示的数据。每排最长 2 个字节。数组长度必须与quantities相同。
        /// <param name="quantities">点亮数量数组.</param>  //  每个精细数码管显示的数量。若没有，则传0。数组长度必须与skuinfo相同。
        /// <param name="lightflag">灯光模式</param>
        /// <param name="soundflag">是否显示音效</param>
        /// <param name="allowF1">是否允许F1键多扫</param>
        /// <returns></returns>
        public bool Display900U(int address, List<string> srcodeinfo, List<string> skuinfo, List<int> quantities, Byte lightflag = 0, Byte soundflag = 0, bool allowF1 = false)
        {
            // All three lists must have the same count as quantities; a mismatch fails before the
            // device lookup.
            if ((skuinfo.Count != quantities.Count) || (srcodeinfo.Count != quantities.Count))
            {
                fLatestErrorInfo = "对S424型900U设备操作时，序列号数量，库位数量，应该与拾取个数数量相同";
                return false;
            }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTL900U tAssInDevice = tDevice as PTL900U;
                if (tAssInDevice != null)
                {
                    string[] strQuantities = new string[quantities.Count];
                    for (int i = 0; i < quantities.Count; i++)
                        strQuantities[i] = quantities[i].ToString();
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display900U：行列码：" + string.Join(",", skuinfo.ToArray()) + "，数量：" + string.Join(",", strQuantities), LogLevel.Information);

                    // Serial codes are rewritten in place: null becomes empty, and anything over
                    // 12 characters keeps its last 12, so "ABCDEFGHIJKLMNO" becomes
                    // "DEFGHIJKLMNO".
                    for (int i = 0; i < srcodeinfo.Count; i++)
                    {
                        srcodeinfo[i] = srcodeinfo[i] ?? string.Empty;
                        if (srcodeinfo[i].Length > 12) srcodeinfo[i] = srcodeinfo[i].Substring(srcodeinfo[i].Length - 12, 12);
                    }

                    // The SKU codes are normalized exactly as in the two-list overload and written
                    // back into the caller's list.
                    for (int i = 0; i < skuinfo.Count; i++)
                    {
                        string tTempSku = string.Empty;
                        skuinfo[i] = skuinfo[i] ?? string.Empty;
                        for (int j = 0; j < skuinfo[i].Length; j++)
                        {
                            char tTempChar = (skuinfo[i])[j];
                            if (('0' <= tTempChar && tTempChar <= '9') || ('a' <= tTempChar && tTempChar <= 'f') || ('A' <= tTempChar && tTempChar <= 'F'))
                                tTempSku += tTempChar;
                            else
                                tTempSku += '0';
                        }
                        tTempSku = tTempSku.PadLeft(2, '0');
                        if (tTempSku.Length > 2) tTempSku = tTempSku.Substring(0, 2);
                        skuinfo[i] = tTempSku;
                    }


                    // S424 devices get the serial codes as given; S2 devices get them as names,
                    // with empty descriptions and units and direction 0.
                    if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S424)
                        tAssInDevice.Display(srcodeinfo, skuinfo, quantities, lightflag, soundflag, allowF1);//显示
                    else if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S2)
                    {
                        List<string> tNames = new List<string>();
                        List<string> tDescriptions = new List<string>();
                        List<string> tUnits = new List<string>();
                        List<int> tDirections = new List<int>();
                        for (int i = 0; i < skuinfo.Count; i++)
                        {
                            // Serial codes used as S2 names keep only the 12-character cut from
                            // above, not the 36-byte name trimming of the full overload.
                            tNames.Add(srcodeinfo[i]);
                            tDescriptions.Add(string.Empty);
                            tUnits.Add(string.Empty);
                            tDirections.Add(0);
                        }
                        tAssInDevice.Display(tNames, tDescriptions, tUnits, tDirections, skuinfo, quantities, lightflag, soundflag, allowF1, 0, null);//显示
                    }
                    else
                    {
                        // Other subtypes ignore the serial codes and receive only codes and
                        // quantities.
                        tAssInDevice.Display(skuinfo, quantities, lightflag, soundflag, allowF1);//显示
                    }
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是900U类型设备,Display900U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display900U函数调用无法成功执行!";
            }
            return false;
        }
        #endregion
        #region Document 900U
        /// <summary>
        /// 指示 900设备 ----> 拣货显示一一文档显示及算灯显示
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="nameInfo">名称区信息数组。</param> // 行内显示的数据,最长36个字节. 数组长度必须与quantities相同。
        /// <param name="descriptionInfo">描述区信息数组。</param> //  行内显示的数据.数组长度必须与quantities相同。
        /// <param name="unitInfo">单位区信息数组。</param> //  行内显示的数据.数组长度必须与quantities相同。
        /// <param name="directionInfo">方向数组。</param> //  行内显示的数据.数组长度必须与quantities相同。
        /// <param name="skuInfo">库位信息数组。</param> //  行内显示的数据。每排最长2个字节。数组长度必须与quantities相同。
        /// <param name="quantities">点亮数量数组.</param>  //  每个精细数码管显示的数量。若没有，则传0。数组长度必须与skuinfo相同。
        /// <param name="lightFlag">灯光模式</param>
        /// <param name="soundFlag">是否显示音效</param>
        /// <param name="allowF1">是否允许F1键多扫</param>
        /// <param name="background">背景模式</param>
        /// <param name="longSkuInfo">长库位数组。</param> //  行内显示的数据。每排最长4个字母。若无长库位数，可传入NULL
        /// <returns></returns>
        public bool Display900U(int address, List<string> nameInfo, List<string> descriptionInfo, List<string> unitInfo, List<int> directionInfo, List<string> skuInfo, List<int> quantities, Byte lightFlag = 0, Byte soundFlag = 0, bool allowF1 = false, Byte background = 0, List<string> longSkuInfo = null)
        {
            // Five parallel lists must all match the quantities count; any single mismatch fails
            // the whole call before the lookup.
            if ((nameInfo.Count != quantities.Count) || (descriptionInfo.Count != quantities.Count) || (unitInfo.Count != quantities.Count) || (directionInfo.Count != quantities.Count) || (skuInfo.Count != quantities.Count))
            {
                fLatestErrorInfo = "对中文 900U 设备操作时，名称数量、描述数量、单位数量、方向数量、库位数量应与拾取个数数量相同";
                return false;
            }
            // longSkuInfo may be null or empty, and in either case it is not checked; only a
            // non-empty list must match the quantities count.
            if (longSkuInfo != null)
                if (longSkuInfo.Count > 0)
                {
                    if (longSkuInfo.Count != quantities.Count)
                    {
                        fLatestErrorInfo = "长库位数量应与拾取个数数量相同";
                        return false;
                    }
                }

            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTL900U tAssInDevice = tDevice as PTL900U;
                if (tAssInDevice != null)
                {
                    string[] strQuantities = new string[quantities.Count];
                    for (int i = 0; i < quantities.Count; i++)
                        strQuantities[i] = quantities[i].ToString();
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Display900U：行列码：" + string.Join(",", skuInfo.ToArray()) + "，数量：" + string.Join(",", strQuantities), LogLevel.Information);

                    // Names are cleaned like the 600U title, with NUL characters removed and the
                    // longest prefix of at most 36 GB2312 bytes kept, and are written back into
                    // the caller's list.
                    for (int i = 0; i < nameInfo.Count; i++)
                    {
						nameInfo[i] = nameInfo[i] ?? string.Empty;
						nameInfo[i] = nameInfo[i].Replace("\0", string.Empty);
						for(int left = nameInfo[i].Length; left > 0; left--)
						{
							var newTitle = nameInfo[i].Substring(0, left);
							if(gb2312.GetByteCount(newTitle) <= 36)
							{
								nameInfo[i] = newTitle;
								break;
							}
						}
                    }
                    // Descriptions use the 60-byte limit and the three-line cut from the 600U
                    // description, applied to each entry.
                    for (int i = 0; i < descriptionInfo.Count; i++)
                    {
						descriptionInfo[i] = descriptionInfo[i] ?? string.Empty;
						descriptionInfo[i] = descriptionInfo[i].Replace("\0", string.Empty);
						for(int left = descriptionInfo[i].Length; left > 0; left--)
						{
							var newDesciption = descriptionInfo[i].Substring(0, left);
							if(gb2312.GetByteCount(newDesciption) <= 60)
							{
								// Splitting on '\n' means a "\r\n" text still splits per line, and
								// Trim removes the leftover '\r'.
								var lines = newDesciption.Split(new []{'\n'});
								if(lines.Length > 3)
								{
									newDesciption = string.Empty;
									for(int j = 0; j < 3; j++)
									{
										newDesciption += lines[j].Trim() + Environment.NewLine;
									}
									newDesciption = newDesciption.Trim();
								}
								descriptionInfo[i] = newDesciption;
								break;
							}
						}
                    }
                    // Each unit is reduced to at most 2 GB2312 bytes and then padded with spaces
                    // to exactly 2.
                    for (int i = 0; i < unitInfo.Count; i++)
                    {
						unitInfo[i] = unitInfo[i] ?? string.Empty;
						unitInfo[i] = unitInfo[i].Replace("\0", string.Empty);				
						// The loop runs down to length 0 (>= 0), so even a unit that is too long
						// or empty ends with some prefix, at worst "".
						for(int left = unitInfo[i].Length; left >= 0; left--)
						{
							var newUnit = unitInfo[i].Substring(0, left);
							var size = gb2312.GetByteCount(newUnit);
							// Worked cases: "kg" is 2 bytes and kept; "件数" is 4 bytes and cut to
							// "件"; "g" becomes "g "; "" becomes two spaces.
							if(size <= 2)
							{
								for(int j = size; j < 2; j++)
								{
									newUnit += " ";
								}
								unitInfo[i] = newUnit;
								break;
							}
						}
                    }


                    // Directions are kept only in 0..255, the range of a byte; -1 or 300 are
                    // replaced with 0 in the caller's list.
                    for (int i = 0; i < directionInfo.Count; i++)
                    {
                        if (directionInfo[i] < byte.MinValue || byte.MaxValue < directionInfo[i]) directionInfo[i] = 0;
                    }

                    // The same two-character hex normalization as the other overloads, written
                    // back into skuInfo.
                    for (int i = 0; i < skuInfo.Count; i++)
                    {
                        string tTempSku = string.Empty;
                        skuInfo[i] = skuInfo[i] ?? string.Empty;
                        for (int j = 0; j < skuInfo[i].Length; j++)
                        {
                            char tTempChar = (skuInfo[i])[j];
                            if (('0' <= tTempChar && tTempChar <= '9') || ('a' <= tTempChar && tTempChar <= 'f') || ('A' <= tTempChar && tTempChar <= 'F'))
                                tTempSku += tTempChar;
                            else
                                tTempSku += '0';
                        }
                        tTempSku = tTempSku.PadLeft(2, '0');
                        if (tTempSku.Length > 2) tTempSku = tTempSku.Substring(0, 2);
                        skuInfo[i] = tTempSku;
                    }

                    // Long SKUs are measured in ASCII bytes with a 4-byte limit; entries that had
                    // to be cut are left unpadded, and entries that fit are padded to 4.
                    if (longSkuInfo != null)
                    {
                        for (int i = 0; i < longSkuInfo.Count; i++)
                        {
							longSkuInfo[i] = longSkuInfo[i] ?? string.Empty;
							longSkuInfo[i] = longSkuInfo[i].Replace("\0", string.Empty);
							// As with units, the loop runs down to length 0, so an empty entry
							// reaches the padding branch and becomes four spaces.
							for(int left = longSkuInfo[i].Length; left >= 0; left--)
							{
								var newLongSku = longSkuInfo[i].Substring(0, left);
								var size = Encoding.ASCII.GetByteCount(newLongSku);
								if(size <= 4)
								{									
									// A shorter prefix means the entry was cut: "ABCDEF" becomes
									// "ABCD" and stops here, while "AB" fits whole and falls
									// through to become "AB  ".
									if(newLongSku.Length < longSkuInfo[i].Length)
									{
										longSkuInfo[i] = newLongSku;
										break;
									}
									for(int j = size; j < 4; j++)
									{
										newLongSku += ' ';
									}
									longSkuInfo[i] = newLongSku;
									break;
								}
							}
                        }
                    }

                    // Only the S2 variant receives names, descriptions, units, directions,
                    // background and long SKUs; S424 gets empty serial codes plus codes and
                    // quantities.
                    if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S424)
                    {
                        List<string> tSerialCodes = new List<string>();
                        for (int i = 0; i < skuInfo.Count; i++)
                        {
                            tSerialCodes.Add(string.Empty);
                        }
                        tAssInDevice.Display(tSerialCodes, skuInfo, quantities, lightFlag, soundFlag, allowF1);//显示
                    }
                    else if (tAssInDevice.Device900UType == PTL900UType.PTL900U_S2)
                        tAssInDevice.Display(nameInfo, descriptionInfo, unitInfo, directionInfo, skuInfo, quantities, lightFlag, soundFlag, allowF1, background, longSkuInfo);//显示
                    else
                    {
                        // Other 900U subtypes drop everything except codes, quantities and the
                        // flags.
                        tAssInDevice.Display(skuInfo, quantities, lightFlag, soundFlag, allowF1);//显示
                    }
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是900U类型设备,Display900U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Display900U函数调用无法成功执行!";
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 指示 900设备 ---> 拣货显示消除。
        /// </summary>
        /// <param name="address">地址</param>
        /// <returns></returns>
        public bool Clear900U(int address)
        {
            // Only a PTL900U can be cleared here; the clear removes all of its display content
            // rather than single positions.
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTL900U tAssInDevice = tDevice as PTL900U;
                if (tAssInDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 Clear900U", LogLevel.Information);

                    tAssInDevice.ClearAll();
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是900U类型设备,Clear900U函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Clear900U函数调用无法成功执行!";
            }
            return false;
        }
        #endregion
        #endregion
        #region 电子分隔板 Tera
        /// <summary>
        /// The flag list is passed to the device unchanged; neither its count nor null is checked
        /// here.
        /// </summary>
        public bool DisplayTera(int address, List<Byte> lightFlags)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTLTera tAssInDevice = tDevice as PTLTera;
                if (tAssInDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 DisplayTera", LogLevel.Information);

                    tAssInDevice.Display(lightFlags);
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是 Tera 类型设备,DisplayTera函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,DisplayTera函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// Same lookup and type check as DisplayTera, then a full clear of the device.
        /// </summary>
        public bool ClearTera(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                PTLTera tAssInDevice = tDevice as PTLTera;
                if (tAssInDevice != null)
                {
                    //仅记录日志！
                    Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 ClearTera", LogLevel.Information);

                    tAssInDevice.Clear();
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是 Tera 类型设备,ClearTera函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,ClearTera函数调用无法成功执行!";
            }
            return false;
        }
        #endregion



        #region 扫描和按键特性

        /// <summary>
        /// XIOPort, matrix and XMXP1O5 ports accept scanning, tried in that order.
        /// </summary>
        public bool EnableScanner(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 EnableScanner", LogLevel.Information);

                XIOPort tAssInDevice = tDevice as XIOPort;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    // Any stored scanned code is cleared before scanning is enabled.
                    tAssInDevice.ClearScannedCode();
                    tAssInDevice.EnableScanner = true;
                    return true;
                }
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.ClearScannedCode();
                    tXMatrixPort.EnableScanner = true;
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.ClearScannedCode();
                    tXMXP1O5.EnableScanner = true;
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不支持扫描枪,EnableScanner函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,EnableScanner函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// Disabling only resets the flag and leaves any stored scanned code where it is;
        /// EnableScanner clears it the next time.
        /// </summary>
        public bool DesableScanner(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 DesableScanner", LogLevel.Information);

                XIOPort tAssInDevice = tDevice as XIOPort;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    tAssInDevice.EnableScanner = false;
                    return true;
                }
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.EnableScanner = false;
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.EnableScanner = false;
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,DesableScanner函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,DesableScanner函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// Same pattern as EnableScanner for the confirm button, accepted on a 600U, matrix port or
        /// XMXP1O5.
        /// </summary>
        public bool EnableOKColector(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 EnableOKColector", LogLevel.Information);

                PTL600U tAssInDevice = tDevice as PTL600U;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    // Clears a previously recorded button press before turning the button on, in
                    // the same order as the scanner path.
                    tAssInDevice.ClearButtonPressed();
                    tAssInDevice.EnableButtonCle = true;
                    return true;
                }
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.ClearButtonPressed();
                    tXMatrixPort.EnableButtonCle = true;
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.ClearButtonPressed();
                    tXMXP1O5.EnableButtonCle = true;
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是600U类型设备,Enable600UClectButton函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Enable600UClectButton函数调用无法成功执行!";
            }
            return false;
        }

        /// <summary>
        /// Only resets the button flag; a recorded press remains until EnableOKColector clears it.
        /// </summary>
        public bool DesableOKColector(int address)
        {
            Device tDevice = AssInFindDevice(address);
            if (tDevice != null)
            {
                //仅记录日志！
                Logger.Instance.Write(IPAddress + "." + tDevice.Address, "调用 DesableOKColector", LogLevel.Information);

                PTL600U tAssInDevice = tDevice as PTL600U;
                XMatrixPort tXMatrixPort = tDevice as XMatrixPort;
                XMXP1O5 tXMXP1O5 = tDevice as XMXP1O5;
                if (tAssInDevice != null)
                {
                    tAssInDevice.EnableButtonCle = false;
                    return true;
                }
                else if (tXMatrixPort != null)
                {
                    tXMatrixPort.EnableButtonCle = false;
                    return true;
                }
                else if (tXMXP1O5 != null)
                {
                    tXMXP1O5.EnableButtonCle = false;
                    return true;
                }
                else
                    fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 的设备不是600U类型设备,Enable600UClectButton函数调用无法成功执行!";
            }
            else
            {
                fLatestErrorInfo = "控制器:" + IPAddress + "上的地址 " + address + " 不存在设备,Enable600UClectButton函数调用无法成功执行!";
            }
            return false;
        }
        #endregion

        #region 全局特性
        /// <summary>
        /// Builds a plain-text report with one header line per bus, numbered from 1, followed by
        /// one line per device; every line ends in "\r\n", and with no buses the result is an empty
        /// string.
        /// </summary>
        public string GetCommuStatics()
        {

            string tStatics = string.Empty;
            int tbusIndex = 1;
            foreach (Bus tBus in fBuses)
            {
                // Shows the bus's SocketConnectErrorCount, read at the moment the report is built.
                tStatics += "BUS" + tbusIndex + "连接超时次数" + (tBus.SocketConnectErrorCount).ToString() + "\r\n";
                foreach (Device tDevice in tBus.Devices)
                {
                    // Null entries in a bus's device list are skipped; each device line starts
                    // with the device's ToString text and then shows its address and
                    // TotalErrorCount.
                    if (tDevice != null)
                        tStatics += tDevice + "地址:" + tDevice.Address + "        通信故障次数:" + tDevice.TotalErrorCount + "\r\n";
                }
                tbusIndex++;
            }
            return tStatics;
        }
        #endregion


    }
}

#pragma warning restore 1591
