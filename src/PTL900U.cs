using System;
using System.Collections.Generic;
using ComposerSDK.Command;
using System.Net.Sockets;
using ComposerSDK.Util;


namespace ComposerSDK
{
    /// <summary>
    /// PTL900U
    /// </summary>
    class PTL900U : Device
    {
        /// <summary>
        /// 900U设备类型
        /// </summary>
        private PTL900UType fDevice900UType = PTL900UType.PTL900U_P24;

        /// <summary>
        /// 900U设备类型
        /// </summary>
        public PTL900UType Device900UType
        {
            get { return fDevice900UType; }
            set { fDevice900UType = value; }
        }

        /// <summary>
        /// 消息队列，此处使用list而不是queue，为了方便批量执行
        /// </summary>
        internal List<Command.Command> fCommands = new List<Command.Command>();

        /// <summary>
        /// 是否已清空显示，如果已清空，即有新命令添加，CommandCollector不执行之前的Command
        /// </summary>
        private bool bNewClearAllSetted = false;

        /// <summary>
        /// 参数化构造函数
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="address"></param>
        public PTL900U(Bus bus, int address)
        {
            this.fBus = bus;
            this.Address = address;
        }

        #region 处理对外接口

        /// <summary>
        /// 对外接口(只显示单品牌的场合)
        /// </summary>
        /// <param name="contents">显示内容列表（16进制string）</param>
        /// <param name="quantities">显示数量列表</param>
        /// <param name="lightflag">灯光方式</param>
        /// <param name="soundflag">声音方式</param>
        /// <param name="allowF1">允许F1键</param>
        public void Display(List<string> contents, List<int> quantities, byte lightflag, byte soundflag = 0, bool allowF1 = false)
        {
            // Each call queues a new command; nothing is sent here, the bus cycle sends it later
            // through Invoke.
            PTL900UDisplayCommand command = new PTL900UDisplayCommand(this, this.Address);
            command.LightMode = lightflag;                  //灯光方式
            command.SoundMode = soundflag;                  //声音方式
            command.AllowF1 = allowF1;                      //允许F1
            command.AddProducts(contents, quantities);
            // The queue is shared with the sending thread, so additions go under the same lock
            // that Invoke uses.
            lock (fLock)
            {
                this.fCommands.Add(command);
            }
        }

        /// <summary>
        /// 对外接口(显示2个品牌的场合，没有显示名字)
        /// </summary>
        /// <param name="srcodes">SrCode内容列表（16进制string）</param>
        /// <param name="contents">显示内容列表（16进制string）</param>
        /// <param name="quantities">显示数量列表</param>
        /// <param name="lightflag">灯光方式</param>
        /// <param name="soundflag">声音方式</param>
        /// <param name="allowF1">允许F1键</param>
        public void Display(List<string> srcodes, List<string> contents, List<int> quantities, byte lightflag, byte soundflag = 0, bool allowF1 = false)
        {
            PTL900UDisplayCommand command = new PTL900UDisplayCommand(this, this.Address);
            command.LightMode = lightflag;							//灯光方式
            command.SoundMode = soundflag;							//声音方式
            command.AllowF1 = allowF1;								//允许F1
            command.AddProducts(srcodes, contents, quantities);
            lock (fLock)
            {
                this.fCommands.Add(command);
            }
        }

        /// <summary>
        /// 对外接口(反光柱显示独有，较上面多了三个属性)
        /// </summary>
        /// <param name="nameInfo">名称列表</param>
        /// <param name="descriptionInfo">描述列表</param>
        /// <param name="unitInfo">单位列表</param>
        /// <param name="directionInfo">方向列表, 0 近端， 1 远端</param>
        /// <param name="contents">显示内容列表（SDK格式16进制string）</param>
        /// <param name="quantities">显示数量列表</param>
        /// <param name="lightflag">灯光方式</param>
        /// <param name="soundflag">声音方式</param>
        /// <param name="allowF1">允许F1键</param>
        /// <param name="background">背光模式</param>
        public void Display(List<string> nameInfo, List<string> descriptionInfo, List<string> unitInfo, List<int> directionInfo, List<string> contents, List<int> quantities, byte lightflag, byte soundflag = 0, bool allowF1 = false, byte background = 0, List<string> longSkuInfo = null)
        {
            PTL900UDisplayCommand command = new PTL900UDisplayCommand(this, this.Address);
            command.LightMode = lightflag;							//灯光方式
            command.SoundMode = soundflag;							//声音方式
            command.AllowF1 = allowF1;							    //允许F1
            command.Background = background;                        //背光模式
            command.AddProducts(nameInfo, descriptionInfo, unitInfo, directionInfo, contents, quantities, longSkuInfo);
            lock (fLock)
            {
                this.fCommands.Add(command);
            }
        }

