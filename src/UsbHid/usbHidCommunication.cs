using System;

namespace UsbHid
{
    public class usbHidCommunication : IDisposable
    {
        public event EventHandler EventStartWakingUp;
        public event EventHandler EventStopWakingUp;
        public bool threadRunning;
        public uint dll_threadPeriod;

        public usbHidCommunication(int p_Interface, byte p_Retries, ushort p_Timeout, int p_BufferLength, int p_Collection) { }
        public bool findDevice(ushort p_Vid, ushort p_Pid) { throw new NotImplementedException(); }
        public bool isDeviceAttached() { throw new NotImplementedException(); }
        public void detachUsbDevice() { throw new NotImplementedException(); }
        public int getInBufLen() { throw new NotImplementedException(); }
        public int getOutBufLen() { throw new NotImplementedException(); }
        public int getFeatureByteLength() { throw new NotImplementedException(); }
        public bool hid_set_feature(byte[] p_Report) { throw new NotImplementedException(); }
        public unsafe byte[] hid_get_feature(byte p_ReportId, bool* p_Success) { throw new NotImplementedException(); }
        public void enableStreaming() { throw new NotImplementedException(); }
        public void AbordThread() { throw new NotImplementedException(); }
        public bool RegisterIF0(IntPtr p_Window) { throw new NotImplementedException(); }
        public void GetIF0Data(int p_RawInput) { throw new NotImplementedException(); }
        public unsafe bool read_bytes(byte* p_Destination, ushort p_Count) { throw new NotImplementedException(); }
        public void isActive(bool p_Active) { throw new NotImplementedException(); }
        public bool isActive() { throw new NotImplementedException(); }
        public bool WakeUp_Device() { EventStartWakingUp(this, null); EventStopWakingUp(this, null); throw new NotImplementedException(); }
        public void Dispose() { }
    }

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
