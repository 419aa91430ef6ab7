// Stand-in for MVTec HALCON's iconic objects (HObject, HImage): no vision engine behind them.
// An image keeps its width, height and one byte plane per channel; every other object is empty.
using System;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message)
        {
        }
    }

    public class HObject : IDisposable
    {
        internal int Width;
        internal int Height;
        internal byte[][] Channels;
        private GCHandle[] pinned;

        public HObject()
        {
        }

        internal HObject(int width, int height, byte[][] channels)
        {
            SetImage(width, height, channels);
        }

        internal bool IsImage
        {
            get { return Channels != null; }
        }

        internal void SetImage(int width, int height, byte[][] channels)
        {
            Dispose();
            Width = width;
            Height = height;
            Channels = channels;
        }

        internal IntPtr[] Pin()
        {
            if (pinned == null)
            {
                pinned = new GCHandle[Channels.Length];
                for (int c = 0; c < Channels.Length; c++)
                    pinned[c] = GCHandle.Alloc(Channels[c], GCHandleType.Pinned);
            }
            return Array.ConvertAll(pinned, p => p.AddrOfPinnedObject());
        }

        /// <summary>
        /// Dispose only frees the pins that Pin made; the width, height and channel data stay, so
        /// the object is still an image afterwards, unlike HALCON, where Dispose releases the
        /// object's data.
        /// </summary>
        public void Dispose()
        {
            if (pinned != null)
            {
                foreach (GCHandle handle in pinned)
                    handle.Free();
                pinned = null;
            }
        }
    }

    public class HImage : HObject
    {
        public HImage()
        {
        }

        public void GenImage1(HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            HObject image;
            HOperatorSet.GenImage1(out image, type, width, height, pixelPointer);
            SetImage(image.Width, image.Height, image.Channels);
        }

        public void GenImage3(HTuple type, HTuple width, HTuple height, HTuple pixelPointerRed, HTuple pixelPointerGreen, HTuple pixelPointerBlue)
        {
            HObject image;
            HOperatorSet.GenImage3(out image, type, width, height, pixelPointerRed, pixelPointerGreen, pixelPointerBlue);
            SetImage(image.Width, image.Height, image.Channels);
        }

        public void GenImageInterleaved(HTuple pixelPointer, HTuple colorFormat, HTuple originalWidth, HTuple originalHeight, HTuple alignment, HTuple type, HTuple imageWidth, HTuple imageHeight, HTuple startRow, HTuple startColumn, HTuple bitsPerChannel, HTuple bitShift)
        {
            HObject image;
            HOperatorSet.GenImageInterleaved(out image, pixelPointer, colorFormat, originalWidth, originalHeight, alignment, type, imageWidth, imageHeight, startRow, startColumn, bitsPerChannel, bitShift);
            SetImage(image.Width, image.Height, image.Channels);
        }
    }
}
