using System;
using System.Collections.Generic;
using System.Threading;

namespace UsbHid
{
    /// <summary>
    /// One HID interface of the controller, found by VID/PID, interface number and top-level
    /// collection through SetupAPI. Exchanges feature reports and receives input reports, either
    /// through a reading thread (enableStreaming) or through raw input (RegisterIF0/GetIF0Data).
    /// </summary>
    public class usbHidCommunication : IDisposable
    {
        private const byte IDENTIFICATION_REPORT = 0x03;
        private const int HIDP_STATUS_SUCCESS = 0x00110000;
        private const uint RID_INPUT = 0x10000003;
        private const uint RIM_TYPEHID = 2;
        private const int MAX_QUEUED_REPORTS = 16;
        private const int SILENCE_MS = 100;

        private int m_Interface;
        private int m_Collection;
        private int m_Retries;
        private int m_Timeout;
        private IntPtr m_Handle;
        private HIDP_CAPS m_Caps;
        private Queue<byte[]> m_Reports;
        private Thread m_Thread;
        private int m_WatchSince;
        private int m_LastReport;
        private bool m_Watching;

        /// <summary>
        /// True while the reading thread runs.
        /// </summary>
        public bool threadRunning;

        /// <summary>
        /// Pause of the reading thread between two reads, in ms.
        /// </summary>
        public uint dll_threadPeriod;

        /// <summary>
        /// Raised before and after WakeUp_Device tries to wake the controller.
        /// </summary>
        public event EventHandler EventStartWakingUp;
        public event EventHandler EventStopWakingUp;

        /// <summary>
        /// p_Interface is the USB interface number (MI_xx) and p_Collection the top-level collection
        /// (COLxx, 0 for the first or only one). WakeUp_Device tries p_Retries times, p_Timeout ms
        /// apart. p_BufferLength is the longest report the caller expects.
        /// </summary>
        public usbHidCommunication(int p_Interface, byte p_Retries, ushort p_Timeout, int p_BufferLength, int p_Collection)
        {
            m_Interface = p_Interface;
            m_Retries = p_Retries;
            m_Timeout = p_Timeout;
            m_Collection = p_Collection;
            m_Reports = new Queue<byte[]>();
            dll_threadPeriod = 1;
        }

        /// <summary>
        /// Opens the first HID interface of this number and collection on a device with these IDs,
        /// closing the one open before. False when there is none.
        /// </summary>
        public unsafe bool findDevice(ushort p_Vid, ushort p_Pid)
        {
            uint index;
            uint required;
            bool found = false;
            _GUID hidGuid = new _GUID();
            _SP_DEVICE_INTERFACE_DATA data = new _SP_DEVICE_INTERFACE_DATA();
            string ids = String.Format("vid_{0:x4}&pid_{1:x4}&mi_{2:x2}", p_Vid, p_Pid, m_Interface);

            detachUsbDevice();
            // GUID_DEVINTERFACE_HID {4D1E55B2-F16F-11CF-88CB-001111000030}.
            hidGuid.Data1 = 0x4D1E55B2;
            hidGuid.Data2 = 0xF16F;
            hidGuid.Data3 = 0x11CF;
            byte[] data4 = { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
            for (int i = 0; i < 8; i++)
            {
                hidGuid.Data4[i] = data4[i];
            }
            // DIGCF_PRESENT | DIGCF_DEVICEINTERFACE.
            void* deviceSet = Module1.SetupDiGetClassDevsUM(&hidGuid, null, null, 0x12);
            if (deviceSet == (void*)-1)
            {
                return false;
            }
            for (index = 0; found == false; index++)
            {
                data.cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DATA);
                if (Module1.SetupDiEnumDeviceInterfacesUM(deviceSet, null, &hidGuid, index, &data) == 0)
                {
                    break;
                }
                required = 0;
                Module1.SetupDiGetDeviceInterfaceDetailUM(deviceSet, &data, null, 0, &required, null);
                _SP_DEVICE_INTERFACE_DETAIL_DATA_W* detail = (_SP_DEVICE_INTERFACE_DETAIL_DATA_W*)Module1.malloc(required);
                detail->cbSize = IntPtr.Size == 8 ? 8u : 6u;
                if (Module1.SetupDiGetDeviceInterfaceDetailUM(deviceSet, &data, detail, required, null, null) != 0)
                {
                    string path = new string(detail->DevicePath);
                    string lowerPath = path.ToLower();
                    bool collection = m_Collection == 0
                        ? lowerPath.Contains("&col") == false || lowerPath.Contains("&col01")
                        : lowerPath.Contains(String.Format("&col{0:x2}", m_Collection));
                    if (lowerPath.Contains(ids) && collection)
                    {
                        found = open(path);
                    }
                }
                Module1.free(detail);
            }
            Module1.SetupDiDestroyDeviceInfoListUM(deviceSet);
            return found;
        }

