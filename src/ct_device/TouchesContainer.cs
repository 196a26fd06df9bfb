using System;

namespace ct_device
{
    /// <summary>
    /// One touch point of a touch report.
    /// </summary>
    public struct TouchPoint
    {
        public byte ID;
        public float x;
        public float y;
        public int z;
        public ushort t;
        public bool tipsw;
        public ushort xu;
        public ushort yu;
    }

    /// <summary>
    /// The touch points of one touch report.
    /// </summary>
    public class TouchesContainer : IDisposable
    {
        public TouchPoint[] touches;
        public byte nTotal;
        public byte nMax;
        public ushort TimeStamp;

        public TouchesContainer(byte n)
        {
            throw new NotImplementedException();
        }

        public void Assign(TouchesContainer p_Source)
        {
            throw new NotImplementedException();
        }

        public void Assign_By_ID(TouchesContainer p_Source)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
