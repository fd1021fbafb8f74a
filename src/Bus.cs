/*
 * Groups the devices that share one gateway connection. A Bus keeps its owning gateway, a name, an
 * ordered device list and a BusWorker, created in the constructor, that polls that list. Lookups
 * and removal go by device address. The worker walks the list by position, so list order is the
 * polling order.
 */
using System.Collections.Generic;

using ComposerSDK.Util ;

namespace ComposerSDK
{
    /// <summary>
    /// Bus
    /// </summary>
    internal class Bus
    {
        /// <summary>
        /// Bus构造函数
        /// </summary>
        /// <param name="gateway">Bus所在XGateway</param>
        /// <param name="name">Bus名称</param>
        public Bus(XGate gateway, string name)
        {
            fXGateway = gateway;
            fName = name;

            fDevices = new List<Device>();
            // The BusWorker constructor also writes itself back into Worker, so after this line
            // both links agree. BusWorker.Stop later sets Worker to null.
            fWorker = new BusWorker(this);
        }

        private XGate fXGateway;
        /// <summary>
        /// Bus所在XGateway
        /// </summary>
        public XGate XGateway
        {
            get { return fXGateway; }
        }

        /// <summary>
        /// 总线名称
        /// </summary>
        private string fName;
        public string Name
        {
            get { return fName; }
        }

        /// <summary>
        /// 总线上的设备
        /// </summary>
        private List<Device> fDevices;
        public List<Device> Devices
        {
            get { return fDevices; }
        }

        /// <summary>
        /// 总线线程
        /// </summary>
        private BusWorker fWorker;
        internal BusWorker Worker
        {
            get { return fWorker; }
            set { fWorker = value; }
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="device">设备</param>
        public void AddDevice(Device device)
        {
            // There is no duplicate check: two devices with the same address can both be added,
            // and FindDevice then returns the one added first.
            fDevices.Add(device);
        }

        /// <summary>
        /// 从总线移除设备
        /// </summary>
        /// <param name="address">设备地址</param>
        public void RemoveDevice(int address)
        {
            Device device = FindDevice(address);
            if (device != null)
            {
                // Only the first device with this address is removed. An unknown address leaves
                // the list unchanged.
                this.Devices.Remove(device);
            }
        }

        /// <summary>
        /// 查找总线上的设备
        /// </summary>
        /// <param name="address">设备地址</param>
        /// <returns>Device</returns>
        public Device FindDevice(int address)
        {
            // Linear scan in list order. A null result means no device has this address.
            foreach (var device in Devices)
            {
                if (device.Address == address)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// 展示
        /// </summary>
        public void DisplayAll()
        {
            foreach (var device in Devices)
            {
                device.DisplayAll();
            }
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void ClearAll()
        {
            foreach (var device in Devices)
            {
                device.ClearAll();
            }
        }

        /// <summary>
        /// 错误连接次数 /小车车灯规则
        /// </summary>
        private int fSocketConnectErrorCount;
        /// <summary>
        /// BusWorker raises this by one each time a connection attempt fails, and nothing shown
        /// here resets it.
        /// </summary>
        public int SocketConnectErrorCount
        {
            get { return fSocketConnectErrorCount; }
            set { fSocketConnectErrorCount = value; }
        }

        /// <summary>
        /// 总线上的设备的数量  /小车车灯规则
        /// </summary>
        public int DevCount
        {
            get
            {
                return fDevices.Count;
            }
        }
    }
}
