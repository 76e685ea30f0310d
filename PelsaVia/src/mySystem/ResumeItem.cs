/*
 * Restores a phone backup in three steps kept in List: a root check, a download of the phone's
 * flash package, and a BackupAction that runs restore.bat with the backup string as its parameter.
 * The first two start handlers clear GlobalVariableClass.IsCheckPhone. OnCompleted ends the whole
 * item as soon as a step reports Error, setting that flag back and hiding the resume page's lock
 * view. When the last step completes, it reports success or failure on the resume page, removes
 * the temp folder, and then calls ResumeCompelete until the SD card total is known.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

using System.IO;
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    class ResumeItem : TaskItem
    {
        #region 线程
        private CheckRootAction task0 = null;
        private Download task1 = null;
        private BackupAction task2 = null;
        #endregion

        public ResumeItem()
        {
            Name = "开始恢复";

            task0 = new CheckRootAction();
            task0.OnStart += new ProgressHandler(task0_OnStart);
            task0.OnCompleted += new ProgressHandler(task0_OnCompleted);

            task1 = new Download();
            task1.OnProgress += new ProgressHandler(UpdateProgressMessage);
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);

            task2 = new BackupAction();
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);

            List.Add(task0);
            List.Add(task1);
            List.Add(task2);
        }

        #region 重写方法

        private void task0_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "检测手机Root权限完成";
            OnCompleted(Sender);
        }

        void task0_OnStart(ProgressItem Sender)
        {
            LabelValue = "检测手机Root权限";
            GlobalVariableClass.IsCheckPhone = false;
            // Completed is set only when Util.IsRoot reports true. task0_OnCompleted ends the item
            // only if the step carries Error.
            if (Util.IsRoot()) { Sender.Completed = true; }
        }

        private void task2_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "恢复完成";
            BrushPhone_Resume.LockView.Value = "Hidden";
            GlobalVariableClass.IsCheckPhone = true;
            if (!Sender.Error)
            {
                BrushPhone_Resume.LabelValue.Value = "恢复完成！";
            }
            else
            {
                BrushPhone_Resume.LabelValue.Value = "恢复失败！";
            }

            if (Directory.Exists(MyPath.getDataPath() + "\\FA\\temp"))
                Directory.Delete(MyPath.getDataPath() + "\\FA\\temp", true);

            PhoneInfos.SDCardTotal = "0";
            // SDCardTotal is forced to "0" so the loop runs at least once. Each pass runs
            // ResumeCompelete synchronously on the resume page's dispatcher at SystemIdle
            // priority, then blocks this thread for 20 s. The loop repeats until some code sets a
            // value other than "0".
            while (PhoneInfos.SDCardTotal == "0")
            {
                BrushPhone.ResumePage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new System.Action(
                    BrushPhone_Resume.ResumeCompelete
                ));
                Thread.Sleep(20000);
            }
        }

        void task2_OnStart(ProgressItem Sender)
        {
            LabelValue = "进入恢复";
            (Sender as BackupAction).Command = "\""+MyPath.getDataPath() + "\\FA\\temp" + "\\restore.bat\"";
            (Sender as BackupAction).Param = BrushPhone_Resume.ResumeString;
        }

        void task1_OnCompleted(ProgressItem Sender)
        {
            if (!Sender.Error)
            {
                LabelValue = "下载完成";
                try
                {
                    // Either branch leaves an empty temp folder, so the archive is unpacked
                    // without leftovers from an earlier restore.
                    if (!Directory.Exists(MyPath.getDataPath() + "\\FA\\temp"))
                    {
                        Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                    }
                    else
                    {
                        Directory.Delete(MyPath.getDataPath() + "\\FA\\temp", true);
                        Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                    }

                }
                catch (Exception ex)
                {
                    Sender.Error = true;
                    Sender.ErrorMessage = "异常------------FlashItem2.task3_OnCompleted" + ex.Message;
                    Debug.WriteLine(Sender.ErrorMessage);
                }
                // Without a fresh temp folder nothing is extracted; OnCompleted ends the item.
                if (!Sender.Error)
                    UnZipClass.UnZipFile((Sender as Download).saveToFileName, MyPath.getDataPath() + "\\FA\\temp");

            }
            else
            {
                LabelValue = "下载失败";
            }
            // Ends the item if the download failed or the folder could not be prepared. Otherwise
            // this returns without further action.
            OnCompleted(Sender);
        }

        void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "下载刷机方案";
            GlobalVariableClass.IsCheckPhone = false;

            // A missing backup string marks the step as failed and shows a modal message through
            // the application dispatcher, and Invoke waits until that window closes. Error is not
            // cleared below, so the OnCompleted call still ends the item.
            if (String.IsNullOrEmpty(BrushPhone_Resume.ResumeString))
            {
                Sender.Error = true;
                Sender.ErrorMessage = "没有可用来恢复的备份";
                Debug.WriteLine(Sender.ErrorMessage);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(DoMyTask), "没有可用来恢复的备份！！");              
            }

            // The download is configured only when the URL, hash, VID and PID are all known. The
            // file name joins VID and PID, so VID 12 and PID 34 give 1234.zip under FA.
            if (!String.IsNullOrEmpty(PhoneInfos.V2flashzip) &&
                !String.IsNullOrEmpty(PhoneInfos.V2flashziphash) &&
                !String.IsNullOrEmpty(PhoneInfos.VID) &&
                !String.IsNullOrEmpty(PhoneInfos.PID))
            {
                (Sender as Download).url = PhoneInfos.V2flashzip;
                (Sender as Download).saveToFileName = MyPath.getDataPath() + "\\FA\\" + PhoneInfos.VID + PhoneInfos.PID + ".zip";
                (Sender as Download).sha1 = PhoneInfos.V2flashziphash;
            }
            else
            {
                Sender.Error = true;
            }

            FBReport.Send("Resume", "");

            // Has no effect unless Error was set above, in which case the item is completed here.
            OnCompleted(Sender);
        }

        #endregion

        #region 自定义方法
        /// <summary>
        /// Only failures end the item early; steps that succeed leave it running.
        /// </summary>
        protected void OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                GlobalVariableClass.IsCheckPhone = true;
                BrushPhone_Resume.LockView.Value = "Hidden";
                Complete();
            }
        }

        private delegate void DoTask(String label);
        private void DoMyTask(String label)
        {
            ShowMessageWindow showMessageWindow = new ShowMessageWindow(label);

            showMessageWindow.ShowDialog();

        }
        #endregion
    }
}
