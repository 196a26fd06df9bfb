using System;
using System.Collections.Generic;
using System.Globalization;

namespace parameters
{
    /// <summary>
    /// The loaded configuration's parameter set and the USB IDs used to find the device.
    /// </summary>
    public class Parameters : IDisposable
    {
        /// <summary>
        /// The loaded entries; those with a table index are the same objects as in HeadedParameters.
        /// </summary>
        public List<Parameter> m_Parameters = new List<Parameter>();
        private uint m_MyUsbVid = 0x0F0F;
        private uint m_MyUsbPid = 0x0001;
        private uint m_MyUsbPid_DBG = 0x0002;

        public bool isEmpty() { return m_Parameters.Count == 0; }
        public void clear() { m_Parameters.Clear(); }

        /// <summary>
        /// Takes the USB IDs from the set's "Vendor ID" and "Product ID" entries when it has them.
        /// </summary>
        public void UpdateConfiguration()
        {
            uint value;
            foreach (Parameter p in m_Parameters)
            {
                if (p.Name == "Vendor ID" && ToUInt(p.Value, out value))
                {
                    m_MyUsbVid = value;
                }
                else if (p.Name == "Product ID" && ToUInt(p.Value, out value))
                {
                    m_MyUsbPid = value;
                }
            }
        }

        /// <summary>
        /// Reads a parameter text as a number: "0x" hexadecimal or decimal.
        /// </summary>
        public static bool ToUInt(string p_Text, out uint p_Value)
        {
            bool hex = p_Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            return uint.TryParse(hex ? p_Text.Substring(2) : p_Text, hex ? NumberStyles.HexNumber : NumberStyles.None,
                                 CultureInfo.InvariantCulture, out p_Value);
        }

        public uint getMyUsbVid() { return m_MyUsbVid; }
        public void setMyUsbVid(uint value) { m_MyUsbVid = value; }
        public uint getMyUsbPid() { return m_MyUsbPid; }
        public void setMyUsbPid(uint value) { m_MyUsbPid = value; }
        public uint getMyUsbPid_DBG() { return m_MyUsbPid_DBG; }
        public void setMyUsbPid_DBG(uint value) { m_MyUsbPid_DBG = value; }
        public void Dispose() { }
    }
}
