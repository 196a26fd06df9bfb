using System.Text;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        /// <summary>
        /// Reads the device's parameter table (feature report 0xC4 of the touch interface) into
        /// m_HeadedParameters, one index at a time.
        /// </summary>
        public unsafe bool ControllerGetParams()
        {
            bool isSuccess = false;
            byte[] reply;
            for (int i = 0; i < m_HeadedParameters.m_Parameters.Length; i++)
            {
                reply = ParamsReport(1, i, "");
                if (reply == null || m_HidTouch.hid_set_feature(reply) == false)
                {
                    return false;
                }
                reply = m_HidTouch.hid_get_feature(0xC4, &isSuccess);
                if (isSuccess == false || reply[1] + (reply[2] << 8) != i)
                {
                    return false;
                }
                m_HeadedParameters.m_Parameters[i].Value = Encoding.UTF8.GetString(reply, 4, reply[3]);
            }
            return true;
        }

        /// <summary>
        /// Writes m_HeadedParameters into the device's parameter table, index and text each.
        /// </summary>
        public bool ControllerSendParams()
        {
            for (int i = 0; i < m_HeadedParameters.m_Parameters.Length; i++)
            {
                byte[] report = ParamsReport(2, i, m_HeadedParameters.m_Parameters[i].Value);
                if (report == null || m_HidTouch.hid_set_feature(report) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A 0xC4 report: op 1 selects the index for reading, op 2 writes its text. Null when it
        /// does not fit (or the touch interface is not open).
        /// </summary>
        private byte[] ParamsReport(byte p_Op, int p_Index, string p_Text)
        {
            byte[] text = Encoding.UTF8.GetBytes(p_Text);
            byte[] report = new byte[m_HidTouch.getFeatureByteLength()];
            if (5 + text.Length > report.Length)
            {
                return null;
            }
            report[0] = 0xC4;
            report[1] = p_Op;
            report[2] = (byte)p_Index;
            report[3] = (byte)(p_Index >> 8);
            report[4] = (byte)text.Length;
            text.CopyTo(report, 5);
            return report;
        }

        /// <summary>
        /// Reads the named parameter's value and up-to-date flag from the device (feature report
        /// 0xD0 of the params interface); false when the device does not have it.
        /// </summary>
        public unsafe bool readRandomAccessParameter(RandomAccessParameter p_Parameter)
        {
            bool isSuccess = false;
            byte[] report = RandomAccessReport(1, p_Parameter);
            if (report == null || m_HidParams.hid_set_feature(report) == false)
            {
                return false;
            }
            report = m_HidParams.hid_get_feature(0xD0, &isSuccess);
            if (isSuccess == false || report[1] != 1)
            {
                return false;
            }
            p_Parameter.UpToDate = report[2] != 0;
            p_Parameter.Value = Encoding.UTF8.GetString(report, 4, report[3]);
            return true;
        }

        /// <summary>
        /// Writes the parameter's value and up-to-date flag to the device under its name.
        /// </summary>
        public bool writeRandomAccessParameter(RandomAccessParameter p_Parameter)
        {
            byte[] report = RandomAccessReport(2, p_Parameter);
            return report != null && m_HidParams.hid_set_feature(report);
        }

        /// <summary>
        /// A 0xD0 report: op 1 selects the name for reading, op 2 writes the value. Null when it
        /// does not fit (or no params interface is open).
        /// </summary>
        private byte[] RandomAccessReport(byte p_Op, RandomAccessParameter p_Parameter)
        {
            byte[] name = Encoding.UTF8.GetBytes(p_Parameter.Name);
            byte[] value = Encoding.UTF8.GetBytes(p_Op == 2 ? p_Parameter.Value : "");
            byte[] report = new byte[m_HidParams.getFeatureByteLength()];
            if (5 + name.Length + value.Length > report.Length)
            {
                return null;
            }
            report[0] = 0xD0;
            report[1] = p_Op;
            report[2] = (byte)(p_Parameter.UpToDate ? 1 : 0);
            report[3] = (byte)name.Length;
            name.CopyTo(report, 4);
            report[4 + name.Length] = (byte)value.Length;
            value.CopyTo(report, 5 + name.Length);
            return report;
        }
    }
}
