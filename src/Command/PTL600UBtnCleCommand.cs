/*
 * Sends one button request to the controller at a given address on each Invoke: a read that looks
 * for a button press, or a write that clears the controller's button buffer. IsRead picks the
 * branch, and it can be changed after construction, so one instance can do either step. A read
 * whose reply marks a press sets HasReadButtonPressed and calls the gateway's
 * OnPTL600UPressedCallback with the sender device. A clear always resets that flag.
 */
using ComposerSDK.Log;
using ComposerSDK.Util;
using System.Net.Sockets;

namespace ComposerSDK.Command
{
    class PTL600UBtnCleCommand : Command
    {
        private Device m_sender = null;
        private int fAddress;
        private bool fIsRead = true;
        /// <summary>
        /// Holds the result of the most recent Invoke: true only after a read whose reply flagged a
        /// press; both branches overwrite it on every call.
        /// </summary>
        private bool fHasReadButtonPressed = false;
        public bool HasReadButtonPressed
        {
            get
            {
                return fHasReadButtonPressed;
            }
            set
            {
                fHasReadButtonPressed = value;
            }
        }
        public bool IsRead
        {
            get
            {
                return fIsRead;
            }
            set
            {
                fIsRead = value;
            }
        }
        /// <summary>
        /// One payload buffer shared by both branches; each Invoke rewrites all five bytes, because
        /// the previous call may have left the clear-write values in it.
        /// </summary>
        byte[] CmdData = new byte[5];
        /// <param name="isRead">true 是读取按钮状态 false 是清除按钮状态</param>
        public PTL600UBtnCleCommand(Device sender, int address, bool isRead)
        {
            CmdData[0] = 0x03;//读取
            CmdData[1] = 0x00;//起始模块地址
            CmdData[2] = 0x00;
            CmdData[3] = 0x00;//读取模块的数量
            CmdData[4] = 0x03;//字节数

            this.m_sender = sender;
            this.fAddress = address;
            this.fIsRead = isRead;
        }

        public override bool Invoke(Socket socket)
        {
            // Empties any leftover bytes first, so that Receive2End reads the reply to this
            // request and not an earlier one.
            NetUtil.ClearSocket(socket);
            short transactionId = 0;
            //第二步，查询是否有按钮已按下
            if (this.fIsRead)
            {
                // Reset before sending, so a reply without a press, or an exception during the
                // exchange, leaves the flag false.
                this.fHasReadButtonPressed = false;
                //发送查询指令
                this.CmdData[0] = 0x03;//读取
                this.CmdData[1] = 0x00;//起始模块地址
                this.CmdData[2] = 0x00;
                this.CmdData[3] = 0x00;//读取模块的数量
                this.CmdData[4] = 0x03;//字节数

                // GetModbusData adds the address and hands back the transaction id that
                // Receive2End then waits for.
                byte[] data = NetUtil.GetModbusData(this.fAddress, this.CmdData, out transactionId);
                socket.Send(data);
                byte[] recvBuffer = NetUtil.Receive2End(socket, transactionId);
                // A value of 1 at index 3 of the reply counts as a press; any other value leaves
                // the flag false and makes no callback.
                if (recvBuffer[3] == 1)
                {
                    //有按钮按下了!
                    Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "按钮按下", LogLevel.Information);
                    this.fHasReadButtonPressed = true;
                    this.m_sender.Bus.XGateway.OnPTL600UPressedCallback(this.m_sender);
                }
            }
            else
            {
                //第三步，清除按钮寄存器标志
                this.CmdData[0] = 0x06;//写单个遥
                this.CmdData[1] = 0x00;//控器寄存器
                this.CmdData[2] = 0x10;//起始10是清除控制器按钮缓存
                this.CmdData[3] = 0x00;//数据
                this.CmdData[4] = 0x00;
                byte[] data = NetUtil.GetModbusData(this.fAddress, this.CmdData, out transactionId);
                socket.Send(data);
                // The reply only has to arrive; its content is not checked before the clear is
                // logged.
                NetUtil.Receive2End(socket, transactionId);
                Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "清除按钮缓存", LogLevel.Information);
                
                this.fHasReadButtonPressed = false;
            }

            NetUtil.Sleep();

            // The result is true on every path that does not throw, whatever the reply said.
            return true;
        }
    }
}
