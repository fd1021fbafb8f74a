/*
 * Builds and sends single requests to devices behind the gateway. Each subclass fills a payload in
 * its constructor or in Invoke. Invoke then clears pending socket data and wraps the payload
 * through NetUtil.GetModbusData with the device address, which also yields a transaction id. It
 * sends the request, hands that id to NetUtil.Receive2End and writes a log line keyed by gateway
 * IP and device address. All but the light-house command then pause with NetUtil.Sleep. Errors
 * from the socket or the NetUtil calls are not caught here and pass to Invoke's caller.
 */
using System;
using System.Net.Sockets;

using ComposerSDK.Util;
using ComposerSDK.Log;
using System.Collections.Generic;

namespace ComposerSDK.Command
{
    /// <summary>
    /// 命令基类
    /// </summary>
    internal class Command
    {
        /// <summary>
        /// 操作IO口        
        /// </summary>
        public virtual bool Invoke(Socket socket) 
        {
            // Returns true without any exchange; every subclass replaces it.
            return true;
        }
    }

    /// <summary>
    /// 锁定/解锁命令
    /// </summary>
    internal class LockUnLockCommand : Command
    {
        internal bool lockflag;
        /// <summary>
        /// Each instance gets its own copy of this array, so the constructor's write to byte 4 does
        /// not affect other commands.
        /// </summary>
        byte[] LockUnLockCmdData = { 0x06, 0x00, 0x20, 0x00, 0x00 };

        public LockUnLockCommand(int address, bool lockflag)
        {
            this.fAddress = address;
            this.lockflag = lockflag;
            if (lockflag == true)
            {
                // Byte 4 is 1 to lock and 0 to unlock. Invoke reads it back to choose the log
                // text.
                this.LockUnLockCmdData[4] = 0x01;
            }
            else
                this.LockUnLockCmdData[4] = 0x00;
        }

        private int fAddress;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            Int16 transactionId = 0;
            byte[] cmdSent = NetUtil.GetModbusData(fAddress, this.LockUnLockCmdData, out transactionId);
            socket.Send(cmdSent);

            NetUtil.Receive2End(socket, transactionId); 

