namespace parameters
{
    /// <summary>
    /// One entry of a parameter set.
    /// </summary>
    public class Parameter
    {
        public string Name;
        public string Value;
    }
}
