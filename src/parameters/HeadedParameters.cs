namespace parameters
{
    public class HeadedParameters
    {
        public Parameter[] m_Parameters;
    }
}
