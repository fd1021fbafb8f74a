/*
 * OleXGate is a COM-visible front end that lets an unmanaged host drive devices attached to an
 * XGate controller. Host calls are passed straight on to the XGate, often with fixed extra
 * arguments. XGate events are turned into calls on raw function pointers that the host gave to
 * Initialize. The asyncCallback mode decides whether those calls run inline, on the thread pool,
 * or under one lock shared by every instance. PTL600U is a Device whose display and clear requests
 * come in from caller threads into a list guarded by fLock. Invoke then sends them over the socket
 * one per cycle, along with button-clear handling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Net.NetworkInformation;

using ComposerSDK;
using ComposerSDK.Command;
namespace ComposerSDK
{
	/// <summary>
	/// The fixed Guid gives COM clients a stable class identity across builds. Calling any member
	/// before Initialize dereferences a null xgate.
	/// </summary>
	[Guid("A19FB145-CF1C-4E80-B2FA-8693E1F3135D")]
	[ComVisible(true)]
	public class OleXGate
	{
		/// <summary>
		/// The callback pointers are raw function addresses passed as 64-bit integers, so a 64-bit
		/// host's addresses fit whole; a 32-bit int still converts. Zero means no callback.
		/// Initialize must run before any other method, because every member uses the XGate
		/// created here.
		/// </summary>
		public void Initialize([MarshalAs(UnmanagedType.LPWStr)] string ip, int busCount, long oleXGateErrorCallbackPointer, long oleDeviceErrorCallbackPointer, long oleScannedBarcodeCallbackPointer, long ole600UPressedCallbackPointer, long ole900UPicked1CallbackPointer, long ole900UPicked2CallbackPointer, int asyncCallback)
		{
			// The XGate is built with a fixed third argument of 350. Each call to Initialize
			// replaces the previous instance and all stored callback pointers.
			this.xgate = new XGate(ip, busCount, 350);
			this.xgate.DeviceErrorCallback += this.xgate_DeviceErrorCallback;
			this.xgate.ScannedCodeCallback += this.xgate_ScannedCodeCallback;
			this.xgate.PTL600UPressedCallback += this.xgate_PTL600UPressedCallback;
			this.xgate.PickedInforCallback += this.xgate_PickedInforCallback;
			// Only the raw addresses are kept here. A delegate is built from the address each time
			// an event fires, so a zero address simply turns that event off.
			this.oleXGateErrorCallbackPtr = new IntPtr(oleXGateErrorCallbackPointer);
			this.oleDeviceErrorCallbackPtr = new IntPtr(oleDeviceErrorCallbackPointer);
			this.oleScannedBarcodeCallbackPtr = new IntPtr(oleScannedBarcodeCallbackPointer);
			this.ole600UPressedCallbackPtr = new IntPtr(ole600UPressedCallbackPointer);
			this.ole900UPicked1CallbackPtr = new IntPtr(ole900UPicked1CallbackPointer);
			this.ole900UPicked2CallbackPtr = new IntPtr(ole900UPicked2CallbackPointer);
			// A value of 1 runs callbacks on a thread-pool thread and 2 runs them inline under the
			// static callbackSyncRoot lock. Any other value runs them inline on whatever thread
			// raised the XGate event.
			this.asyncCallback = asyncCallback;
		}

		/// <summary>
		/// A null PTLDevice marks an error in the gateway itself, which goes to the XGate error
		/// callback with only the IP address. Otherwise the device callback also gets the device
		/// address. Either way the host receives the exception's full ToString text.
		/// </summary>
		private void xgate_DeviceErrorCallback(XGate xgate, Device PTLDevice, Exception error)
		{
			// Both delegates are built up front, but at most one is called. When the callback for
			// the branch taken is null, the error is dropped silently.
			OleXGateErrorCallback oleXGateErrorCallback = (this.oleXGateErrorCallbackPtr == IntPtr.Zero) ? null : ((OleXGateErrorCallback)Marshal.GetDelegateForFunctionPointer(this.oleXGateErrorCallbackPtr, typeof(OleXGateErrorCallback)));
			OleDeviceErrorCallback oleDeviceErrorCallback = (this.oleDeviceErrorCallbackPtr == IntPtr.Zero) ? null : ((OleDeviceErrorCallback)Marshal.GetDelegateForFunctionPointer(this.oleDeviceErrorCallbackPtr, typeof(OleDeviceErrorCallback)));

			if (PTLDevice == null)
			{
				if (oleXGateErrorCallback != null)
				{
					if (this.asyncCallback == 1)
					{
						// In mode 1 the handler returns at once and the host function runs later
						// on a pool thread. The captured xgate, error and device are read at that
						// later time.
						ThreadPool.QueueUserWorkItem(delegate (object _)
						{
							oleXGateErrorCallback(xgate.IPAddress, error.ToString());
						});
						return;
					}
					if (this.asyncCallback == 2)
					{
						// The lock object is static, so in mode 2 callbacks from every OleXGate
						// instance and every event type run one at a time.
						lock (OleXGate.callbackSyncRoot)
						{
							oleXGateErrorCallback(xgate.IPAddress, error.ToString());
							return;
						}
					}
					oleXGateErrorCallback(xgate.IPAddress, error.ToString());
					return;
				}
			}
			else if (oleDeviceErrorCallback != null)
			{
				if (this.asyncCallback == 1)
				{
					ThreadPool.QueueUserWorkItem(delegate (object _)
					{
						oleDeviceErrorCallback(xgate.IPAddress, PTLDevice.Address, error.ToString());
					});
					return;
				}
				if (this.asyncCallback == 2)
				{
					lock (OleXGate.callbackSyncRoot)
					{
						oleDeviceErrorCallback(xgate.IPAddress, PTLDevice.Address, error.ToString());
						return;
					}
				}
				oleDeviceErrorCallback(xgate.IPAddress, PTLDevice.Address, error.ToString());
			}
		}

		/// <summary>
		/// The scanned barcode string goes to the host unchanged, together with the gateway IP
		/// address and the device address.
		/// </summary>
		private void xgate_ScannedCodeCallback(XGate xgate, Device PTLDevice, string barcode)
		{
			OleScannedBarcodeCallback oleScannedBarcodeCallback = (this.oleScannedBarcodeCallbackPtr == IntPtr.Zero) ? null : ((OleScannedBarcodeCallback)Marshal.GetDelegateForFunctionPointer(this.oleScannedBarcodeCallbackPtr, typeof(OleScannedBarcodeCallback)));
			if (oleScannedBarcodeCallback != null)
			{
				if (this.asyncCallback == 1)
				{
					ThreadPool.QueueUserWorkItem(delegate (object _)
					{
						oleScannedBarcodeCallback(xgate.IPAddress, PTLDevice.Address, barcode);
					});
					return;
				}
				if (this.asyncCallback == 2)
				{
					lock (OleXGate.callbackSyncRoot)
					{
						oleScannedBarcodeCallback(xgate.IPAddress, PTLDevice.Address, barcode);
						return;
					}
				}
				oleScannedBarcodeCallback(xgate.IPAddress, PTLDevice.Address, barcode);
			}
		}

		/// <summary>
		/// Only the gateway IP address and the device address are passed on; the event carries no
		/// other data.
		/// </summary>
		private void xgate_PTL600UPressedCallback(XGate xgate, Device PTLDevice)
		{
			Ole600UPressedCallback ole600UPressedCallback = (this.ole600UPressedCallbackPtr == IntPtr.Zero) ? null : ((Ole600UPressedCallback)Marshal.GetDelegateForFunctionPointer(this.ole600UPressedCallbackPtr, typeof(Ole600UPressedCallback)));
			if (ole600UPressedCallback != null)
			{
				if (this.asyncCallback == 1)
				{
					ThreadPool.QueueUserWorkItem(delegate (object _)
					{
						ole600UPressedCallback(xgate.IPAddress, PTLDevice.Address);
					});
					return;
				}
				if (this.asyncCallback == 2)
				{
					lock (OleXGate.callbackSyncRoot)
					{
						ole600UPressedCallback(xgate.IPAddress, PTLDevice.Address);
						return;
					}
				}
				ole600UPressedCallback(xgate.IPAddress, PTLDevice.Address);
			}
		}

		/// <summary>
		/// Only the quantities and the function-key flag reach the host; contents is not forwarded.
		/// Arrays of length 1 go to the single-value callback and length 2 to the two-value one,
		/// and any other length is dropped. For example, [3] with Fn pressed becomes Picked1(ip,
		/// address, 3, 1).
		/// </summary>
		private void xgate_PickedInforCallback(XGate xgate, Device PTLDevice, string[] contents, int[] pickedQuantities, bool FnPressed)
		{
			Ole900UPicked1Callback ole900UPicked1Callback = (this.ole900UPicked1CallbackPtr == IntPtr.Zero) ? null : ((Ole900UPicked1Callback)Marshal.GetDelegateForFunctionPointer(this.ole900UPicked1CallbackPtr, typeof(Ole900UPicked1Callback)));
			Ole900UPicked2Callback ole900UPicked2Callback = (this.ole900UPicked2CallbackPtr == IntPtr.Zero) ? null : ((Ole900UPicked2Callback)Marshal.GetDelegateForFunctionPointer(this.ole900UPicked2CallbackPtr, typeof(Ole900UPicked2Callback)));
			// A one-element array is never routed to the two-value callback, even when the
			// single-value pointer is zero.
			if (pickedQuantities.Length == 1)
			{
				if (ole900UPicked1Callback != null)
				{
					if (this.asyncCallback == 1)
					{
						ThreadPool.QueueUserWorkItem(delegate (object _)
						{
							ole900UPicked1Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], FnPressed ? 1 : 0);
						});
						return;
					}
					if (this.asyncCallback == 2)
					{
						lock (OleXGate.callbackSyncRoot)
						{
							ole900UPicked1Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], FnPressed ? 1 : 0);
							return;
						}
					}
					ole900UPicked1Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], FnPressed ? 1 : 0);
					return;
				}
			}
			else if (pickedQuantities.Length == 2 && ole900UPicked2Callback != null)
			{
				if (this.asyncCallback == 1)
				{
					ThreadPool.QueueUserWorkItem(delegate (object _)
					{
						ole900UPicked2Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], pickedQuantities[1], FnPressed ? 1 : 0);
					});
					return;
				}
				if (this.asyncCallback == 2)
				{
					lock (OleXGate.callbackSyncRoot)
					{
						ole900UPicked2Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], pickedQuantities[1], FnPressed ? 1 : 0);
						return;
					}
				}
				ole900UPicked2Callback(xgate.IPAddress, PTLDevice.Address, pickedQuantities[0], pickedQuantities[1], FnPressed ? 1 : 0);
			}
		}

		/// <summary>
		/// The XGate takes the address before the bus index, the reverse of this method's
		/// parameters. The device type is always PTL600U_P1101.
		/// </summary>
		public void Add600U(int busIndex, int address)
		{
			this.xgate.Add600U(address, busIndex, PTL600UType.PTL600U_P1101);
		}

		public void Add900U(int busIndex, int address, int subType)
		{
			// subType is cast to PTL900UType without a range check, so any int passes through even
			// if no enum member matches it.
			this.xgate.Add900U(address, busIndex, (PTL900UType)subType);
		}

		public void AddXMXP1O5(int busIndex, int address)
		{
			this.xgate.AddXMXP1O5(address, busIndex);
		}

		public void StartCommunication()
		{
			this.xgate.Start();
		}

		public void StopCommunication()
		{
			// StopCommunication maps to XGate.Close.
			this.xgate.Close();
		}

		public void DisplayAll()
		{
			this.xgate.DisplayAll();
		}

		public void ClearAll()
		{
			this.xgate.ClearAll();
		}

		public void LockDevice(int address)
		{
			this.xgate.LockDevice(address);
		}

		public void UnlockDevice(int address)
		{
			this.xgate.UnLockDevice(address);
		}

		public void Display600U(int address, [MarshalAs(UnmanagedType.LPWStr)] string message, int lightFlag)
		{
			// The rank and sound arguments are fixed at 0. lightFlag is truncated to a byte, so
			// 257 becomes 1.
			this.xgate.Display600U(address, 0, message, (byte)lightFlag, 0);
		}

		public void Display600U_S1(int address, [MarshalAs(UnmanagedType.LPWStr)] string title, [MarshalAs(UnmanagedType.LPWStr)] string subTitle, [MarshalAs(UnmanagedType.LPWStr)] string description, int picture, int background, int lightflag)
		{
			// picture, background and lightflag are each truncated to a byte, and the sound flag
			// is fixed at 0.
			this.xgate.Display600U(address, title, subTitle, description, (byte)picture, (byte)background, (byte)lightflag, 0);
		}

		public void Display900U_Pmn_1(int address, [MarshalAs(UnmanagedType.LPWStr)] string subLocation, int toPickCount, int lightFlag, int allowF1)
		{
			// The single-item form wraps its values in one-element lists so it can use the same
			// XGate overload as the array form.
			List<string> tSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			tSubLocations.Add(subLocation);
			tToPickCounts.Add(toPickCount);
			// Any nonzero allowF1 becomes true, and the sound argument is fixed at 0.
			this.xgate.Display900U(address, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0);
		}

		public void Display900U_Pmn(int address, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] subLocationArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeConst = 256)] int[] toPickCountArray, int arrayLength, int lightFlag, int allowF1)
		{
			List<string> tSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			// arrayLength alone decides how many entries are copied. It must not exceed the
			// marshalled length of any array, which SizeConst sets to 256, or indexing throws.
			for (int i = 0; i < arrayLength; i++)
			{
				tSubLocations.Add(subLocationArray[i]);
				tToPickCounts.Add(toPickCountArray[i]);
			}
			this.xgate.Display900U(address, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0);
		}

		public void Display900U_S424_1(int address, [MarshalAs(UnmanagedType.LPWStr)] string batchCode, [MarshalAs(UnmanagedType.LPWStr)] string subLocation, int toPickCount, int lightFlag, int allowF1)
		{
			List<string> tBatchCodes = new List<string>();
			List<string> tSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			tBatchCodes.Add(batchCode);
			tSubLocations.Add(subLocation);
			tToPickCounts.Add(toPickCount);
			// Batch codes, sub-locations and counts are passed as parallel lists whose matching
			// entries share an index.
			this.xgate.Display900U(address, tBatchCodes, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0);
		}

		public void Display900U_S424(int address, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] batchCodeArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] subLocationArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeConst = 256)] int[] toPickCountArray, int arrayLength, int lightFlag, int allowF1)
		{
			List<string> tBatchCodes = new List<string>();
			List<string> tSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			for (int i = 0; i < arrayLength; i++)
			{
				tBatchCodes.Add(batchCodeArray[i]);
				tSubLocations.Add(subLocationArray[i]);
				tToPickCounts.Add(toPickCountArray[i]);
			}
			this.xgate.Display900U(address, tBatchCodes, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0);
		}

		public void Display900U_S2_1(int address, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string description, [MarshalAs(UnmanagedType.LPWStr)] string unit, int direction, [MarshalAs(UnmanagedType.LPWStr)] string subLocation, [MarshalAs(UnmanagedType.LPWStr)] string longSubLocation, int toPickCount, int lightFlag, int allowF1, int background)
		{
			List<string> tNames = new List<string>();
			List<string> tDescriptions = new List<string>();
			List<string> tUnits = new List<string>();
			List<int> tDirections = new List<int>();
			List<string> tSubLocations = new List<string>();
			List<string> tLongSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			tNames.Add(name);
			tDescriptions.Add(description);
			tUnits.Add(unit);
			tDirections.Add(direction);
			tSubLocations.Add(subLocation);
			tLongSubLocations.Add(longSubLocation);
			tToPickCounts.Add(toPickCount);
			// The long sub-locations go last, after background, even though they sit beside the
			// sub-locations in this method's parameters.
			this.xgate.Display900U(address, tNames, tDescriptions, tUnits, tDirections, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0, (byte)background, tLongSubLocations);
		}

		public void Display900U_S2(int address, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] nameArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] descriptionArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] unitArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeConst = 256)] int[] directionArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] subLocationArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeConst = 256)] string[] longSubLocationArray, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeConst = 256)] int[] toPickCountArray, int arrayLength, int lightFlag, int allowF1, int background)
		{
			List<string> tNames = new List<string>();
			List<string> tDescriptions = new List<string>();
			List<string> tUnits = new List<string>();
			List<int> tDirections = new List<int>();
			List<string> tSubLocations = new List<string>();
			List<string> tLongSubLocations = new List<string>();
			List<int> tToPickCounts = new List<int>();
			// All seven arrays are indexed together, so each must hold at least arrayLength
			// entries.
			for (int i = 0; i < arrayLength; i++)
			{
				tNames.Add(nameArray[i]);
				tDescriptions.Add(descriptionArray[i]);
				tUnits.Add(unitArray[i]);
				tDirections.Add(directionArray[i]);
				tSubLocations.Add(subLocationArray[i]);
				tLongSubLocations.Add(longSubLocationArray[i]);
				tToPickCounts.Add(toPickCountArray[i]);
			}
			this.xgate.Display900U(address, tNames, tDescriptions, tUnits, tDirections, tSubLocations, tToPickCounts, (byte)lightFlag, 0, allowF1 != 0, (byte)background, tLongSubLocations);
		}

		public void Display700U(int address, int lightIndex, int lightFlag) 
		{
			// lightIndex is passed as an int, while lightFlag is truncated to a byte.
			this.xgate.Display700U(address, lightIndex, (byte) lightFlag);
		}

		public void Clear600U(int address)
		{
			// The 600U clear always passes 0 as its second argument.
			this.xgate.Clear600U(address, 0);
		}

		public void Clear900U(int address)
		{
			this.xgate.Clear900U(address);
		}

		public void Clear700U(int address, int lightIndex)
		{
			this.xgate.Clear700U(address, lightIndex);
		}

		public void EnableScanner(int address)
		{
			this.xgate.EnableScanner(address);
		}

		public void DisableScanner(int address)
		{
			// The XGate method names are used as they are spelled, DesableScanner here and
			// DesableOKColector below.
			this.xgate.DesableScanner(address);
		}

		public void Enable600UOKCollect(int address)
		{
			this.xgate.EnableOKColector(address);
		}

		public void Disable600UOKCollect(int address)
		{
			this.xgate.DesableOKColector(address);
		}

		private XGate xgate;

		private IntPtr oleXGateErrorCallbackPtr;

		private IntPtr oleDeviceErrorCallbackPtr;

		private IntPtr oleScannedBarcodeCallbackPtr;

		private IntPtr ole600UPressedCallbackPtr;

		private IntPtr ole900UPicked1CallbackPtr;

		private IntPtr ole900UPicked2CallbackPtr;

		private int asyncCallback;

		/// <summary>
		/// The lock is static, so it is shared by all instances in the process, not just by one
		/// gateway.
		/// </summary>
		private static readonly object callbackSyncRoot = new object();
        

    }
	/// <summary>
	/// Requests arrive on caller threads and are only queued. The bus's polling thread then calls
	/// Invoke, which sends at most one queued display or clear per cycle.
	/// </summary>
	internal class PTL600U : Device
	{
		public PTL600UType Device600UType
		{
			get
			{
				return this.fDevice600UType;
			}
			set
			{
				this.fDevice600UType = value;
			}
		}

		/// <summary>
		/// The setter takes fLock, but Invoke reads the field without it, so a change takes effect
		/// on some later cycle.
		/// </summary>
		public bool EnableButtonCle
		{
			get
			{
				return this.fEnableButtonCle;
			}
			set
			{
				lock (this.fLock)
				{
					this.fEnableButtonCle = value;
				}
			}
		}

		public PTL600U(Bus bus, int address)
		{
			this.fBus = bus;
			base.Address = address;
			// Both button commands are built once here and reused on every Invoke cycle. The clear
			// command gets a fixed 16 as its last argument.
			this.CMD_Clear600UButton = new PTL600UClearCommand(this, base.Address, 16);
			this.CMD_Clect600UButton = new PTL600UBtnCleCommand(this, base.Address, true);
		}

		public override void DisplayAll()
		{
			if (this.fDevice600UType == PTL600UType.PTL600U_Surface)
			{
				// Surface-type displays use the title layout with Chinese text, and the other
				// types use the single-line layout. Red, always on, is the light flag used for both.
				this.DisplayInfo("地址：" + base.Address, string.Empty, string.Empty, 0, 0, (byte)LightFlag.RedOnAlways, 0);
				return;
			}
			this.DisplayInfo(0, "Adress is: " + base.Address, (byte)LightFlag.RedOnAlways, 0);
		}

		public override void ClearAll()
		{
			// A flag of -1 is queued directly here, which skips the 0–1 clamp that ClearInfo
			// applies.
			PTL600UClearCommand cmd = new PTL600UClearCommand(this, base.Address, -1);
			lock (this.fLock)
			{
				this.fDisplayClearCmd.Add(cmd);
			}
		}

		public void DisplayInfo(int rankid, string contents, byte lightflag = 0, byte soundflag = 0)
		{
			// The command is only queued here. It reaches the device when Invoke reaches it, so
			// displays and clears go out in the order they were requested.
			PTL600UDisplayCommand cmd = new PTL600UDisplayCommand(base.Address, rankid, contents, lightflag, soundflag);
			lock (this.fLock)
			{
				this.fDisplayClearCmd.Add(cmd);
			}
		}

		public void DisplayInfo(string title, string subTitle, string description, byte picture, byte background, byte lightflag, byte soundflag)
		{
			PTL600UDisplayCommand cmd = new PTL600UDisplayCommand(base.Address, title, subTitle, description, picture, background, lightflag, soundflag);
			lock (this.fLock)
			{
				this.fDisplayClearCmd.Add(cmd);
			}
		}

		public void ClearButtonPressed()
		{
			lock (this.fLock)
			{
				this.fOKButtonNeedCleared = true;
			}
		}

		public void ClearInfo(int flag)
		{
			// The flag is clamped into the range 0 to 1, so -5 becomes 0 and 3 becomes 1.
			if (flag < 0)
			{
				flag = 0;
			}
			else if (flag > 1)
			{
				flag = 1;
			}
			PTL600UClearCommand cmd = new PTL600UClearCommand(this, base.Address, flag);
			lock (this.fLock)
			{
				this.fDisplayClearCmd.Add(cmd);
			}
		}

		internal override void Invoke(Socket socket)
		{
			base.Invoke(socket);
			// A clear requested through ClearButtonPressed is sent before any queued display or
			// clear, so the button state is reset before new content is shown. The flag is reset
			// before the send, so a request made meanwhile stays pending; a failed send sets it
			// again.
			if (this.fOKButtonNeedCleared)
			{
				lock (this.fLock)
				{
					this.fOKButtonNeedCleared = false;
				}
				try { this.CMD_Clear600UButton.Invoke(socket); }
				catch { this.ClearButtonPressed(); throw; }
			}
			// The count is read without the lock. Callers only ever append, so index 0 is still
			// the oldest command when it is taken.
			if (this.fDisplayClearCmd.Count > 0)
			{
				Command.Command command;
				lock (this.fLock)
				{
					command = this.fDisplayClearCmd[0];
				}
				// The command is sent outside the lock, so callers can keep queueing during slow
				// socket I/O. If the send throws, the entry is not removed and it is retried first
				// on the next cycle.
				command.Invoke(socket);
				lock (this.fLock)
				{
					// Within this class only this line removes entries. That is why RemoveAt(0)
					// drops exactly the command just sent.
					this.fDisplayClearCmd.RemoveAt(0);
				}
			}
			// While button collection is on, a read that reports a press is cleared on the device
			// straight away in the same cycle, so a press is never seen twice. A failed clear is
			// left pending for the next cycle, and a request made meanwhile stays pending.
			if (this.fEnableButtonCle)
			{
				// This read must come before HasReadButtonPressed is checked, because that
				// property reflects what this call has just read.
				this.CMD_Clect600UButton.Invoke(socket);
				if (this.CMD_Clect600UButton.HasReadButtonPressed)
				{
					try { this.CMD_Clear600UButton.Invoke(socket); }
					catch { this.ClearButtonPressed(); throw; }
				}
			}
		}

		/// <summary>
		/// This flag is set by ClearButtonPressed and by failed clears, and it is consumed at the
		/// start of the next Invoke.
		/// </summary>
		private bool fOKButtonNeedCleared;

		private PTL600UClearCommand CMD_Clear600UButton;

		/// <summary>
		/// New devices default to P1102 until Device600UType is set, which selects the single-line
		/// layout in DisplayAll.
		/// </summary>
		private PTL600UType fDevice600UType = PTL600UType.PTL600U_P1102;

		/// <summary>
		/// This list is a first-in, first-out queue shared between caller threads and the polling
		/// thread. Every access except the count check is guarded by fLock.
		/// </summary>
		internal List<Command.Command> fDisplayClearCmd = new List<Command.Command>();

		private PTL600UBtnCleCommand CMD_Clect600UButton;

		private bool fEnableButtonCle;
	}
}
