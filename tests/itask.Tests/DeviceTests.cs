using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static itask.Tests.Project;

namespace itask.Tests
{
    public class HttpTests
    {
        [Fact]
        public void GetPostAndSaveTalkToTheServer()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Thread serving = new Thread(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    HttpListenerContext c = server.GetContext();
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    byte[] answer = Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " " + c.Request.Headers["X-Test"] + " " + body);
                    c.Response.OutputStream.Write(answer, 0, answer.Length);
                    c.Response.Close();
                }
            });
            serving.Start();
            string url = "http://127.0.0.1:" + port;
            string file = Path.GetTempFileName();
            Globals.setGlobal("H_URL", url);
            Assert.True(run(task("http",
                "HTTP GET|H_GET|${H_URL}/a|utf-8|X-Test: one",
                "HTTP POST|H_POST|${H_URL}/b|k=v|utf-8",
                "HTTP SAVE|H_SAVE|${H_URL}/c|" + file)));
            serving.Join(5000);
            server.Stop();
            Assert.Equal("GET /a one ", Globals.getGlobal("H_GET"));
            Assert.Equal("POST /b  k=v", Globals.getGlobal("H_POST"));
            Assert.Equal("true", Globals.getGlobal("H_SAVE"));
            Assert.Equal("GET /c  ", File.ReadAllText(file));
        }
    }

    public class DesktopTests
    {
        [Fact]
        public void ClipboardAndKeysReachTheDesktop()
        {
            Assert.True(run(task("clip", "GLOBAL WRITE|C_IN|copied ${C_N}", "CLIP WRITE|${C_IN}", "CLIP READ|C_OUT")));
            Assert.Equal("copied ", Globals.getGlobal("C_OUT"));

            load("", "", "<scene><name>sKeys</name><props></props><units><unit type=\"TEXTBOX\"><name>box</name><props></props></unit></units></scene>",
                task("keysShow", "SCENE CREATE|sKeys", "SCENE SHOW|sKeys")
                + task("keys", "SCENE READ|K_WINDOW|sKeys|handle", "WINDOW WRITE|${K_WINDOW}|active", "UNIT WRITE|sKeys|box|focus|true", "KEY WAIT|ab", "KEY WRITE|c"));
            Assert.True(Tasks.performTask("keysShow"));
            pump(300);
            Assert.True(Tasks.performTask("keys"));
            pump(300);
            Assert.Equal("abc", Forms.readUnit("sKeys", "box", "text"));
            Forms.destroyScene("sKeys");
        }

        [Fact]
        public void ImagesAreLoadedReadChangedAndSaved()
        {
            string dir = Path.Combine(Path.GetTempPath(), "itask-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string png = Path.Combine(dir, "in.png");
            using (Bitmap b = new Bitmap(4, 2))
            {
                b.SetPixel(0, 0, Color.Red);
                b.SetPixel(3, 1, Color.Blue);
                b.Save(png, ImageFormat.Png);
            }
            Assert.True(run(task("image",
                "IMAGE LOAD|" + png,
                "IMAGE READ|size|I_SIZE",
                "IMAGE READ|color|I_C0|0|0",
                "IMAGE WRITE|flip|x",
                "IMAGE READ|color|I_C1|3|0",
                "IMAGE WRITE|flip|Y",
                "IMAGE READ|color|I_C2|3|1",
                "IMAGE WRITE|color|1|1|#00FF00",
                "IMAGE READ|color|I_C3|1|1",
                "IMAGE WRITE|crop|1|0|3|2",
                "IMAGE READ|width|I_W",
                "IMAGE READ|base64|I_B64|png",
                "IMAGE WRITE|size|8|6",
                "IMAGE WRITE|width|5",
                "IMAGE READ|height|I_H",
                "IMAGE SAVE|" + dir + "/out.jpg",
                "IMAGE WRITE|base64|${I_B64}",
                "IMAGE READ|size|I_SIZE2",
                "IMAGE DESTROY")));
            Assert.Equal("4,2", Globals.getGlobal("I_SIZE"));
            Assert.Equal("#FF0000", Globals.getGlobal("I_C0"));
            Assert.Equal("#FF0000", Globals.getGlobal("I_C1"));
            Assert.Equal("#FF0000", Globals.getGlobal("I_C2"));
            Assert.Equal("#00FF00", Globals.getGlobal("I_C3"));
            Assert.Equal("3", Globals.getGlobal("I_W"));
            Assert.Equal("6", Globals.getGlobal("I_H"));
            Assert.Equal("3,2", Globals.getGlobal("I_SIZE2"));
            using (Image saved = Image.FromFile(dir + "/out.jpg"))
            {
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
                Assert.Equal(new Size(5, 6), saved.Size);
            }
            Assert.False(run(task("imageGone", "IMAGE READ|width|I_W")));
        }

        [Fact]
        public void ScreenIsMeasuredAndCaptured()
        {
            Assert.True(run(task("screen", "SCREEN READ|width|SC_W", "SCREEN READ|HEIGHT|SC_H", "SCREEN READ|capture", "IMAGE READ|size|SC_SIZE")));
            Assert.Equal(Globals.getGlobal("SC_W") + "," + Globals.getGlobal("SC_H"), Globals.getGlobal("SC_SIZE"));
            Assert.True(int.Parse(Globals.getGlobal("SC_W")) > 0);
        }

        [Fact]
        public void WavMediaIsPlayedAndStopped()
        {
            string wav = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 800); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(800); w.Write(new byte[800]);
            }
            Assert.True(run(task("wav", "MEDIA PLAY|" + wav, "MEDIA READ|M_FILE|file", "MEDIA READ|M_LEN|LENGTH", "MEDIA PAUSE", "MEDIA RESUME", "MEDIA STOP")));
            Assert.Equal(wav, Globals.getGlobal("M_FILE"));
            Assert.Equal("0", Globals.getGlobal("M_LEN"));
        }
    }

    public class MonitorTests
    {
        [Fact]
        public void MonitorsWriteTheirGlobalsAndFireProfiles()
        {
            string wlan = Path.GetTempFileName();
            File.WriteAllText(wlan, "office,40\nhome,80,connected\n");
            Environment.SetEnvironmentVariable("ITASK_WLAN", wlan);
            load("<monitor>DEVICE_POINTING</monitor><monitor>TIMES</monitor><monitor>WIFI</monitor><monitor>SCREEN</monitor><monitor>VERSION</monitor><monitor>BOOT</monitor>",
                profile("mBoot", "BOOT", "=", "true", "mBootTask") + profile("mTimes", "TIMES", "ALL", "", "mTimesTask"), "",
                task("mBootTask", "GLOBAL WRITE|M_BOOTED|yes") + task("mTimesTask", "GLOBAL WRITE|M_TICKED|${TIMES}"));
            Monitors.start();
            Monitors.tick();
            Environment.SetEnvironmentVariable("ITASK_WLAN", null);
            Assert.Equal("yes", Globals.getGlobal("M_BOOTED"));
            Assert.Equal("1.0.0.0", Globals.getGlobal("VERSION"));
            Assert.Matches("^\\d\\d:\\d\\d:\\d\\d$", Globals.getGlobal("TIMES"));
            Assert.Equal(Globals.getGlobal("TIMES"), Globals.getGlobal("M_TICKED"));
            Assert.Equal("home\n80", Globals.getGlobal("WIFI"));
            Assert.Equal(Screen.PrimaryScreen.Bounds.Width + "x" + Screen.PrimaryScreen.Bounds.Height, Globals.getGlobal("SCREEN"));
        }
    }
}
