using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace itask
{
    /// <summary>
    /// Holds one current image (loaded, decoded or captured by Screens) and edits it in place.
    /// Format names are png, jpeg (jpg), bmp, gif and tiff (tif), any case.
    /// </summary>
    internal class Images
    {
        public static Image image = null;

        public static void load(string path)
        {
            replace(GetImage(path));
        }

        public static int getWidth()
        {
            return current().Width;
        }

        public static int getHeight()
        {
            return current().Height;
        }

        // 取图片某点颜色, as "#RRGGBB"
        public static string getColor(int x, int y)
        {
            Color color = bitmap().GetPixel(x, y);
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string getBase64(string format)
        {
            return ImageToBase64(current(), format);
        }

        /// <summary>
        /// Stretches the image to the given size.
        /// </summary>
        public static void resize(int width, int height)
        {
            replace(scale(current(), width, height));
        }

        public static void writeColor(int x, int y, string color)
        {
            bitmap().SetPixel(x, y, Util.color(color));
        }

        // Mirrors left to right.
        public static void flipX()
        {
            flip(RotateFlipType.RotateNoneFlipX);
        }

        // Mirrors top to bottom.
        public static void flipY()
        {
            flip(RotateFlipType.RotateNoneFlipY);
        }

        /// <summary>
        /// Keeps the rectangle at (x, y) of the given size, which must lie inside the image.
        /// </summary>
        public static void crop(int x, int y, int width, int height)
        {
            Bitmap source = bitmap();
            Rectangle rect = new Rectangle(x, y, width, height);
            if (width <= 0 || height <= 0 || !new Rectangle(0, 0, source.Width, source.Height).Contains(rect))
            {
                throw new ArgumentOutOfRangeException("crop", "rectangle " + rect + " is not inside the image " + source.Width + "x" + source.Height);
            }
            replace(source.Clone(rect, source.PixelFormat));
        }

        public static void loadFromBase64(string text)
        {
            replace(base64ToImage(text));
        }

        /// <summary>
        /// The format comes from the extension, e.g. a.jpg is saved as JPEG.
        /// </summary>
        public static void save(string path)
        {
            current().Save(path, formatOf(Path.GetExtension(path)));
            Logger.Debug(typeof(Images), "image saved to " + path);
        }

        public static void clear()
        {
            replace(null);
        }

        /// <summary>
        /// Reads the file into a bitmap in memory, so the file is not held open and can be
        /// overwritten, e.g. by save.
        /// </summary>
        public static Image GetImage(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return copyOf(stream);
            }
        }

        /// <summary>
        /// A 32x32 icon of the image, e.g. for a window's title bar. The icon is built as an .ico
        /// in memory (one 32-bit image), so no icon handle needs freeing.
        /// </summary>
        public static Icon ImageToIcon(Image image)
        {
            const int SIZE = 32;
            using (Bitmap small = scale(image, SIZE, SIZE))
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                int maskRow = (SIZE + 31) / 32 * 4;
                int pixels = SIZE * SIZE * 4;
                // Directory: reserved, type 1 (icon), one entry.
                w.Write((short)0);
                w.Write((short)1);
                w.Write((short)1);
                // Entry: width, height, no palette, reserved, planes, bits, data size, offset.
                w.Write((byte)SIZE);
                w.Write((byte)SIZE);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((short)1);
                w.Write((short)32);
                w.Write(40 + pixels + maskRow * SIZE);
                w.Write(22);
                // BITMAPINFOHEADER; the height counts the colour rows and the mask rows.
                w.Write(40);
                w.Write(SIZE);
                w.Write(SIZE * 2);
                w.Write((short)1);
                w.Write((short)32);
                w.Write(0);
                w.Write(pixels + maskRow * SIZE);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                // Colour rows bottom-up as BGRA, then the mask (1 = transparent), also bottom-up.
                for (int y = SIZE - 1; y >= 0; y--)
                {
                    for (int x = 0; x < SIZE; x++)
                    {
                        Color c = small.GetPixel(x, y);
                        w.Write(c.B);
                        w.Write(c.G);
                        w.Write(c.R);
                        w.Write(c.A);
                    }
                }
                for (int y = SIZE - 1; y >= 0; y--)
                {
                    byte[] row = new byte[maskRow];
                    for (int x = 0; x < SIZE; x++)
                    {
                        if (0 == small.GetPixel(x, y).A)
                        {
                            row[x / 8] |= (byte)(0x80 >> (x % 8));
                        }
                    }
                    w.Write(row);
                }
                w.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }

        public static string ImageToBase64(Image image, string format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, formatOf(format));
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Also takes a data URI ("data:image/png;base64,...").
        /// </summary>
        public static Image base64ToImage(string text)
        {
            text = text.Trim();
            if (text.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(text.IndexOf(',') + 1);
            }
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                return copyOf(stream);
            }
        }

        // A decoded image needs its stream for as long as it lives; a copy does not.
        private static Image copyOf(Stream stream)
        {
            using (Image decoded = Image.FromStream(stream))
            {
                return new Bitmap(decoded);
            }
        }

        // Drawn from a copy with the edge pixels repeated PAD pixels outward, so the border keeps
        // its colour: libgdiplus ignores the wrap mode and fades the border to transparent.
        private static Bitmap scale(Image source, int width, int height)
        {
            const int PAD = 2;
            int w = source.Width;
            int h = source.Height;
            Bitmap res = new Bitmap(width, height);
            using (Bitmap padded = new Bitmap(w + 2 * PAD, h + 2 * PAD))
            {
                using (Graphics g = Graphics.FromImage(padded))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(source, new Rectangle(PAD, PAD, w, h), 0, 0, w, h, GraphicsUnit.Pixel);
                }
                for (int x = 0; x < w + 2 * PAD; x++)
                {
                    int from = Math.Min(w - 1, Math.Max(0, x - PAD)) + PAD;
                    for (int i = 0; i < PAD; i++)
                    {
                        padded.SetPixel(x, i, padded.GetPixel(from, PAD));
                        padded.SetPixel(x, h + PAD + i, padded.GetPixel(from, h + PAD - 1));
                    }
                }
                for (int y = 0; y < h + 2 * PAD; y++)
                {
                    int from = Math.Min(h - 1, Math.Max(0, y - PAD)) + PAD;
                    for (int i = 0; i < PAD; i++)
                    {
                        padded.SetPixel(i, y, padded.GetPixel(PAD, from));
                        padded.SetPixel(w + PAD + i, y, padded.GetPixel(w + PAD - 1, from));
                    }
                }
                using (Graphics g = Graphics.FromImage(res))
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(padded, new Rectangle(0, 0, width, height), PAD, PAD, w, h, GraphicsUnit.Pixel, attributes);
                }
            }
            return res;
        }

        // Flips a clone: Mono's libgdiplus does not flip a bitmap that a Graphics has drawn on
        // (a capture, a resize, a loaded copy).
        private static void flip(RotateFlipType type)
        {
            Bitmap source = bitmap();
            Bitmap res = source.Clone(new Rectangle(0, 0, source.Width, source.Height), source.PixelFormat);
            res.RotateFlip(type);
            replace(res);
        }

        private static ImageFormat formatOf(string name)
        {
            switch ((name ?? "").Trim().TrimStart('.').ToLower())
            {
                case "png":
                    return ImageFormat.Png;
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                case "tif":
                case "tiff":
                    return ImageFormat.Tiff;
            }
            throw new ArgumentException("unknown image format[" + name + "]");
        }

        private static Image current()
        {
            if (null == image)
            {
                throw new InvalidOperationException("no image loaded");
            }
            return image;
        }

        // The current image as a Bitmap, for pixel access.
        private static Bitmap bitmap()
        {
            Image img = current();
            if (!(img is Bitmap))
            {
                replace(new Bitmap(img));
            }
            return (Bitmap)image;
        }

        private static void replace(Image next)
        {
            Image old = image;
            image = next;
            if (null != old && old != next)
            {
                old.Dispose();
            }
        }
    }
}
