/*
 * Takes a screenshot of the connected Android device through the local adb server and shows it on
 * the PhonePage. run first calls Updata on the calling thread. Updata sends a transport request
 * and a framebuffer request over TCP, reads the reply, parses its header into fields and copies
 * the raw pixels. run then hands Updata2 to the phoneCenter dispatcher, which swaps colour bytes
 * if needed, builds a BitmapSource and sizes the view. The two methods share state only through
 * the header fields and the pixels array, so Updata must run first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PelsaVia.mySystem;

namespace PelsaVia.thread
{
    internal class PhoneChangeThread : MyThread
    {
        private PhonePage phonePage;
        private static BitmapSource bitmap;
        private byte[] pixels;
        private int version;
        private int bpp;
        private int size;
        private int xWidth;
        private int yHeight;
        private int red_offset;
        private int red_length;
        private int blue_offset;
        private int blue_length;
        private int green_offet;
        private int green_length;
        private int alpha_offset;
        private int alpha_length;
        private PixelFormat pf = PixelFormats.Bgr32;
        private int rawStride;
        public PhoneChangeThread(PhonePage page)
        {
            this.phonePage = page;
            // 8388608 bytes hold 2097152 pixels of 4 bytes each, enough for 1080 × 1920 = 2073600
            // pixels.
            pixels = new byte[8388608];
        }
        public override void run()
        {


            Updata();
            phonePage.phoneCenter.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(Updata2));
            Debug.WriteLine("1111");
        }
        public void Updata()
        {
            Debug.WriteLine("begin update");
            Socket sk = null;
            try
            {
                // The capture is skipped when get-serialno output begins with "un", as adb's
                // "unknown" does when no device is attached.
                if (!(DosCommandOutput.ADBExec("get-serialno", 0, true)).StartsWith("un"))
                {
                    Debug.WriteLine("333");
                    IPEndPoint ip = new IPEndPoint(IPAddress.Parse("127.0.0.1"), int.Parse("5037"));
                    sk = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sk.Connect(ip);
                    // Requests carry their length as four hex digits: "framebuffer:" is 12
                    // characters, 0x000C; "host:transport:" is followed by the serial, of any
                    // length, e.g. 0x001F for a 16-character serial.
                    string framebufferRequest = "000Cframebuffer:";
                    string transportRequest = "host:transport:" + DosCommandOutput.ADBExec("get-serialno", 0, true).Trim("\n\r".ToCharArray());
                    transportRequest = string.Format("{0:X4}{1}", transportRequest.Length, transportRequest);
                    byte[] buffer = new byte[8388608];
                    sk.Send(Encoding.Default.GetBytes(transportRequest), transportRequest.Length, SocketFlags.None);
                    int len;
                    try
                    {
                        // The reply to the transport request is read before framebuffer: is sent,
                        // and the server handles that request on the same connection.
                        len = sk.Receive(buffer, buffer.Length, SocketFlags.None);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("w3" + e.Message);
                    }
                    string transportReply = Encoding.Default.GetString(buffer);


                    sk.Send(Encoding.Default.GetBytes(framebufferRequest), framebufferRequest.Length, SocketFlags.None);
                    int offset = 0;
                    do
                    {
                        // Reads until the server closes the connection and Receive returns 0,
                        // adding chunks of at most 1048576 bytes at offset.
                        len = sk.Receive(buffer, offset, Math.Min(1048576, buffer.Length - offset), SocketFlags.None);
                        offset += len;
                    } while (len > 0);

                    int[] header = new int[13];
                    MemoryStream ms = new MemoryStream(buffer);
                    // The first 4 bytes are the adb status word, so the header starts at 4; 13
                    // four-byte ints end at 4 + 52 = 56, where the pixels begin.
                    ms.Position = 4;
                    BinaryReader br = new BinaryReader(ms);

                    for (int i = 0; i < 13; i++)
                        header[i] = br.ReadInt32();
                    version = header[0];
                    bpp = header[1];
                    size = header[2];
                    xWidth = header[3];
                    yHeight = header[4];
                    red_offset = header[5];
                    red_length = header[6];
                    blue_offset = header[7];
                    blue_length = header[8];
                    green_offet = header[9];
                    green_length = header[10];
                    alpha_offset = header[11];
                    alpha_length = header[12];

                    //数组拷贝替换有用字节
                    rawStride = (xWidth * pf.BitsPerPixel + 7) / 8;
                    // Copies 8388552 bytes from offset 56, whatever the real image size is. The
                    // stride assumes 4 bytes per pixel: a width of 720 gives (720 × 32 + 7) / 8 =
                    // 2880.
                    Array.Copy(buffer, 56, pixels, 0, pixels.Length - 56);

                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("w1" + e.ToString());
            }
            finally
            {
                // Closed also when the connection to the adb server fails.
                if (sk != null) sk.Close();
            }
            Debug.WriteLine("end update");
        }
        public void Updata2()
        {
            #region 颠倒RGB为BGR
            // Red at bit 0, green at 8 and blue at 16 means bytes arrive as R, G, B, A; swapping
            // bytes 0 and 2 of each 4-byte pixel gives the B, G, R order that Bgr32 expects.
            if (red_offset == 0 && green_offet == 8 && blue_offset == 16)
            {
                byte red;
                for (int i = 0; i < pixels.Length / 4; i++)
                {
                    red = pixels[i * 4];
                    pixels[i * 4] = pixels[i * 4 + 2];
                    pixels[i * 4 + 2] = red;
                }
            }
            #endregion
            Debug.WriteLine(xWidth + "-----------" + yHeight);
            // A width of 0 means no header has been parsed, so no bitmap is built.
            if (xWidth == 0)
                return;
            bitmap = BitmapSource.Create(
         xWidth,
         yHeight,
         192,
         192,
         pf,
         null,
         pixels,
        rawStride);
            
            // The view is scaled to about 40% of the screen size; 720 × 1280 gives 288 × 515.84.
            phonePage.phoneCenter.Width = xWidth * 0.4;
            phonePage.phoneCenter.Height = yHeight * 0.403;

            phonePage.PhoneSourceCenter.Value = bitmap;
        }
    }
}
