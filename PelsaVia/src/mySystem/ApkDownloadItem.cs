/*
 * Task that fetches an app's icon from the web and then downloads the app file, as a TakeIconWeb
 * step and a Download step added in that order to the task's List. Each step's URL, target path
 * and SHA-1 are set in its OnStart handler rather than at construction. Download progress is
 * mirrored to the task's own size fields and to MainWindow's shared progress bar and label, which
 * are reset when the download ends whether or not it failed.
 */
using System;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 下载应用：先取网络图标，再把 url 下载到 savePath（data\APK），由“安装本地应用”安装
    /// </summary>
    class ApkDownloadItem : TaskItem
    {
        private TakeIconWeb task1 = null;
        private Download task2 = null;
        protected string iconUrl = "";
        protected string taskUrl = "";
        protected string filePath = "";
        protected string fileSha1 = "";

        public ApkDownloadItem(string iconUrl, string fUrl, string taskName, string fPath, string sha1)
        {
            this.iconUrl = iconUrl;
            this.taskUrl = fUrl;
            this.filePath = fPath;
            this.fileSha1 = sha1;
            this.Name = taskName;

            task1 = new TakeIconWeb();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);

            task2 = new Download();
            task2.OnProgress += new ProgressHandler(task2_OnProgress);
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);

            this.List.Add(task1);
            this.List.Add(task2);
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "开始取图标";
            task1.url = iconUrl;
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            this.LabelValue = "取图标完成";
            this.MyIcon = task1.bitmap;
        }

        private void task2_OnProgress(ProgressItem Sender)
        {
            // A percentage is computed only when the total size is known, since with MaxValue 0 it
            // would not be a number; otherwise just SizeValue is zeroed. Example: Position 512 of
            // MaxValue 2048 gives "25.00%".
            if (Sender.MaxValue != 0d)
            {
                // The cast drops any fractional part of the position.
                MainWindow.ProgressBarValue.Value = (int)Sender.Position;
                this.SizeValue = (int)Sender.Position;
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2));
            }
            else this.SizeValue = 0;
        }

        private void task2_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "下载中...";
            MainWindow.ProgressBarLabel.Value = "正在下载 " + Name;
            task2.saveToFileName = filePath;
            task2.url = taskUrl;
            task2.sha1 = fileSha1;
        }

        private void task2_OnCompleted(ProgressItem Sender)
        {
            // Complete is called only on error; the success branch just updates the label.
            if (Sender.Error)
            {
                this.LabelValue = Sender.ErrorMessage;
                this.Complete();
            }
            else
            {
                this.LabelValue = "下载完成";
            }
            // The shared bar and label are reset on both outcomes so they do not keep a stale
            // download.
            MainWindow.ProgressBarLabel.Value = "暂无下载任务";
            MainWindow.ProgressBarValue.Value = 0;
        }
    }
}
