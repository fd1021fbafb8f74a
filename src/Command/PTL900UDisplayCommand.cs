/*
 * Drives one PTL900U display through a queue of pick items that callers add with AddProducts.
 * Invoke alternates between two modes that CanSendNumber picks: when it is positive, the next one
 * or two unsent items are sent to the screen; when it is zero, the controller is polled for button
 * presses. Pending items sit in parallel lists that share an index, with fSentNumber marking the
 * next one to send. Items now on screen are copied into the fSent* lists, oldest first, and taken
 * off the front as they are picked. Device900UType decides which extra lists are filled, which
 * payload overload is built and how the callback strings are formatted. Invoke returns true once
 * every queued item is picked or a long Fn press is seen, and false otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ComposerSDK.Util;
using ComposerSDK.Log;

namespace ComposerSDK.Command
{
    class PTL900UDisplayCommand : Command
    {
        /// <summary>
        /// Only AddProducts takes this lock; Invoke reads and changes the lists without it.
        /// </summary>
        object fLock = new object();

        /// <summary>
        /// Every list here is matched by index with fContents and fQuantities: fSrCodeContents is
        /// read only for PTL900U_S424, and the name, description, unit and direction lists only for
        /// PTL900U_S2.
        /// </summary>
        List<string> fSrCodeContents = new List<string>();
        List<string> fNameContents = new List<string>();
        List<string> fDescriptionContents = new List<string>();
        List<string> fUnitContents = new List<string>();
        List<int> fDirectionContents = new List<int>();

        List<string> fContents = new List<string>();
        /// <summary>
        /// Read only for PTL900U_S2; AddProducts fills it with padded contents when no long SKU
        /// text is given.
        /// </summary>
        List<string> fLongSkuInfos = new List<string>();


        /// <summary>
        /// Each value goes through Convert.ToUInt16 when it is sent, which throws OverflowException
        /// for negative values or values above 65535.
        /// </summary>
        List<int> fQuantities = new List<int>();

        PTL900U fSender;
        private int fAddress;
        private byte fLightMode = (byte)LightFlag.RedOnAlways;
        private byte fSoundMode;
        /// <summary>
        /// Number of queued items already sent; the next batch starts at this index.
        /// </summary>
        int fSentNumber = 0;
        /// <summary>
        /// How many items the last successful poll removed (0 before any, then 1 or 2); it is
        /// passed as the first argument of the next display payload.
        /// </summary>
        int fLastPickedNumber = 0;
        /// <summary>
        /// Running total of picked items; Invoke treats the job as finished once it reaches
        /// fContents.Count.
        /// </summary>
        int fPickedNumber = 0;

        /// <summary>
        /// Items now on the screen, in send order; index 0 is the oldest, and the poll callbacks
        /// read indexes 0 and 1 from these lists.
        /// </summary>
        List<string> fSentSRCodes = new List<string>();
        List<string> fSentNames = new List<string>();
        List<string> fSentDescriptions = new List<string>();
        List<string> fSentUnits = new List<string>();
        List<int> fSentDirections = new List<int>();
        List<string> fSentContents = new List<string>();
        List<string> fSentLongSkuInfos = new List<string>();


        /// <summary>
        /// Starts at 2, so the first Invoke sends up to two items at once. It is set to 0 after
        /// each send, which makes the next Invoke poll, and it is set back to the number just
        /// picked after a press.
        /// </summary>
        int CanSendNumber = 2;

        /// <summary>
        /// bHaveSentFinishedConfirmCMD keeps the special last-item confirm to one per command. The
        /// two needSend flags are set just before a send and cleared after it, so they stay true
        /// only when that send throws, and the next Invoke then resends at its start.
        /// </summary>
        bool bHaveSentFinishedConfirmCMD = false;
        bool needSendFinishedConfirmCMD = false;
        bool needSendClearCommand = false;
        /// <summary>
        /// 灯模式
        /// </summary>
        public byte LightMode
        {
            get { return fLightMode; }
            set { fLightMode = value; }
        }

        /// <summary>
        /// 声音模式
        /// </summary>
        public byte SoundMode
        {
            get { return fSoundMode; }
            set { fSoundMode = value; }
        }

        /// <summary>
        /// When true, the clear command built at the end of the job is not sent.
        /// </summary>
        bool allowF1 = false;
        public bool AllowF1
        {
            get
            {
                return allowF1;
            }
            set
            {
                allowF1 = value;
            }
        }

        /// <summary>
        /// Passed to the display payload only for PTL900U_S2.
        /// </summary>
        byte background;
        /// <summary>
        /// 小屏显示背景颜色
        /// </summary>
        public byte Background
        {
            get { return background; }
            set { background = value; }
        }
        public PTL900UDisplayCommand(PTL900U sender, int address)
        {
            this.fSender = sender;
            this.fAddress = address;
            
        }
        /// <summary>
        /// Same five-byte read payload as the read request in PTL600UBtnCleCommand; the poll branch
        /// uses it.
        /// </summary>
        private static byte[] GetGatherCmdData()
        {
            byte[] CmdData = new byte[5];
            CmdData[0] = 0x03;//读取
            CmdData[1] = 0x00;//起始模块地址
            CmdData[2] = 0x00;
            CmdData[3] = 0x00;//读取模块的数量
            CmdData[4] = 0x03;//字节数
            return CmdData;
        }
        /// <summary>
        /// 获取PTL600UT的 按钮按下确认命令数据
        /// </summary> 
        /// <returns></returns>
        private static byte[] GetReceivePickedConfirmCmdData(int nPickedCount = 1)
        {
            byte[] CmdData = new byte[5];
            CmdData[0] = 6;
            CmdData[1] = 0;
            CmdData[2] = 0x30;
            CmdData[3] = 0;
            CmdData[4] = 1;
            return CmdData;
        }

        /// <summary>
        /// 获取PTLTerz的清除按钮按下缓存命令
        /// </summary> 
        /// <returns></returns>
        private static byte[] GetClearCommandData()
        {
            byte[] CmdData = new byte[16];
            CmdData[0] = 0x10;
            CmdData[1] = 0x00;
            CmdData[2] = 0x00;
            CmdData[3] = 0x00;
            CmdData[4] = 0x00;
            CmdData[5] = 0x0A;
            CmdData[6] = 0x00;

            return CmdData;
        }
        /// <summary>
        /// Lengths are not checked; the caller must pass lists of equal length, because Invoke
        /// reads the same index from each. This overload fills only the two lists that every device
        /// type reads.
        /// </summary>
        public void AddProducts(List<string> contents, List<int> quantites)
        {
            lock (fLock)
            {
                this.fContents.AddRange(contents);
                this.fQuantities.AddRange(quantites);
            }
        }

        /// <summary>
        /// Adds SR codes as well, which Invoke reads only for PTL900U_S424.
        /// </summary>
        public void AddProducts(List<string> srcodeLists, List<string> contents, List<int> quantites)
        {
            lock (fLock)
            {
                this.fSrCodeContents.AddRange(srcodeLists);
                this.fContents.AddRange(contents);
                this.fQuantities.AddRange(quantites);
            }
        }

        /// <summary>
        /// Fills the lists that Invoke reads for PTL900U_S2; all seven lists must stay
        /// index-aligned.
        /// </summary>
        public void AddProducts(List<string> nameInfo, List<string> descriptionInfo, List<string> unitInfo, List<int> directionInfo,
            List<string> contents, List<int> quantites, List<string> longSkuInfos)
        {
            lock (fLock)
            {
                this.fNameContents.AddRange(nameInfo);
                this.fDescriptionContents.AddRange(descriptionInfo);
                this.fUnitContents.AddRange(unitInfo);
                this.fDirectionContents.AddRange(directionInfo);
                this.fContents.AddRange(contents);
                this.fQuantities.AddRange(quantites);
                // Without long SKU text, each content is padded on the right to at least four
                // characters, e.g. "A1" becomes "A1  " and "ABCDE" stays as it is.
                if (longSkuInfos == null || longSkuInfos.Count == 0)
                {
                    foreach (string x in contents)
                    {
                        this.fLongSkuInfos.Add(x.PadRight(4));
                    }
                }
                else
                {
                    this.fLongSkuInfos.AddRange(longSkuInfos);
                }
            }
        }

        /// <summary>
        /// Drops count entries from the front of the type-specific sent lists; the caller removes
        /// fSentContents itself. Only the first list of each type is checked for entries, and for
        /// other device types nothing is removed.
        /// </summary>
        private void RemoveSentDetails(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (this.fSender.Device900UType == PTL900UType.PTL900U_S424 && this.fSentSRCodes.Count > 0)
                {
                    this.fSentSRCodes.RemoveAt(0);
                }
                else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2 && this.fSentNames.Count > 0)
                {
                    this.fSentNames.RemoveAt(0);
                    this.fSentDescriptions.RemoveAt(0);
                    this.fSentUnits.RemoveAt(0);
                    this.fSentDirections.RemoveAt(0);
                    this.fSentLongSkuInfos.RemoveAt(0);
                }
            }
        }

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);
            short transactionId = 0;
            // Repeats a confirm whose send threw during the previous call.
            if (needSendFinishedConfirmCMD)
            {
                //发送按下确认命令
                byte[] data = GetReceivePickedConfirmCmdData();
                data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                socket.Send(data);
                NetUtil.Receive2End(socket, transactionId);
                Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "确认按下", LogLevel.Information);
                needSendFinishedConfirmCMD = false;
            }

            if (needSendClearCommand)
            {
                //发送清除按钮缓存命令
                byte[] data = GetClearCommandData();
                data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                socket.Send(data);
                NetUtil.Receive2End(socket, transactionId);
                Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "清除按钮缓存", LogLevel.Information);
                needSendClearCommand = false;
            }

            if (this.CanSendNumber > 0)
            {
                int number = this.CanSendNumber;
                // Caps the batch at the number of items left to send, e.g. 5 queued, 4 already
                // sent and CanSendNumber 2 gives number 1.
                if (this.fContents.Count - this.fSentNumber < number)
                {
                    number = this.fContents.Count - this.fSentNumber;
                }

                // With nothing left to send, no frame goes out; the method only checks whether the
                // job is finished.
                if (number > 0)
                {
                    //组装命令
                    string[] sSRCodes = new string[number];
                    string[] sNames = new string[number];
                    string[] sDescriptions = new string[number];
                    string[] sUnits = new string[number];
                    int[] iDirections = new int[number];
                    string[] sContents = new string[number];
                    UInt16[] qQuantities = new UInt16[number];
                    string[] sQuantitiesForLog = new string[number];
                    string[] sLongSkuInfos = new string[number];
                    // Copies the batch out of the pending lists, starting at fSentNumber, in the
                    // shape the device type needs.
                    for (int i = 0; i < number; i++)
                    {
                        if (this.fSender.Device900UType == PTL900UType.PTL900U_S424)
                            sSRCodes[i] = this.fSrCodeContents[this.fSentNumber + i];
                        else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2)
                        {
                            sNames[i] = this.fNameContents[this.fSentNumber + i];
                            sDescriptions[i] = this.fDescriptionContents[this.fSentNumber + i];
                            sUnits[i] = this.fUnitContents[this.fSentNumber + i];
                            iDirections[i] = this.fDirectionContents[this.fSentNumber + i];
                            sLongSkuInfos[i] = this.fLongSkuInfos[this.fSentNumber + i];
                        }
                        sContents[i] = this.fContents[this.fSentNumber + i];
                        qQuantities[i] = Convert.ToUInt16(this.fQuantities[this.fSentNumber + i]);
                        sQuantitiesForLog[i] = qQuantities[i].ToString();
                    }
                    // Recorded in the same order as sent, so that removing from the front in the
                    // poll branch always matches the oldest item on screen.
                    if (this.fSender.Device900UType == PTL900UType.PTL900U_S424)
                        this.fSentSRCodes.AddRange(sSRCodes);
                    else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2)
                    {
                        fSentNames.AddRange(sNames);
                        fSentDescriptions.AddRange(sDescriptions);
                        fSentUnits.AddRange(sUnits);
                        fSentDirections.AddRange(iDirections);
                        fSentLongSkuInfos.AddRange(sLongSkuInfos);
                    }
                    this.fSentContents.AddRange(sContents);
                    if (this.fSender.Device900UType == PTL900UType.PTL900U_S424)
                    {
                        // The third argument is the count still unsent after this batch, e.g. 5
                        // queued, 2 sent, number 2 gives 1.
                        byte[] data = NetUtil.Get900UDisplayCmdData(
                            this.fLastPickedNumber, number, this.fContents.Count - this.fSentNumber - number,
                            this.fLightMode, this.fSoundMode,
                            sSRCodes, sContents, qQuantities);
                        data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                        socket.Send(data);
                        NetUtil.Receive2End(socket, transactionId);
                        NetUtil.Sleep();
                        // Setting this to 0 makes the next Invoke poll instead of sending again;
                        // fSentNumber moves forward only after the reply has been received.
                        this.CanSendNumber = 0;
                        this.fSentNumber += number;
                    }
                    else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2)
                    {
                        byte[] data = NetUtil.Get900UDisplayCmdData(
                            this.fLastPickedNumber, number, this.fContents.Count - this.fSentNumber - number,
                            this.fLightMode, this.fSoundMode, this.background,
                            sNames, sDescriptions, sUnits, iDirections, sContents, qQuantities, sLongSkuInfos);
                        data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                        socket.Send(data);
                        NetUtil.Receive2End(socket, transactionId);
                        NetUtil.Sleep();
                        this.CanSendNumber = 0;
                        this.fSentNumber += number;
                    }
                    else
                    {
                        // Every other device type gets only contents and quantities.
                        byte[] data = NetUtil.Get900UDisplayCmdData(
                            this.fLastPickedNumber, number, this.fContents.Count - this.fSentNumber - number,
                            this.fLightMode, this.fSoundMode,
                            sContents, qQuantities);
                        data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                        socket.Send(data);
                        NetUtil.Receive2End(socket, transactionId);
                        NetUtil.Sleep();
                        this.CanSendNumber = 0;
                        this.fSentNumber += number;
                    }

                    Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "显示：行列码：" + string.Join(",", sContents) + "，数量：" + string.Join(",", sQuantitiesForLog), LogLevel.Information);
                }
                // Checks whether the job is done; when items are still on screen, control goes on
                // to return false and the next call polls.
                if (this.fPickedNumber >= this.fContents.Count)
                {
                    return true;
                }
            }
            else
            {
                //第一步，获取控制器接收数量和暂停状态
                byte[] data = GetGatherCmdData();
                data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                socket.Send(data);
                // The reply is read in two steps: a six-byte header, then the number of bytes that
                // header announces. Bytes 0–1 are swapped so that BitConverter on a little-endian
                // host reads them big-endian, e.g. header bytes 4–5 of 00 09 give Byte_Count 9.
                byte[] recvBuffer = NetUtil.ReceiveData(socket, 6);
                short Transaction_Identifier = BitConverter.ToInt16(new byte[] { recvBuffer[1], recvBuffer[0] }, 0);
                int Byte_Count = (recvBuffer[4] << 8) + recvBuffer[5];
                recvBuffer = NetUtil.ReceiveData(socket, Byte_Count);
                NetUtil.Sleep();
                // A reply with a different transaction id is not parsed; the method goes straight
                // on to the last-item and finished checks.
                if (Transaction_Identifier == transactionId)
                {
                    int unit_Id = recvBuffer[0];
                    if (unit_Id != this.fAddress)
                    {
                        Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "响应地址错误：" + unit_Id, LogLevel.Warning);
                    }
                    else
                    {
                        int function = recvBuffer[1];
                        int datalen = recvBuffer[2];
                        // A data length of 6 means two areas were pressed and 4 means one; any
                        // other length is ignored, which leaves CanSendNumber at 0, so the next
                        // call polls again.
                        if (datalen == 0x06)
                        {
                            //有2个分区按下
                            int button1 = (recvBuffer[5] << 8) + recvBuffer[6];
                            int button2 = (recvBuffer[7] << 8) + recvBuffer[8];
                            bool isLongPressed = ((recvBuffer[4] >> 4) == 0x01);
                            Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "按钮按下：" + button1 + "，" + button2 + "，Fn 长按：" + isLongPressed, LogLevel.Information);
                            // The callback gets one string per on-screen item, joined with "#":
                            // "code#content" for S424, "name#description#unit#direction#content"
                            // for S2, and the content alone for other types.
                            if(this.fSender.Device900UType == PTL900UType.PTL900U_S424)
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { this.fSentSRCodes[0] + "#" + this.fSentContents[0], this.fSentSRCodes[1] + "#" + this.fSentContents[1] }, new int[] { button1, button2 }, isLongPressed);
                            else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2)
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { 
                                    this.fSentNames[0] + "#" + this.fSentDescriptions[0] + "#" + this.fSentUnits[0]
                                        + "#" + this.fSentDirections[0] + "#" + this.fSentContents[0],
                                    this.fSentNames[1] + "#" + this.fSentDescriptions[1] + "#" + this.fSentUnits[1]
                                        + "#" + this.fSentDirections[1] + "#" + this.fSentContents[1] }, new int[] { button1, button2 }, isLongPressed);
                            else
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { this.fSentContents[0], this.fSentContents[1] }, new int[] { button1, button2 }, isLongPressed);


                            // On a long press, Invoke returns true before anything is removed or
                            // counted, so the sent lists and counters stay as they were.
                            if (isLongPressed)
                            {
                                return true;
                            }
                            // The two oldest on-screen items are dropped, and both freed slots
                            // become sendable.
                            this.fSentContents.RemoveAt(0);
                            this.fSentContents.RemoveAt(0);
                            this.RemoveSentDetails(2);
                            this.fPickedNumber += 2;
                            this.CanSendNumber = 2;

                            this.fLastPickedNumber = 2;
                        }
                        else if (datalen == 0x04)
                        {
                            //有1个分区按下
                            int button1 = (recvBuffer[5] << 8) + recvBuffer[6];
                            bool isLongPressed = ((recvBuffer[4] >> 4) == 0x01);
                            Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "按钮按下：" + button1 + "，Fn 长按：" + isLongPressed, LogLevel.Information);
                            if(this.fSender.Device900UType == PTL900UType.PTL900U_S424)
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { this.fSentSRCodes[0] + "#" + this.fSentContents[0] }, new int[] { button1 }, isLongPressed);
                            else if (this.fSender.Device900UType == PTL900UType.PTL900U_S2)
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { this.fSentNames[0] + "#" + this.fSentDescriptions[0] + "#" + this.fSentUnits[0] + "#" 
                                    + this.fSentDirections[0] + "#" + this.fSentContents[0] }, new int[] { button1 }, isLongPressed);
                            else
                                this.fSender.Bus.XGateway.OnPickedInforCallback(this.fSender, new string[] { this.fSentContents[0] }, new int[] { button1 }, isLongPressed);

                            if (isLongPressed)
                            {
                                return true;
                            }
                            this.fSentContents.RemoveAt(0);
                            this.RemoveSentDetails(1);
                            this.fPickedNumber += 1;
                            this.CanSendNumber = 1;
                            this.fLastPickedNumber = 1;
                        }
                    }
                }
                // Runs once, when the last poll picked a single item and exactly one is left. E.g.
                // with 3 queued, 2 are sent; one press leaves 2 to pick and sends item 3; the next
                // single press leaves 1, so CanSendNumber goes to 0 and the confirm goes out
                // instead of another send.
                if (fLastPickedNumber == 1 && this.fContents.Count - fPickedNumber == 1 && !bHaveSentFinishedConfirmCMD)
                {
                    /*
                     * PTL900UT控制小显示内容需特殊处理:
                     *      1. 如果最后一次是两个屏幕领取，下条指令控制小灯必须要两个都写小灯数据
                     *      2. 如果最后一次是一个屏幕领取，下条指令控制小灯必须要两个都写小灯数据,领取那个小灯亮灯，另外一个小灯不亮
                     *      3. 因为存在第二种情况, 所以对于需要确认按下需特殊处理, 屏幕显示最后一个数量小灯
                     * */
                    this.CanSendNumber = 0;

                    //发送按下确认命令
                    data = GetReceivePickedConfirmCmdData();
                    data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                    this.needSendFinishedConfirmCMD = true;
                    this.bHaveSentFinishedConfirmCMD = true;
                    socket.Send(data);
                    NetUtil.Receive2End(socket, transactionId);
                    Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "确认按下", LogLevel.Information);
                    needSendFinishedConfirmCMD = false;
                }
                // Freed slots are filled in this same call when unsent items remain, and that
                // nested call's result is returned.
                if (this.CanSendNumber > 0 && this.fContents.Count - this.fSentNumber > 0)
                {
                    return this.Invoke(socket);
                }

                // After the last pick, the clear command is built and sent unless AllowF1 is set;
                // the job counts as finished either way.
                if (this.fPickedNumber >= this.fContents.Count)
                {
                    data = GetClearCommandData();
                    data = NetUtil.GetModbusData(this.fAddress, data, out transactionId);
                    needSendClearCommand = true;
                    if (!allowF1)
                    {
                        socket.Send(data);
                        NetUtil.Receive2End(socket, transactionId);
                        Logger.Instance.Write(((System.Net.IPEndPoint)socket.RemoteEndPoint).Address + "." + fAddress, "清除按钮缓存", LogLevel.Information);
                    }
                    needSendClearCommand = false;
                    return true;
                }
            }
            // False means the job is not finished: there was no poll result, or items are still
            // waiting to be picked.
            return false;
        }
    }
}
