using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace itask
{
    internal class Screens
    {
        [DllImport("user32.dll")]
        private static extern void LockWorkStation();

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        private static extern uint GetPixel(IntPtr hdc, int nXPos, int nYPos);

        public static string getWidth()
        {
            return "" + Screen.PrimaryScreen.Bounds.Width;
        }
        public static string getHeight()
        {
            return "" + Screen.PrimaryScreen.Bounds.Height;
        }
        public static void lockScreen() {
            LockWorkStation();
        }
        // 取屏幕某点颜色
        public static string getColor(int x, int y)
        {
            // A null window handle gives the device context of the whole screen; it must be
            // released after use.
            IntPtr hdc = GetDC(System.IntPtr.Zero);
            uint pixel = GetPixel(hdc, x, y);
            ReleaseDC(System.IntPtr.Zero, hdc);
            // GetPixel returns a COLORREF laid out as 0x00BBGGRR, so red is the low byte. For
            // 0x00336699, red is 0x99, green 0x66 and blue 0x33, giving "#996633".
            Color color = Color.FromArgb((int)(pixel & 0x000000FF),
                    (int)(pixel & 0x0000FF00) >> 8, (int)(pixel & 0x00FF0000) >> 16);
            return ColorTranslator.ToHtml(color);
        }
        public static void captureScreen()
        {
            // Only the primary screen is captured, starting from its top-left corner.
            int width = Screen.PrimaryScreen.Bounds.Width;
            int height = Screen.PrimaryScreen.Bounds.Height;
            Image image = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(image);
            graphics.CopyFromScreen(new Point(0,0), new Point(0,0), new Size(width, height));
            graphics.Dispose();
            // The bitmap is handed on, not disposed; its owner is whatever holds Images.image.
            Images.image = image;
        }
    }
}
