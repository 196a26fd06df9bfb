using System;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        public unsafe bool GetSectionChecksum(uint* p_FromDevice, uint* p_FromFile, uint* p_SectionType)
        {
            throw new NotImplementedException();
        }
    }
}
