namespace parameters
{
    /// <summary>
    /// The parameter table exchanged with the device: 256 entries by index, entries 199 to 207
    /// the identification header (see DotNetDll.set_Identify_Value).
    /// </summary>
    public class HeadedParameters
    {
        public Parameter[] m_Parameters;

        public HeadedParameters()
        {
            m_Parameters = new Parameter[256];
            for (int i = 0; i < m_Parameters.Length; i++)
            {
                m_Parameters[i] = new Parameter();
                m_Parameters[i].Name = "";
                m_Parameters[i].Value = "";
            }
        }
    }
}
