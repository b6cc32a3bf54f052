using System.Windows.Forms;

namespace itask
{
    class Keyboards
    {
        public static void send(string keys)
        {
            SendKeys.Send(keys);
        }

        public static void sendWait(string keys)
        {
            SendKeys.SendWait(keys);
        }
    }
}
