/*
 * Wraps an Awesomium browser control (chr) that shows pages, hides a spinning lock overlay once a
 * real page has loaded, and turns specially tagged links into download tasks. Both link handlers
 * parse a name and an optional hash from the link, place the file in the data folder's APK or ROM
 * subfolder, reject names that escape that folder, and append a task to TaskList. The last queued
 * path and hash stay in fields so downComplete can check the finished file's MD5. changUrl and
 * Page_Loaded share url and oldUrl so each new address is loaded once.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AwesomiumSharp;
using PelsaVia.mySystem;
using System.Diagnostics;
using System.Windows.Media.Animation;

namespace PelsaVia
{
    /// <summary>
    /// Interaction logic for WebPage.xaml
    /// </summary>
    public partial class WebPage : Page
    {
        private string url = "http://home.example/blank.html";
        private string oldUrl = "";
        /// <summary>
        /// Set by chr_BeginNavigation; stays empty until the first navigation starts, which keeps
        /// the overlay shown.
        /// </summary>
        private string BeginNavigationUrl = "";
        private string urlHash = "";
        /// <summary>
        /// Path of the most recently queued file, shared by both link handlers and read by
        /// downComplete.
        /// </summary>
        private string downFileName = "";
        static Storyboard LockViewStoryboard;
        private BindingClass<string> Path;
        public BindingClass<string> LockView;
        public WebPage()
        {
            InitializeComponent();

            chr.Download += new AwesomiumSharp.UrlEventHandler(chr_Download);
            chr.LoadCompleted += new EventHandler(chr_LoadCompleted);
            chr.BeginNavigation += new BeginNavigationEventHandler(chr_BeginNavigation);
            chr.OpenExternalLink += new OpenExternalLinkEventHandler(chr_OpenExternalLinkEventHandler);
            //开始锁行为
            DoubleAnimation da = new DoubleAnimation();
            da.Name = "fan";
            da.From = 0;
            da.To = 359;
            da.Duration = TimeSpan.FromSeconds(0.8);
            da.RepeatBehavior = RepeatBehavior.Forever;
            LockViewStoryboard = new Storyboard();
            LockViewStoryboard.Children.Add(da);
            Storyboard.SetTargetName(this.image1, "fan");
            Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            LockViewStoryboard.Begin(this.image1, true);
            // The overlay visibility is bound as a string, so "Visible" and "Hidden" are the
            // values used.
            LockView = new BindingClass<string>(this.lockView, "Visible");
        }
        //当网页开始加载时
        public void chr_BeginNavigation(object sender, BeginNavigationEventArgs e)
        {
           BeginNavigationUrl = e.Url.ToString();
           Debug.WriteLine("chr_BeginNavigation:" + e.Url.ToString());
        }
        public void chr_TargetUrlChanged(object sender, UrlEventArgs e)
        {
            Debug.WriteLine("chr_TargetUrlChanged:" + e.Url.ToString());
        }

        //当网页下载文件时
        public void chr_Download(object sender, UrlEventArgs e)
        {
            Debug.WriteLine("chr_Download:" + e.Url.ToString());
            string link = e.Url;
            string[] strWords;
            string fileName = "";
            try
            {
                // The markers here are URL-encoded (%23 is '#'). Example:
                // "link%23name=<base64>%23hash=<md5>" splits into link, base64 name and hash; with
                // no hash marker only two parts remain, and a link with no name marker gives one
                // part and is skipped.
                strWords = link.Split("%23name=,%23hash=".Split(','), 4, StringSplitOptions.RemoveEmptyEntries);
                //名称不显示不做操作
                if (strWords.Count() >= 2)
                {
                    // Invalid base64 throws here and is caught below, so the link is dropped
                    // without a task.
                    byte[] bytes = Convert.FromBase64String(strWords[1]);
                    fileName = Encoding.Default.GetString(bytes);

                    string apkFolder = MyPath.getDataPath() + "\\APK\\";
                    string apkFile = apkFolder + fileName + ".apk";
                    // Resolving the path catches names such as "..\x", which would turn
                    // APK\..\x.apk into a file beside the APK folder; such links are ignored.
                    if (!IsInsideFolder(apkFolder, apkFile))
                    {
                        return;
                    }

                    // A link without a hash is queued with none, not with an earlier link's.
                    urlHash = "";
                    if (strWords.Count() >= 3)
                    {
                        urlHash = strWords[2];
                    }

                    downFileName = apkFile;
                    TaskList.Append(new ApkDownloadItem("", e.Url.ToString(), fileName, downFileName, urlHash), true);

                }
            }
            catch (Exception ee)
            {
                Debug.WriteLine("异常--------WebPage.chr_Download" + ee.Message);
            }
        }

        public void chr_LoadCompleted(object sender, EventArgs e)
        {
            // The overlay stays up while no navigation has begun or after the blank page loads.
            if (BeginNavigationUrl != "" && BeginNavigationUrl != "about:blank")
            {
                LockView.Value = "Hidden";
            }
            Debug.WriteLine("chr_LoadCompleted");
        }

        public void chr_OpenExternalLinkEventHandler(object sender, OpenExternalLinkEventArgs e)
        {
            string link = e.Url;
            string[] strWords;
            string fileName = "";
            try
            {
                // Same parsing as the download handler, but with literal '#' markers, and the file
                // is saved as a .zip in the ROM folder.
                strWords = link.Split("#name=,#hash=".Split(','), 4, StringSplitOptions.RemoveEmptyEntries);
                //名称不显示不做操作
                if (strWords.Count() >= 2)
                {
                    byte[] bytes = Convert.FromBase64String(strWords[1]);
                    fileName = Encoding.Default.GetString(bytes);
                    string romFolder = MyPath.getDataPath() + "\\ROM\\";
                    string romFile = romFolder + fileName + ".zip";
                    if (!IsInsideFolder(romFolder, romFile))
                    {
                        return;
                    }
                    urlHash = "";
                    if (strWords.Count() >= 3)
                    {
                        urlHash = strWords[2];
                    }
                    downFileName = romFile;
                    TaskList.Append(new RomDownloadItem(e.Url, downFileName, fileName, urlHash), true);
                }
            }
            catch (Exception ee)
            {
                Debug.WriteLine("异常--------WebPage.chr_OpenExternalLinkEventHandler" + ee.Message);
            }
        }

        /// <summary>
        /// Returns true only when the normalized path lies under folder, compared without regard to
        /// case. The appended separator stops a sibling such as APK2 from matching APK.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string baseFull = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(filePath);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rom下载完时自检
        /// </summary>
        public void downComplete()
        {
            // Uses the last queued file and hash, so it checks whichever link either handler
            // accepted most recently; when there is no hash, no message is shown.
            string md5 = FileMD5.MD5File(downFileName);
            if (urlHash != "")
            {
                if (md5 != urlHash)
                {
                    MessageBox.Show("下载文件损坏，请重新下载！");
                }
            }
        }

        /// <summary>
        /// 用于加载url
        /// </summary>
        /// <param name="url"></param>
        public void changUrl(string url)
        {
            if (url != "")
            {
                this.url = url;
            }
            // An empty argument reloads the stored address instead of clearing it.
            chr.LoadURL(this.url, "", "", "");
            this.oldUrl = url;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("开始显示网页信息" + chr.IsLoaded.ToString());
            // Loads only when url differs from the last loaded address, so showing the page again
            // does not reload the same content.
            if (oldUrl != url)
            {
                chr.LoadURL(url, "", "", "");
                oldUrl = url;
            }
        }


    

    }
}
