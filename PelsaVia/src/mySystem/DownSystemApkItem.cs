/*
 * Task with one download step whose URL and target file are read from PhoneInfos when the step
 * starts; after a successful download with the file present, the whole file text is loaded into
 * PhoneInfos.apkHideListString.
 */
using System.IO;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 下载系统程序白名单到 PhoneInfos.apkhidelistfile 并载入 apkHideListString
    /// </summary>
    class DownSystemApkItem : TaskItem
    {
        private Download task1 = null;

        public DownSystemApkItem()
        {
            Name = "下载系统程序列表";
            task1 = new Download();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnProgress += new ProgressHandler(UpdateProgressMessage);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            List.Add(task1);
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "下载中...";
            task1.url = PhoneInfos.v2apkhidelist;
            task1.saveToFileName = PhoneInfos.apkhidelistfile;
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            // On error, or if the file is missing, apkHideListString keeps its previous value.
            if (!Sender.Error && File.Exists(PhoneInfos.apkhidelistfile))
            {
                // StreamReader honours a byte-order mark and otherwise reads the file as UTF-8.
                using (StreamReader sr = new StreamReader(PhoneInfos.apkhidelistfile))
                {
                    PhoneInfos.apkHideListString = sr.ReadToEnd();
                }
                LabelValue = "完成";
            }
            else
                LabelValue = "下载失败";
        }
    }
}
