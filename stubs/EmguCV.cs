// Stand-in for the Emgu.CV image library, which no registry here serves for net48 on this
// machine. It holds only what CM_HIKVision and its example use: 8-bit gray images wrapped
// over a frame buffer and copied into a Mat.
using System;
using System.Runtime.InteropServices;

namespace Emgu.CV.Structure
{
    /// <summary>One gray channel.</summary>
    public struct Gray
    {
    }
}

namespace Emgu.CV
{
    /// <summary>An owned 8-bit, one-channel image buffer.</summary>
    public class Mat : IDisposable
    {
        private byte[] m_Data;

        public Mat(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            m_Data = data;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>The pixels, row after row, with no padding.</summary>
        public byte[] GetRawData()
        {
            if (m_Data == null)
                throw new ObjectDisposedException("Mat");
            return (byte[])m_Data.Clone();
        }

        public void Dispose()
        {
            m_Data = null;
        }
    }

    /// <summary>An image over memory that it does not own; only one byte per pixel is held.</summary>
    public class Image<TColor, TDepth>
    {
        private readonly int m_Width, m_Height, m_Stride;
        private readonly IntPtr m_Scan0;

        public Image(int width, int height, int stride, IntPtr scan0)
        {
            m_Width = width;
            m_Height = height;
            m_Stride = stride;
            m_Scan0 = scan0;
        }

        /// <summary>A copy of the pixels, so the Mat outlives the memory that it was read from.</summary>
        public Mat Mat
        {
            get
            {
                byte[] data = new byte[m_Width * m_Height];
                for (int y = 0; y < m_Height; y++)
                    Marshal.Copy(m_Scan0 + y * m_Stride, data, y * m_Width, m_Width);
                return new Mat(m_Width, m_Height, data);
            }
        }
    }
}
