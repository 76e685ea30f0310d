/*
 * Turns a raw framebuffer dump read from the phone into a WPF bitmap. TranslateFramebuffer sets a
 * two-step contract: DoTranslate parses the dump's header and pixel bytes into fields, and only
 * after that does Bitmap build a BitmapSource from them. ADBFramebuffer reads thirteen 32-bit
 * header fields after a four-byte lead-in and picks the pixel format from the bits-per-pixel
 * value. When the channel offsets show red stored first, it swaps red and blue so the bytes fit
 * Bgr32.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;


namespace PelsaVia.mySystem
{
    public abstract class TranslateFramebuffer
    {
        public abstract bool DoTranslate();

        public abstract BitmapSource Bitmap();
    }

    class ADBFramebuffer : TranslateFramebuffer
    {
        private Stream framebuffer;
        private PixelFormat pf = PixelFormats.Bgr32;

        private FramebufferInfo info = new FramebufferInfo();

        /// <summary>
        /// Either the caller's cache or, when that is null, an array allocated in DoTranslate;
        /// pixels are read into it and reordered in place.
        /// </summary>
        private byte[] buffer = null;

        private double dpiX = 192d;

        private double dpiY = 192d;

        /// <summary>
        /// The stream is owned from here on, because DoTranslate closes it.
        /// </summary>
        public ADBFramebuffer(System.IO.Stream source, ref byte[] cache)
        {
            buffer = cache;
            framebuffer = source;
        }

        public override bool DoTranslate()
        {
            BinaryReader binaryReader = null;
            // Skips the first four bytes; the 13 header ints then end at offset 56, where the
            // pixel data begins.
            framebuffer.Position = 4L;
            if (framebuffer.Length < 1000L)
                Debug.WriteLine(framebuffer.Length.ToString());
            try
            {
                if (framebuffer.CanRead)
                    binaryReader = new BinaryReader(framebuffer);
                else
                    return false;
                int[] header = new int[13];
                for (int i = 0; i < 13; i++)
                    header[i] = binaryReader.ReadInt32();
                info.version = header[0];
                info.bpp = header[1];
                info.size = header[2];
                info.width = header[3];
                info.height = header[4];
                info.red_offset = header[5];
                info.red_length = header[6];
                info.blue_offset = header[7];
                info.blue_length = header[8];
                info.green_offet = header[9];
                info.green_length = header[10];
                info.alpha_offset = header[11];
                info.alpha_length = header[12];
                // 16 bits per pixel selects Bgr565; any other value keeps Bgr32.
                if (info.bpp == 16)
                {
                    pf = PixelFormats.Bgr565;
                    dpiX = 128d;
                    dpiY = 128d;
                }
                // Bytes per row, rounded up: a 480-pixel row is (480*32+7)/8 = 1920 bytes in
                // Bgr32, or 960 in Bgr565.
                info.raw_stride = (info.width * pf.BitsPerPixel + 7) / 8;

                if (buffer == null)
                    buffer = new byte[framebuffer.Length - 56L];
                // A supplied cache must hold at least Length - 56 bytes; otherwise Read throws and
                // DoTranslate returns false.
                framebuffer.Read(buffer, 0, (int)framebuffer.Length - 56);
                // With red at offset 0 and blue at 16, pixels are stored R,G,B,A; swapping bytes 0
                // and 2 of each 4-byte pixel gives the B,G,R order that Bgr32 expects.
                if (info.red_offset == 0 && info.green_offet == 8 && info.blue_offset == 16)
                {
                    for (int i = 0; i < buffer.Length / 4; i++)
                    {
                        byte b = buffer[i * 4];
                        buffer[i * 4] = buffer[i * 4 + 2];
                        buffer[i * 4 + 2] = b;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("异常-----ADBFramebuffer：" + ex.Message);
            }
            finally
            {
                // Because the stream is closed here, DoTranslate can run only once per stream.
                if (binaryReader != null)
                    binaryReader.Close();
                if (framebuffer != null)
                    framebuffer.Close();
            }
            return false;
        }

        public override BitmapSource Bitmap()
        {
            try
            {
                // Must follow a successful DoTranslate; otherwise width, height and stride are
                // zero or stale, Create throws and the method returns null.
                return BitmapSource.Create(info.width, info.height, dpiX, dpiY, pf, null, buffer, info.raw_stride);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("异常-------------ADBFramebuffer.BitmapSource" + ex.Message);
            }

            return null;
        }
    }
}
