// Stand-in for the Emgu.CV image library, which no registry here serves for net48 on this
// machine. It holds only what CM_HIKVision and its example use: 8-bit gray images wrapped
// over a frame buffer, and Mats that view that buffer or own a copy of it.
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
    /// <summary>
    /// An 8-bit, one-channel image: either its own pixels, or a view of memory that it does not
    /// own and that changes when that memory does.
    /// </summary>
    public class Mat : IDisposable
    {
        private byte[] m_Data;
        private IntPtr m_DataPointer;
        private readonly int m_Step;

        private Mat(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            m_Data = data;
        }

        internal Mat(int width, int height, int step, IntPtr dataPointer)
        {
            Width = width;
            Height = height;
            m_Step = step;
            m_DataPointer = dataPointer;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>The pixels, row after row, with no padding.</summary>
        public byte[] GetRawData()
        {
            if (m_Data != null)
                return (byte[])m_Data.Clone();
            if (m_DataPointer == IntPtr.Zero)
                throw new ObjectDisposedException("Mat");
            byte[] data = new byte[Width * Height];
            for (int y = 0; y < Height; y++)
                Marshal.Copy(m_DataPointer + y * m_Step, data, y * Width, Width);
            return data;
        }

        /// <summary>A copy that owns its pixels.</summary>
        public Mat Clone()
        {
            return new Mat(Width, Height, GetRawData());
        }

        public void Dispose()
        {
            m_Data = null;
            m_DataPointer = IntPtr.Zero;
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

        /// <summary>A Mat over the same memory; no pixel is copied.</summary>
        public Mat Mat
        {
            get { return new Mat(m_Width, m_Height, m_Stride, m_Scan0); }
        }
    }
}