        /// <summary>
        /// Opens the device path and reads its report lengths.
        /// </summary>
        private unsafe bool open(string p_Path)
        {
            void* handle;
            uint* preparsed = null;
            HIDP_CAPS caps;
            fixed (char* path = p_Path)
            {
                // GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, OPEN_EXISTING.
                handle = Module1.MyCreateFile(path, 0xC0000000, 3, null, 3, 0, null);
            }
            if (handle == (void*)-1)
            {
                return false;
            }
            if (Module1.HidD_GetPreparsedDataUM(handle, &preparsed) == 0)
            {
                Module1.MyCloseHandle(handle);
                return false;
            }
            int status = Module1.HidP_GetCapsUM(preparsed, &caps);
            Module1.HidD_FreePreparsedData(preparsed);
            if (status != HIDP_STATUS_SUCCESS)
            {
                Module1.MyCloseHandle(handle);
                return false;
            }
            m_Caps = caps;
            m_Handle = (IntPtr)handle;
            return true;
        }

        public bool isDeviceAttached()
        {
            return m_Handle != IntPtr.Zero;
        }

        /// <summary>
        /// Closes the interface; its report lengths are 0 until it is found again.
        /// </summary>
        public unsafe void detachUsbDevice()
        {
            if (m_Handle != IntPtr.Zero)
            {
                Module1.MyCloseHandle(m_Handle.ToPointer());
            }
            m_Handle = IntPtr.Zero;
            m_Caps = new HIDP_CAPS();
            lock (m_Reports)
            {
                m_Reports.Clear();
            }
        }

        public int getInBufLen()
        {
            return m_Caps.InputReportByteLength;
        }

        public int getOutBufLen()
        {
            return m_Caps.OutputReportByteLength;
        }

        public int getFeatureByteLength()
        {
            return m_Caps.FeatureReportByteLength;
        }

        /// <summary>
        /// Sends a feature report; its first byte is the report ID.
        /// </summary>
        public unsafe bool hid_set_feature(byte[] p_Report)
        {
            if (m_Handle == IntPtr.Zero || p_Report == null || p_Report.Length == 0)
            {
                return false;
            }
            fixed (byte* report = p_Report)
            {
                return Module1.HidD_SetFeature(m_Handle.ToPointer(), report, (uint)p_Report.Length) != 0;
            }
        }

        /// <summary>
        /// Reads the feature report with this ID. The array always has the interface's feature
        /// length (report ID first); *p_Success tells whether the device gave it.
        /// </summary>
        public unsafe byte[] hid_get_feature(byte p_ReportId, bool* p_Success)
        {
            byte[] report = new byte[getFeatureByteLength()];
            *p_Success = false;
            if (report.Length == 0)
            {
                return report;
            }
            report[0] = p_ReportId;
            fixed (byte* buffer = report)
            {
                *p_Success = Module1.HidD_GetFeature(m_Handle.ToPointer(), buffer, (uint)report.Length) != 0;
            }
            return report;
        }

