/*
 * Captures the phone's screen by talking to the local ADB server over TCP and copying its
 * framebuffer reply into a stream the caller supplies. The request first selects the device by
 * serial number, then asks for the framebuffer service and reads until the server closes the
 * connection. The filled stream is what ADBFramebuffer.DoTranslate later parses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PelsaVia.mySystem
{
    public abstract class Screenshot
    {
        public abstract bool Save(Stream framebuffer);
    }

    class ADBPort : Screenshot
    {
        private string adb_ip = "127.0.0.1";

        private string adb_port;

        private string phone_serialno;

        /// <summary>
        /// Targets the ADB server on the loopback address; the port defaults to 5037.
        /// </summary>
        public ADBPort(string serialno, string port = "5037")//默认端口5037
        {
            phone_serialno = serialno;
            adb_port = port;
        }

        public override bool Save(Stream framebuffer)
        {
            bool result = false;
            byte[] bytes = new byte[8192];
            int received = 0;
            try
            {
                string reply;
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(adb_ip), int.Parse(adb_port));
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(remoteEP);
                    string transport = "host:transport:" + phone_serialno;
                    // ADB requests carry a four-digit hex length prefix: for serial "abc123" the
                    // 21-character transport string becomes "0015host:transport:abc123".
                    string request = string.Format("{0:X4}{1}", transport.Length, transport);
                    // The byte count equals request.Length only because the request is plain ASCII.
                    socket.Send(Encoding.Default.GetBytes(request), request.Length, SocketFlags.None);
                    // The reply to the transport request is read, but its content is not checked.
                    received = socket.Receive(bytes, bytes.Length, SocketFlags.None);//receive
                    if (received > 0)
                        reply = Encoding.Default.GetString(bytes);
                    // 0x000C is 12, the length of "framebuffer:".
                    request = "000Cframebuffer:";//send 000Cframebuffer
                    socket.Send(Encoding.Default.GetBytes(request), request.Length, SocketFlags.None);
                    // Writing starts at position 0, so the stream also holds the four-byte status
                    // that comes before the framebuffer header, which DoTranslate skips.
                    framebuffer.Position = 0L;
                    while ((received = socket.Receive(bytes, 0, bytes.Length, SocketFlags.None)) > 0)//receive
                        framebuffer.Write(bytes, 0, received);
                    if (framebuffer.Length < 1000L)
                        Debug.WriteLine(framebuffer.Length.ToString());
                    // True means only that no exception occurred; a short or empty reply still
                    // returns true.
                    result = true;
                }
                finally
                {
                    socket.Close();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ADBScreenshotError:" + ex.Message);
            }
            return result;
        }
    }
}
