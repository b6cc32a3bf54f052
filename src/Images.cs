using System;
using System.Drawing;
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
            return image.Width;
        }

        public static int getHeight()
        {
            return image.Height;
        }

        // 取图片某点颜色, as "#RRGGBB"
        public static string getColor(int x, int y)
        {
            Color color = ((Bitmap)image).GetPixel(x, y);
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string getBase64(string format)
        {
            return ImageToBase64(image, format);
        }

        /// <summary>
        /// Stretches the image to the given size.
        /// </summary>
        public static void resize(int width, int height)
        {
            replace(new Bitmap(image, width, height));
        }

        public static void writeColor(int x, int y, string color)
        {
            ((Bitmap)image).SetPixel(x, y, Util.color(color));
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

        public static void crop(int x, int y, int width, int height)
        {
            replace(((Bitmap)image).Clone(new Rectangle(x, y, width, height), image.PixelFormat));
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
            image.Save(path, formatOf(Path.GetExtension(path)));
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
            using (FileStream stream = File.OpenRead(path))
            {
                return copyOf(stream);
            }
        }

        public static Icon ImageToIcon(Image image)
        {
            return Icon.FromHandle(new Bitmap(image, 32, 32).GetHicon());
        }

        public static string ImageToBase64(Image image, string format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, formatOf(format));
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static Image base64ToImage(string text)
        {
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

        // Flips a clone: Mono's libgdiplus does not flip a bitmap that a Graphics has drawn on
        // (a capture, a resize, a loaded copy).
        private static void flip(RotateFlipType type)
        {
            Bitmap res = ((Bitmap)image).Clone(new Rectangle(0, 0, image.Width, image.Height), image.PixelFormat);
            res.RotateFlip(type);
            replace(res);
        }

        private static ImageFormat formatOf(string name)
        {
            switch (name.TrimStart('.').ToLower())
            {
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
            return ImageFormat.Png;
        }

        private static void replace(Image next)
        {
            if (null != image && image != next)
            {
                image.Dispose();
            }
            image = next;
        }
    }
}
