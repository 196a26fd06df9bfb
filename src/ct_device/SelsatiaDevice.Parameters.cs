using System;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        public bool ControllerGetParams()
        {
            throw new NotImplementedException();
        }

        public bool ControllerSendParams()
        {
            throw new NotImplementedException();
        }

        public bool readRandomAccessParameter(RandomAccessParameter p_Parameter)
        {
            throw new NotImplementedException();
        }

        public bool writeRandomAccessParameter(RandomAccessParameter p_Parameter)
        {
            throw new NotImplementedException();
        }
    }
}
