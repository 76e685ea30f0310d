/*
 * Sends synthetic mouse-move messages across the notification-area toolbar. run walks the window
 * class chain from the taskbar down to the toolbar and reads the toolbar's client size. It then
 * posts WM_MOUSEMOVE on a 5-pixel grid over the whole area. If the toolbar is not found, the sweep
 * is skipped, and any exception is only written to debug output.
 */
using System;
using System.Runtime.InteropServices;

namespace PelsaVia.thread
{
    /// <summary>
    /// 清理托盘：下载引擎退出后托盘里会留下它的图标，
    /// 鼠标从托盘工具栏上划过一遍，Windows 就会去掉已失效的图标
    /// </summary>
    class CutTrayThread : MyThread
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private const uint WM_MOUSEMOVE = 0x0200;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public override void run()
        {
            try
            {
                // Shell_TrayWnd → TrayNotifyWnd → SysPager → ToolbarWindow32 是托盘图标所在的工具栏
                IntPtr tray = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
                tray = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
                tray = FindWindowEx(tray, IntPtr.Zero, "SysPager", null);
                tray = FindWindowEx(tray, IntPtr.Zero, "ToolbarWindow32", null);
                // Only the handle at the end of the chain is checked; without it there is nothing
                // to sweep.
                if (tray == IntPtr.Zero) return;
                RECT rect;
                GetClientRect(tray, out rect);
                // A client rectangle starts at (0, 0), so Right and Bottom are its width and
                // height.
                for (int x = 0; x < rect.Right; x += 5)
                {
                    for (int y = 0; y < rect.Bottom; y += 5)
                    {
                        // lParam holds client coordinates with y in the high word and x in the low
                        // word, so x=10, y=5 is sent as 0x0005000A.
                        SendMessage(tray, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) | x));
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("异常----------CutTrayThread：" + e.ToString());
            }
        }
    }
}
