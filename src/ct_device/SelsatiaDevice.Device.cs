using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ct_device
{
    /// <summary>
    /// A protocol-1 command as the controller takes it in a feature report: the command in flag,
    /// its 16-bit value in cmd (low byte first).
    /// </summary>
    public unsafe struct DspCmdStruct
    {
        public byte reportId;
        public byte seqNum;
        public byte flag;
        public fixed sbyte cmd[2];
    }

    public partial class SelsatiaDevice
    {
        // Feature reports of the touch interface.
        private const byte REPORT_IDENTIFICATION = 0x03;
        private const byte REPORT_BUFFER = 0xC3;
        private const byte REPORT_REGISTER = 0xC6;
        private const byte REPORT_VENDOR_HASH = 0xC7;

        // Buffers that command 0x9f prepares.
        private const ushort BUFFER_PHYSICAL = 5;
        private const ushort BUFFER_STATUS = 6;

        // Registers of Setup5Params, with the values they take for debugging.
        private static readonly byte[] m_5ParamsRegisters = { 0, 1, 10, 14, 15 };
        private static readonly int[] m_5ParamsDebugValues = { 0x0000, 0x0001, 0x0000, 0x0000, 0x0000 };

        /// <summary>
        /// Sends a command with a 16-bit value to one interface: a DspCmdStruct for protocol 1,
        /// the 0xC2 feature report for protocol 2.
        /// </summary>
        public unsafe void ControllerSendCommand(UsbHid.usbHidCommunication p_Hid, byte p_Cmd, ushort p_Value)
        {
            byte[] report = new byte[p_Hid.getFeatureByteLength()];
            if (m_ProtocolVersion == 1)
            {
                DspCmdStruct s;
                initCmdStruct(&s);
                s.flag = p_Cmd;
                s.cmd[0] = (sbyte)(p_Value & 0xFF);
                s.cmd[1] = (sbyte)(p_Value >> 8);
                report[0] = s.reportId;
                report[1] = s.seqNum;
                report[2] = s.flag;
                report[3] = (byte)s.cmd[0];
                report[4] = (byte)s.cmd[1];
            }
            else
            {
                report[0] = 0xC2;
                report[1] = 0x01;
                report[2] = p_Cmd;
                report[3] = (byte)(p_Value >> 8);
                report[4] = (byte)(p_Value & 0xFF);
            }
            p_Hid.hid_set_feature(report);
        }

        /// <summary>
        /// Reads the identification report of the touch interface: firmware ID, serial number and
        /// hardware ID, all 0 when the device does not answer.
        /// </summary>
        public unsafe void readFeatureReport()
        {
            bool isSuccess = false;
            byte[] report = m_HidTouch.hid_get_feature(REPORT_IDENTIFICATION, &isSuccess);
            if (isSuccess)
            {
                m_firmwareId = BitConverter.ToUInt32(report, 1);
                m_serialNo = BitConverter.ToUInt32(report, 5);
                m_hardwareId = BitConverter.ToUInt32(report, 9);
            }
            else
            {
                m_firmwareId = 0;
                m_serialNo = 0;
                m_hardwareId = 0;
            }
        }

        /// <summary>
        /// Reads the buffer that the last 0x9f command prepared, chunk by chunk. Its first byte is
        /// the buffer type.
        /// </summary>
        public unsafe byte[] ControllerGetBuffer(ref bool isSuccess)
        {
            List<byte> buffer = new List<byte>();
            byte[] chunk;
            bool ok = false;
            do
            {
                chunk = m_HidTouch.hid_get_feature(REPORT_BUFFER, &ok);
                if (!ok)
                {
                    isSuccess = false;
                    return new byte[0];
                }
                for (int i = 0; i < chunk[1]; i++)
                {
                    buffer.Add(chunk[3 + i]);
                }
            }
            while (chunk[2] != 0);
            isSuccess = true;
            return buffer.ToArray();
        }

        /// <summary>
        /// Asks the device for a buffer and returns it when it is of that type, else null.
        /// </summary>
        private byte[] requestBuffer(ushort p_Type)
        {
            bool isSuccess = false;
            ControllerSendCommand(m_HidTouch, 0x9f, p_Type);
            byte[] buffer = ControllerGetBuffer(ref isSuccess);
            if (!isSuccess || buffer.Length == 0 || buffer[0] != p_Type)
            {
                return null;
            }
            return buffer;
        }

        /// <summary>
        /// -1 when the device cannot tell, 0 when it is not in flash mode, 1 when it is.
        /// </summary>
        public int IsInFlashMode()
        {
            byte[] status = requestBuffer(BUFFER_STATUS);
            if (status == null || status.Length < 2)
            {
                return -1;
            }
            return status[1];
        }

        /// <summary>
        /// Reads the scan geometry from the device into FirstCS, LastCS, FirstCD, LastCD,
        /// FrameWidth and FrameHeight, and writes them out.
        /// </summary>
        public unsafe void dll_MOD_GetPhyParams(ushort* pFirstCS, ushort* pLastCS, ushort* pFirstCD, ushort* pLastCD, ushort* pFrameW, ushort* pFrameH)
        {
            byte[] physical = requestBuffer(BUFFER_PHYSICAL);
            if (physical != null && physical.Length >= 13)
            {
                m_FirstCS = BitConverter.ToUInt16(physical, 1);
                m_LastCS = BitConverter.ToUInt16(physical, 3);
                m_FirstCD = BitConverter.ToUInt16(physical, 5);
                m_LastCD = BitConverter.ToUInt16(physical, 7);
                m_FrameWidth = BitConverter.ToUInt16(physical, 9);
                m_FrameHeight = BitConverter.ToUInt16(physical, 11);
            }
            *pFirstCS = m_FirstCS;
            *pLastCS = m_LastCS;
            *pFirstCD = m_FirstCD;
            *pLastCD = m_LastCD;
            *pFrameW = m_FrameWidth;
            *pFrameH = m_FrameHeight;
        }

        /// <summary>
        /// Sends m_inBuffer as one report on the custom interface.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool tx_usb()
        {
            return m_HidCustom.hid_set_feature(m_inBuffer);
        }

        /// <summary>
        /// Receives one input report of the custom interface into m_inBuffer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public unsafe bool rx_usb()
        {
            fixed (byte* buffer = m_inBuffer)
            {
                return m_HidCustom.read_bytes(buffer, (ushort)m_inBuffer.Length);
            }
        }

        /// <summary>
        /// Stops the reading threads and closes every interface.
        /// </summary>
        public void closeDevice()
        {
            UsbHid.usbHidCommunication[] interfaces = { m_HidTouch, m_HidCustom, m_HidParams };
            foreach (UsbHid.usbHidCommunication hid in interfaces)
            {
                if (hid != null)
                {
                    hid.AbordThread();
                    hid.detachUsbDevice();
                }
            }
        }

        /// <summary>
        /// The board type from the identification report (also kept in BoardType), -1 without it.
        /// </summary>
        public unsafe int GetBoardType()
        {
            bool isSuccess = false;
            byte[] report = m_HidTouch.hid_get_feature(REPORT_IDENTIFICATION, &isSuccess);
            if (!isSuccess)
            {
                return -1;
            }
            m_BoardType = report[13].ToString();
            return report[13];
        }

        private unsafe bool readRegister(byte p_Register, ref int p_Value)
        {
            byte[] report = new byte[m_HidTouch.getFeatureByteLength()];
            bool isSuccess = false;
            report[0] = REPORT_REGISTER;
            report[1] = 1;
            report[2] = p_Register;
            if (!m_HidTouch.hid_set_feature(report))
            {
                return false;
            }
            report = m_HidTouch.hid_get_feature(REPORT_REGISTER, &isSuccess);
            if (!isSuccess || report[1] != p_Register)
            {
                return false;
            }
            p_Value = BitConverter.ToInt32(report, 2);
            return true;
        }

        private bool writeRegister(byte p_Register, int p_Value)
        {
            byte[] report = new byte[m_HidTouch.getFeatureByteLength()];
            report[0] = REPORT_REGISTER;
            report[1] = 2;
            report[2] = p_Register;
            BitConverter.GetBytes(p_Value).CopyTo(report, 3);
            return m_HidTouch.hid_set_feature(report);
        }

        /// <summary>
        /// With DebugValue, keeps the five acquisition registers (GEN_CONF, TEST0, DAQ_CONF10,
        /// DAQ_CONF14, DAQ_CONF15) and sets their debug values; without, puts the kept values back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public bool Setup5Params([MarshalAs(UnmanagedType.I1)] bool DebugValue)
        {
            int i;
            int[] values = { m_GEN_CONF, m_TEST0, m_DAQ_CONF10, m_DAQ_CONF14, m_DAQ_CONF15 };
            if (DebugValue)
            {
                for (i = 0; i < m_5ParamsRegisters.Length; i++)
                {
                    if (!readRegister(m_5ParamsRegisters[i], ref values[i]))
                    {
                        return false;
                    }
                }
                m_GEN_CONF = values[0];
                m_TEST0 = values[1];
                m_DAQ_CONF10 = values[2];
                m_DAQ_CONF14 = values[3];
                m_DAQ_CONF15 = values[4];
                values = m_5ParamsDebugValues;
            }
            for (i = 0; i < m_5ParamsRegisters.Length; i++)
            {
                if (!writeRegister(m_5ParamsRegisters[i], values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the device a random challenge and checks its answer against the one m_DefinedPSW
        /// gives (the first 8 bytes of SHA-256 over challenge and PSW). 0 when they match, 1 when
        /// not, -1 when no PSW is set, -2 when the device does not answer.
        /// </summary>
        public unsafe int Vnd_Check_HashCode()
        {
            int i;
            bool isSuccess = false;
            byte[] challenge = new byte[8];
            byte[] report = new byte[m_HidTouch.getFeatureByteLength()];
            if (m_DefinedPSW == null)
            {
                return -1;
            }
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(challenge);
            report[0] = REPORT_VENDOR_HASH;
            challenge.CopyTo(report, 1);
            if (!m_HidTouch.hid_set_feature(report))
            {
                return -2;
            }
            byte[] answer = m_HidTouch.hid_get_feature(REPORT_VENDOR_HASH, &isSuccess);
            if (!isSuccess)
            {
                return -2;
            }
            byte[] message = new byte[challenge.Length + m_DefinedPSW.Length];
            challenge.CopyTo(message, 0);
            m_DefinedPSW.CopyTo(message, challenge.Length);
            byte[] expected = System.Security.Cryptography.SHA256.Create().ComputeHash(message);
            for (i = 0; i < 8; i++)
            {
                if (answer[1 + i] != expected[i])
                {
                    return 1;
                }
            }
            return 0;
        }
    }
}
