namespace ct_device
{
    /// <summary>
    /// A parameter read and written one at a time over the parameters interface.
    /// </summary>
    public class RandomAccessParameter
    {
        public string Name;
        public string Value;
        public bool UpToDate;
    }
}
