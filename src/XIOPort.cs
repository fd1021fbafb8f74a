using System.Collections.Generic;
using ComposerSDK.Command;
using System.Net.Sockets;
using ComposerSDK.Util;

namespace ComposerSDK
{
    /// <summary>
    /// XIOPort设备 
    /// </summary>
    class XIOPort : Device
    {
        #region 周期Command

        /// <summary>
        /// 扫描仪命令
        /// </summary>
        private XIOPortScannerCommand CMD_Scanner;

        /// <summary>
        /// 是否允许扫描仪，注意，必须外部设置，内部没有设置地方
        /// </summary>
        private bool fEnableScanner;

        /// <summary>
        /// 是否允许扫描仪
        /// <remarks>默认为false，外部代码启用后记得在其他用户切换后关闭这个功能</remarks>
        /// </summary>
        public bool EnableScanner
        {
            get { return fEnableScanner; }
            // The lock keeps this write in step with the sending thread, which reads the flag
            // without the lock.
            set { lock (this.fLock) { this.fEnableScanner = value; } }
        }
        #endregion

        #region 2.0.0.0定义

        /// <summary>
        /// 每个设备本身所带有的灯架数量
        /// </summary>
        private int fLightHourseCount = 4;

        /// <summary>
        /// 消息队列，此处使用list而不是queue，为了方便批量执行
        /// </summary>
        internal List<Command.Command> fLightHouseCommands = new List<Command.Command>();

        private bool fClearScannerFlag = false;
        #endregion

        #region 构造函数

        public XIOPort(Bus bus, int address)
        {
            this.fBus = bus;
            this.Address = address;
            //包含特定读取指令，明确要求不主动读取
            CMD_Scanner = new XIOPortScannerCommand(this, this.Address, false);
        }
        #endregion

        #region 外部接口
        /// <summary>
        /// 展示灯架区域
        /// 注意，每个设备支持的灯架数量应该不一样，2.0之后应该从ReadDeviceName中获得数据
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lightflag"></param>
        public void DisplayLightTower(int index, byte lightflag)
        {
            // An index outside the tower range is silently dropped.
            if (index < 0 || index >= this.fLightHourseCount)
            {
                return;
            }
            //然后加入新的命令
            XIOPortLightHouseCommand newCommand = new XIOPortLightHouseCommand(lightflag, this.Address, index);
            lock (this.fLock)
            {
                this.fLightHouseCommands.Add(newCommand);
            }
        }

        /// <summary>
        /// 清除扫描内容
        /// </summary>
        public void ClearScannedCode()
        {
            lock (this.fLock)
            {
                this.fClearScannerFlag = true;
            }
        }

        /// <summary>
        /// 清理所有
        /// </summary>
        public override void ClearAll()
        {      
            this.ClearScannedCode();
            for (int i = 0; i < this.fLightHourseCount; i++)
            {
                this.DisplayLightTower(i, 0);
            }
        }

        public override void DisplayAll()
        {
            for (int i = 0; i < this.fLightHourseCount; i++)
            {
                this.DisplayLightTower(i, 1);
            }
        }
        #endregion
 

        #region 传输
        /// <summary>
        /// 增加X-IOPort的处理部分
        /// </summary>
        /// <param name="socket"></param>
        internal override void Invoke(Socket socket)
        {
            //立即执行周期内基础操作
            base.Invoke(socket);
            //执行清理操作
            if (this.fClearScannerFlag)
            {
                // A requested clear is sent before any read, so an old code is not reported again.
                // The flag is reset before the send, so a request made meanwhile stays pending; a
                // failed send sets it again.
                lock (this.fLock)
                {
                    this.fClearScannerFlag = false;
                }
                this.CMD_Scanner.IsRead = false;
                try { this.CMD_Scanner.Invoke(socket); }
                catch { this.ClearScannedCode(); throw; }
            }
            //发送指令
            if (this.fEnableScanner)
            {
                //首先读取扫描仪指令
                this.CMD_Scanner.IsRead = true;
                this.CMD_Scanner.Invoke(socket);
                //检查读到的数据，如果有数据，则继续后续处理
                if (this.CMD_Scanner.HasScannedCode)
                {
                    //读取后读清除
                    this.CMD_Scanner.IsRead = false;
                    //发送清理操作
                    // A failed clear is left pending for the next cycle, and a request made
                    // meanwhile stays pending.
                    try { this.CMD_Scanner.Invoke(socket); }
                    catch { this.ClearScannedCode(); throw; }
                }
            }
            
            //2.0开始增加灯架控制
            //如果队列中没东西了，就退出了
            int i = 0;
            // At most 8 tower commands per cycle, so a long queue cannot stall the bus.
            while (this.fLightHouseCommands.Count > 0 && (i++ < 8))
            {
                //先取队头元素
                Command.Command t;
                lock (this.fLock)
                {
                    t = this.fLightHouseCommands[0];
                }
                //执行该指令      
                t.Invoke(socket);
                //清除该元素
                lock (this.fLock)
                {
                    this.fLightHouseCommands.RemoveAt(0);
                }
            }
        }
        #endregion
    }
}
