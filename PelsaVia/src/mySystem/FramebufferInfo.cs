/*
 * Holds the header fields that describe a device screen capture: format version, bits per pixel,
 * data size, width and height, and for each colour channel its bit offset and length.
 */
namespace PelsaVia.mySystem
{
    /// <summary>
    /// adb framebuffer 头信息
    /// </summary>
    class FramebufferInfo
    {
        public int version;
        public int bpp;
        public int size;
        public int width;
        public int height;
        public int red_offset;
        public int red_length;
        public int blue_offset;
        public int blue_length;
        public int green_offet;
        public int green_length;
        public int alpha_offset;
        public int alpha_length;
        public int raw_stride;
    }
}
