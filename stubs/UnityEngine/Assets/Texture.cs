// Stand-in for Unity's Texture and Texture2D (the engine is not available here).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        protected int w;
        protected int h;

        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        // ARGB pixels, bottom row first, as Unity stores them.
        private int[] argb;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The format and mipmap arguments are ignored in this stub, unlike Unity, which builds the
        /// texture in the given format and with mipmaps when asked; here every texture holds 32-bit
        /// ARGB pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
        }

        private void Resize(int width, int height)
        {
            w = System.Math.Max(0, width);
            h = System.Math.Max(0, height);
            argb = new int[w * h];
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data)))
                {
                    Resize(bmp.Width, bmp.Height);
                    var lk = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(lk.Scan0 + lk.Stride * (h - 1 - y), argb, y * w, w);
                    }
                    bmp.UnlockBits(lk);
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            if (w == 0 || h == 0)
            {
                return null;
            }
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            using (var ms = new MemoryStream())
            {
                var lk = bmp.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(argb, y * w, lk.Scan0 + lk.Stride * (h - 1 - y), w);
                }
                bmp.UnlockBits(lk);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
