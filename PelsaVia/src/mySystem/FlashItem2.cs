/*
 * Drives a one-click flash as an ordered list of steps: root check, storage check, trimming APKs
 * from the ROM, downloading the device package and flashing. Each step's start, progress and
 * completion handlers update the shared label, percentage and page progress bars, and hand paths
 * or commands to a step before it runs. Any step that ends with Error set goes through
 * OnCompleted, which switches to the failure page and completes the whole item. Static flags in
 * GlobalVariableClass carry phone-check and stop state to other parts of the program.
 */
using PelsaVia.bind;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// Process-wide flags with no locking. IsCheckPhone is cleared when the root check starts and
    /// set again when flashing ends or a step fails. IsStop is read by the application listing
    /// thread to end its loop.
    /// </summary>
    static class GlobalVariableClass
    {
        private static bool isCheckPhone=false;
        private static bool stopFlash;
        private static bool isStop;

        public static bool IsCheckPhone
        {
            get { return GlobalVariableClass.isCheckPhone; }
            set { GlobalVariableClass.isCheckPhone = value; }
        }
        public static bool StopFlash
        {
            get { return stopFlash; }
            set { stopFlash = value; }
        }
        public static bool IsStop
        {
            get { return isStop; }
            set { isStop = value; }
        }
    }

    class FlashItem2 : TaskItem
    {
        private CheckRootAction task0 = null;
        private CheckSize task1 = null;
        private DeleteApkInRom task2 = null;
        private Download task3 = null;
        private Flash task4 = null;
        /// <summary>
        /// Local ROM archive that the storage check measures, the APK step trims and the flash step
        /// is given.
        /// </summary>
        protected string RomPath = MyPath.getDataPath() + "\\ROM\\rom.zip";

        public FlashItem2()
        {
            this.Name = "开始刷机";
            task0 = new CheckRootAction();
            task0.OnStart += new ProgressHandler(task0_OnStart);
            task0.OnProgress += new ProgressHandler(task0_OnProgress);
            task0.OnCompleted += new ProgressHandler(task0_OnCompleted);

            task1 = new CheckSize();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);

            task2 = new DeleteApkInRom();
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnProgress += new ProgressHandler(task2_OnProgress);
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);

            task3 = new Download();
            task3.OnProgress += new ProgressHandler(task3_OnProgress);
            task3.OnStart += new ProgressHandler(task3_OnStart);
            task3.OnCompleted += new ProgressHandler(task3_OnCompleted);

            task4 = new Flash();
            task4.OnStart += new ProgressHandler(task4_OnStart);
            task4.OnCompleted += new ProgressHandler(task4_OnCompleted);
            task4.OnProgress += new ProgressHandler(task4_OnProgress);

            // Outside debug mode the first three steps are always queued; in debug mode each is
            // asked about and skipped on Yes. The download and flash steps are queued in every
            // case.
            if(!(PhoneInfos.Debug && (System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show("获取ROOT权限,跳过吗？", "DEBUG 模式", System.Windows.MessageBoxButton.YesNo))))
                this.List.Add(task0);
            if (!(PhoneInfos.Debug && (System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show("检测手机容量大小,跳过吗？", "DEBUG 模式", System.Windows.MessageBoxButton.YesNo))))
                this.List.Add(task1);
            if (!(PhoneInfos.Debug && (System.Windows.MessageBoxResult.Yes == System.Windows.MessageBox.Show("裁剪ROM.APK,跳过吗？", "DEBUG 模式", System.Windows.MessageBoxButton.YesNo))))
                this.List.Add(task2);
                this.List.Add(task3);
                this.List.Add(task4);
        }

        void task0_OnProgress(ProgressItem Sender)
        {
            // A zero MaxValue would give an infinite or NaN percentage, so SizeValue is reset
            // instead. The bar gets the raw Position, while Sizes shows it as a percentage: 512 of
            // 2048 gives 25.00%.
            if (Sender.MaxValue != 0d)
            {
                BrushPhonePage.Brush2.ProgressBar1.Value = (int)Sender.Position;
                this.SizeValue = (int)Sender.Position;
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2));
            }
            else this.SizeValue = 0;
        }

        void task0_OnCompleted(ProgressItem Sender)
        {
            this.LabelValue = "检测手机Root权限完成";
            OnCompleted(Sender);
        }

        void task0_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "检测手机Root权限";
            BrushPhonePage.Brush2.LabelString.Value = "正在进行刷机准备工作……";
            GlobalVariableClass.IsCheckPhone = false;
            // On a phone that already reports root, the step is marked completed from its own
            // start handler.
            if (Util.IsRoot())
            {
                Sender.Completed = true;
                    //设置Task类的完成属性为true，
            }

        }
        private void task4_OnProgress(ProgressItem Sender)
        {
            if (Sender.MaxValue != 0d)
            {
                // As in the root check, the bar takes the raw Position rather than a percentage.
                SizeValue = (int)Sender.Position;
                
                BrushPhonePage.Brush3_2.ProgressBar1.Value = this.SizeValue;
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2)); 
            }
            else SizeValue = 0;
        }

        private void task4_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "刷机完成";
            // Set before either page change, so the phone-check flag is restored whether flashing
            // succeeded or failed.
            GlobalVariableClass.IsCheckPhone = true;
            if (!(Sender.Error))
            {
                BrushPhone_Brush.ChangePage("setp5_1");
            }
            else
            {
                BrushPhone_Brush.ChangePage("setp5_2");
            }
            // Extracted flash scripts are removed after flashing; Directory.Delete throws if the
            // temp folder is already gone.
            Directory.Delete(MyPath.getDataPath() + "\\FA\\temp", true);

            // SDCardTotal is forced to "0", and then FlashCompelete is run on the page's
            // dispatcher every 20 seconds until the value changes, so this handler blocks its
            // thread for as long as that takes.
            PhoneInfos.SDCardTotal = "0";
            while (PhoneInfos.SDCardTotal == "0")
            {
                BrushPhone.BrushPage.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(BrushPhone_Brush.FlashCompelete));
                Thread.Sleep(20000);
            }
        }

        private void task4_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "进入刷机";
            string wipe,backup;
            // Builds the batch arguments from the two checkboxes. With wipe checked and backup
            // unchecked, the parameter reads "flash wipe no ..\..\ROM\rom.zip" followed by the
            // backup name.
            if (BrushPhone_Brush.chbWipeIsChecked)
                wipe = "wipe";
            else wipe = "no";
            if (BrushPhone_Brush.chbBackupIsChecked)
                backup = "backup";
            else backup = "no";
            string romName = @"..\..\ROM\rom.zip";
            ((Flash)Sender).Command = "\""+ MyPath.getDataPath() + "\\FA\\temp\\flash.bat\"";
            ((Flash)Sender).Param = "flash " + wipe + " " + backup + " " + romName + " " + Util.GetBackupName();
            ((Flash)Sender).RomPath = RomPath;
            
        }

        private void task3_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "下载完成";
            BrushPhone_Brush.ChangePage("setp3_2");
            try
            {
                // The temp folder is deleted and recreated so extraction always starts from an
                // empty folder.
                if (!Directory.Exists(MyPath.getDataPath() + "\\FA\\temp"))
                {
                    Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                }
                else
                {
                    Directory.Delete(MyPath.getDataPath() + "\\FA\\temp", true);
                    Directory.CreateDirectory(MyPath.getDataPath() + "\\FA\\temp");
                }
                // Prepares the phone's SD card: it is remounted writable, and then the 1keyflash
                // folder is removed and recreated so it starts empty.
                string message1 = DosCommandOutput.ADBExec("shell mount -o remount rw /mnt/sdcard", 0, true);
                string message2 = DosCommandOutput.ADBExec("shell rm -r /mnt/sdcard/1keyflash", 0, true);
                string message3 = DosCommandOutput.ADBExec("shell mkdir /mnt/sdcard/1keyflash/", 0, true);
            }
            catch (Exception ex)
            {
                Sender.Error = true;
                Sender.ErrorMessage = "异常------------FlashItem2.task3_OnCompleted" + ex.Message;
                System.Diagnostics.Debug.WriteLine(Sender.ErrorMessage);
            }
            // A downloaded package is extracted into the fresh temp folder; the flash step runs
            // flash.bat from here. A failed download goes on to OnCompleted and the failure page.
            if (!Sender.Error)
                UnZipClass.UnZipFile(((Download)Sender).saveToFileName, MyPath.getDataPath() + "\\FA\\temp");
            OnCompleted(Sender);
        }

        private void task3_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "下载刷机方案";
            BrushPhonePage.Brush2.LabelString.Value = "正在从云端下载刷机方案，请稍候...";
            // All four phone values must be present. The package is saved under the FA folder as
            // VID followed by PID with a .zip suffix. With any value missing, Error is set and the
            // download fields are left unset.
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

        private void task3_OnProgress(ProgressItem Sender)
        {
            if (Sender.MaxValue != 0d)
            {
                BrushPhonePage.Brush2.ProgressBar1.Value = (int)Sender.Position;
                SizeValue = (int)Sender.Position;
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2));
            }
            else this.SizeValue = 0;
        }

        /// <summary>
        /// Unlike the other steps, the value here is the percentage itself, rounded to a whole
        /// number, so 1 of 3 gives 33.
        /// </summary>
        private void task2_OnProgress(ProgressItem Sender)
        {
            if (Sender.MaxValue != 0d)
            {
                this.SizeValue = (int)Math.Round(Sender.Position / Sender.MaxValue * 100d);
                this.Sizes = string.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100d, 2));
            }
            else SizeValue = 0;
        }

        /// <summary>
        /// Gives the trimming step the same ROM path that the storage check measures.
        /// </summary>
        private void task2_OnStart(ProgressItem Sender)
        {
            ((DeleteApkInRom)Sender).RomPath = this.RomPath;
            this.LabelValue = "去除apk开始";
        }

        private void task2_OnCompleted(ProgressItem Sender)
        {
            // Only a failed trim has an effect here; success leaves the item running.
            OnCompleted(Sender);
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "检测手机容量";
            BrushPhonePage.Brush2.LabelString.Value = "正在检测手机容量大小，请稍候...";
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            this.LabelValue = "检测手机完成";
            
            FileInfo info = new FileInfo(RomPath);
            // An empty VID fails the step without any size check.
            if (!string.IsNullOrEmpty(PhoneInfos.VID))
            {
                // The ROM's byte length is divided by 1024 and taken from SDCardUnUsed, which
                // long.Parse must read as a number. With backup checked, another 1024*1024 +
                // 1024*14 = 1,062,912 is reserved.
                long spaceLeft;
                if (BrushPhone_Brush.chbBackupIsChecked)
                {
                    spaceLeft = long.Parse(PhoneInfos.SDCardUnUsed) - 1024 * 1024 - 1024 * 14 - info.Length / 1024;
                }
                else
                {
                    spaceLeft = long.Parse(PhoneInfos.SDCardUnUsed) - info.Length / 1024;                  
                }
                // Example: with 2,000,000 free and a 524,288,000-byte ROM (512,000 after
                // division), 425,088 is left with backup and 1,488,000 without. A result under
                // 1000 fails the step.
                if (spaceLeft < 1000)
                {
                    Sender.Error = true;
                    Sender.ErrorMessage = "手机容量不足";

                    this.LabelValue = "手机容量不足";
                    // Shows the low-space dialog on the UI thread; Invoke waits until the modal
                    // window is closed before OnCompleted runs.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                                        new DoTask(DoMyTask));
                }
            }
            else
            {
                Sender.Error = true;
                Sender.ErrorMessage = "无手机";
                this.LabelValue = "无手机";
            }
            OnCompleted(Sender);
        }

        
        /// <summary>
        /// Shared by the steps' completion handlers. On error it sets IsCheckPhone, shows the
        /// failure page and completes the whole item; on success it does nothing.
        /// </summary>
        protected void OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                GlobalVariableClass.IsCheckPhone = true;
                BrushPhone_Brush.ChangePage("setp5_2");
                this.Complete();
            }
        }

        private void DoMyTask()
        {
            SpaceInsufficientWindow window = new SpaceInsufficientWindow();
            window.ShowDialog();
        }

        private delegate void DoTask();
    }
}
