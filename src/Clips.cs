using System.Windows.Forms;

namespace itask
{
    class Clips
    {
        public static string getClip()
        {
            return Clipboard.GetText();
        }

        public static void setClip(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
