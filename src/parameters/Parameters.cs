using System;

namespace parameters
{
    public class Parameters : IDisposable
    {
        public bool isEmpty() { throw new NotImplementedException(); }
        public void clear() { throw new NotImplementedException(); }
        public void UpdateConfiguration() { throw new NotImplementedException(); }
        public uint getMyUsbVid() { throw new NotImplementedException(); }
        public void setMyUsbVid(uint value) { throw new NotImplementedException(); }
        public uint getMyUsbPid() { throw new NotImplementedException(); }
        public void setMyUsbPid(uint value) { throw new NotImplementedException(); }
        public uint getMyUsbPid_DBG() { throw new NotImplementedException(); }
        public void setMyUsbPid_DBG(uint value) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
