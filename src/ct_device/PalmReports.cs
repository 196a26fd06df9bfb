namespace ct_device
{
    /// <summary>
    /// One palm region of a palm report (buffer type 8).
    /// </summary>
    public struct PalmRegion_v2
    {
        public byte ID;
        public byte State;
        public ushort C0;
        public ushort R0;
        public ushort C1;
        public ushort R1;
        public ushort Area;
        public bool IsValid;
    }

    /// <summary>
    /// One palm cluster of a palm report (buffer type 7).
    /// </summary>
    public struct PalmCluster
    {
        public byte ID;
        public byte State;
        public ushort C0;
        public ushort R0;
        public ushort C1;
        public ushort R1;
    }

    /// <summary>
    /// One water region of a palm report (buffer type 9).
    /// </summary>
    public struct PalmWater
    {
        public byte ID;
        public byte State;
        public ushort C0;
        public ushort R0;
        public ushort C1;
        public ushort R1;
    }
}
