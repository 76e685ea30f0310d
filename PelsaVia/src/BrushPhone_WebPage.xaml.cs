/*
 * Hooks the chr control's navigation, load, external-link and download events; all but the
 * download handler only write to the debug log. A download picks a file name not yet taken in the
 * data path's APK folder. DownMission then wraps the URL in a DownloadProgress with its display
 * binding and starts a DownLoadProgressThread for it. The task goes to the front of both the main
 * window's list and DownloadProgressList.taskList, and only the newest task's binding forwards
 * progress to the main window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using PelsaVia.thread;
using PelsaVia.bind;
using PelsaVia.mySystem;
using PelsaVia.pages;
using AwesomiumSharp;
using AwesomiumSharp.Windows.Controls;

namespace PelsaVia
{
    /// <summary>
    /// BrushPhone_WebPage.xaml 的交互逻辑
    /// </summary>
    public partial class BrushPhone_WebPage : Page
    {
        #region 成员函数
        MainWindow mainPage;
        #endregion

        public BrushPhone_WebPage(MainWindow main)
        {
            this.InitializeComponent();
            mainPage = main;
            // chr is created by InitializeComponent, so its handlers can only be attached after
            // that call.
            chr.Download += new UrlEventHandler(chr_Download);//capture download event
            chr.LoadCompleted += new EventHandler(chr_LoadCompleted);
            chr.BeginNavigation += new BeginNavigationEventHandler(chr_BeginNavigation);
            chr.OpenExternalLink += new OpenExternalLinkEventHandler(chr_OpenExternalLinkEventHandler);
            
        }

        public void chr_BeginNavigation(object sender, BeginNavigationEventArgs e)
        {
            Debug.WriteLine("chr_BeginNavigation:" + e.Url.ToString());
        }

        public void chr_TargetUrlChanged(object sender, UrlEventArgs e)
        {
            Debug.WriteLine("chr_TargetUrlChanged:" + e.Url.ToString());
        }

        public void chr_Download(object sender, UrlEventArgs e)
        {
            Debug.WriteLine("chr_Download:" + e.Url.ToString());
            string url = e.Url.ToString();
            string baseName = Util.GetWebFileName(url);
            string fileName = baseName;
            string fileAllName = Util.GetWebFileAllName(url);
            string webEndName = Util.GetWebEndName(url);
            int n = 1;
            // Appends a counter until the name is free: if the URL gives base "app" and ending
            // ".apk" and app.apk exists, it tries app(1).apk, then app(2).apk, and so on.
            while (MyPath.SearchFile(MyPath.getDataPath() + "\\APK\\" + fileAllName))
            {
                fileName = baseName + "(" + n + ")";
                fileAllName = fileName + webEndName;
                n++;
            }
            // The name check runs after the search, and a rejected name ends the handler without
            // creating any task.
            if (string.IsNullOrEmpty(fileAllName) || fileAllName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Debug.WriteLine("chr_Download: invalid file name " + fileAllName);
                return;
            }
            DownMission(url, fileName, MyPath.getDataPath()+"\\APK\\" + fileAllName);
        }
        
        public void chr_LoadCompleted(object sender, EventArgs e)
        {
            Debug.WriteLine("chr_LoadCompleted");
        }

        public void chr_OpenExternalLinkEventHandler(object sender, OpenExternalLinkEventArgs e)
        {
            Debug.WriteLine("chr_OpenExternalLinkEventHandler:" + e.Url.ToString());
        }

        //创建下载任务
        public void DownMission(String url, String fileName, String fileAllName)
        {
            DownloadProgress pro = new DownloadProgress();
            pro.fuFrom = new FuFromBinding("0%", 0);
            pro.fuFrom.MyIcon = Util.FetchIcon(url);
            pro.url = url;
            DownLoadProgressThread th = new DownLoadProgressThread(pro, url, "", fileAllName);
            // Unloading the binding aborts the download thread through MyThread.stop.
            pro.fuFrom.unloadEvent += new UnLoadHandler(th.stop);

            // taskList[0] is the previous newest task; detaching it first leaves
            // mainPage.UpdataProgress fed only by the task added here.
            if (DownloadProgressList.taskList.Count() >= 1)
            {
                DownloadProgressList.taskList[0].fuFrom.updataProgressEvent -= new UpdataProgressHandler(mainPage.UpdataProgress);
            }
            pro.fuFrom.updataProgressEvent += new UpdataProgressHandler(mainPage.UpdataProgress);
            th.updataEvent += new UpdataHandler(pro.fuFrom.updata);
            pro.fuFrom.Name = fileName;//显示的名称
            // Both lists get the task before the thread starts, so it is already listed when
            // progress events arrive.
            mainPage.fuFrom.Insert(0, pro.fuFrom);//添加到页面
            DownloadProgressList.taskList.Insert(0, pro);//添加到集合
            th.start();
        }
    }
}
