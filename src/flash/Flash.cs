using System;
using System.Collections.Generic;
using System.IO;
using UsbHid;

namespace flash
{
    /// <summary>
    /// PFlash operations, the code sent to the device: erase the program flash (the CP03 sections),
    /// erase all of the flash, parameter flash too, or end the flash work (the device leaves flash
    /// mode and restarts).
    /// </summary>
    public enum SetupConfigOpCode
    {
        ERASE_ALL_CP03,
        ERASE_COMPLETE,
        COMPLETE
    }

    /// <summary>
    /// Section types of the firmware file that the section rules name; other numbers are other
    /// sections (program code).
    /// </summary>
    public enum SecTypes
    {
        pfv_config,
        Section_PE_Array
    }

    /// <summary>
    /// One section of the firmware file: its type, flash address and bytes, and whether it is to
    /// be erased and written.
    /// </summary>
    public class FlashSection
    {
        public bool Checked;
        public ushort Type;
        public uint Address;
        public List<byte> Data = new List<byte>();
    }

    /// <summary>
    /// The firmware file and the device's flash, reached through feature report 0xC5 of the touch
    /// interface (the custom interface and the controller type are not needed for it).
    /// </summary>
    public class Flash : IDisposable
    {
        public FlashSection[] m_Sections = new FlashSection[0];
        public string ControllerType;
        /// <summary>Legacy file: no section lines, its data is one section at address 0.</summary>
        public bool isLegacy;
        /// <summary>Data words of 16 bits (4 hex digits) rather than 32 (8 hex digits).</summary>
        public bool is16not32;
        private uint m_Checksum;
        private uint m_DeviceChecksum;

        /// <summary>
        /// Reads a firmware file: "checksum HEX" the expected checksum, "section TYPE HEXADDRESS"
        /// starts a section, any other line holds hex data words, stored little-endian; '#' starts
        /// a comment. 0 when read, 1 when the file is missing or cannot be read.
        /// </summary>
        public int OpenFlashFile(string p_FileName)
        {
            List<FlashSection> sections = new List<FlashSection>();
            if (isLegacy)
            {
                // One program section at address 0.
                sections.Add(new FlashSection { Type = 2 });
            }
            try
            {
                foreach (string line in File.ReadAllLines(p_FileName))
                {
                    string[] words = line.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    if (words[0] == "checksum")
                    {
                        m_Checksum = Convert.ToUInt32(words[1], 16);
                    }
                    else if (words[0] == "section")
                    {
                        sections.Add(new FlashSection { Type = Convert.ToUInt16(words[1]), Address = Convert.ToUInt32(words[2], 16) });
                    }
                    else
                    {
                        foreach (string word in words)
                        {
                            uint value = Convert.ToUInt32(word, 16);
                            for (int i = 0; i < (is16not32 ? 2 : 4); i++)
                            {
                                sections[sections.Count - 1].Data.Add((byte)(value >> (8 * i)));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return 1;
            }
            m_Sections = sections.ToArray();
            return 0;
        }

        /// <summary>
        /// The length of the firmware image: from address 0 to the end of the last section.
        /// </summary>
        public uint GetFirmwareSize()
        {
            uint size = 0;
            foreach (FlashSection section in m_Sections)
            {
                size = Math.Max(size, section.Address + (uint)section.Data.Count);
            }
            return size;
        }

        /// <summary>
        /// The file's checksum: the byte sum of the image, erased gaps (0xFF) included.
        /// </summary>
        public uint GetExpectedChecksum()
        {
            return m_Checksum;
        }

        /// <summary>
        /// Erases the checked sections. 0, or the device's status.
        /// </summary>
        public int EraseFlash(usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type)
        {
            int retval = 0;
            foreach (FlashSection section in m_Sections)
            {
                if (section.Checked && retval == 0)
                {
                    retval = Request(p_Touch, 1, section.Address, (uint)section.Data.Count, null, 0);
                }
            }
            return retval;
        }

        /// <summary>
        /// Writes the checked sections, or all of them, 58 bytes a report. 0, or the device's status.
        /// </summary>
        public int WriteFlash(usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type, bool p_AllSections)
        {
            int retval = 0;
            foreach (FlashSection section in m_Sections)
            {
                for (int i = 0; (section.Checked || p_AllSections) && i < section.Data.Count && retval == 0; i += 58)
                {
                    retval = Request(p_Touch, 2, section.Address + (uint)i, (uint)Math.Min(58, section.Data.Count - i), section.Data, i);
                }
            }
            return retval;
        }

        /// <summary>
        /// The device's checksum of p_Length bytes from p_Address into p_Checksum. 0, or the
        /// device's status.
        /// </summary>
        public unsafe int ChecksumFlashRequest(uint p_Length, uint* p_Checksum, usbHidCommunication p_Custom, usbHidCommunication p_Touch, int p_Address, string p_Type)
        {
            int retval = Request(p_Touch, 3, (uint)p_Address, p_Length, null, 0);
            *p_Checksum = m_DeviceChecksum;
            return retval;
        }

        /// <summary>
        /// Sends a PFlash operation. 0, or the device's status.
        /// </summary>
        public int PFlashOperation(SetupConfigOpCode p_Operation, usbHidCommunication p_Custom, usbHidCommunication p_Touch, string p_Type)
        {
            return Request(p_Touch, 4, (uint)p_Operation, 0, null, 0);
        }

        /// <summary>
        /// S device: unlocks the flash, which puts the device in flash mode.
        /// </summary>
        public int UnlockFlash(usbHidCommunication p_Touch)
        {
            return Request(p_Touch, 5, 0, 0, null, 0);
        }

        /// <summary>
        /// S device: locks the flash, which ends flash mode.
        /// </summary>
        public int LockFlash(usbHidCommunication p_Touch)
        {
            return Request(p_Touch, 6, 0, 0, null, 0);
        }

        /// <summary>
        /// Sends one 0xC5 request ([2..5] address, then the length, or n and the data when
        /// p_Data is given) and reads the answer: the status (-1 when the interface failed), and
        /// the device's checksum into m_DeviceChecksum.
        /// </summary>
        private unsafe int Request(usbHidCommunication p_Touch, byte p_Op, uint p_Address, uint p_Length, List<byte> p_Data, int p_Offset)
        {
            byte[] report = new byte[p_Touch.getFeatureByteLength()];
            bool success = false;
            report[0] = 0xC5;
            report[1] = p_Op;
            BitConverter.GetBytes(p_Address).CopyTo(report, 2);
            if (p_Data == null)
            {
                BitConverter.GetBytes(p_Length).CopyTo(report, 6);
            }
            else
            {
                report[6] = (byte)p_Length;
                p_Data.CopyTo(p_Offset, report, 7, (int)p_Length);
            }
            if (!p_Touch.hid_set_feature(report))
            {
                return -1;
            }
            byte[] answer = p_Touch.hid_get_feature(0xC5, &success);
            if (!success)
            {
                return -1;
            }
            m_DeviceChecksum = BitConverter.ToUInt32(answer, 2);
            return answer[1];
        }

        public void Dispose() { }
    }
}
