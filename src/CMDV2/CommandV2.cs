/*
 * Declares a second family of device commands: a base whose Invoke returns true, and four
 * subclasses that carry clear, data-collection, display-text and task-list parameters as public
 * fields. In every subclass shown, Invoke only calls NetUtil.ClearSocket on the given socket and
 * reports true, and no request is built or sent.
 */
using System;
using System.Net.Sockets;

using ComposerSDK.Util;
using ComposerSDK.Log;
using System.Collections.Generic;

namespace ComposerSDK.CMDV2
{
    /// <summary>
    /// 命令基类
    /// </summary>
    internal class CommandV2
    {
        /// <summary>
        /// 操作IO口        
        /// </summary>
        public virtual bool Invoke(Socket socket) 
        {
            // Returns true without touching the socket.
            return true;
        }
    }

    /// <summary>
    /// 清除命令
    /// </summary>
    internal class CMDClear : CommandV2
    {

        public int ClearMode;
        public int ExtraData;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            return true;
        }
        
    }

    /// <summary>
    /// 数据采集命令
    /// </summary>
    internal class CMDDataClector : CommandV2
    {

        public int ClectorMode;
        public int ExtraData;

        /// <summary>
        /// Plain flags for the caller to set or read; Invoke leaves them unchanged.
        /// </summary>
        public bool HasScannedCode;
        public bool HasReadButtonPressed;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            return true;
        }        
    }

    /// <summary>
    /// 显示信息
    /// </summary>
    internal class CMDDisplayInfo : CommandV2
    {

        public int DispMode;
        public string DispContents;
        public int LightFlag;
        public int SoundFlag;
        public int ExtraData;

        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            return true;
        }
        
    }


    internal class CMDDisplayTask : CommandV2
    {

        /// <summary>
        /// Each instance gets its own three empty lists for the caller to fill.
        /// </summary>
        public List<String> BatchCode = new List<string>() ;
        public List<String> SKUCode = new List<string>() ;
        public List<decimal> Quantities = new List<decimal>() ;

        public int LightFlag;
        public int SoundFlag;
        public override bool Invoke(Socket socket)
        {
            NetUtil.ClearSocket(socket);

            return true;
        }
    }
}
