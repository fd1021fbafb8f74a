/*
 * Drives one device address with a display, a scanner and a button, recording requests as a
 * command queue and two flags under fLock. Invoke then acts on a socket in this order: pending
 * button clear, pending scanner clear, one queued command, button read, scanner read. Unlike
 * XMXP1O5 it has no tower lights and sends only one queued command per pass.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using ComposerSDK.Command;

namespace ComposerSDK
{
    class XMatrixPort : Device
    {
        private bool fEnableScanner = false;
        private bool fEnableButtonCle = false;
        private bool fOKButtonNeedCleared = false;
        private PTL600UClearCommand CMD_Clear600UButton;
        private PTL600UBtnCleCommand CMD_Clect600UButton;
        private bool fClearScannerFlag = false;
        private XIOPortScannerCommand CMD_Scanner;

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
        /// Callers add to this under fLock; Invoke sends the head and removes it afterwards.
        /// </summary>
        internal List<ComposerSDK.Command.Command> fMatrixPortCMD = new List<ComposerSDK.Command.Command>();

        public XMatrixPort(Bus bus, int address)
        {
            this.fBus = bus;
            this.Address = address;
            
            // These commands are created once per device and reused on every Invoke, while queued
            // commands are built per request.
            CMD_Scanner = new XIOPortScannerCommand(this, this.Address,false);
            CMD_Clear600UButton = new PTL600UClearCommand(this, this.Address, 16);
            CMD_Clect600UButton = new PTL600UBtnCleCommand(this, this.Address, true);
        }

        #region Public       

        public override void DisplayAll()
        {
            // Shows the address as text on display 0, e.g. address 7 gives "Ad7", with the light
            // and sound flags left at 0.
            DisplayInfo(0, "Ad" + Address.ToString());
        }

        public override void ClearAll()
        {
            PTL600UClearCommand cmd = new PTL600UClearCommand(this, this.Address, -1);

            lock (fLock)
            {
                fMatrixPortCMD.Add(cmd);
            }
        }

        public void DisplayInfo(int rankid, string contents, byte lightflag = 0, byte soundflag = 0)
        {
            PTL600UDisplayCommand cmd = new PTL600UDisplayCommand(base.Address, rankid, contents, lightflag, soundflag);

            lock (fLock)
            {
                fMatrixPortCMD.Add(cmd);
            }
        }

        public void ClearInfo(int flag)
        {
            // Clamps any flag to 0 or 1, e.g. 5 becomes 1; only ClearAll sends -1.
            if (flag < 0)
                flag = 0;
            else if (flag > 1)
                flag = 1;

            PTL600UClearCommand cmd = new PTL600UClearCommand(this, this.Address, flag);

            lock (fLock)
            {
                fMatrixPortCMD.Add(cmd);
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

    #endregion

        internal override void Invoke(Socket socket)
        {
            base.Invoke(socket);

            #region Check OK Button
            // Each flag is reset before its clear is sent, so a request made meanwhile stays
            // pending; a failed clear sets it again for the next pass.
            if (this.fOKButtonNeedCleared)
            {
                lock (fLock) { fOKButtonNeedCleared = false; }
                try { CMD_Clear600UButton.Invoke(socket); }
                catch { ClearButtonPressed(); throw; }
            }
            #endregion

            #region Check scanner
            if (this.fClearScannerFlag)
            {
                lock (fLock) { fClearScannerFlag = false; }
                CMD_Scanner.IsRead = false;
                try { CMD_Scanner.Invoke(socket); }
                catch { ClearScannedCode(); throw; }
            }
            #endregion

            #region Dispose in-buffer cmds
            Command.Command cmd;
            // Only one queued command is sent per call, so N queued commands need N calls of
            // Invoke; a command that throws is not removed and is retried next time.
            if (fMatrixPortCMD.Count > 0)
            {
                lock (fLock) { cmd = fMatrixPortCMD[0]; }
                cmd.Invoke(socket);

                lock (fLock) { fMatrixPortCMD.RemoveAt(0); }
            }
            #endregion

            #region If enable device button
            if (fEnableButtonCle)
            {
                // Polled only while enabled; a detected press is cleared on the device in the same
                // pass.
                CMD_Clect600UButton.Invoke(socket);

                if (CMD_Clect600UButton.HasReadButtonPressed)
                {
                    try { CMD_Clear600UButton.Invoke(socket); }
                    catch { ClearButtonPressed(); throw; }
                }
            }
            #endregion

            #region Check scanner
            if (fEnableScanner)
            {
                // Reads first, then, when a code is present, reissues the command with IsRead
                // false to clear it; a failure of the read itself propagates without setting the
                // clear flag.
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
        }      

    }
}