        /// <summary>
        /// Starts the thread that reads input reports into the queue that read_bytes takes them from.
        /// </summary>
        public void enableStreaming()
        {
            if (threadRunning)
            {
                return;
            }
            threadRunning = true;
            m_Thread = new Thread(readingThread);
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        private unsafe void readingThread()
        {
            uint read;
            while (threadRunning)
            {
                byte[] report = new byte[getInBufLen()];
                bool ok = false;
                if (report.Length > 0)
                {
                    fixed (byte* buffer = report)
                    {
                        read = 0;
                        ok = Module1.MyReadFile(m_Handle.ToPointer(), buffer, (uint)report.Length, &read, null) != 0;
                    }
                }
                if (ok)
                {
                    addReport(report);
                }
                else if (report.Length == 0)
                {
                    Thread.Sleep(10);
                }
                if (dll_threadPeriod > 0)
                {
                    Thread.Sleep((int)dll_threadPeriod);
                }
            }
        }

        private void addReport(byte[] p_Report)
        {
            lock (m_Reports)
            {
                if (m_Reports.Count == MAX_QUEUED_REPORTS)
                {
                    m_Reports.Dequeue();
                }
                m_Reports.Enqueue(p_Report);
                m_LastReport = Module1.clock();
            }
        }

        /// <summary>
        /// Stops the reading thread.
        /// </summary>
        public void AbordThread()
        {
            threadRunning = false;
            if (m_Thread != null)
            {
                m_Thread.Join(1000);
                m_Thread = null;
            }
        }

        /// <summary>
        /// Registers the window for raw input from this interface's usage (WM_INPUT messages,
        /// whose lParam GetIF0Data then takes).
        /// </summary>
        public unsafe bool RegisterIF0(IntPtr p_Window)
        {
            tagRAWINPUTDEVICE device;
            if (m_Handle == IntPtr.Zero)
            {
                return false;
            }
            device.usUsagePage = m_Caps.UsagePage;
            device.usUsage = m_Caps.Usage;
            // RIDEV_INPUTSINK: also while the window is in the background.
            device.dwFlags = 0x100;
            device.hwndTarget = (HWND__*)p_Window.ToPointer();
            return Module1.RegisterRawInputDevicesUM(&device, 1, (uint)sizeof(tagRAWINPUTDEVICE)) != 0;
        }

        /// <summary>
        /// Takes the HID reports of one WM_INPUT message into the queue that read_bytes reads.
        /// </summary>
        public unsafe void GetIF0Data(int p_RawInput)
        {
            uint size = 0;
            uint headerSize = (uint)(8 + 2 * IntPtr.Size);
            HRAWINPUT__* rawInput = (HRAWINPUT__*)(IntPtr)p_RawInput;
            Module1.GetRawInputDataUM(rawInput, RID_INPUT, null, &size, headerSize);
            if (size <= headerSize + 8)
            {
                return;
            }
            byte* data = (byte*)Module1.malloc(size);
            uint copied = Module1.GetRawInputDataUM(rawInput, RID_INPUT, data, &size, headerSize);
            if (copied != uint.MaxValue && copied > headerSize + 8 && *(uint*)data == RIM_TYPEHID)
            {
                uint reportSize = *(uint*)(data + headerSize);
                uint count = *(uint*)(data + headerSize + 4);
                for (uint i = 0; i < count && headerSize + 8 + (i + 1) * reportSize <= copied; i++)
                {
                    byte[] report = new byte[reportSize];
                    for (uint j = 0; j < reportSize; j++)
                    {
                        report[j] = data[headerSize + 8 + i * reportSize + j];
                    }
                    addReport(report);
                }
            }
            Module1.free(data);
        }

        /// <summary>
        /// Copies the oldest input report not yet read, at most p_Count bytes; false when none.
        /// </summary>
        public unsafe bool read_bytes(byte* p_Destination, ushort p_Count)
        {
            byte[] report;
            lock (m_Reports)
            {
                if (m_Reports.Count == 0)
                {
                    return false;
                }
                report = m_Reports.Dequeue();
            }
            for (int i = 0; i < p_Count && i < report.Length; i++)
            {
                p_Destination[i] = report[i];
            }
            return true;
        }

        /// <summary>
        /// isActive(true) starts watching the interface: from then on isActive() is true while
        /// input reports keep arriving, and false before the first one and once they stop.
        /// isActive(false) stops watching.
        /// </summary>
        public void isActive(bool p_Watch)
        {
            m_Watching = p_Watch;
            m_WatchSince = Module1.clock();
        }

        public bool isActive()
        {
            int lastReport = m_LastReport;
            return m_Watching && lastReport - m_WatchSince >= 0 && Module1.clock() - lastReport < SILENCE_MS;
        }

        /// <summary>
        /// Wakes a sleeping controller: asks for its identification report until it answers, at most
        /// the retries given to the constructor.
        /// </summary>
        public unsafe bool WakeUp_Device()
        {
            bool returnValue = false;
            raise_EventStartWakingUp(this, EventArgs.Empty);
            for (int i = 0; i < m_Retries && returnValue == false; i++)
            {
                hid_get_feature(IDENTIFICATION_REPORT, &returnValue);
                if (returnValue == false)
                {
                    Module1.Sleep(m_Timeout);
                }
            }
            raise_EventStopWakingUp(this, EventArgs.Empty);
            return returnValue;
        }

        protected void raise_EventStartWakingUp(object sender, EventArgs e)
        {
            EventHandler handler = EventStartWakingUp;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_EventStopWakingUp(object sender, EventArgs e)
        {
            EventHandler handler = EventStopWakingUp;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public void Dispose()
        {
            AbordThread();
            detachUsbDevice();
        }
    }

    /// <summary>
    /// HIDP_CAPS as hidpi.h lays it out.
    /// </summary>
    public unsafe struct HIDP_CAPS
    {
        public ushort Usage;
        public ushort UsagePage;
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        public fixed ushort Reserved[17];
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }
}
