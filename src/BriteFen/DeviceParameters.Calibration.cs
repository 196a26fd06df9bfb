using System;

namespace BriteFen
{
    public partial class DeviceParameters
    {
        public void InitSequence(int p_NbOfSpots) { throw new NotImplementedException(); }
        public void set_CatchTouch(bool value) { throw new NotImplementedException(); }
        public ushort get_m_TouchesReceived() { throw new NotImplementedException(); }
        public void set_m_TouchesReceived(ushort value) { throw new NotImplementedException(); }
        public int get_m_TargetedXY_Length() { throw new NotImplementedException(); }
        public unsafe void get_m_TargetedXY(int index, int* ptX, int* ptY) { throw new NotImplementedException(); }
        public void set_m_TargetedXY(int index, int ptX, int ptY) { throw new NotImplementedException(); }
        public int get_m_ReceivedXY_Length() { throw new NotImplementedException(); }
        public unsafe void get_m_ReceivedXY(int index, int* ptX, int* ptY) { throw new NotImplementedException(); }
        public void set_m_ReceivedXY(int index, int ptX, int ptY) { throw new NotImplementedException(); }
        public unsafe void get_m_AveragedXY(int index, double* ptX, double* ptY) { throw new NotImplementedException(); }
        public void set_m_AveragedXY(int index, double ptX, double ptY) { throw new NotImplementedException(); }
        public void ComputeSequence(int index) { throw new NotImplementedException(); }
        public bool PanelShift_Cal(int p_NbOfSpots, int p_TP_Width, int p_TP_Height) { throw new NotImplementedException(); }
        public unsafe void PanelShift_CalResult(short* A00, short* A01, short* A10, short* A11, short* B0, short* B1, float* Angle) { throw new NotImplementedException(); }
        public bool PanelShift_Inverse(short A00, short A01, short A10, short A11, short B0, short B1, int p_TP_Width, int p_TP_Height) { throw new NotImplementedException(); }
        public unsafe void PanelShift_InvResult(float* TP_OffsetX, float* TP_OffsetY) { throw new NotImplementedException(); }
    }
}
