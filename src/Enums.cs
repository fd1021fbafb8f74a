/*
 * Defines the bit fields of a one-byte light control value, the device type and model codes, and
 * the delegate shapes used to report device events to native callers. LightSel, LightOnOffTimer
 * and LightOnOffRatio occupy separate bit ranges of one byte, and LightFlag ORs one member of each
 * into ready-made values.
 */
using System.Net.Sockets;
using ComposerSDK.Command;
using ComposerSDK;
using System.Runtime.InteropServices;

namespace ComposerSDK
{
    /// <summary>
    /// Occupies bits 3-4 of the light byte: the values are 0, 8, 16 and 24, so they never overlap
    /// the ratio bits 0-2 or the colour bits 5-7.
    /// </summary>
    public enum LightOnOffTimer : byte
    {
        Timer100ms = (0 << 3),
        Timer200ms = (1 << 3),
        Timer500ms = (2 << 3),
        Timer1000ms = (3 << 3),
    }

    /// <summary>
    /// Occupies bits 5-7: the numbers 0 to 7 shifted left by 5 give 0, 32, 64 and so on up to 224,
    /// so LightWhite is 224 and still fits in a byte.
    /// </summary>
    public enum LightSel : byte
    {
        LightNone = (0 << 5),
        LightRed = (1 << 5),
        LightGreen = (2 << 5),
        LightBlue = (3 << 5),
        LightYellow = (4 << 5),
        LightMagenta = (5 << 5),
        LightCyan = (6 << 5),
        LightWhite = (7 << 5)
    }

    /// <summary>
    /// Occupies bits 0-2 with the unshifted values 0 to 7; these match TimeProportion member for
    /// member.
    /// </summary>
    public enum LightOnOffRatio : byte
    {
        RatioAlways = (0),
        RatioP1V1 = (1),
        RatioP1V2 = (2),
        RatioP1V5 = (3),
        RatioP1V10 =(4),
        RatioP2V1 =(5),
        RatioP5V1 =(6),
        RatioP10V1 =(7)
    }

    /// <summary>
    /// Every combined entry uses Timer100ms, which is 0, so only colour and ratio bits end up set;
    /// values stay at or below 225 and survive a cast to byte.
    /// </summary>
    public enum LightFlag : int
    {
        TurnOff = 0,
        RedOnAlways = ((int)LightSel.LightRed | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        /// <summary>
        /// Worked value: LightRed 32 | Timer100ms 0 | RatioP1V1 1 = 33, while RedOnAlways above is
        /// 32 | 0 | 0 = 32.
        /// </summary>
        RedOnQuickFlash = ((int)LightSel.LightRed | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),
        GreenOnAlways = ((int)LightSel.LightGreen | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        GreenOnQuickFlash = ((int)LightSel.LightGreen | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),

        BlueOnAlways = ((int)LightSel.LightBlue | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        BlueOnQuickFlash = ((int)LightSel.LightBlue| (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),
        YellowOnAlways = ((int)LightSel.LightYellow | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        YellowOnQuickFlash = ((int)LightSel.LightYellow | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),

        MagentaOnAlways = ((int)LightSel.LightMagenta | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        MagentaOnQuickFlash = ((int)LightSel.LightMagenta | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),
        CyanOnAlways = ((int)LightSel.LightCyan | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        CyanOnQuickFlash = ((int)LightSel.LightCyan | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1),
        WhiteOnAlways = ((int)LightSel.LightWhite | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioAlways),
        WhiteOnQuickFlash = ((int)LightSel.LightWhite | (int)LightOnOffTimer.Timer100ms | (int)LightOnOffRatio.RatioP1V1)
    }



    public enum DevType
    {
        PTL600U = 1,

        /// <summary>
        /// PTLXIOPort and PTL800U both equal 2, so they compare equal and a stored value of 2
        /// cannot tell them apart.
        /// </summary>
        PTLXIOPort = 2,
        PTL800U = 2,
        PTL900U = 3,

        PTLXMatrixPort = 4,
        PTLXMXP1O5 = 5,

        PTLTera = 6
    }

    /// <summary>
    /// The same names carry different numbers here than in DevType (PTL800U is 2 there and 3 here),
    /// so casting between the two enums by value pairs different names.
    /// </summary>
    public enum PTLDevType
    {
        PTL600U = 1,
        PTL700U = 2,
        PTL800U = 3,
        PTL900U = 4,
        PTLScanner = 5,
        PTLTera = 6
    }

    // PTL800U Type
    public enum PTL800UType
    {
        PTL800U_P3N3 = 1,
    }

    // PTL900U Type
    public enum PTL900UType
    {
        PTL900U_P0  = 1,
        PTL900U_P05 = 21,
        PTL900U_P06 = 31,
        PTL900U_S2  = 51,

        PTL900UP_03 = 11,
        PTL900UP_12 = 12,
        PTL900UP_21 = 13,
        PTL900U_P14 = 22,
        PTL900U_P23 = 23,
        PTL900U_P32 = 24,
        PTL900U_P41 = 25,
        PTL900U_P15 = 32,
        PTL900U_P24 = 33,
        PTL900U_P33 = 34,
        PTL900U_P42 = 35,
        PTL900U_P51 = 36,
        PTL900U_S424 = 41
        
    }

    // PTL600U Type
    public enum PTL600UType
    {
        PTL600U_P1101       = 1, 
        PTL600U_P1102       = 2,
        PTL600U_D6          = 3,
        PTL600U_Surface     = 4
    }

    // XIOPort Type
    public enum PTLXIOPortType
    {
        XIOPort_P1L4 = 1,
        XIOPort_P1 = 2,
        XIOPort_L4 = 3,
    }

    /// <summary>
    /// Unshifted form of LightOnOffTimer: T200ms is 1 here but Timer200ms is 8, so a value must be
    /// shifted left by 3 before it is placed in the light byte.
    /// </summary>
    enum LightingCycle
    {
        T100ms = 0,
        T200ms = 1,
        T500ms = 2,
        T1000ms = 3,
    }

    enum TimeProportion
    {
        Always = 0,
        P1V1 = 1,
        P1V2 = 2,
        P1V5 = 3,
        P1V10 = 4,
        P2V1 = 5,
        P5V1 = 6,
        P10V1 = 7
    }

    /// <summary>
    /// Strings in these callbacks are marshalled as null-terminated UTF-16 pointers when the
    /// delegates cross into native code.
    /// </summary>
    public delegate void Ole600UPressedCallback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, int deviceAddress);

    public delegate void Ole900UPicked1Callback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, int deviceAddress, int pickedCount, int fnPressed);

    public delegate void Ole900UPicked2Callback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, int deviceAddress, int pickedCount1, int pickedCount2, int fnPressed);

    public delegate void OleDeviceErrorCallback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, int deviceAddress, [MarshalAs(UnmanagedType.LPWStr)] string message);

    public delegate void OleScannedBarcodeCallback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, int deviceAddress, [MarshalAs(UnmanagedType.LPWStr)] string barcode);

    public delegate void OleXGateErrorCallback([MarshalAs(UnmanagedType.LPWStr)] string xgateIP, [MarshalAs(UnmanagedType.LPWStr)] string message);
}
