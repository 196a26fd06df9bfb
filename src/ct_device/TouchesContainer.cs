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

        /// <summary>
        /// Holds n touch points.
        /// </summary>
        public TouchesContainer(byte n)
        {
            touches = new TouchPoint[n];
            nMax = n;
        }

        /// <summary>
        /// Copies the touches of p_Source into this container, index by index.
        /// </summary>
        public void Assign(TouchesContainer p_Source)
        {
            Array.Copy(p_Source.touches, touches, Math.Min(nMax, p_Source.nMax));
            nTotal = p_Source.nTotal;
            TimeStamp = p_Source.TimeStamp;
        }

        /// <summary>
        /// Clears this container and puts each touch of p_Source that has an ID at index ID - 1.
        /// </summary>
        public void Assign_By_ID(TouchesContainer p_Source)
        {
            Array.Clear(touches, 0, nMax);
            foreach (TouchPoint touch in p_Source.touches)
            {
                if (touch.ID != 0)
                {
                    touches[touch.ID - 1] = touch;
                }
            }
            nTotal = p_Source.nTotal;
            TimeStamp = p_Source.TimeStamp;
        }

        /// <summary>
        /// Releases the touch points.
        /// </summary>
        public void Dispose()
        {
            touches = null;
        }
    }
}
