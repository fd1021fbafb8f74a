/*
 * Polls every device of one bus over a single TCP connection to the bus's gateway, on a thread
 * started by Start and ended by Stop. Run connects or reconnects through InitSocket, then passes
 * through four device groups in a fixed order, each handled by a method that invokes the matching
 * devices by list position. The current group (nCurExcutedRunIndex) and device position
 * (nCurExcutedDevIndex) are fields shared by those methods. A lost connection therefore ends the
 * pass early, and the next loop iteration reconnects and resumes where it stopped. Failures are
 * counted per device and reported to the gateway once every RetryTimes failures.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Net.Sockets;

using ComposerSDK.Util;
using ComposerSDK.Log;
using ComposerSDK.Command;
using System.Net.NetworkInformation;

namespace ComposerSDK
{
    /// <summary>
    /// 总线线程
    /// </summary>
    internal class BusWorker
    {
        /// <summary>
        /// 总线
        /// </summary>
        private Bus fBus;
        /// <summary>
        /// 是否停止
        /// </summary>
        private bool fStoped;

        /// <summary>
        /// socket
        /// </summary>
        private Socket fSocket;
        /// <summary>
        /// True only between a successful connect in InitSocket and the next ReleaseSocket or new
        /// attempt. Run and the group methods test it to decide whether to go on or return to the
        /// reconnect step.
        /// </summary>
        private bool fIsSocketAlive;
        /// <summary>
        /// socket 连接超时
        /// </summary>
        private readonly ManualResetEvent SocketConnectTimeoutObject = new ManualResetEvent(false);

        /// <summary>
        /// 最大重试次数
        /// </summary>
        private static int RetryTimes = 3;   

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bus">队里</param>
        public BusWorker(Bus bus)
        {
            fBus = bus;
            // The Bus constructor does this too; setting it here keeps the bus pointing at
            // whichever worker was built last.
            bus.Worker = this;
            fSocket = null;                        
        }
        
        /// <summary>
        /// BeginConnect回调函数
        /// </summary>
        /// <param name="ar"></param>
        private void SocketConnectCallBackMethod(IAsyncResult ar)
        {
            Socket s = ar.AsyncState as Socket;
            // The event is set only for a completed connection. A refused or failed connect leaves
            // it unset, and the wait in InitSocket runs to its timeout.
            if (s.Connected)
            {
                // 触发等待事件
                SocketConnectTimeoutObject.Set();  
            }
        }

        /// <summary>
        /// 连接设备
        /// </summary>
        private bool InitSocket()
        {            
            try
            {
                // With a socket already present, nothing is done and the method falls through to
                // return true, so Run can call it on every iteration.
                if (fSocket == null)
                {
                    // These three 32-bit values fill the tcp_keepalive structure read by
                    // IOControlCode.KeepAliveValues: keep-alive on, 5000 ms idle before the first
                    // probe, and 5000 ms between probes.
                    int on = 0x00000001;
                    int keepAliveTime = 5000;
                    int keepaliveInterval = 5000;
                    byte[] tcp_keepalive = new byte[3 * 4];
                    BitConverter.GetBytes(on).CopyTo(tcp_keepalive, 0);
                    BitConverter.GetBytes(keepAliveTime).CopyTo(tcp_keepalive, 4);
                    BitConverter.GetBytes(keepaliveInterval).CopyTo(tcp_keepalive, 8);
 
                    // Reset before each attempt so that a Set left over from an earlier connection
                    // cannot satisfy the new wait.
                    SocketConnectTimeoutObject.Reset();
                    fIsSocketAlive = false;
                    fSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    fSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
                    // Send and receive both use the gateway's receive timeout, so a blocked send
                    // or receive on this socket gives up after that time instead of waiting
                    // forever.
                    fSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, fBus.XGateway.SocketReceiveTimeOut);
                    fSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, fBus.XGateway.SocketReceiveTimeOut);
                    fSocket.IOControl(IOControlCode.KeepAliveValues, tcp_keepalive, null);
                    
                    fSocket.BeginConnect(fBus.XGateway.IPAddress, fBus.XGateway.Port, new AsyncCallback(SocketConnectCallBackMethod), fSocket);
                    // 等待超时  总线/总线上的队列都有可能影响此函数抛出超时异常机率。
                    if (SocketConnectTimeoutObject.WaitOne(fBus.XGateway.SocketConnectWatiTimeout, false) && fSocket.Connected)
                    {
                        NetUtil.Trace("Bus Connect OK!");
                        fIsSocketAlive = true;

                        return true; // Connect OK!
                    }
                    else
                    {
                        NetUtil.Trace("Bus Connect Error!");
                        // Thrown on timeout or when the socket is not connected, so that the catch
                        // below is the single cleanup and reporting path.
                        throw new Exception("IP地址为 " + fBus.XGateway.IPAddress + " 的控制器上的 " + fBus.Name + " 网络连接超时");
                    }                                   
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating, configuring or connecting the socket ends here. The
                // half-made socket is shut down and closed, with each step ignoring its own
                // errors. The gateway is then told, with a null device, and
                // Bus.SocketConnectErrorCount goes up by one.
                NetUtil.Trace(ex.Message);
                if (fSocket != null)
                {
                    try
                    {
                        if (fSocket.Connected)
                        {
                            fSocket.Shutdown(SocketShutdown.Both);
                        }
                    }
                    catch { }
                    try
                    {
                        fSocket.Close();
                    }
                    catch { }                  
                    fSocket = null;
                }	
                fBus.XGateway.OnDeviceErrorCallback(null, ex);
                // Together with the 500 ms sleep in Run after a false return, a failed attempt
                // waits about one second plus the connect timeout before the next try.
                Thread.Sleep(500);
                fBus.SocketConnectErrorCount++;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 释放socket 
        /// </summary>
        private void ReleaseSocket()
        {
            // Shutdown and Close each swallow their errors, so release always ends with fSocket
            // null and fIsSocketAlive false. That makes the next InitSocket build a fresh
            // connection.
            if (fSocket != null)
            {
                try
                {
                    if (fSocket.Connected)
                    {
                        fSocket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch { }
                try
                {
                    fSocket.Close();
                }
                catch { }              
            }
            fSocket = null;
            fIsSocketAlive = false;
        }

        /// <summary>
        /// 释放连接重新创建
        /// </summary>
        private void ReBuildSocket()
        {
            ReleaseSocket();        // socket 连接出现异常时，释放socket连接
            // The bool from InitSocket is dropped here, so callers check fIsSocketAlive
            // afterwards.
            InitSocket();         // 重新连接
        }
        
        private void ResetSocket()
        {
            Ping pingSender = new Ping();
            try
            {
                int timeout = 10;
                PingReply reply = pingSender.Send(fBus.XGateway.IPAddress, timeout);  // 超时时间先缩短
                if (reply.Status == IPStatus.Success)
                {
                    return;
                }
            }
            catch (Exception)
            {
                if (fSocket != null)
                {
                    fSocket.Close();
                    fSocket = null;
                }
            }
            finally
            {
                if (fSocket != null)
                {
                    fSocket.Close();
                    fSocket = null;
                }
            }
            Thread.Sleep(20);
        }
        
        /// <summary>
        /// 停止
        /// </summary>
        internal void Stop()
        {
            // This only raises the flag, and Run sees it at its next check. A device Invoke
            // already in progress finishes first, and Run's finally then releases the socket.
            this.fStoped = true;
            // Detaches from the bus so Bus.Worker no longer refers to a stopping worker.
            fBus.Worker = null;
        }
        
        /// <summary>
        /// 启动
        /// </summary>
        internal void Start()
        {
            // A new thread is created on each call. It is a foreground thread by default, so it
            // keeps the process alive until the loop ends.
            Thread tThread = new Thread(Run);
            tThread.Name = "BusWorkder thread " + fBus.Name;
            tThread.Start();
            NetUtil.Trace("BusWorkder" + fBus.Name + " Start");
        }

        /// <summary>
        /// The device group Run resumes with: 0 scanner ports, 1 600U, 2 900U, 3 Tera.
        /// </summary>
        private int nCurExcutedRunIndex = 0;
        /// <summary>
        /// 线程
        /// </summary>
        private void Run()
        {
            try
            {
                while (true)
                {
                    if (fStoped)
                    {
                        break;
                    }

                    // While the list is empty, no connection is attempted.
                    if (this.fBus.Devices.Count < 1)
                    {
                        // 总线上没有设备时一直循环会造成CPU 占用过高。
                        Thread.Sleep(50);
                        continue;
                    }

                    // After a release InitSocket returns false only for a failed attempt; with a
                    // socket already in place it returns true at once.
                    if (!InitSocket())
                    {
                        Thread.Sleep(500);  // Connect timeout, then wait 500ms to Again                       
                        continue;
                    }

                    // Stop may have been called during a long connect wait.
                    if (fStoped)
                        break;

                    // The cases fall through in order scanner, 600U, 900U, Tera; if the socket
                    // drops, continue restarts the loop, reconnects and resumes the interrupted
                    // group at the stored device index.
                    switch (nCurExcutedRunIndex)
                    {
                        case 0:
                            RunXIOPort();   //扫描器
                            if (!fIsSocketAlive)
                                continue;
                            nCurExcutedRunIndex = 1;
                            if (fStoped)
                                return;

                            goto case 1;
                        case 1:
                            Run600U();      //600e
                            if (!fIsSocketAlive)
                                continue;
                            nCurExcutedRunIndex = 2;
                            if (fStoped)
                                return;

                            goto case 2;
                        case 2:
                            Run900U();      //900e
                            if (!fIsSocketAlive)
                                continue;
                            nCurExcutedRunIndex = 3;
                            if (fStoped)
                                return;

                            goto case 3;
                        case 3:
                            RunTera(); //tera
                            if (!fIsSocketAlive)
                                continue;
                            nCurExcutedRunIndex = 0;
                            if (fStoped)
                                return;

                            goto default;
                        default:
                            break;
                    }

                    // Reached only after all four groups complete, once per full pass.
                    Thread.Sleep(1); // 总线循环一圈延时1ms , 防止CPU占用过高
                }
            }
            catch (Exception ex)
            {                
                // Any exception escaping the poll loop stops the worker for good; it is not
                // restarted here, but reported as a gateway error.
                fStoped = true;
                NetUtil.Trace(ex.Message);
                fBus.XGateway.OnDeviceErrorCallback(null, ex);
            }
            finally
            {
                // However the worker ends, its connection to the gateway is closed.
                ReleaseSocket();
            }
        }

        /// <summary>
        /// Position in fBus.Devices where the current group method starts. All four methods share
        /// it and advance it per device. It goes back to 0 when a group finishes its pass and is
        /// kept when a lost connection makes a group return early.
        /// </summary>
        private int nCurExcutedDevIndex = 0;
        /// <summary>
        /// 执行XIOPort指令
        /// </summary>
        private void RunXIOPort()
        {
            if (!fIsSocketAlive)
                return;

            // Starting at the stored position means devices before it are not invoked again in
            // this pass after a reconnect.
            int nBeginIndex = nCurExcutedDevIndex;
            while (nBeginIndex < this.fBus.Devices.Count)
            {
                if (fStoped)
                {
                    return;
                }

                // A device is handled by the first of the three casts that succeeds. Devices of
                // other types are skipped but still advance both indexes.
                XIOPort dev = this.fBus.Devices[nBeginIndex] as XIOPort;
                XMatrixPort matrixPortDev = this.fBus.Devices[nBeginIndex] as XMatrixPort;
                XMXP1O5 xmxpO5 = this.fBus.Devices[nBeginIndex] as XMXP1O5;
                if (dev != null)
                {
                    try
                    {
                        dev.Invoke(fSocket);
                        // A successful exchange clears the device's error state and its run of
                        // consecutive failures.
                        dev.DevStatus = 0;
                        dev.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("XIOPort地址为" + dev.Address.ToString() + ex.Message);
                        dev.ErrorCount++;
                        // RetryTimes is 3. Failures one and two are only counted; the third sets
                        // DevStatus to 1, resets ErrorCount and reports to the gateway. A device
                        // that keeps failing is therefore reported on every third failure.
                        if (dev.ErrorCount >= RetryTimes)
                        {
                            dev.DevStatus = 1;
                            dev.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(dev, ex);
                        }
                        dev.TotalErrorCount++;

                        // The socket is rebuilt after any device failure. If the new connection is
                        // live, the loop goes on with the next device, so the failed one is not
                        // retried in this pass.
                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            // Moving past the failed device means the resumed pass starts with the
                            // device after it.
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }
                else if (matrixPortDev != null)
                {
                    try
                    {
                        matrixPortDev.Invoke(fSocket);
                        matrixPortDev.DevStatus = 0;
                        matrixPortDev.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("xMatrixPort地址为" + matrixPortDev.Address.ToString() + ex.Message);
                        matrixPortDev.ErrorCount++;
                        if (matrixPortDev.ErrorCount >= RetryTimes)
                        {
                            matrixPortDev.DevStatus = 1;
                            matrixPortDev.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(matrixPortDev, ex);
                        }
                        matrixPortDev.TotalErrorCount++;

                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }
                else if (xmxpO5 != null)
                {
                    try
                    {
                        xmxpO5.Invoke(fSocket);
                        xmxpO5.DevStatus = 0;
                        xmxpO5.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("xMXP1O5地址为" + xmxpO5.Address.ToString() + ex.Message);
                        xmxpO5.ErrorCount++;
                        if (xmxpO5.ErrorCount >= RetryTimes)
                        {
                            xmxpO5.DevStatus = 1;
                            xmxpO5.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(xmxpO5, ex);
                        }
                        xmxpO5.TotalErrorCount++;

                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }

                nBeginIndex++;
                nCurExcutedDevIndex++;
            }
            // A full pass through the list hands position 0 to the next group.
            nCurExcutedDevIndex = 0;
        }

        /// <summary>
        /// 执行600U指令
        /// </summary>
        private void Run600U()
        {
            if (!fIsSocketAlive)
                return;

            // Example: devices [XIOPort, PTL600U, PTL900U]. If the 600U at position 1 fails and
            // reconnecting fails, nCurExcutedDevIndex becomes 2 and this returns. After
            // reconnecting, Run600U starts at 2 and finds no 600U there. It then resets the index
            // to 0, and Run900U scans from the start.
            int nBeginIndex = nCurExcutedDevIndex;
            while (nBeginIndex < this.fBus.Devices.Count)
            {
                if (fStoped)
                {
                    return;
                }

                PTL600U dev = this.fBus.Devices[nBeginIndex] as PTL600U;
                if (dev != null)
                {
                    try
                    {
                        dev.Invoke(fSocket);
                        dev.DevStatus = 0;
                        dev.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("600U地址为" + dev.Address.ToString() + ex.Message);
                        dev.ErrorCount++;
                        if (dev.ErrorCount >= RetryTimes)
                        {
                            dev.DevStatus = 1;
                            dev.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(dev, ex);
                        }
                        dev.TotalErrorCount++;

                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }

                nBeginIndex++;
                nCurExcutedDevIndex++;

            }
            nCurExcutedDevIndex = 0;
        }

        /// <summary>
        /// 执行900U指令
        /// </summary>
        private void Run900U()
        {
            if (!fIsSocketAlive)
                return;

            int nBeginIndex = nCurExcutedDevIndex;
            while (nBeginIndex < this.fBus.Devices.Count)
            {
                if (fStoped)
                {
                    return;
                }

                PTL900U dev = this.fBus.Devices[nBeginIndex] as PTL900U;
                if (dev != null)
                {
                    try
                    {
                        dev.Invoke(fSocket);
                        // Besides the shared bookkeeping, 900U devices keep a flag for the latest
                        // error, a count of reported failure rounds and the time of the last one.
                        // Success clears the flag and the count.
                        dev.bIsLatestCommuError = false;
                        dev.ContinueRetryCommuTimes = 0;
                        dev.DevStatus = 0;
                        dev.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("900U地址为" + dev.Address.ToString() + ex.Message);
                        dev.ErrorCount++;
                        if (dev.ErrorCount >= RetryTimes)
                        {
                            dev.bIsLatestCommuError = true;
                            // Counts reported rounds, not single failures: it grows once per
                            // RetryTimes failures.
                            dev.ContinueRetryCommuTimes++;
                            dev.LatestErrorTime = DateTime.Now; //周期性检测间隔错误时间进入读写模式 
                            dev.DevStatus = 1;
                            dev.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(dev, ex);
                        }
                        dev.TotalErrorCount++;

                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }

                nBeginIndex++;
                nCurExcutedDevIndex++;
            }
            nCurExcutedDevIndex = 0;
        }

        /// <summary>
        /// 执行Tera指令
        /// </summary>
        private void RunTera()
        {
            if (!fIsSocketAlive)
                return;

            int nBeginIndex = nCurExcutedDevIndex;
            while (nBeginIndex < this.fBus.Devices.Count)
            {
                if (fStoped)
                {
                    return;
                }

                // Tera devices form the last group, after which Run moves back to group 0.
                PTLTera dev = this.fBus.Devices[nBeginIndex] as PTLTera;
                if (dev != null)
                {
                    try
                    {
                        dev.Invoke(fSocket);
                        dev.DevStatus = 0;
                        dev.ErrorCount = 0;
                    }
                    catch (Exception ex)
                    {
                        NetUtil.Trace("Tera地址为" + dev.Address.ToString() + ex.Message);
                        dev.ErrorCount++;
                        if (dev.ErrorCount >= RetryTimes)
                        {
                            dev.DevStatus = 1;
                            dev.ErrorCount = 0;
                            fBus.XGateway.OnDeviceErrorCallback(dev, ex);
                        }
                        dev.TotalErrorCount++;

                        this.ReBuildSocket();
                        if (!fIsSocketAlive)
                        {
                            nCurExcutedDevIndex++;
                            return;
                        }
                    }
                }

                nBeginIndex++;
                nCurExcutedDevIndex++;
            }
            nCurExcutedDevIndex = 0;
        }
    }
}
