using System;
using UsbHid;

namespace flash
{
    public enum SetupConfigOpCode
    {
        ERASE_ALL_CP03,
        ERASE_COMPLETE,
        COMPLETE
    }

    public enum SecTypes
    {
        pfv_config,
        Section_PE_Array
    }

    public class FlashSection
    {
        public bool Checked;
        public ushort Type;
    }

    public class Flash : IDisposable
    {
        public FlashSection[] m_Sections;
        public string ControllerType;
        public bool isLegacy;
        public bool is16not32;

        public int OpenFlashFile(string p_FileName) { throw new NotImplementedException(); }
        public uint GetFirmwareSize() { throw new NotImplementedException(); }
        public uint GetExpectedChecksum() { throw new NotImplementedException(); }
        public int EraseFlash(usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type) { throw new NotImplementedException(); }
        public int WriteFlash(usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type, bool p_AllSections) { throw new NotImplementedException(); }
        public unsafe int ChecksumFlashRequest(uint p_Length, uint* p_Checksum, usbHidCommunication p_Custom, usbHidCommunication p_Touch, int p_Address, string p_Type) { throw new NotImplementedException(); }
        public int PFlashOperation(SetupConfigOpCode p_Operation, usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type) { throw new NotImplementedException(); }
        public int UnlockFlash(usbHidCommunication p_Touch) { throw new NotImplementedException(); }
        public int LockFlash(usbHidCommunication p_Touch) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
