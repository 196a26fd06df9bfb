using System;

namespace BriteFen
{
    /// <summary>
    /// Panel-shift calibration. Targets and received points are in touch-panel units (the raw
    /// 0..0x7FFF xu/yu of the touches); the shift maps an averaged point P onto its target T as
    /// T - C = A (P - C) + B, C the centre of the panel (TP_Width / 2, TP_Height / 2). A00..A11 are
    /// fixed point with 16384 as 1.0, B0 and B1 panel units, the angle degrees.
    /// </summary>
    public partial class DeviceParameters
    {
        private int[,] m_TargetedXY = new int[0, 2];
        private int[,] m_ReceivedXY = new int[1024, 2];
        private double[,] m_AveragedXY = new double[0, 2];
        private ushort m_TouchesReceived;
        private bool m_CatchTouch;
        private short[] m_PanelShift = new short[6];
        private float m_PanelAngle;
        private float[] m_TP_Offset = new float[2];

        /// <summary>
        /// Prepares p_NbOfSpots targets at the cell centres of a grid over the panel (as many
        /// columns as the square root of their number, rounded up, filled row by row), and as
        /// many averaged points.
        /// </summary>
        public void InitSequence(int p_NbOfSpots)
        {
            int cols = (int)Math.Ceiling(Math.Sqrt(p_NbOfSpots));
            m_TargetedXY = new int[p_NbOfSpots, 2];
            m_AveragedXY = new double[p_NbOfSpots, 2];
            m_TouchesReceived = 0;
            for (int i = 0; i < p_NbOfSpots; i++)
            {
                m_TargetedXY[i, 0] = (2 * (i % cols) + 1) * 0x7FFF / (2 * cols);
                m_TargetedXY[i, 1] = (2 * (i / cols) + 1) * 0x7FFF / (2 * ((p_NbOfSpots + cols - 1) / cols));
            }
        }

        /// <summary>
        /// true empties ReceivedXY and starts catching the touches that the host reads; false stops.
        /// </summary>
        public void set_CatchTouch(bool value)
        {
            if (value)
            {
                m_TouchesReceived = 0;
            }
            m_CatchTouch = value;
        }

        /// <summary>
        /// Called by DotNetDll.ControllerGetTouches after each successful read: while catching,
        /// each touch that the read reported (ID not 0), whatever its tip switch, adds its raw
        /// position to ReceivedXY, while there is room.
        /// </summary>
        internal void CatchTouches()
        {
            ct_device.TouchPoint[] touches = m_Device.dll_m_Touches.touches;
            for (int i = 0; m_CatchTouch && i < touches.Length && m_TouchesReceived < m_ReceivedXY.GetLength(0); i++)
            {
                if (touches[i].ID != 0)
                {
                    set_m_ReceivedXY(m_TouchesReceived++, touches[i].xu, touches[i].yu);
                }
            }
        }

        public ushort get_m_TouchesReceived()
        {
            return m_TouchesReceived;
        }

        public void set_m_TouchesReceived(ushort value)
        {
            m_TouchesReceived = value;
        }

        public int get_m_TargetedXY_Length()
        {
            return m_TargetedXY.GetLength(0);
        }

        public unsafe void get_m_TargetedXY(int index, int* ptX, int* ptY)
        {
            *ptX = m_TargetedXY[index, 0];
            *ptY = m_TargetedXY[index, 1];
        }

        public void set_m_TargetedXY(int index, int ptX, int ptY)
        {
            m_TargetedXY[index, 0] = ptX;
            m_TargetedXY[index, 1] = ptY;
        }

        public int get_m_ReceivedXY_Length()
        {
            return m_ReceivedXY.GetLength(0);
        }

        public unsafe void get_m_ReceivedXY(int index, int* ptX, int* ptY)
        {
            *ptX = m_ReceivedXY[index, 0];
            *ptY = m_ReceivedXY[index, 1];
        }

        public void set_m_ReceivedXY(int index, int ptX, int ptY)
        {
            m_ReceivedXY[index, 0] = ptX;
            m_ReceivedXY[index, 1] = ptY;
        }

        public unsafe void get_m_AveragedXY(int index, double* ptX, double* ptY)
        {
            *ptX = m_AveragedXY[index, 0];
            *ptY = m_AveragedXY[index, 1];
        }

        public void set_m_AveragedXY(int index, double ptX, double ptY)
        {
            m_AveragedXY[index, 0] = ptX;
            m_AveragedXY[index, 1] = ptY;
        }

