/*
 * Runs a phone backup as four chained steps: a root check, a free-space check, downloading and
 * unpacking a flash package, and running the backup.bat it contains. Each step's start and
 * completion handlers set the shown label, fill in the next step's inputs from PhoneInfos, or flag
 * an error. The root check clears GlobalVariableClass.IsCheckPhone, so MainWindow ignores device
 * changes and page switches during the backup. An error at any step re-enables checks, hides the
 * backup lock view and completes the item, and the final step does the same on success and reports
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Threading;

namespace PelsaVia.mySystem
{
    class BackupItem : TaskItem
    {
        private CheckRootAction task0 = null;
        private CheckSize task1 = null;
        private Download task2 = null;
        private BackupAction task3 = null;
        /// <summary>
        /// The steps are added in the order the handlers expect: task3 runs the batch file that
        /// task2 unpacked into FA\temp.
        /// </summary>
        public BackupItem()
        {
            Name = "开始备份";
            task0 = new CheckRootAction();
            task0.OnStart += new ProgressHandler(task0_OnStart);
            task0.OnCompleted += new ProgressHandler(task0_OnCompleted);
             
            task1 = new CheckSize();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
             
            task2 = new Download();
            task2.OnProgress += new ProgressHandler(UpdateProgressMessage);
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);
            
            task3 = new BackupAction();
            task3.OnStart += new ProgressHandler(task3_OnStart);
            task3.OnCompleted += new ProgressHandler(task3_OnCompleted);
            
            List.Add(task0);
            List.Add(task1);
            List.Add(task2);
            List.Add(task3);
        }
   


        void task0_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "检测手机Root权限完成";
           
            OnCompleted(Sender);
        }

        void task0_OnStart(ProgressItem Sender)
        {
            LabelValue = "检测手机Root权限";
            // Paused here and set back to true only by task3_OnCompleted or by the shared error
            // path in OnCompleted.
            GlobalVariableClass.IsCheckPhone = false;
            // When the phone already reports root, the check step is marked completed as it
            // starts.
            if (Util.IsRoot())
            {
                Sender.Completed = true;
            }
        }


        void task3_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "备份完成";

          
            BrushPhone_Backup.LockView.Value = "Hidden";

            GlobalVariableClass.IsCheckPhone = true;
            if (!Sender.Error)
            {
                BrushPhone_Backup.LabelValue.Value = "备份完成！";
            }
            else
            {
                BrushPhone_Backup.LabelValue.Value = "备份失败！";
            }
            // Removes the unpacked package folder once the backup has finished, whatever its
            // result.
            if (System.IO.Directory.Exists(MyPath.getDataPath() + "\\FA\\temp"))
            {
                System.IO.Directory.Delete(MyPath.getDataPath() + "\\FA\\temp",true);
            }
            PhoneInfos.SDCardTotal = "0";
            // Each pass asks the backup page's dispatcher to run BackupCompelete at SystemIdle
            // priority and then blocks this thread for 20 seconds; the loop ends only once
            // SDCardTotal holds a value other than "0".
            while (PhoneInfos.SDCardTotal == "0")
            {
                
                BrushPhone.BackupPage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(BrushPhone_Backup.BackupCompelete));
                System.Threading.Thread.Sleep(20000);
            }
            
        }

        private string  ClearRomName(string s)
        {
            return Util.GetClearPYString(s);
        }

        void task3_OnStart(ProgressItem Sender)
        {
            LabelValue = "进入备份";
            ((BackupAction)Sender).Command = "\"" + MyPath.getDataPath() + "\\FA\\temp\\backup.bat\"";
            ((BackupAction)Sender).Param = Util.GetBackupName();
        }

        void task2_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "下载完成";
            try
            {
               
                // FA\temp is always left empty before unpacking; an existing folder is deleted
                // with its contents and then made again.
                if (!System.IO.Directory.Exists(MyPath.getDataPath() + "\\FA\\temp"))
                {

                    System.IO.Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                }
                else
                {
                    System.IO.Directory.Delete(MyPath.getDataPath() + "\\FA\\temp",true);
                    System.IO.Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                }
            }
            catch (Exception e)
            {
                Sender.Error = true;
                Sender.ErrorMessage = "异常------------FlashItem2.task3_OnCompleted" + e.Message;
                System.Diagnostics.Debug.WriteLine(Sender.ErrorMessage);
            }
            // The archive is unpacked only if the folder could be prepared.
            if (!Sender.Error)
            {
                UnZipClass.UnZipFile(((Download)Sender).saveToFileName, MyPath.getDataPath() + "\\FA\\temp");
            }
            OnCompleted(Sender);
        }

        void task2_OnStart(ProgressItem Sender)
        {
            LabelValue = "下载刷机方案";
            // All four values must be present; for example VID "AB" and PID "CD" save the package
            // as FA\ABCD.zip, and the download is checked against the SHA-1 hash.
            if (!string.IsNullOrEmpty(PhoneInfos.V2flashzip) && !string.IsNullOrEmpty(PhoneInfos.V2flashziphash) && !string.IsNullOrEmpty(PhoneInfos.VID) && !string.IsNullOrEmpty(PhoneInfos.PID))
            {
                ((Download)Sender).url = PhoneInfos.V2flashzip;
                ((Download)Sender).saveToFileName = MyPath.getDataPath() + "\\FA\\" + PhoneInfos.VID + PhoneInfos.PID + ".zip";
               
                ((Download)Sender).sha1 = PhoneInfos.V2flashziphash;
            }
            else
            {
                Sender.Error = true;
            }
        }

        void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "检测手机容量";
        }
        void task1_OnCompleted(ProgressItem Sender)
        {
            
                LabelValue = "检测手机完成";

                if(!string.IsNullOrEmpty(PhoneInfos.VID)){
                    // The free value must exceed 1024*1024 + 14*1024 = 1,062,912 by at least 1000:
                    // "1063912" passes, while "1063000" leaves 88 and fails. A non-numeric value
                    // makes long.Parse throw.
                    if ((long.Parse(PhoneInfos.SDCardUnUsed) - 1024 * 1024 - 14 * 1024) < 1000)
                    {
                        Sender.Error = true;
                        Sender.ErrorMessage = "手机容量不足";
                        LabelValue = "手机容量不足";
                        // The dialog is shown through the application dispatcher, because this
                        // handler may run off the UI thread.
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                     new DoTask(DoMyTask));
                    }
                }
                else
                {
                    Sender.Error = true;
                    Sender.ErrorMessage = "无手机";
                    LabelValue = "无手机";
                }
            // The backup report is sent whether or not the size check failed.
            FBReport.Send("Backup","");
            OnCompleted(Sender);
        }
        delegate void DoTask();
       

      

        /// <summary>
        /// Acts only on failure: it restores phone checking, hides the lock view and completes the
        /// item. A successful step returns without doing anything here.
        /// </summary>
        protected void OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                GlobalVariableClass.IsCheckPhone = true;
                BrushPhone_Backup.LockView.Value = "Hidden";
                Complete();
            }
          
        }

        private void DoMyTask()
        {
            SpaceInsufficientWindow win = new SpaceInsufficientWindow();
            win.ShowDialog();

        }
    }
}
