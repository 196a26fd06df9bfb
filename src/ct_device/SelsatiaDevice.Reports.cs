using System;

namespace ct_device
{
    public partial class SelsatiaDevice
    {
        /// <summary>
        /// Allocates the image (FrameWidth x FrameHeight) and the custom-interface buffer.
        /// </summary>
        public void ResizeArrays()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a new image from the device into m_Image.
        /// </summary>
        public bool updateImageData()
        {
            throw new NotImplementedException();
        }
    }
}
