/*
 * Installs an APK from the local disk onto the phone as a two-step task: TakeIconLocal extracts
 * the package's name and icon, then InstallApk installs it. Each step's start handler hands that
 * step the data it needs, and each completion handler copies results back into the task's name,
 * icon and status labels. Before installing, the InstallApk start handler refreshes the phone's
 * free-space figures and picks SD card or internal storage, failing the task when neither has
 * room. A file whose name contains "tem" is deleted after a space failure or a successful install.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace PelsaVia.mySystem
{
    class APKLocalInstallItem : TaskItem
    {
        private TakeIconLocal task1 = null;
        private InstallApk task3 = null;
        /// <summary>
        /// Path of the APK on disk; it is also used for the size check and the temporary-file
        /// cleanup.
        /// </summary>
        protected string apkPath = "";

        public APKLocalInstallItem(string filePath, string taskName)
        {
            apkPath = filePath;
            Name = taskName;
            task1 = new TakeIconLocal();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            task3 = new InstallApk();
            task3.OnProgress += new ProgressHandler(task3_OnProgress);
            task3.OnStart += new ProgressHandler(task3_OnStart);
            task3.OnCompleted += new ProgressHandler(task3_OnCompleted);
            // Steps are added in this order, icon extraction first.
            List.Add(task1);
            List.Add(task3);
        }

        private void task2_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始检测空间";
        }

        public void task1_OnStart(ProgressItem Sender)
        {
            // The path is handed to TakeIconLocal only when that step starts.
            LabelValue = "开始取图标";
            ((TakeIconLocal)Sender).filePath = apkPath;
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "取图标完成";
            // Keeps the caller's task name when no package name was extracted.
            if (!string.IsNullOrEmpty(((TakeIconLocal)Sender).apkName))
            {
                Name = ((TakeIconLocal)Sender).apkName;
            }
            MyIcon = ((TakeIconLocal)Sender).bitmap;
            FBReport.Send("LocalInstallApk", Name);
        }

        private void task2_OnCompleted(ProgressItem Sender)
        {
            FileInfo fi = new FileInfo(apkPath);
            if (long.Parse(((CheckSize)Sender).SDCardUnUsed) - 2 * fi.Length / 1024 < 1000)
            {
                if (long.Parse(((CheckSize)Sender).PhoneUnUsed) - 2 * fi.Length / 1024 < 1000)
                {
                    Sender.Error = true;
                    Sender.ErrorMessage = "空间不足";
                    Sizes = Sender.ErrorMessage;
                    LabelValue = "安装失败";
                    Complete();

                    if (Path.GetFileNameWithoutExtension(apkPath).Contains("tem"))
                    {
                        File.Delete(apkPath);
                    }
                }
                else
                {
                    task3.installInSDCard = false;
                }
            }
            else
            {
                task3.installInSDCard = true;
            }
            task3.fileSize = fi.Length.ToString();
        }

        // 进度.
        private void task3_OnProgress(ProgressItem Sender)
        {

            // A zero maximum would divide by zero, so progress is shown as 0 instead.
            if (Sender.MaxValue != 0)
            {
                // The main window's bar follows this install only when Download.count is 1.
                if (Download.count == 1)
                {
                    MainWindow.ProgressBarValue.Value = (int)Sender.Position;
                    MainWindow.ProgressBarLabel.Value = "正在安装 " + Name;
                }
                SizeValue = (int)Sender.Position;
                // Percentage to two decimals: Position 37.5 of MaxValue 50 gives "75.00%".
                Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100, 2));
            }
            else
                SizeValue = 0;

        }
        public void task3_OnStart(ProgressItem Sender)
        {
            //进行本地安装前，首先对存储附件手机空间进行检测
            LabelValue = "开始检测空间";

            // Refreshes PhoneInfos before its free-space values are read; long.Parse throws if
            // they are empty or not numeric.
            CheckSizeClass.Inquiry();
            FileInfo fi = new FileInfo(apkPath);
            // Reserves twice the APK size, in the same units as Length / 1024, and needs 1000 left
            // over: a 52,428,800-byte file reserves 102,400, so 103,000 free leaves 600 and the
            // check moves on to internal storage.
            if (long.Parse(PhoneInfos.SDCardUnUsed) - 2 * fi.Length / 1024 < 1000)
            {
                if (long.Parse(PhoneInfos.PhoneUnUsed) - 2 * fi.Length / 1024 < 1000)
                {
                    Sender.Error = true;
                    Sender.ErrorMessage = "空间不足";
                    Sizes = Sender.ErrorMessage;
                    LabelValue = "安装失败";
                    // Marks the step failed and completes the whole task, then returns so no file
                    // path is handed to InstallApk.
                    Complete();

                    if (Path.GetFileNameWithoutExtension(apkPath).Contains("tem"))
                    {
                        File.Delete(apkPath);
                    }
                    return;
                }
                else
                {
                    task3.installInSDCard = false;
                }
            }
            else
            {
                task3.installInSDCard = true;
            }
            task3.fileSize = fi.Length.ToString();


            LabelValue = "安装中...";
            task3.fileAllName = apkPath;
        }
        private void task3_OnCompleted(ProgressItem Sender)
        {
            // Resets the main window's bar that task3_OnProgress drove when this was the only
            // download.
            if (Download.count == 1)
            {
                MainWindow.ProgressBarLabel.Value = "暂无下载任务";
                MainWindow.ProgressBarValue.Value = 0;
            }


            if (Sender.Error)
            {
                LabelValue = "安装失败";
                return;
            }
            LabelValue = "安装完成";
            // Only files with "tem" in the name are treated as temporary and removed after a
            // successful install.
            if (Path.GetFileNameWithoutExtension(((InstallApk)Sender).fileAllName).Contains("tem"))
            {
                File.Delete(((InstallApk)Sender).fileAllName);
            }
        }
    }
}