            // RemoteEndPoint is cast to IPEndPoint, so the socket must be a connected IP socket
            // here.
            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, LockUnLockCmdData[4] == 0 ? "解锁" : "锁定", LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }
    }

    /// <summary>
    /// 600U清除命令
    /// </summary>
    internal class PTL600UClearCommand : Command
    {
        byte[] ClearCmdData = new byte[5];

        /// <summary>
        /// Defaults to -1, which Invoke maps to 0x00 in byte 2.
        /// </summary>
        private int fClearRangFlag = -1;
        private Device fSender;
        private int fAddress;

        public int ClearRangFlag
        {
            set
            {
                this.fClearRangFlag = value;
            }
        }
       
        public PTL600UClearCommand(Device sender, int address,int clearflag)
        {
            ClearCmdData[0] = 0x06;		// 功能码
            ClearCmdData[1] = 0x00;
            ClearCmdData[2] = 0x00;     //清除方式 
            ClearCmdData[3] = 0x00;
            ClearCmdData[4] = 0x00;

            fSender = sender;
            fAddress = address;
            this.fClearRangFlag = clearflag;
        }

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);
             
            // Only -1, 0, 1 and 16 change byte 2. Any other value leaves whatever an earlier
            // Invoke wrote, since the array lives as long as the command. Example: flag 0 sends
            // 0x01; setting ClearRangFlag to 5 afterwards sends 0x01 again.
            switch (this.fClearRangFlag)
            {
                case -1:
                         ClearCmdData[2]=0x00;
                         break;
                case 0:
                         ClearCmdData[2]=0x01;
                         break;
                case 1 :
                         ClearCmdData[2]=0x02;
                         break;
                case 16:
                         ClearCmdData[2]=0x10;
                         break;
                default:
                    break;

             }
            
            Int16 transactionId = 0;
            byte[] cmdSent = NetUtil.GetModbusData(fAddress, this.ClearCmdData, out transactionId);
            socket.Send(cmdSent);

            NetUtil.Receive2End(socket, transactionId); 

            // The log shows byte 2 as a decimal number, so flag 16 logs as 16 and flag 1 logs as
            // 2.
            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "清除：" + this.ClearCmdData[2], LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }
    }

    /// <summary>
    /// 600U输出命令
    /// </summary>
    internal class PTL600UDisplayCommand : Command
    {        
        public int RankIndex
        {
            // These setters change fields read by Invoke, so values set after construction replace
            // the constructor's. RankIndex and DispContents matter only in the P1102 layout.
            set { this.fRankIndex = value; }
        }

        public string DispContents
        {
            set { this.fDispContents = value; }
        }

        public int LightFlag
        {
            set { this.fLightFlag = value; } 
        }

        public int SoundFlag
        {
            set { this.fSoundFlag = value; }
        }

        /// <summary>
        /// Decides which payload layout Invoke builds: the first constructor selects PTL600U_P1102,
        /// the second PTL600U_Surface.
        /// </summary>
        private PTL600UType fDevice600UType = PTL600UType.PTL600U_P1102;
        public PTL600UDisplayCommand(int address, int rankIndex, string dispContents, int lightflag, int soundflag)
        {
            this.fDevice600UType = PTL600UType.PTL600U_P1102;
            this.fAddress = address;
            this.fRankIndex = rankIndex;
            this.fDispContents = dispContents;
            this.fLightFlag = lightflag;
            this.fSoundFlag = soundflag;
        }

        /// <summary>
        /// Surface constructor. It leaves fRankIndex 0 and fDispContents null, and Invoke reads
        /// neither in this mode.
        /// </summary>
        public PTL600UDisplayCommand(int address, string title, string subTitle, string description,byte picture,byte background, byte lightflag, byte soundflag)
        {
            this.fDevice600UType = PTL600UType.PTL600U_Surface;
            this.fAddress = address;
            this.title = title;
            this.subTitle = subTitle;
            this.description = description;
            this.picture = picture;
            this.background = background;
            this.fLightFlag = lightflag;
            this.fSoundFlag = soundflag;
        }

        private int fAddress;
        private int fRankIndex;
        private string fDispContents;
        private string title;
        private string subTitle;
        private string description;
        private byte picture;
        private byte background;
        private int fLightFlag;//闪亮或熄灭
        private int fSoundFlag;//声音

        private object fLock = new object();

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);
            byte[] cmdSent;
            if (this.fDevice600UType == PTL600UType.PTL600U_Surface)
            {
                // Each of the three strings takes its GB2312 bytes plus a 0 terminator, and one
                // more byte holds the picture. All three must be non-null, as GetByteCount throws
                // on null.
                Int32 nLen = 0;
                nLen += gb2312.GetByteCount(title) + 1;
                nLen += gb2312.GetByteCount(subTitle) + 1;
                nLen += gb2312.GetByteCount(description) + 1;
                nLen += 1;

                // Example: title "A", an empty subtitle and description "BC" give nLen 2 + 1 + 3 +
                // 1 = 7, a 16-byte array, and byte 5 equal to 10.
                cmdSent = new byte[9 + nLen];
                cmdSent[0] = 16; //Function Code
                cmdSent[1] = 0;
                cmdSent[2] = this.background;
                cmdSent[3] = 0;
                cmdSent[4] = 16;
                // Byte 5 holds the number of bytes after the first six; the cast keeps only its
                // low 8 bits.
                cmdSent[5] = (byte)(cmdSent.Length - 6);
                cmdSent[6] = 16;
                cmdSent[7] = (byte)(this.fLightFlag);
                cmdSent[8] = (byte)(this.fSoundFlag);

                int current = 9;

                byte[] _title = gb2312.GetBytes(title);
                byte[] _subtitle = gb2312.GetBytes(subTitle);
                byte[] _description = gb2312.GetBytes(description);
                // The strings are copied in order, each followed by its terminator, and the
                // picture byte ends the payload, so current finishes equal to cmdSent.Length.
                foreach (byte item in _title){cmdSent[current++] = item;}
                cmdSent[current++] = 0;
                foreach (byte item in _subtitle) { cmdSent[current++] = item; }
                cmdSent[current++] = 0;
                foreach (byte item in _description) { cmdSent[current++] = item; }
                cmdSent[current++] = 0;
                cmdSent[current++] = this.picture;

            }
            else
            {
                // P1102 layout: eight header bytes (16, 0, rank index plus one, 0, 0, light,
                // sound, text length), then the text. Example: rank 0 and "12" give 10 bytes, with
                // byte 2 = 1 and byte 7 = 2.
                cmdSent = new byte[this.fDispContents.Length + 8]; //获取数据包长度
                int sentIndex = 0;
                cmdSent[sentIndex++] = 16;
                cmdSent[sentIndex++] = 0;
                cmdSent[sentIndex++] = (byte)(this.fRankIndex + 1);
                cmdSent[sentIndex++] = 0;
                cmdSent[sentIndex++] = 0;
                cmdSent[sentIndex++] = (byte)this.fLightFlag;
                cmdSent[sentIndex++] = (byte)this.fSoundFlag;
                // The text length is cast to a byte, keeping only its low 8 bits.
                cmdSent[sentIndex++] = (byte)this.fDispContents.Length;

                sentIndex = 0;
                for (; sentIndex < this.fDispContents.Length; sentIndex++)
                {
                    // Each character is stored as its low 8 bits, one byte per char.
                    cmdSent[sentIndex + 8] = (byte)this.fDispContents[sentIndex];
                }
            }

            Int16 transactionId = 0;
            byte[] cmdRequest = NetUtil.GetModbusData(fAddress, cmdSent, out transactionId);
            socket.Send(cmdRequest);

            NetUtil.Receive2End(socket, transactionId); 

            // Only one of fDispContents and title is set in each mode, and string concatenation
            // turns the null one into empty text.
            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "显示：" + this.fDispContents + this.title, LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }
        /// <summary>
        /// Shared by all instances. GetByteCount and GetBytes both use it, so the lengths counted
        /// match the bytes copied.
        /// </summary>
        private static System.Text.Encoding gb2312 = System.Text.Encoding.GetEncoding("gb2312");
    }

    /// <summary>
    /// 900U清除命令
    /// </summary>
    internal class PTL900UClearCommand : Command
    {
        /// <summary>
        /// Fixed seven-byte payload, set entirely in the constructor and sent unchanged by Invoke.
        /// </summary>
        byte[] ClearCmdData = new byte[7];    

        private PTL900U fSender;
        private int fAddress;

        public PTL900UClearCommand(PTL900U sender, int address)
        {
            ClearCmdData[0] = 0x10;	  // 功能码
            ClearCmdData[1] = 0x00;
            ClearCmdData[2] = 0x00;	    //清除方式 
            ClearCmdData[3] = 0x00;
            ClearCmdData[4] = 0x00;
            ClearCmdData[5] = 0x0A;
            ClearCmdData[6] = 0x00;
                
            fSender = sender;
            fAddress = address;
        }

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            Int16 transactionId = 0;
            byte[] cmdSent = NetUtil.GetModbusData(fAddress, this.ClearCmdData, out transactionId);
            socket.Send(cmdSent);

            NetUtil.Receive2End(socket, transactionId);

            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "清除", LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }   
    }

    /// <summary>
    /// TeraClearCommand
    /// </summary>
    internal class PTLTeraClearCommand : Command
    {
        /// <summary>
        /// Same seven bytes as the 900U clear payload.
        /// </summary>
        byte[] ClearCmdData = new byte[7];    

        private PTLTera fSender ;
        private int fAddress ;

        public PTLTeraClearCommand(PTLTera sender, int address)
        {
            ClearCmdData[0] = 0x10;	  // 功能码
            ClearCmdData[1] = 0x00;
            ClearCmdData[2] = 0x00;	    //清除方式 
            ClearCmdData[3] = 0x00;
            ClearCmdData[4] = 0x00;
            ClearCmdData[5] = 0x0A;
            ClearCmdData[6] = 0x00;
            fSender = sender;
            fAddress = address;
        }

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            Int16 transactionId = 0;
            byte[] cmdSent = NetUtil.GetModbusData(fAddress, this.ClearCmdData, out transactionId);
            socket.Send(cmdSent);

            NetUtil.Receive2End(socket, transactionId);

            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "清除", LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }
    }

    /// <summary>
    /// TeraDisplayCommand
    /// </summary>
    internal class PTLTeraDisplayCommand : Command
    {
        /// <summary>
        /// Seven header bytes followed by room for 100 light-flag bytes.
        /// </summary>
        byte[] DisplayCmdData = new byte[107]; 
     
        private PTLTera fSender;
        private int fAddress;

        public PTLTeraDisplayCommand(PTLTera sender, int address, List<byte> lightFlags)
        {
            DisplayCmdData[0] = 0x10;	  // 功能码
            DisplayCmdData[1] = 0x00;
            DisplayCmdData[2] = 0x00;
            DisplayCmdData[3] = 0x00;
            DisplayCmdData[4] = 0x20;
            DisplayCmdData[5] = 101;
            DisplayCmdData[6] = 0x03;

            // A null list acts as empty. Flags past the first 100 are dropped, and unused slots
            // stay 0.
            lightFlags = lightFlags ?? new List<byte>();
            for (int i = 0; i < lightFlags.Count && i < 100; i++)
            {
                DisplayCmdData[7 + i] = lightFlags[i];
            }
            
            fSender = sender;
            fAddress = address;
        }

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            Int16 transactionId = 0;
            byte[] cmdSent = NetUtil.GetModbusData(fAddress, this.DisplayCmdData, out transactionId);
            socket.Send(cmdSent);

            NetUtil.Receive2End(socket, transactionId);

            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "显示", LogLevel.Information);

            NetUtil.Sleep();

            return true;
        }
    }
    /// <summary>
    /// 点灯屋命令
    /// </summary>
    internal class XIOPortLightHouseCommand : Command
    {
        /// <summary>
        /// Index is read when Invoke runs, so setting it after construction changes which row is
        /// addressed.
        /// </summary>
        public int Index
        {
            get { return fIndex; }
            set { fIndex = value; }
        }

        public XIOPortLightHouseCommand(byte lightflag, int address, int index)
        {
            this.fLightFlag = lightflag;
            this.fAddress = address;
            this.fIndex = index;
        }

        private byte fLightFlag;
        private int fAddress;
        private int fIndex;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            Byte value = 0x10;
            Byte Index = (Byte)(value + fIndex);//行值为（0x10+0==16），（0x10+1==17）


            byte[] LightHouseCmdData = new byte[] { 
															0x06,	// Function Code
															0x00,  // Line Index
															Index, // Line Row
															0x00,  // light the whole row of lights
															fLightFlag  //Light Switch
															};
            Int16 transactionId = 0;
            Byte[] cmdSent = NetUtil.GetModbusData(fAddress, LightHouseCmdData, out transactionId);
            socket.Send(cmdSent);

            // Unlike the other commands, no NetUtil.Sleep follows the reply.
            NetUtil.Receive2End(socket, transactionId);          

            Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, this.fLightFlag == 0 ? "熄灭" : "点亮", LogLevel.Information);

            return true;
        }
    }

    /// <summary>
    /// 扫描器命令
    /// </summary>
    internal class XIOPortScannerCommand : Command
    {
        public bool IsRead
        {
            get { return fIsRead; }
            set { fIsRead = value; }
        }

        public bool HasScannedCode
        {
            get { return fHasScannedCode; }
        }       
        
        /// <summary>
        /// isRead picks the mode: true requests the stored code, false sends the clear request.
        /// </summary>
        public XIOPortScannerCommand(Device sender,int address, bool isRead)
        {
            m_sender = sender;
            fIsRead = isRead;
            fAddress = address;
        }

        private Device m_sender;
        private int fAddress;
        private bool fIsRead;
        private bool fHasScannedCode;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            byte[] cmdSent;
            Int16 transactionId;

            if (fIsRead)
            {
                // Cleared before the request, so an exchange that throws leaves HasScannedCode
                // false.
                fHasScannedCode = false;

                byte[] cmdRequestCode = new byte[] { 0x03, //Request Scanner code

                                                     0x00,
                                                     0x00,
                                                     0x00,
                                                     0x00 };

                // Convert.ToByte throws OverflowException for addresses outside 0 to 255.
                cmdSent = NetUtil.GetModbusData(Convert.ToByte(fAddress), cmdRequestCode, out transactionId);
                socket.Send(cmdSent, SocketFlags.None);
                byte[] recvBuffer = NetUtil.Receive2End(socket, transactionId);              
                
                // Reply byte 2 is taken as the code length, and the text starts at byte 3; it is
                // decoded only when that many bytes are present. Example: a 7-byte reply with byte
                // 2 = 4 and bytes "ABC " yields "ABC" after Trim.
                int ReadscannedLen = recvBuffer[2];
                string scannedCode = string.Empty;
                if ((recvBuffer.Length - 3) >= ReadscannedLen)
                {
                    scannedCode = System.Text.Encoding.ASCII.GetString(recvBuffer, 3, ReadscannedLen).Trim();
                }
                // A blank or whitespace-only code raises no callback; a real one is logged and
                // passed to the sender's gateway.
                if (scannedCode.Length > 0)
                {
                    Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "采集到条码：" + scannedCode, LogLevel.Information);

                    this.fHasScannedCode = true;
                    m_sender.Bus.XGateway.OnScannedCodeCallback(this.m_sender, scannedCode);
                }
            }
            else
            {
                byte[] cmdClear = new byte[] { 
                                                     0x06, 
                                                     0x00, 
                                                     0x02,
                                                     0x00,
                                                     0x00 };

                cmdSent = NetUtil.GetModbusData(Convert.ToByte(fAddress), cmdClear, out transactionId);

                socket.Send(cmdSent, SocketFlags.None);
                NetUtil.Receive2End(socket, transactionId);               
                

                Logger.Instance.Write(((System.Net.IPEndPoint)(socket.RemoteEndPoint)).Address + "." + fAddress, "清空条码缓存", LogLevel.Information);
                // Clear mode always ends with HasScannedCode false, whether or not a code was
                // waiting.
                this.fHasScannedCode = false;
            }

            // Both modes end with NetUtil.Sleep before reporting success.
            NetUtil.Sleep();
                        
            return true;
        }
    }
}
