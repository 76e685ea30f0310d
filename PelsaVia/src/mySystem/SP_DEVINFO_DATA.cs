using System;
using System.Runtime.InteropServices;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// SetupAPI 的 SP_DEVINFO_DATA：4 (cbSize) + 16 (classGuid) + 4 (devInst) + 4 (reserved) = 28 字节
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SP_DEVINFO_DATA
    {
        public int cbSize;
        public Guid classGuid;
        public int devInst;
        public int reserved;
    }
}
