using System;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        /// <summary>
        /// For each section of the open firmware file, in file order, one entry of each array: the
        /// checksum the device computes over the section's range, the byte sum of the section's
        /// data in the file, and the section's type. False when a device request fails.
        /// </summary>
        public unsafe bool GetSectionChecksum(uint* p_FromDevice, uint* p_FromFile, uint* p_SectionType)
        {
            bool returnValue = true;
            for (int i = 0; i < m_Flash.m_Sections.Length; i++)
            {
                flash.FlashSection section = m_Flash.m_Sections[i];
                if (m_Flash.ChecksumFlashRequest((uint)section.Data.Count, &p_FromDevice[i], m_HidCustom, m_HidTouch, (int)section.Address, ControllerType) != 0)
                {
                    returnValue = false;
                }
                p_FromFile[i] = 0;
                foreach (byte b in section.Data)
                {
                    p_FromFile[i] += b;
                }
                p_SectionType[i] = section.Type;
            }
            return returnValue;
        }
    }
}
