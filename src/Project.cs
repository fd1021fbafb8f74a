/*
 * Keeps a private list of XGate objects as its only member.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace ComposerSDK
{
    /// <summary>
    /// 项目
    /// </summary>
    public class Project
    {
        private List<XGate> fXGates;
    }
}
