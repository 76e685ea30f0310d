/*
 * Wraps one file download as a task item. On start it resolves the real download address from the
 * given URL, fills in the download step and reports it. On completion it updates the label and
 * resets the main window's shared progress bar.
 */
using PelsaVia.bind;
using System;
using System.Windows;

namespace PelsaVia.mySystem
{
    class RomDownloadItem:TaskItem
    {
        private Download task1 = null;
        protected string taskUrl = "";
        protected string filePath = "";
        protected String fileSha1 = "";

        public RomDownloadItem(string fUrl, string fPath,string taskName,string sha1)
        {
           
            this.taskUrl = fUrl;
            this.filePath = fPath;
            this.fileSha1 = sha1;
            this.Name = taskName;

            task1 = new Download();
            task1.OnProgress += new ProgressHandler(task1_OnProgress);
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);

            this.List.Add(task1);
        }

        /// <summary>
        /// Writes the raw Position to the main window's shared bar; a zero MaxValue resets only
        /// SizeValue.
        /// </summary>
        private void task1_OnProgress(ProgressItem Sender)
        {
            if (Sender.MaxValue != 0d)
            {
                MainWindow.ProgressBarValue.Value = (int)Sender.Position;
                this.SizeValue = (int)Sender.Position;
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2));
            }
            else this.SizeValue = 0;
        }

        public void task1_OnStart(ProgressItem Sender) {
            this.LabelValue = "分析中...";
            string httpUrl = Util.Fetch(taskUrl, 5000, "UTF-8");
            // An empty reply fails the step before any download fields are set, and Completed is
            // set here directly.
            if (string.IsNullOrEmpty(httpUrl))
            {
                task1.Error = true;
                task1.ErrorMessage = "下载信息无法获取";
                task1.Completed = true;
            }
            else
            {
                this.LabelValue = "下载中...";
                MainWindow.ProgressBarLabel.Value = "正在下载 " + Name;
                task1.saveToFileName = filePath;
                task1.url = httpUrl;
                task1.sha1 = fileSha1;

                // Reports the ROM name under DownRom only once a download address has been
                // obtained.
                FBReport.Send("DownRom",Name);
            }
            
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            // Only a failure completes the item from here, with the error text as its label.
            // Either way, the shared bar and its label are reset.
            if (Sender.Error)
            {
                this.LabelValue = Sender.ErrorMessage;
                this.Complete();
            }
            else
            {
                this.LabelValue = "下载完成";                
            }
            MainWindow.ProgressBarLabel.Value = "暂无下载任务";
            MainWindow.ProgressBarValue.Value = 0;
        }
    }
}
