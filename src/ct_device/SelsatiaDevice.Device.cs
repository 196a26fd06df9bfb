using System;

namespace ct_device
{
    public unsafe struct DspCmdStruct
    {
        public byte reportId;
        public byte seqNum;
        public byte flag;
        public fixed sbyte cmd[2];
    }

    public partial class SelsatiaDevice
    {
        public void ControllerSendCommand(UsbHid.usbHidCommunication p_Hid, byte p_Cmd, ushort p_Value) { throw new NotImplementedException(); }
        public void readFeatureReport() { throw new NotImplementedException(); }
        public byte[] ControllerGetBuffer(ref bool isSuccess) { throw new NotImplementedException(); }
        public int IsInFlashMode() { throw new NotImplementedException(); }
        public unsafe void dll_MOD_GetPhyParams(ushort* pFirstCS, ushort* pLastCS, ushort* pFirstCD, ushort* pLastCD, ushort* pFrameW, ushort* pFrameH) { throw new NotImplementedException(); }
        public bool tx_usb() { throw new NotImplementedException(); }
        public bool rx_usb() { throw new NotImplementedException(); }
        public void closeDevice() { throw new NotImplementedException(); }
        public int GetBoardType() { throw new NotImplementedException(); }
        public bool Setup5Params(bool DebugValue) { throw new NotImplementedException(); }
        public int Vnd_Check_HashCode() { throw new NotImplementedException(); }
    }
}
