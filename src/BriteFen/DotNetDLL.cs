/*
 * Exposes static entry points that take one-byte booleans and raw pointers, so that unmanaged
 * callers can drive a ct_device.SelsatiaDevice and the DeviceParameters object built on it. Init
 * creates both objects and stores them in static fields, so every other method works on the same
 * pair and Init must run first; ReleaseDevice takes them down. The m_LuckOffDevice flag starts
 * false and becomes true only when CheckModel gets 0 back. Until then the touch, image, USB
 * transfer, debug, most flash and MOD_ calls return early with false, 0, 99 or nothing. Methods
 * with an int model argument pick one of three HID channels, and returned strings leave as
 * unmanaged buffers that the caller then owns.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BriteFen
{
    public partial class DotNetDll
    {
        /// <summary>
        /// The one device object behind almost every call. Init replaces it, and the methods read
        /// it directly, so Init must have run before any of them.
        /// </summary>
        private static ct_device.SelsatiaDevice m_SelsatiaDevice;
      
        /// <summary>
        /// Second object built on m_SelsatiaDevice. Init passes the device to its constructor,
        /// ControllerGetTouches tells it about new touches, and most methods from LoadXMLS_Conf on
        /// forward to it.
        /// </summary>
        private static DeviceParameters m_DeviceParameters;

        /// <summary>
        /// Gate for device traffic. It is false after Init and after findDevice(0), and becomes
        /// true only when CheckModel gets 0. While it is false, gated calls return before they
        /// reach the device.
        /// </summary>
        private static bool m_LuckOffDevice;

        /// <summary>
        /// Builds a fresh device and parameters pair, clears m_LuckOffDevice and stores showDlg in
        /// Module1.g_showDlg. Any nonzero showDlg, not just 1, shows the logo dialog.
        /// </summary>
        unsafe public static void Init(int showDlg)
        {
            string Dlg_Message = null;
            m_SelsatiaDevice = new ct_device.SelsatiaDevice();
            // The device has to exist before this line, because DeviceParameters is built on it.
            m_DeviceParameters = new DeviceParameters(m_SelsatiaDevice);
            m_LuckOffDevice = false;
            Module1.g_showDlg = showDlg;
            if (showDlg != 0)
            {
                // new string copies the text from the pointer that ListVersion returns, up to its
                // terminating zero, so the dialog gets a managed copy.
                Dlg_Message = new string(ListVersion());
                m_DeviceParameters.ShowLogoDialog(Dlg_Message);
            }
        }
        /// <summary>
        /// Stops the thread of the custom channel and detaches it, stops the debug interface (only
        /// if m_LuckOffDevice is set), closes the random-access parameters, and then disposes
        /// m_DeviceParameters before m_SelsatiaDevice. The literal 1 in AbordThread and
        /// detachUsbDevice selects m_HidCustom, so the touch and params channels are not stopped by
        /// these two calls.
        /// </summary>
        public static void ReleaseDevice()
        {

            AbordThread(1);
            detachUsbDevice(1);
            // This call is gated, so when CheckModel never returned 0 the debug interface is left
            // as it was.
            ControllerStopDebugInterface();
            closeRandomAccessParameters();
            if (m_DeviceParameters != null)
            {
                m_DeviceParameters.Dispose();
            }

            if (m_SelsatiaDevice != null)
            {
                m_SelsatiaDevice.Dispose();
            }  
        }

        /// <summary>
        /// Both debug interface calls do nothing until CheckModel has set m_LuckOffDevice.
        /// </summary>
        public static void ControllerStartDebugInterface()
        {
           if( !m_LuckOffDevice)
           {
               return;
           }
            m_SelsatiaDevice.ControllerStartDebugInterface();
        }

        public static void ControllerStopDebugInterface()
        {
            if (!m_LuckOffDevice)
            {
                return;
            }
            m_SelsatiaDevice.ControllerStopDebugInterface();
        }

        /// <summary>
        /// Values 0, 1 and 2 pick the same channels as findDevice and its peers do: touch, custom
        /// and params. Only the fallback differs: any other value, say 5, goes to m_HidParams here
        /// but to m_HidTouch in those methods.
        /// </summary>
        public static void ControllerSendCommand(int model, byte cmd, ushort val)
        {
            if (!m_LuckOffDevice)
            {
                return;
            }
            if (model == 0)
            {
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, cmd, val);
            }
            else if (model == 1)
            {
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidCustom, cmd, val);
            }
            else
            {
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidParams, cmd, val);
            }
        }

        /// <summary>
        /// The U1 marshaling hands each such bool to the unmanaged caller as a single byte, 0 or 1,
        /// instead of the default four-byte BOOL. The same attribute on a parameter reads it the
        /// same way.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool ControllerGetTouches()
        {
            bool returnValue = false;
            if (!m_LuckOffDevice)
            {
                returnValue = false;
                return returnValue;
            }
            // The device fills its own dll_m_Touches array. CatchTouches on m_DeviceParameters
            // runs only after a read that returned true.
            returnValue = m_SelsatiaDevice.ControllerGetTouches(m_SelsatiaDevice.dll_m_Touches) ;
            if (returnValue)
            {
                m_DeviceParameters.CatchTouches();
            }
            return returnValue;
        }
 
        /// <summary>
        /// touchImg must have room for dll_m_Image.Length ushorts, because exactly that many are
        /// copied with no bounds check. A null pointer, a false lock flag or no image yet (before
        /// ResizeArrays) skips the read.
        /// </summary>
        unsafe public static void ControllerGetImg(ushort* touchImg, [MarshalAsAttribute(UnmanagedType.U1)] bool p_Premium)
        {
          
            int k;
            ushort[] imgBuffer = null;
            if (!m_LuckOffDevice)
            {
                return;
            }
            if (touchImg != null && m_SelsatiaDevice.dll_m_Image != null)
            {
                // The count is read fresh on every call, so it follows whatever length dll_m_Image
                // has at that moment.
                int nCS = m_SelsatiaDevice.dll_m_Image.Length;
                imgBuffer = new ushort[nCS];
                // The device fills a managed array first, and the loop then copies it into the
                // caller's memory one element at a time. For example, nCS = 3 writes touchImg[0],
                // touchImg[1] and touchImg[2].
                m_SelsatiaDevice.ControllerGetImg(imgBuffer,p_Premium);
                for (k = 0; k < nCS; k++)
                {
                    *(touchImg + k) = imgBuffer[k];
                }
            }
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool tx_usb()
        {
            // While m_LuckOffDevice is false this returns false without any transfer. Otherwise it
            // returns the device's own result, and rx_usb below works the same way.
            bool returnValue = false;
            if (!m_LuckOffDevice)
            {
                returnValue = false;
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.tx_usb();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool rx_usb()
        {
            bool returnValue = false;
            if (!m_LuckOffDevice)
            {
                returnValue = false;
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.rx_usb();
            return returnValue;
        }

        /// <summary>
        /// Not gated by m_LuckOffDevice. dll_SetControllerType runs right after the report read, so
        /// the type it sets comes after that read.
        /// </summary>
        public static void readFeatureReport()
        {
            m_SelsatiaDevice.readFeatureReport();
            m_SelsatiaDevice.dll_SetControllerType();
        }

        /// <summary>
        /// Not gated, so the image and touch arrays can be resized before CheckModel.
        /// </summary>
        public static void ResizeArrays()
        {
            m_SelsatiaDevice.ResizeArrays();
        }

        /// <summary>
        /// The firmware id, serial, hardware id, debug, boot and reboot accessors read and write
        /// device fields directly and are not gated, so they work before CheckModel.
        /// </summary>
        public static uint get_firmwareId()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.dll_m_firmwareId;
            return returnValue;
        }
        public static void set_firmwareId( uint value)
        {
            m_SelsatiaDevice.dll_m_firmwareId = value;
        }

        //------------------------------------ m_serialNo
        public static uint get_serialNo()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.dll_m_serialNo;
            return returnValue;
        }
        public static void set_serialNo(uint value)
        {
            m_SelsatiaDevice.dll_m_serialNo = value;
        }

        //------------------------------------ m_hardwareId
        public static uint get_hardwareId()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.dll_m_hardwareId;
            return returnValue;
        }
        public static void set_hardwareId(uint value)
        {
            m_SelsatiaDevice.dll_m_hardwareId = value;
        }

        //------------------------------------ m_DebugInterfaceOpen
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_DebugInterfaceOpen()
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.dll_m_DebugInterfaceOpen;
            return returnValue;
        }

        public static void set_DebugInterfaceOpen([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_SelsatiaDevice.dll_m_DebugInterfaceOpen = value;
        }

        //------------------------------------ m_DeviceBootReady
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_DeviceBootReady()
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.dll_m_DeviceBootReady;
            return returnValue;
        }

        public static void set_DeviceBootReady([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_SelsatiaDevice.dll_m_DeviceBootReady = value;
        }

        //------------------------------------ m_RebootDevice
        public static int get_RebootDevice()
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.dll_m_RebootDevice;
            return returnValue;
        }
        public static void set_RebootDevice(int value)
        {
            m_SelsatiaDevice.dll_m_RebootDevice = value;
        }
        //------------------------------------ m_currentImgSrc
        public static void set_currentImgSrc(ushort value)
        {
            m_SelsatiaDevice.currentImgSrc = value;
        }

        /// <summary>
        /// mode and index pass straight through this class with no check. Any range rule for the
        /// touch accessors lies with the device.
        /// </summary>
        public static int GetTouchTotal(int mode)
        {
            int returnValue;
            returnValue =m_SelsatiaDevice.dll_GetTouchTotal(mode);
            return returnValue;
         }

        public static int GetTouchMax(int mode)
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouchMax(mode);
            return returnValue;
        }


        public static float GetTouch_PtX(int mode,int index)
        {
            float returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouch_PtX(mode,index);
            return returnValue;
        }

        public static float GetTouch_PtY(int mode, int index)
        {
            float returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouch_PtY(mode,index);
            return returnValue;
        }

        public static int GetTouch_PtID(int mode, int index)
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouch_PtID(mode,index);
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool GetTouch_PtTipsw(int mode, int index)
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouch_PtTipsw(mode,index);
            return returnValue;
        }

        public static int GetTouch_PtTStamp(int mode, int index)
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.dll_GetTouch_PtTStamp(mode,index);
            return returnValue;
        }

        /// <summary>
        /// Passes straight to the device with no gate and no arguments.
        /// </summary>
        public static void GetTouch_Assign()
        {
            m_SelsatiaDevice.dll_GetTouch_Assign();
        }

        /// <summary>
        /// Returns the device's result unchanged and is not gated.
        /// </summary>
        public static int Vnd_Check_HashCode()
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.Vnd_Check_HashCode();
            return returnValue;
        }
        
        public static int CheckModel()
        {
            // This is the only place m_LuckOffDevice becomes true. A result of 0 opens the gated
            // calls, and any other value leaves the flag as it was, so a nonzero result after an
            // earlier 0 does not close them again.
            int check = m_SelsatiaDevice.dll_CheckModel();
            if (check == 0)
            {
                m_LuckOffDevice = true;
            }
            return check;
        }

        public static void closeDevice()
        {
            // Not gated, and it does not touch m_LuckOffDevice, so gated calls stay open after it.
            m_SelsatiaDevice.closeDevice();
        }

        unsafe public static sbyte* get_ControllerType()
        {
            string str = null;
            str = m_SelsatiaDevice.ControllerType;
            // Copies ControllerType into unmanaged memory as ANSI text through
            // Marshal.StringToHGlobalAnsi. Each call allocates a new block, which the caller
            // releases with Marshal.FreeHGlobal.
            IntPtr retp = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
            sbyte* returnValue = (sbyte *)retp.ToPointer();
            return returnValue;
        }

        public static void set_ControllerType(uint value)
        {
            string str = null;

            // The X08 format gives eight uppercase hex digits with leading zeros, so both
            // Substring calls stay in range for every uint.
            str = value.ToString("X08");
            // When the top four digits are all F the type is "R", whatever the rest, for example
            // 0xFFFF2000. Otherwise the fifth digit, (value >> 12) & 0xF, decides: 0x00001000
            // gives "T", 0x00002000 gives "S" and 0x00003000 gives "U". Values such as 0x00004000
            // or 0x12340000 give "X".
            if (str.Substring(0, 4).ToUpper() == "FFFF")
            {
                m_SelsatiaDevice.ControllerType = "R";
            }
            else if (str.Substring(4, 1).ToUpper() == "1")
            {
                m_SelsatiaDevice.ControllerType = "T";
            }
            else if (str.Substring(4, 1).ToUpper() == "2")
            {
                m_SelsatiaDevice.ControllerType = "S";
            }
            else if (str.Substring(4, 1).ToUpper() == "3")
            {
                m_SelsatiaDevice.ControllerType = "U";
            }
            else
            {
                m_SelsatiaDevice.ControllerType = "X";
            }
       }

        /// <summary>
        /// Returns the device's value directly. set_Identify_Value branches on this same value.
        /// </summary>
        public static int get_ProtocolVersion()
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.ProtocolVersion;
            return returnValue;
        }

        /// <summary>
        /// Model 0 is the only value that clears m_LuckOffDevice, so looking up the touch channel
        /// that way means CheckModel has to succeed again. Model 3 also reaches m_HidTouch but
        /// keeps the flag as it was.
        /// </summary>
        public static void findDevice(int model)
        {
            uint local_MyUsbVID;
            uint local_MyUsbPID;
            if (model == 0)
            {
                m_LuckOffDevice = false;
            }
            // VID and PID come from the device's parameters as uint and are cut to ushort, so
            // 0x1ABCD becomes 0xABCD. Calling setMyUsbVid or setMyUsbPid first changes what this
            // lookup searches for.
            local_MyUsbVID = m_SelsatiaDevice.m_Parameters.getMyUsbVid();
            local_MyUsbPID = m_SelsatiaDevice.m_Parameters.getMyUsbPid();
            if (model == 1)
            {
                m_SelsatiaDevice.m_HidCustom.findDevice((ushort)local_MyUsbVID, (ushort)local_MyUsbPID);
            }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.findDevice((ushort)local_MyUsbVID, (ushort)local_MyUsbPID);
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.findDevice((ushort)local_MyUsbVID, (ushort)local_MyUsbPID);
            }
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool isDeviceAttached(int model)
        {
            bool returnValue;

            // Same mapping as findDevice: 1 is custom, 2 is params and any other value is touch.
            // AbordThread, detachUsbDevice, WakeUp_Device and the thread-period and buffer-length
            // methods below follow it too.
            if (model == 1)
            {
                returnValue = m_SelsatiaDevice.m_HidCustom.isDeviceAttached();
            }
            else if (model == 2)
            {
                returnValue = m_SelsatiaDevice.m_HidParams.isDeviceAttached();
            }
            else
            {
                returnValue = m_SelsatiaDevice.m_HidTouch.isDeviceAttached();
            }
            return returnValue;
        }

        /// <summary>
        /// Not gated. ReleaseDevice calls this with 1, which affects only the custom channel.
        /// </summary>
        public static void AbordThread(int model)
        {
            if (model == 1)
            {
                m_SelsatiaDevice.m_HidCustom.AbordThread();
            }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.AbordThread();
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.AbordThread();
            }
        }

        public static void detachUsbDevice(int model)
        {
            if (model == 1)
            {
                 m_SelsatiaDevice.m_HidCustom.detachUsbDevice();
             }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.detachUsbDevice();
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.detachUsbDevice();
            }
        }

        /// <summary>
        /// Not gated, so a channel can be woken before CheckModel.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool WakeUp_Device(int model)
        {
            bool returnValue;

            if (model == 1)
            {
                returnValue = m_SelsatiaDevice.m_HidCustom.WakeUp_Device();
            }
            else if (model == 2)
            {
                returnValue = m_SelsatiaDevice.m_HidParams.WakeUp_Device();
            }
            else
            {
                returnValue = m_SelsatiaDevice.m_HidTouch.WakeUp_Device();
            }
             return returnValue;
         }

        public static void set_threadPeriod(int model,int value )
        {
            if (model == 1)
            {
                // In the default unchecked context, -1 is stored as 4294967295. get_threadPeriod
                // casts back to int, so that same value reads as -1 again.
                m_SelsatiaDevice.m_HidCustom.dll_threadPeriod = (uint)value;
             }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.dll_threadPeriod = (uint)value;
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.dll_threadPeriod = (uint)value;
            }
        }

        public static int get_threadPeriod(int model)
        {
            int returnValue;

            if (model == 1)
            {
                returnValue = (int)m_SelsatiaDevice.m_HidCustom.dll_threadPeriod;
            }
            else if (model == 2)
            {
                returnValue = (int)m_SelsatiaDevice.m_HidParams.dll_threadPeriod;
            }
            else
            {
                returnValue = (int)m_SelsatiaDevice.m_HidTouch.dll_threadPeriod;
            }
            return returnValue;
        }

        /// <summary>
        /// Buffer lengths come from the chosen channel and are not gated.
        /// </summary>
        public static int get_InBufLen(int model)
        {
            int returnValue;

            if (model == 1)
            {
                returnValue = m_SelsatiaDevice.m_HidCustom.getInBufLen();
            }
            else if (model == 2)
            {
                returnValue = m_SelsatiaDevice.m_HidParams.getInBufLen();
            }
            else
            {
                returnValue = m_SelsatiaDevice.m_HidTouch.getInBufLen();
            }
            return returnValue;
        }

        

        public static int get_OutBufLen(int model)
        {
            int returnValue;
            if (model == 1)
            {
                returnValue = m_SelsatiaDevice.m_HidCustom.getOutBufLen();
            }
            else if (model == 2)
            {
                returnValue = m_SelsatiaDevice.m_HidParams.getOutBufLen();
            }
            else
            {
                returnValue = m_SelsatiaDevice.m_HidTouch.getOutBufLen();
            }
            return returnValue;
        }


        [return: MarshalAsAttribute(UnmanagedType.U1)]
        unsafe public static bool RegisterIF0(int model, void* handleOfWindow)
        {
            bool returnValue;
            if (model == 1)
            {
                // The window handle pointer is wrapped as an IntPtr unchanged. The return value is
                // the channel's own result.
                returnValue = m_SelsatiaDevice.m_HidCustom.RegisterIF0((IntPtr)handleOfWindow);
            }
            else if (model == 2)
            {
                returnValue = m_SelsatiaDevice.m_HidParams.RegisterIF0((IntPtr)handleOfWindow);
            }
            else
            {
                returnValue = m_SelsatiaDevice.m_HidTouch.RegisterIF0((IntPtr)handleOfWindow);
            }
            return returnValue;
        }

        /// <summary>
        /// Not gated, and it uses the same channel mapping as RegisterIF0.
        /// </summary>
        public static void enableStreaming(int model)
        {
            if (model == 1)
            {
                m_SelsatiaDevice.m_HidCustom.enableStreaming();
            }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.enableStreaming();
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.enableStreaming();
            }
        }

        public static void GetIF0Data(int model, int hRawInput)
        {
            if (model == 1)
            {
                // hRawInput arrives as an int and reaches the selected channel unchanged.
                m_SelsatiaDevice.m_HidCustom.GetIF0Data(hRawInput);
            }
            else if (model == 2)
            {
                m_SelsatiaDevice.m_HidParams.GetIF0Data(hRawInput);
            }
            else
            {
                m_SelsatiaDevice.m_HidTouch.GetIF0Data(hRawInput);
            }
        }

        /// <summary>
        /// None of the random-access parameter calls are gated by m_LuckOffDevice. ReleaseDevice
        /// also calls closeRandomAccessParameters.
        /// </summary>
        public static void openRandomAccessParameters()
        {
            m_SelsatiaDevice.openRandomAccessParameters();
        }
        public static void closeRandomAccessParameters()
        {
            m_SelsatiaDevice.closeRandomAccessParameters();
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool readRandomAccessParameter()
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.dll_readRandomAccessParameter();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool writeRandomAccessParameter()
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.dll_writeRandomAccessParameter();
            return returnValue;
        }

        /// <summary>
        /// Passes straight to the device with no gate.
        /// </summary>
        public static void clearParameters()
        {
            m_SelsatiaDevice.clearParameters();
        }

        unsafe public static sbyte* getRandomAccess_Name(int index)
        {
            string str = null;
            // Uses the same ANSI pattern as get_ControllerType: each call makes one new HGlobal
            // block, which the caller frees.
            str = m_SelsatiaDevice.dll_getRandomAccess_Name(index);
            IntPtr retp = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
            sbyte* returnValue = (sbyte *)retp.ToPointer();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        unsafe public static bool setRandomAccess_snValue(int index, sbyte* value)
        {
            bool returnValue = false;
            // The sbyte pointer reaches the device untouched, so converting the text is left to
            // the device.
            returnValue = m_SelsatiaDevice.dll_setRandomAccess_snValue(index, value);
            return returnValue;
        }

        public static int getRandomAccessCount()
        {
            int returnValue =0;
            returnValue = m_SelsatiaDevice.dll_getRandomAccessCount();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool isRandomAccessParameters()
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.dll_isRandomAccessParameters();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool getRandomAccess_UpToDate(int index)
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.dll_getRandomAccess_UpToDate(index);
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool setRandomAccess_UpToDate(int index, [MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.dll_setRandomAccess_UpToDate(index,value);
            return returnValue;
        }
        /// <summary>
        /// Allocates (length + 1) * 2 bytes through Module1.malloc for UTF-16 characters plus a
        /// terminating zero. For example, "AB" takes 6 bytes. The buffer belongs to the caller.
        /// </summary>
        unsafe public static char* getRandomAccess_strValue(sbyte* name)
        {
            int iCS;
            char* returnValue;
            int maxCS;
            string str = null;
            // If the device returns null, str.Length throws here, before anything is allocated.
            str = m_SelsatiaDevice.dll_getRandomAccess_strValue(name);
            maxCS = str.Length;
            returnValue = (char*)Module1.malloc((uint)((maxCS + 1) * 2));
            // Each UTF-16 code unit is copied as it is, so maxCS counts code units: a surrogate
            // pair takes two slots.
            for (iCS = 0; iCS < maxCS; iCS++)
            {
                *(returnValue + iCS ) = str[iCS];
            }
            *(returnValue + maxCS) = '\0';
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        unsafe public static bool setRandomAccess_strValue(sbyte* name, char* value)
        {
           bool returnValue = false;
           string str = null;
           
           // new string(char*) reads up to the first zero char, and a null pointer gives an empty
           // string.
           str = new string(value);
           returnValue = m_SelsatiaDevice.dll_setRandomAccess_strValue(name, str); 
           return returnValue;
        }


        /// <summary>
        /// The flash format flags isLegacy and is16not32 go straight to m_Flash and are not gated.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_isLegacy()
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.m_Flash.isLegacy;
            return returnValue;
        }

        public static void set_isLegacy([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
           m_SelsatiaDevice.m_Flash.isLegacy = value;
        }

       
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_16not32()
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.m_Flash.is16not32;
            return returnValue;
         }

        public static void set_16not32([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
                m_SelsatiaDevice.m_Flash.is16not32 = value;
         }

        unsafe public static int OpenFlashFile(sbyte* pPathName,sbyte* pApplicationPathName)
        {
            // Returns 99 while m_LuckOffDevice is false. Otherwise the ANSI path is copied into a
            // managed string and m_Flash gives the result.
            int returnValue = 99;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.m_Flash.OpenFlashFile(new String(pPathName));
            return returnValue;
        }

        public static int PFlashOperation(int p_Operation)
        {
            // PFlashOperation, EraseFlash and WriteFlash return the same 99 as OpenFlashFile while
            // the gate is closed.
            int returnValue = 99;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.dll_PFlashOperation(p_Operation);
            return returnValue;
        }
        public static int EraseFlash()
        {
            int returnValue = 99;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.dll_EraseFlash();
            return returnValue;
        }

        public static int WriteFlash()
        {
            int returnValue = 99;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.dll_WriteFlash();
            return returnValue;
        }

        unsafe public static int ChecksumFlashRequest(uint firmwareLength, uint* pChecksum)
        {
            // Unlike the other flash calls, a closed gate returns 0 here, and nothing is written
            // through pChecksum.
            int returnValue = 0;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue = m_SelsatiaDevice.dll_ChecksumFlashRequest(firmwareLength, pChecksum);
             return returnValue;
        }

        public static uint GetExpectedChecksum()
        {
            // Also returns 0 while the gate is closed. GetFirmwareSize below has no gate.
            uint returnValue = 0;
            if (!m_LuckOffDevice)
            {
                return returnValue;
            }
            returnValue =m_SelsatiaDevice.m_Flash.GetExpectedChecksum();
            return returnValue;

        }
        public static uint GetFirmwareSize()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.m_Flash.GetFirmwareSize();
            return returnValue;
        }
        /// <summary>
        /// SetupFileSection, GetSectionChecksum and Setup5Params are not gated and pass their
        /// pointers and flags to the device unchanged.
        /// </summary>
        public static void SetupFileSection()
        {
            m_SelsatiaDevice.SetupFileSection();
            return;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        unsafe public static bool GetSectionChecksum(uint* FromDevice, uint* FromFile, uint* SectionType)
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.GetSectionChecksum(FromDevice, FromFile, SectionType);
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool Setup5Params([MarshalAsAttribute(UnmanagedType.U1)] bool DebugValue)
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.Setup5Params(DebugValue);
            return returnValue;
        }

        /// <summary>
        /// These VID and PID accessors reach m_SelsatiaDevice.m_Parameters, the same object
        /// findDevice reads, so a setter here changes the next findDevice lookup.
        /// </summary>
        public static uint getMyUsbPid()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.m_Parameters.getMyUsbPid();
            return returnValue;
        }

        public static uint getMyUsbVid()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.m_Parameters.getMyUsbVid();
            return returnValue;
        }

        public static void setMyUsbPid( uint value)
        {
            m_SelsatiaDevice.m_Parameters.setMyUsbPid(value);
        }
        public static void setMyUsbVid(uint value)
        {
            m_SelsatiaDevice.m_Parameters.setMyUsbVid(value);
        }

        /// <summary>
        /// The debug PID has its own getter and setter, and findDevice does not read it.
        /// </summary>
        public static uint getMyUsbPid_DBG()
        {
            uint returnValue;
            returnValue = m_SelsatiaDevice.m_Parameters.getMyUsbPid_DBG();
            return returnValue;
        }

        public static void setMyUsbPid_DBG(uint value)
        {
            m_SelsatiaDevice.m_Parameters.setMyUsbPid_DBG(value);
        }

        /// <summary>
        /// Only ProtocolVersion 2 writes anything; version 1 and any other value return with no
        /// change. The name has to match an Rnames entry exactly, case included, because
        /// String.Compare is called with ignoreCase false. An unknown name writes nothing.
        /// </summary>
        unsafe public static void set_Identify_Value(sbyte* name, char* value)
        {
            int[] RnumValue = null; 
            // Rnames and RnumValue are parallel arrays: the name at position i maps to the
            // parameter index at position i. For example, "Vendor ID" at position 2 maps to 201.
            string[] Rnames = { "Hardware ID","Serial Number", "Vendor ID",
                                  "Product ID", "EnableStringDescriptors",
                                  "Manufacturer", "ProductName","SerialNumber",
                                   "THQA_BLOB" };
            string val = null;
            string Rvalues = null;
            string localname = null;
            int numValue;
            int i;
            RnumValue = new   int[] { 199,200,201,202,203,204,205,206,207 };

            val = new string(value);
            localname = new string(name);
            if(m_SelsatiaDevice.ProtocolVersion == 1)
            {
                return;
            }
            else if(m_SelsatiaDevice.ProtocolVersion == 2)
            {
                for (i = 0; i < Rnames.Length; i++)
                {
                    // The loop keeps scanning after a match, but the names are all different, so
                    // at most one parameter is written.
                    if ( ( String.Compare (localname,Rnames[i],false)) == 0 )
                    {
                        numValue = RnumValue[i];
                        // The THQA blob is stored with a "0x404A" prefix, added unless it is
                        // already there. For example "1234" and "0x1234" both become "0x404A1234".
                        if (localname.ToUpper() == "THQA_BLOB")
                        {
                            // The prefix test ignores case, so "0X404Aff" is kept unchanged.
                            // "0Xff" takes the second branch and becomes "0x404Aff".
                            if ((val.ToLower().StartsWith("0x404a")) == true)
                            {
                                Rvalues = val;
                            }
                            else if ((val.ToLower().StartsWith("0x")) == true)
                            {
                                Rvalues = "0x404A" + val.Substring(2);
                            }
                            else
                            {
                                Rvalues = "0x404A" + val;
                            }
                        }
                        else
                        {
                            Rvalues = val;
                        }
                        // numValue is cast to ushort to pick the entry in
                        // m_HeadedParameters.m_Parameters, and the value is stored as text.
                        m_SelsatiaDevice.m_HeadedParameters.m_Parameters[(ushort)numValue].Value = Rvalues;
                    }
                }
                return;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Passes straight to the device's parameters object.
        /// </summary>
        static public void UpdateConfiguration()
        {
            m_SelsatiaDevice.m_Parameters.UpdateConfiguration();
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool ControllerGetParams()
        {
            bool returnValue = false;
            returnValue = m_SelsatiaDevice.ControllerGetParams();
            return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool ControllerSetParams()
        {
            bool returnValue = false;
            // The setter name on this side maps to the device's ControllerSendParams.
            returnValue = m_SelsatiaDevice.ControllerSendParams();
            return returnValue;
        }

        public static int getBoardType()
        {
            int returnValue;
            returnValue = m_SelsatiaDevice.GetBoardType();
            return returnValue;
        }

        /// <summary>
        /// Copies exactly eight bytes from value into a new array on each call, so value must point
        /// to at least eight readable bytes. The earlier contents are replaced, not merged.
        /// </summary>
        unsafe public static void set_DefinedPSW(byte * value)
        {
             int iCS;

             m_SelsatiaDevice.m_DefinedPSW = null;
            m_SelsatiaDevice.m_DefinedPSW = new byte[8];
            for (iCS = 0; iCS < (int)8; iCS++)
            {
                m_SelsatiaDevice.m_DefinedPSW[iCS] = *(value + iCS);
            }
            return ;
        }

        /// <summary>
        /// This flag is stored on the device and is not gated.
        /// </summary>
        public static void set_AS1623_Limit([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_SelsatiaDevice.m_AS1623_Limit = value;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_AS1623_Limit()
        {
            bool returnValue;
            returnValue = m_SelsatiaDevice.m_AS1623_Limit;
            return returnValue;
        }

        /// <summary>
        /// Each MOD_ call returns 99 while the gate is closed, and otherwise the device's result.
        /// </summary>
        public static int MOD_EnableFlash()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_EnableFlash();
            return returnValue;
        }

        public static int MOD_DisableFlash()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_DisableFlash();
            return returnValue;
        }

        public static int MOD_EnableTouch()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_EnableTouch();
            return returnValue;
        }

        public static int MOD_DisableTouch()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_DisableTouch();
            return returnValue;
        }
        public static int MOD_EnableReport()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_EnableReport();
            return returnValue;
        }

        /// <summary>
        /// Index and Updated go to the device as they are.
        /// </summary>
        public static int MOD_SetImageSrc(int Index,[MarshalAsAttribute(UnmanagedType.U1)] bool Updated)
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_SetImageSrc(Index,Updated);
            return returnValue;
        }

        public static int MOD_SoftReset()
        {
            int returnValue;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            returnValue = m_SelsatiaDevice.dll_MOD_SoftReset();
            return returnValue;
        }

        public static int MOD_RestartDevice()
        {
            int result;
            if (!m_LuckOffDevice)
            {
                return 99;
            }
            result = m_SelsatiaDevice.dll_MOD_RestartDevice();
            return result;
        }

        unsafe public static void MOD_GetPhyParams(ushort* pFirstCS, ushort* pLastCS,
                                            ushort* pFirstCD, ushort* pLastCD,
                                            ushort* pFrameW, ushort* pFrameH)
        {
            // While the gate is closed, nothing is written through any of the six pointers, so
            // callers keep whatever values they had.
            if (!m_LuckOffDevice)
            {
                return;
            }
            m_SelsatiaDevice.dll_MOD_GetPhyParams(pFirstCS,pLastCS,pFirstCD,pLastCD,pFrameW,pFrameH);
            return;
        }


        [return: MarshalAsAttribute(UnmanagedType.U1)]
        unsafe public static bool LoadXMLS_Conf(sbyte* p_FileName ,[MarshalAsAttribute(UnmanagedType.U1)] bool useDefault)
        {
             bool returnValue = false;
             string str = null;
            
             // The file name is read as ANSI text, and m_DeviceParameters does the loading with
             // useDefault unchanged.
             str =new string(p_FileName);
             returnValue = m_DeviceParameters.LoadXMLS_Conf(str ,useDefault);
            return returnValue;
        }

        /// <summary>
        /// The XMLS id check flag lives on m_DeviceParameters, not on the device.
        /// </summary>
        public static void set_Chk_XMLSID([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_DeviceParameters.set_m_Chk_XMLSID(value);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_Chk_XMLSID()
        {
            bool returnValue;
            returnValue = m_DeviceParameters.get_m_Chk_XMLSID();
            return returnValue;
        }

        /// <summary>
        /// PanelShift_Cal and PanelShift_CalResult, like PanelShift_Inverse and
        /// PanelShift_InvResult, forward to the same static m_DeviceParameters, so each pair acts
        /// on one shared object across calls.
        /// </summary>
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool PanelShift_Cal(int NbOfspots, int TP_Width, int TP_Height)
        {
            bool returnValue = false;
            returnValue = m_DeviceParameters.PanelShift_Cal(NbOfspots, TP_Width, TP_Height);
            return returnValue;
        }

        unsafe public static void PanelShift_CalResult(Int16 * A00, Int16 * A01, Int16 * A10, Int16 * A11, Int16 * B0, Int16 * B1, float * Angle)
        {
            m_DeviceParameters.PanelShift_CalResult(A00,A01,A10,A11,B0,B1,Angle);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool PanelShift_Inverse(Int16 A00, Int16 A01, Int16 A10, Int16 A11, Int16 B0, Int16 B1,
                                                    int TP_Width, int TP_Height)
        {
            bool returnValue = false;
            returnValue = m_DeviceParameters.PanelShift_Inverse(A00, A01, A10, A11, B0, B1,
                                                     TP_Width, TP_Height);
            return returnValue;
        }

        unsafe public static void PanelShift_InvResult(float *TP_OffsetX, float *TP_OffsetY)
        {
            m_DeviceParameters.PanelShift_InvResult(TP_OffsetX,TP_OffsetY);
        }

        /// <summary>
        /// type and both pointers reach m_DeviceParameters unchanged.
        /// </summary>
        unsafe public static void GetXmlsHash(int type, int* count, byte * hash)
        {
            m_DeviceParameters.GetXmlsHash(type,count,hash);

        }

        /// <summary>
        /// The display-name save flag is a plain forward to m_DeviceParameters.
        /// </summary>
        public static void set_Save_DisplayName([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_DeviceParameters.set_m_Save_DisplayName(value);
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool get_Save_DisplayName()
        {
            bool returnValue;
            returnValue = m_DeviceParameters.get_m_Save_DisplayName();
             return returnValue;
        }

 
        unsafe public static sbyte* Encrypt_file(sbyte* FileName)
        {
            string str = null;
            // The path goes in as ANSI text, and the result comes back as a new HGlobal block on
            // each call, as it does for Decrypt_file below. The caller frees it.
            str =m_DeviceParameters.Encrypt_file(new String(FileName));
            IntPtr retp = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
            sbyte* returnValue = (sbyte *)retp.ToPointer();
            return returnValue;

        }

        unsafe public static sbyte* Decrypt_file(sbyte* FileName)
        {
            string str = null;
            str =m_DeviceParameters.Decrypt_file(new String(FileName));
            IntPtr retp = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
            sbyte* returnValue = (sbyte *)retp.ToPointer();
             return returnValue;
        }

        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static bool isParametersEmpty()
        {
            bool returnValue;

           // Reads the parameters of m_SelsatiaDevice, not m_DeviceParameters.
           returnValue = m_SelsatiaDevice.m_Parameters.isEmpty();
            return returnValue;
        }

        /// <summary>
        /// The catch flag and the touch counter live on m_DeviceParameters, and
        /// ControllerGetTouches passes new touches to that same object.
        /// </summary>
        public static void set_CatchTouch([MarshalAsAttribute(UnmanagedType.U1)] bool value)
        {
            m_DeviceParameters.set_CatchTouch(value);
        }

        public static ushort get_TouchesReceived()
        {
            ushort returnValue;

            returnValue =  m_DeviceParameters.get_m_TouchesReceived();
            return returnValue;
        }

        public static void set_TouchesReceived(ushort value)
        {
            m_DeviceParameters.set_m_TouchesReceived(value);
        }

        /// <summary>
        /// The targeted, received and averaged XY accessors forward index and pointers to
        /// m_DeviceParameters with no range check in this class.
        /// </summary>
        public static int get_TargetedXY_Length()
        {
            int returnValue;
            returnValue = m_DeviceParameters.get_m_TargetedXY_Length();
            return returnValue;
        }

        unsafe public static void get_TargetedXY(int index, int* ptX, int* ptY)
        {
                m_DeviceParameters.get_m_TargetedXY(index, ptX, ptY);
       }

        public static void set_TargetedXY(int index, int ptX, int ptY)
        {
             m_DeviceParameters.set_m_TargetedXY(index, ptX, ptY);
        }

        public static int get_ReceivedXY_Length()
        {
            int returnValue;
            returnValue =  m_DeviceParameters.get_m_ReceivedXY_Length();
            return returnValue;
        }

        unsafe public static void get_ReceivedXY(int index, int* ptX, int* ptY)
        {
                m_DeviceParameters.get_m_ReceivedXY(index, ptX, ptY);
        }

        public static void set_ReceivedXY(int index, int ptX, int ptY)
        {
            m_DeviceParameters.set_m_ReceivedXY(index, ptX, ptY);
        }


        /// <summary>
        /// InitSequence and ComputeSequence pass the spot count and index to m_DeviceParameters
        /// unchanged.
        /// </summary>
        public static void InitSequence(int NbOfspots)
        {
            m_DeviceParameters.InitSequence(NbOfspots);
        }

        public static void ComputeSequence(int index)
        {
            m_DeviceParameters.ComputeSequence(index);
        }

        unsafe public static void get_AveragedXY(int index, double* ptX, double* ptY)
        {
             m_DeviceParameters.get_m_AveragedXY(index, ptX, ptY);
        }

        public static void set_AveragedXY(int index, double ptX, double ptY)
        {
             m_DeviceParameters.set_m_AveragedXY(index, ptX, ptY);
         }

        public static void GetCpuSpeed2()
        {
            // These two wrappers touch no field of this class, so they need no Init.
            Module1.GetCpuSpeed();
        }

        public static void AdvSleep2(uint time, int AddMore)
        {
            Module1.AdvSleep(time, AddMore);
        }


        unsafe public static byte* get_hid_feature(byte p_ReportID, bool* p_Success)
        {
            int iCS;
            byte[] returnValueBuf = null;
            // Always reads through m_HidTouch and is not gated by m_LuckOffDevice. p_Success is
            // passed through unchanged.
            returnValueBuf = m_SelsatiaDevice.m_HidTouch.hid_get_feature(p_ReportID, p_Success);
            // The block is one byte longer than the report, so a 4-byte report gives 5 bytes with
            // the fifth set to 0.
            byte* returnValue = (byte*)Module1.malloc((UInt32)(returnValueBuf.Length + 1));
            // After the loop iCS equals the report length, which is why the terminating zero lands
            // at that index.
            for (iCS = 0; iCS < returnValueBuf.Length; iCS++)
            {
                *(returnValue + iCS) = returnValueBuf[iCS];
            }
            *(returnValue + iCS) = 0;
            return returnValue;

        }
    }

}
