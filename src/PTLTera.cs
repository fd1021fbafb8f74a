/*
 * Represents a device that queues display and clear commands for its own address and runs them in
 * the order they were added when the bus calls Invoke. Display and Clear only append under the
 * inherited lock. Invoke runs base.Invoke and then at most eight queued commands per call, leaving
 * the rest for later calls.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using ComposerSDK.Command;

namespace ComposerSDK
{
    class PTLTera : Device
    {
        /// <summary>
        /// A FIFO shared by Display, Clear and Invoke; every add and remove takes fLock.
        /// </summary>
        internal List<Command.Command> fDisplayClearCmd = new List<ComposerSDK.Command.Command>();

        public PTLTera(Bus bus, int address)
        {
            this.fBus = bus;
            this.Address = address;
        }

        public void Display(List<byte> lightFlags)
        {
            PTLTeraDisplayCommand cmd = new PTLTeraDisplayCommand(this, Address, lightFlags);
            lock (fLock)
            {
                this.fDisplayClearCmd.Add(cmd);
            }
        }

        public void Clear()
        {
            PTLTeraClearCommand cmd = new PTLTeraClearCommand(this, Address);
            lock (fLock)
            {
                this.fDisplayClearCmd.Add(cmd);
            }
        }

        public override void DisplayAll()
        {
            // A 100-entry flag list. The first Address entries are set to RedOnAlways (32) and the
            // rest stay 0; for example, Address 3 gives 32,32,32,0,...
            List<byte> lightFlag = new List<byte>(new byte[100]);
            for (int i = 0; i < Address && i < lightFlag.Count; i++)
                lightFlag[i] = (byte)LightFlag.RedOnAlways;
            Display(lightFlag);
        }

        public override void ClearAll()
        {
            Clear();
        }

        /// <summary>
        /// The lock is held only to read and to remove the head, not during cmd.Invoke, so other
        /// threads can add commands while one runs. If a command throws, it is not removed and
        /// stays at the head.
        /// </summary>
        internal override void Invoke(Socket socket)
        {
            base.Invoke(socket);
            //处理无线 WiFi 一帧数据发送过多，导致发送失败。每次开始发送8条指令
            int iCount = 0;
            // Ten queued commands mean eight run now and two wait; the counter only goes up while
            // the list has entries.
            while (this.fDisplayClearCmd.Count > 0 && (iCount++) < 8)
            {
                Command.Command cmd;
                lock (fLock)
                {
                    cmd = this.fDisplayClearCmd[0];
                }
                cmd.Invoke(socket);
                lock (fLock)
                {
                    this.fDisplayClearCmd.RemoveAt(0);
                }
            }
        }
    }
}
