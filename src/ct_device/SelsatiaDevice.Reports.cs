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
            m_Image = new ushort[m_FrameWidth * m_FrameHeight];
            m_inBuffer = new byte[65];
        }

        /// <summary>
        /// Reads a new image from the device into m_Image: polled as buffer type 4 (image polling),
        /// else assembled from the 0x03 reports streamed on the custom interface. True once a
        /// whole image is in. False before ResizeArrays has allocated the image.
        /// </summary>
        public bool updateImageData()
        {
            if (m_Image == null)
            {
                return false;
            }
            if (m_ImagePolling)
            {
                ControllerSendCommand(m_HidTouch, 0x9f, 0x04);
                bool isSuccess = false;
                byte[] buffer = ControllerGetBuffer(ref isSuccess);
                if (!isSuccess || buffer.Length < 1 + m_Image.Length * 2 || buffer[0] != 4)
                {
                    return false;
                }
                Buffer.BlockCopy(buffer, 1, m_Image, 0, m_Image.Length * 2);
                raise_EventNewImage(this, EventArgs.Empty);
                return true;
            }

            while (rx_usb())
            {
                if (m_inBuffer[0] != 0x03)
                {
                    continue;
                }
                int first = m_inBuffer[1] | (m_inBuffer[2] << 8);
                int n = m_inBuffer[3];
                Buffer.BlockCopy(m_inBuffer, 4, m_Image, first * 2, n * 2);
                if (first + n == m_Image.Length)
                {
                    raise_EventNewImage(this, EventArgs.Empty);
                    return true;
                }
            }
            return false;
        }
    }
}
