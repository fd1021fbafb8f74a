/*
 * Base for the units on a bus: it keeps a unit's address, owning bus, type and communication
 * counters, and a queue of lock and unlock commands. Lock and UnLock append to that queue under
 * fLock from the caller's thread. Invoke, given the bus socket, drains the queue in order.
 * DisplayAll and ClearAll do nothing here, so a unit type without an override sends nothing for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ComposerSDK.Command;

namespace ComposerSDK
{
    /// <summary>
    /// 设备基类：保存地址、所在总线与通信统计，并在总线周期内发送锁定/解锁命令
    /// </summary>
    public class Device
    {
        /// <summary>
        /// 所在总线
        /// </summary>
        internal Bus fBus;
        internal Bus Bus
        {
            get { return fBus; }
        }

        /// <summary>
        /// 设备地址
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public DevType DevMajorType { get; set; }

        /// <summary>
        /// 调用线程与总线线程共用的锁
        /// </summary>
        protected object fLock = new object();

        /// <summary>
        /// 通信状态：0 正常，1 故障
        /// </summary>
        public int DevStatus { get; set; }
        /// <summary>
        /// 连续通信失败次数
        /// </summary>
        public int ErrorCount { get; set; }
        /// <summary>
        /// 累计通信失败次数
        /// </summary>
        public int TotalErrorCount { get; set; }

        internal bool bIsLatestCommuError;
        internal int ContinueRetryCommuTimes;
        internal DateTime LatestErrorTime;

        /// <summary>
        /// 待发送的锁定/解锁命令
        /// </summary>
        private List<Command.Command> fBaseCommands = new List<Command.Command>();

        public virtual void DisplayAll()
        {
        }

        public virtual void ClearAll()
        {
        }

        /// <summary>
        /// 锁定
        /// </summary>
        internal void Lock()
        {
            lock (fLock)
            {
                fBaseCommands.Add(new LockUnLockCommand(Address, true));
            }
        }

        /// <summary>
        /// 解锁
        /// </summary>
        internal void UnLock()
        {
            lock (fLock)
            {
                fBaseCommands.Add(new LockUnLockCommand(Address, false));
            }
        }

        /// <summary>
        /// 周期内基础操作：发送排队的命令，发送后移除
        /// </summary>
        internal virtual void Invoke(Socket socket)
        {
            // Each command is read under the lock, sent without holding it so Lock and UnLock are
            // not blocked during socket I/O, and removed only afterwards. If Invoke throws, the
            // command stays at the head and is sent again on a later call. Removing index 0
            // removes the command just sent, because nothing else in this class removes entries
            // and Lock and UnLock only append.
            while (fBaseCommands.Count > 0)
            {
                Command.Command tCommand;
                lock (fLock)
                {
                    tCommand = fBaseCommands[0];
                }
                tCommand.Invoke(socket);
                lock (fLock)
                {
                    fBaseCommands.RemoveAt(0);
                }
            }
        }
    }
}
