using System;

namespace BriteFen
{
    /// <summary>
    /// The configuration (XMLS) and calibration side of a device.
    /// </summary>
    public partial class DeviceParameters : IDisposable
    {
        private ct_device.SelsatiaDevice m_Device;

        public DeviceParameters(ct_device.SelsatiaDevice p_Device)
        {
            m_Device = p_Device;
        }

        public bool LoadXMLS_Conf(string p_FileName, bool p_UseDefault) { throw new NotImplementedException(); }
        public bool get_m_Chk_XMLSID() { throw new NotImplementedException(); }
        public void set_m_Chk_XMLSID(bool value) { throw new NotImplementedException(); }
        public unsafe void GetXmlsHash(int p_Type, int* p_Count, byte* p_Hash) { throw new NotImplementedException(); }
        public bool get_m_Save_DisplayName() { throw new NotImplementedException(); }
        public void set_m_Save_DisplayName(bool value) { throw new NotImplementedException(); }
        public string Encrypt_file(string p_FileName) { throw new NotImplementedException(); }
        public string Decrypt_file(string p_FileName) { throw new NotImplementedException(); }

        public void Dispose()
        {
        }
    }
}