        /// <summary>
        /// 低头显示消息
        /// </summary>
        public override void DisplayAll()
        {
            // Test pattern: every unit shows its own address as the quantity so it can be found on
            // the shelf.
            List<string> srCode = new List<string>() { "SrCode" };
            List<string> name = new List<string> { "名称" };
            List<string> description = new List<string>() { "描述" };
            List<string> unit = new List<string>() { "号" };
            List<int> direction = new List<int>() { 0 };
            List<string> addrCode = new List<string>() { "Ad" };
            List<int> quantity = new List<int>() { this.Address };
            // The overload is picked by the unit type, because each type lays out the screen
            // differently.
            if (fDevice900UType == PTL900UType.PTL900U_S424)
            {
                //PAN为SrCode
                //中间为数量
                this.Display(srCode, addrCode, quantity, (byte)LightFlag.RedOnAlways, 0);
            }
            else if (fDevice900UType == PTL900UType.PTL900U_S2)
            {
                //PAN为名称
                //中间为数量
                this.Display(name, description, unit, direction, addrCode, quantity, (byte)LightFlag.RedOnAlways, 0);
            }
            else
            {
                //第一行为数量
                this.Display(addrCode, quantity, (byte)LightFlag.RedOnAlways, 0);
            }
        }

        /// <summary>
        /// 清除显示消息
        /// </summary>
        public override void ClearAll()
        {
            PTL900UClearCommand command = new PTL900UClearCommand(this, this.Address);
            // Pending commands are dropped and the clear goes in as the only entry; the flag tells
            // a send already in progress not to remove it afterwards.
            lock (fLock)
            {
                //.清除所有指令
                this.fCommands.Clear();
                //.添加新清除命令
                this.fCommands.Add(command);
                //.增加标志位
                this.bNewClearAllSetted = true;
            }
        }

        #endregion

        #region 监控到的，之前用于

        /// <summary>
        /// 执行发送指令
        /// </summary>
        /// <param name="socket"></param>
        internal override void Invoke(Socket socket)
        {
            //如果上一次发送错误，这次发送应该跳过
            if (this.bIsLatestCommuError)
            {
                // After a communication error this unit is skipped for 2000 ms, so one dead unit
                // does not hold up the whole bus cycle.
                if ((DateTime.Now - this.LatestErrorTime).TotalMilliseconds < 2000)
                {
                    //此时不要发
                    return;
                }
            }
            //立即执行周期内基础操作
            base.Invoke(socket);
            //.如果执行队列中没东西了，就退出了
            while (this.fCommands.Count > 0)
            {
                // The send happens outside the lock; the flag is reset under the lock first so
                // that a ClearAll made during the send can be detected. The count is checked
                // again under the lock, since RemoveAllCommands may have emptied the queue.
                Command.Command t;
                bool result;
                lock (this.fLock)
                {
                    if (this.fCommands.Count == 0) return;
                    t = this.fCommands[0];
                    //清除新中断标志
                    bNewClearAllSetted = false;
                }
                //.执行该指令，如果失败应Retry，成功则移除
                result = t.Invoke(socket);
                //Update OldorNewStatus
                lock (this.fLock)
                {
                    // The head is removed only on success and only if no clear came in meanwhile;
                    // otherwise it stays and is retried, or the clear command now at the head is
                    // kept.
                    if (result && !bNewClearAllSetted)//成功了才多删除，否则作为Retry
                    {
                        this.fCommands.RemoveAt(0);
                        bNewClearAllSetted = false;
                    }
                }
                // At most one command per unit is sent per cycle, even though the loop looks like
                // it drains the queue.
                return;
            }
        }

        /// <summary>
        /// 移除所有待发送指令
        /// </summary>
        public void RemoveAllCommands()
        {
            // Setting the flag stops a send already under way from removing an element of the new,
            // emptied queue.
            lock (this.fLock)
            {
                this.fCommands.Clear();
                this.bNewClearAllSetted = true;
            }
        }
        #endregion
    }
}
