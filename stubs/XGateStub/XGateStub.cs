// Stand-in for the XGate controller and the PTL units behind it (a device, not rebuilt).
// It listens on port 502 and answers the SDK's Modbus TCP frames as ../shared/PLAN.md's wire
// contract says, keeping per unit address the held OK press, the held scanned code, the pending
// 900U pick and whether the unit answers at all. Replies are computed from the request and
// that state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace XGateStub
{
    public class XGateStub
    {
        public const int Port = 502;
        public const string Usage = "usage: press A | scan A CODE | pick A Q [Q2] [fn] | off A | on A | quit";

        private class Unit
        {
            public bool fPressed;
            public string fCode = string.Empty;
            public byte[] fPick;
            public bool fOff;
        }

        private static readonly Encoding gb2312 = Encoding.GetEncoding("gb2312");
        private readonly object fLock = new object();
        private readonly Dictionary<int, Unit> fUnits = new Dictionary<int, Unit>();
        private readonly List<KeyValuePair<int, byte[]>> fWrites = new List<KeyValuePair<int, byte[]>>();
        private readonly List<Socket> fClients = new List<Socket>();
        private readonly TcpListener fListener;
        private readonly TextWriter fOut;

        public XGateStub(string ipAddress, TextWriter output)
        {
            fOut = TextWriter.Synchronized(output);
            fListener = new TcpListener(IPAddress.Parse(ipAddress), Port);
            fListener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Every write frame received so far, in order: unit address and PDU.
        /// </summary>
        public List<KeyValuePair<int, byte[]>> GetWrites()
        {
            lock (fLock) { return new List<KeyValuePair<int, byte[]>>(fWrites); }
        }

        public void Stop()
        {
            fListener.Stop();
            lock (fLock)
            {
                foreach (Socket tClient in fClients) tClient.Close();
            }
        }

        private Unit GetUnit(int address)
        {
            Unit tUnit;
            if (!fUnits.TryGetValue(address, out tUnit)) fUnits[address] = tUnit = new Unit();
            return tUnit;
        }

        /// <summary>
        /// Takes one typed line; a malformed line prints the usage, changes nothing and returns false.
        /// </summary>
        public bool Execute(string line)
        {
            string[] tWords = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string tVerb = tWords.Length >= 2 ? tWords[0] : string.Empty;
            int tAddress = 0;
            byte[] tPick = null;
            bool tOk = tWords.Length >= 2 && int.TryParse(tWords[1], out tAddress) && tAddress > 0 && tAddress < 256;
            lock (fLock)
            {
                if (!tOk) { }
                else if (tVerb == "press" && tWords.Length == 2) GetUnit(tAddress).fPressed = true;
                else if (tVerb == "scan" && tWords.Length == 3) GetUnit(tAddress).fCode = tWords[2];
                else if ((tVerb == "off" || tVerb == "on") && tWords.Length == 2) GetUnit(tAddress).fOff = tVerb == "off";
                else if (tVerb == "pick" && (tPick = Pick(tWords)) != null) GetUnit(tAddress).fPick = tPick;
                else tOk = false;
            }
            if (!tOk) fOut.WriteLine(Usage);
            return tOk;
        }

        /// <summary>
        /// The 900U poll reply for "pick A Q [Q2] [fn]": 03 04|06 00 f q1 [q2], f = 10 for an Fn long press.
        /// </summary>
        private static byte[] Pick(string[] words)
        {
            bool tFn = words[words.Length - 1] == "fn";
            int tCount = words.Length - (tFn ? 3 : 2);
            if (tCount < 1 || tCount > 2) return null;
            List<byte> tReply = new List<byte> { 0x03, (byte)(2 + 2 * tCount), 0x00, (byte)(tFn ? 0x10 : 0x00) };
            for (int i = 0; i < tCount; i++)
            {
                ushort tQuantity;
                if (!ushort.TryParse(words[2 + i], out tQuantity)) return null;
                tReply.Add((byte)(tQuantity >> 8));
                tReply.Add((byte)tQuantity);
            }
            return tReply.ToArray();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Socket tClient = fListener.AcceptSocket();
                    lock (fLock) fClients.Add(tClient);
                    new Thread(() => Serve(tClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static byte[] Read(Socket client, int length)
        {
            byte[] tData = new byte[length];
            for (int tRead = 0; tRead < length; )
            {
                int tCount = client.Receive(tData, tRead, length - tRead, SocketFlags.None);
                if (tCount <= 0) return null;
                tRead += tCount;
            }
            return tData;
        }

        private void Serve(Socket client)
        {
            try
            {
                byte[] tHeader;
                while ((tHeader = Read(client, 6)) != null)
                {
                    byte[] tBody = Read(client, tHeader[4] << 8 | tHeader[5]);
                    if (tBody == null || tBody.Length < 2) break;
                    int tUnit = tBody[0];
                    byte[] tPdu = new byte[tBody.Length - 1];
                    Array.Copy(tBody, 1, tPdu, 0, tPdu.Length);
                    byte[] tReply = Answer(tUnit, tPdu);
                    if (tReply == null) continue;
                    byte[] tFrame = new byte[7 + tReply.Length];
                    tFrame[0] = tHeader[0];
                    tFrame[1] = tHeader[1];
                    tFrame[4] = (byte)((tReply.Length + 1) >> 8);
                    tFrame[5] = (byte)(tReply.Length + 1);
                    tFrame[6] = (byte)tUnit;
                    tReply.CopyTo(tFrame, 7);
                    client.Send(tFrame);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            client.Close();
            lock (fLock) fClients.Remove(client);
        }

        /// <summary>
        /// The reply PDU for one request, or null when the unit is switched off.
        /// </summary>
        private byte[] Answer(int address, byte[] pdu)
        {
            lock (fLock)
            {
                Unit tUnit = GetUnit(address);
                if (tUnit.fOff) return null;
                if (pdu[0] == 0x03 && pdu.Length == 5 && pdu[4] == 0x00)
                {
                    byte[] tCode = Encoding.ASCII.GetBytes(tUnit.fCode);
                    byte[] tReply = new byte[2 + tCode.Length];
                    tReply[0] = 0x03;
                    tReply[1] = (byte)tCode.Length;
                    tCode.CopyTo(tReply, 2);
                    if (tCode.Length > 0) fOut.WriteLine("unit {0} reports code {1}", address, tUnit.fCode);
                    return tReply;
                }
                if (pdu[0] == 0x03)
                {
                    byte[] tPick = tUnit.fPick;
                    tUnit.fPick = null;
                    if (tPick != null)
                    {
                        fOut.WriteLine("unit {0} reports pick {1}", address, BitConverter.ToString(tPick));
                        return tPick;
                    }
                    if (tUnit.fPressed) fOut.WriteLine("unit {0} reports OK pressed", address);
                    return new byte[] { 0x03, 0x02, (byte)(tUnit.fPressed ? 1 : 0), 0x00 };
                }
                fWrites.Add(new KeyValuePair<int, byte[]>(address, pdu));
                fOut.WriteLine("unit {0} <- {1}{2}", address, BitConverter.ToString(pdu), Text(pdu));
                if (pdu[0] == 0x06 && pdu.Length == 5 && pdu[2] == 0x10) tUnit.fPressed = false;
                if (pdu[0] == 0x06 && pdu.Length == 5 && pdu[2] == 0x02) tUnit.fCode = string.Empty;
                byte[] tEcho = new byte[Math.Min(5, pdu.Length)];
                Array.Copy(pdu, tEcho, tEcho.Length);
                return tEcho;
            }
        }

        /// <summary>
        /// The text of a 600U display frame: row form or title/subtitle/description form.
        /// </summary>
        private static string Text(byte[] pdu)
        {
            if (pdu[0] != 0x10 || pdu.Length < 9) return string.Empty;
            if ((pdu[2] == 1 || pdu[2] == 2) && pdu[4] == 0 && pdu.Length >= 8 + pdu[7])
                return "  row " + pdu[2] + ": " + Encoding.GetEncoding(28591).GetString(pdu, 8, pdu[7]);
            if (pdu[4] == 0x10 && pdu[6] == 0x10)
                return "  surface: " + gb2312.GetString(pdu, 9, pdu.Length - 10).Replace('\0', '|');
            return string.Empty;
        }

        public static void Main(string[] args)
        {
            string tAddress = args.Length > 0 ? args[0] : "127.0.0.1";
            XGateStub tStub = new XGateStub(tAddress, Console.Out);
            Console.WriteLine("XGate stand-in listening on {0}:{1}", tAddress, Port);
            Console.WriteLine(Usage);
            string tLine;
            while ((tLine = Console.ReadLine()) != null && tLine.Trim() != "quit")
            {
                if (tLine.Trim().Length > 0) tStub.Execute(tLine);
            }
            tStub.Stop();
        }
    }
}