        /// <summary>
        /// AveragedXY[index] becomes the mean of the TouchesReceived first points of ReceivedXY
        /// (NaN when there are none, which PanelShift_Cal then refuses).
        /// </summary>
        public void ComputeSequence(int index)
        {
            double x = 0, y = 0;
            for (int k = 0; k < m_TouchesReceived; k++)
            {
                x += m_ReceivedXY[k, 0];
                y += m_ReceivedXY[k, 1];
            }
            set_m_AveragedXY(index, x / m_TouchesReceived, y / m_TouchesReceived);
        }

        /// <summary>
        /// Least-squares fit of the shift over the first p_NbOfSpots averaged points and targets;
        /// false (the last result kept) when the points lie on one line, as fewer than 3 always do.
        /// The angle is that of the rotation nearest to A.
        /// </summary>
        public bool PanelShift_Cal(int p_NbOfSpots, int p_TP_Width, int p_TP_Height)
        {
            double mu0 = 0, mu1 = 0, mv0 = 0, mv1 = 0, sxx = 0, sxy = 0, syy = 0, t00 = 0, t01 = 0, t10 = 0, t11 = 0;
            for (int i = 0; i < p_NbOfSpots; i++)
            {
                mu0 += m_AveragedXY[i, 0] / p_NbOfSpots;
                mu1 += m_AveragedXY[i, 1] / p_NbOfSpots;
                mv0 += (double)m_TargetedXY[i, 0] / p_NbOfSpots;
                mv1 += (double)m_TargetedXY[i, 1] / p_NbOfSpots;
            }
            for (int i = 0; i < p_NbOfSpots; i++)
            {
                double u0 = m_AveragedXY[i, 0] - mu0, u1 = m_AveragedXY[i, 1] - mu1;
                double v0 = m_TargetedXY[i, 0] - mv0, v1 = m_TargetedXY[i, 1] - mv1;
                sxx += u0 * u0;
                sxy += u0 * u1;
                syy += u1 * u1;
                t00 += v0 * u0;
                t01 += v0 * u1;
                t10 += v1 * u0;
                t11 += v1 * u1;
            }
            double det = sxx * syy - sxy * sxy;
            if (!(det > 1e-9 * (sxx + syy) * (sxx + syy)))
            {
                return false;
            }
            double a00 = (t00 * syy - t01 * sxy) / det, a01 = (t01 * sxx - t00 * sxy) / det;
            double a10 = (t10 * syy - t11 * sxy) / det, a11 = (t11 * sxx - t10 * sxy) / det;
            double c0 = p_TP_Width / 2.0, c1 = p_TP_Height / 2.0;
            m_PanelShift = new short[] { (short)Math.Round(a00 * 16384), (short)Math.Round(a01 * 16384),
                (short)Math.Round(a10 * 16384), (short)Math.Round(a11 * 16384),
                (short)Math.Round(mv0 - c0 - a00 * (mu0 - c0) - a01 * (mu1 - c1)),
                (short)Math.Round(mv1 - c1 - a10 * (mu0 - c0) - a11 * (mu1 - c1)) };
            m_PanelAngle = (float)(Math.Atan2(a10 - a01, a00 + a11) * 180 / Math.PI);
            return true;
        }

        public unsafe void PanelShift_CalResult(short* A00, short* A01, short* A10, short* A11, short* B0, short* B1, float* Angle)
        {
            *A00 = m_PanelShift[0];
            *A01 = m_PanelShift[1];
            *A10 = m_PanelShift[2];
            *A11 = m_PanelShift[3];
            *B0 = m_PanelShift[4];
            *B1 = m_PanelShift[5];
            *Angle = m_PanelAngle;
        }

        /// <summary>
        /// The offset of the inverse shift (P - C = A^-1 (T - C) - A^-1 B), -A^-1 B, as a fraction
        /// of the panel's width and height; false (the last result kept) when A is singular.
        /// </summary>
        public bool PanelShift_Inverse(short A00, short A01, short A10, short A11, short B0, short B1, int p_TP_Width, int p_TP_Height)
        {
            double det = (double)A00 * A11 - (double)A01 * A10;
            if (det == 0)
            {
                return false;
            }
            m_TP_Offset[0] = (float)((A01 * (double)B1 - A11 * (double)B0) * 16384 / det / p_TP_Width);
            m_TP_Offset[1] = (float)((A10 * (double)B0 - A00 * (double)B1) * 16384 / det / p_TP_Height);
            return true;
        }

        public unsafe void PanelShift_InvResult(float* TP_OffsetX, float* TP_OffsetY)
        {
            *TP_OffsetX = m_TP_Offset[0];
            *TP_OffsetY = m_TP_Offset[1];
        }
    }
}
