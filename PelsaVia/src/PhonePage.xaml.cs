/*
 * Shows a phone frame picture and a live capture of the connected device's screen. On load the
 * frame is chosen from the device IDs, a first capture starts, and a timer asks for more captures.
 * Each capture is an ADBScreenshot that fills a shared buffer and calls OnRefresh, which sizes and
 * publishes the bitmap and clears the in-progress marker. Unloading stops the timer and resets the
 * frame to the default connected image.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PelsaVia.mySystem;
using PelsaVia.thread;
using System.IO;
using System.Windows.Media.Animation;

namespace PelsaVia
{
    /// <summary>
    /// PhonePage.xaml 的交互逻辑
    /// </summary>
    public partial class PhonePage : Page
    {
        /// <summary>
        /// Bound to the frame image control through a path string; PhoneSourceCenter feeds the
        /// centre control with the captured bitmap.
        /// </summary>
        public BindingClass<string> PhoneSource;
        public BindingClass<BitmapSource> PhoneSourceCenter;
        private Timer TimerItem;

        /// <summary>
        /// A 4194304-byte buffer handed by ref to every capture instead of allocating one each
        /// time.
        /// </summary>
        byte[] texture_buffer = new byte[4194304];

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            // A frame is only looked up when a vendor ID is known; its name is the VID and PID
            // joined together.
            if (!string.IsNullOrEmpty(PhoneInfos.VID))
            {
                changePhone(PhoneInfos.VID + PhoneInfos.PID);
            }

            // A capture that never reported back is forgotten here, before the new capture sets
            // its own marker.
            screenshot = null;
            TimerCallback tcb = TimerTask;
            // Fires first after 3000 ms, then every 7000 ms, on a thread-pool thread.
            TimerItem = new Timer(tcb, null, 3000, 7000);

            // Starts a capture at once instead of waiting for the timer's first tick.
            RefreshPhoneScreen();
        }
        private void RefreshPhoneScreen()
        {
            // A non-null screenshot marks a capture in progress, so captures never overlap.
            if (screenshot == null)
            {
                screenshot = new ADBScreenshot(phoneCenter.Dispatcher, ref texture_buffer);
                screenshot.OnRefresh += OnRefresh;
                screenshot.start();
            }
        }
        ADBScreenshot screenshot = null;
        private void OnRefresh(TranslateFramebuffer trans)
        {
            try
            {
                BitmapSource pic;
                if ((pic = trans.Bitmap()) != null)
                {
                    // Example: an 800 by 480 capture shows at 320 by about 193.4.
                    phoneCenter.Width = pic.PixelWidth * 0.40;
                    phoneCenter.Height = pic.PixelHeight * 0.403;

                    PhoneSourceCenter.Value = pic;
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine("异常-------PhonePage：" + ex.Message);
            }
            finally
            {
                // Cleared even on failure, so the timer can start the next capture.
                screenshot = null;
            }
        }


        private void TimerTask(object StateObj)
        {
            if (GlobalVariableClass.IsStop)
            {
                // Once the global stop flag is set, the timer disposes itself and no further
                // captures start.
                TimerItem.Dispose();
                return;
            }
            if (screenshot == null) RefreshPhoneScreen();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            TimerItem.Dispose();

            // An empty name restores the default connected image.
            changePhone("");
            PhoneSourceCenter.Value = null;
        }
        public PhonePage()
        {
            InitializeComponent();

            PhoneSource = new BindingClass<string>(phone, "/PelsaVia;component/image/已连接/已链接1.png");

            PhoneSourceCenter = new BindingClass<BitmapSource>(phoneCenter, null);
        }
        ~PhonePage()
        {
        }
        /// <summary>
        /// Picks the frame image path for a device name, trying embedded resources first and a file
        /// under the working directory's data\image folder as a fallback.
        /// </summary>
        public void changePhone(string name)
        {
            if (name != "")
            {
                String destFile;
                try
                {
                    destFile = Directory.GetCurrentDirectory() + @"\data\image\HTCSensationXE.png";
                    // For this one ID, when no model is cached and the local picture exists, the
                    // model is read over adb shell and cached with CR and LF trimmed.
                    if ((name.ToLower() == "0bb40c86") && string.IsNullOrWhiteSpace(PhoneInfos.Model) && File.Exists(destFile))
                    {
                        string model = DosCommandOutput.ADBShell("getprop ro.product.model", 0, true);
                        PhoneInfos.Model = model.Trim(new char[] { '\r', '\n' });
                    }
                    // Any model containing this text uses the local file instead of an embedded
                    // resource.
                    if (!string.IsNullOrWhiteSpace(PhoneInfos.Model) && (PhoneInfos.Model.IndexOf("HTC Sensation XE") >= 0) && File.Exists(destFile))
                    {
                        PhoneSource.Value = destFile;
                    }
                    else
                    {
                        // The returned stream is never used; if the lookup throws, the catch below
                        // tries a file instead.
                        System.Windows.Resources.StreamResourceInfo frameResource =
                             Application.GetResourceStream(new Uri(@"image/机型框/" + name + @".png", UriKind.Relative));
                        PhoneSource.Value = "/PelsaVia;component/image/机型框/" + name + ".png";
                    }
                }
                catch (Exception)
                {
                    // When no such file exists, the frame is set to null and no frame is shown.
                    destFile = Directory.GetCurrentDirectory() + @"\data\image\" + name + ".png";
                    if (File.Exists(destFile))
                        PhoneSource.Value = destFile;
                    else
                        PhoneSource.Value = null;
                }
            }
            else
            {
                PhoneSource.Value = "/PelsaVia;component/image/已连接/已链接1.png";
            }
        }
    }
}
