/*
 * Defines a Device subclass whose constructor only stores the given bus and address, and adds no
 * other members.
 */
using ComposerSDK.Command;
using System.Net.Sockets;
using ComposerSDK.Util;

namespace ComposerSDK
{
    /// <summary>
    /// PTL800U
    /// </summary>
    class PTL800U : Device
    {
        public PTL800U(Bus bus, int address)
        {
            this.fBus = bus;
            this.Address = address;
        }
    }
}
