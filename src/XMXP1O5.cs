/*
 * Drives one device address that has a display, a row of tower lights, a scanner and a button.
 * Public methods only record requests: display and clear commands go into a queue and scanner or
 * button clears become flags, all under fLock. Invoke then acts on the given socket in a fixed
 * order: pending scanner clear, scanner read, pending button clear, button read, and finally up to
 * eight queued commands.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using ComposerSDK.Command;

namespace ComposerSDK
{
    class XMXP1O5 : Device
    {
        private XIOPortScannerCommand CMD_Scanner;
        private PTL600UClearCommand CMD_Clear600UButton;
        private PTL600UBtnCleCommand CMD_Clect600UButton;

        private bool fEnableScanner = false;
        private bool fClearScannerFlag = false;

        private bool fEnableButtonCle = false;
        private bool fOKButtonNeedCleared = false;

        public bool EnableScanner
        {
            get { return fEnableScanner; }
            set
            {
                lock (fLock)
                {
                    fEnableScanner = value;
                }
            }
        }

        public bool EnableButtonCle
        {
            get { return fEnableButtonCle; }
            set
            {
                lock (fLock)
                {
                    fEnableButtonCle = value;
                }
            }
        }

        /// <summary>
        /// Tower slots are addressed 0-9 by callers and sent to the device as 1-10.
        /// </summary>
        private int fLightHourseCount = 10;

        /// <summary>
        /// Filled by the public methods under fLock and drained in order by Invoke.
        /// </summary>
        internal List<ComposerSDK.Command.Command> fDisplayClearCmd = new List<ComposerSDK.Command.Command>();

#region Public

        public XMXP1O5(Bus bus, int address)
        {
            this.fBus= bus;
            this.Address = address;

            // Scanner and button commands are built once per device and reused by every Invoke,
            // unlike queued commands, which are built per request.
            CMD_Scanner = new XIOPortScannerCommand(this, this.Address, false);
            CMD_Clear600UButton = new PTL600UClearCommand(this, this.Address, 16);
            CMD_Clect600UButton = new PTL600UBtnCleCommand(this, this.Address, true);
        }
        
        public void DisplayInfo(int rankid, string contents, byte lightflag = 0, byte soundflag = 0)
        {
            PTL600UDisplayCommand cmd = new PTL600UDisplayCommand(base.Address, rankid, contents, lightflag, soundflag);
            lock (fLock)
            {
                fDisplayClearCmd.Add(cmd);
            }
        }

        public void DisplayLightTower(int index, byte lightflag)
        {
            // Out-of-range indexes are dropped without queueing anything.
            if (index < 0 || index >= fLightHourseCount)
                return;

            XIOPortLightHouseCommand cmd = new XIOPortLightHouseCommand(lightflag, base.Address, index + 1);
            lock (fLock)
            {
                fDisplayClearCmd.Add(cmd);
            }
        }

        public void ClearInfo(int flag)
        {
            // Clamps to 0 or 1, e.g. 5 becomes 1 and -3 becomes 0; ClearAll passes -1 directly and
            // so is not clamped.
            if (flag < 0)
                flag = 0;
            else if (flag > 1)
                flag = 1;

            PTL600UClearCommand cmd = new PTL600UClearCommand(this, this.Address, flag);

            lock (fLock)
            {
                fDisplayClearCmd.Add(cmd);
            }
        }

        public void ClearButtonPressed()
        {
            lock (fLock)
            {
                fOKButtonNeedCleared = true;
            }
        }

        public void ClearScannedCode()
        {
            lock (fLock)
            {
                fClearScannerFlag = true;
            }
        }

        public override void DisplayAll()
        {
            //Dsp 0
            DisplayInfo(0, "Ad" + Address.ToString(), (byte)LightFlag.RedOnAlways, 0);

            //Light Towere
            for (int i = 0; i < fLightHourseCount; i++)
            {
                // Queues one command per slot, so with the display command this call adds 11
                // entries, which Invoke needs two passes to send given its limit of eight.
                DisplayLightTower(i, 50);
            }
        }

        public override void ClearAll()
        {
            PTL600UClearCommand cmd = new PTL600UClearCommand(this, this.Address, -1);

            lock (fLock)
            {
                fDisplayClearCmd.Add(cmd);
            }
        }

#endregion
        internal override void Invoke(Socket socket)
        {
            base.Invoke(socket);

            #region Check scanner
            // Each flag is reset before its clear is sent, so a request made meanwhile stays
            // pending; a failed clear sets it again for the next pass.
            if (this.fClearScannerFlag)
            {
                lock (fLock) { fClearScannerFlag = false; }
                CMD_Scanner.IsRead = false;
                try { CMD_Scanner.Invoke(socket); }
                catch { ClearScannedCode(); throw; }
            }

            if (fEnableScanner)
            {
                // Read mode first; if the device holds a code, the same command is reissued with
                // IsRead false to clear it right after reading. A failure of the read itself
                // propagates without setting the clear flag.
                CMD_Scanner.IsRead = true;
                CMD_Scanner.Invoke(socket);

                if (CMD_Scanner.HasScannedCode)
                {
                    CMD_Scanner.IsRead = false;
                    try { CMD_Scanner.Invoke(socket); }
                    catch { ClearScannedCode(); throw; }
                }
            }
            #endregion

            #region Check OK Button
            if (this.fOKButtonNeedCleared)
            {
                lock (fLock) { fOKButtonNeedCleared = false; }
                try { CMD_Clear600UButton.Invoke(socket); }
                catch { ClearButtonPressed(); throw; }
            }

            if (fEnableButtonCle)
            {
                CMD_Clect600UButton.Invoke(socket);

                // A detected press is cleared on the device in the same pass with the same clear
                // command that ClearButtonPressed requests.
                if (CMD_Clect600UButton.HasReadButtonPressed)
                {
                    try { CMD_Clear600UButton.Invoke(socket); }
                    catch { ClearButtonPressed(); throw; }
                }
            }
            #endregion

            #region Dispose in-buffer light and buzzer cmds
            int frameCount = 0;
            // At most eight queued commands are sent per pass; the rest wait for later calls of
            // Invoke.
            while (fDisplayClearCmd.Count > 0 && frameCount++ < 8)
            {
                Command.Command cmd;
                lock (fLock) { cmd = fDisplayClearCmd[0]; }
                // The command is removed only after Invoke returns, so one that throws stays at
                // the head and is attempted again on the next pass; the lock is not held during
                // the socket call, so callers can keep queueing meanwhile.
                cmd.Invoke(socket);

                lock (fLock) { fDisplayClearCmd.RemoveAt(0); }
            }
            #endregion

        }



        
    }
}
