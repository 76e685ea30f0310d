/*
 * Step that runs a flash script through DosCommandOutput.ExecuteWaitEvent, polling once a second,
 * while a CheckSizeThread reports a 0 to 100 value that becomes this step's Position. A value of
 * 100 or more switches the flashing flow to page "setp4". A non-zero exit code, including the -1
 * returned when the script had not exited, or any exception marks the step as failed, and the
 * checker's timer is disposed in every case.
 */
using System;
using System.Diagnostics;
using System.IO;
using PelsaVia.thread;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 运行刷机脚本（flash.bat 把ROM传到 /mnt/sdcard/1keyflash/ 再刷入）并等它结束。
    /// 其间按手机上 rom.zip 的大小报告传输进度，整个文件传完时显示第4步
    /// </summary>
    class Flash : ProgressItem
    {
        public string Command = "";
        public string Param = "";
        public string RomPath = "";

        public override void Execute()
        {
            CheckSizeThread th = null;
            try
            {
                this.MaxValue = 100;
                this.Position = 0;
                FileInfo rom = new FileInfo(RomPath);
                th = new CheckSizeThread("/mnt/sdcard/1keyflash/", rom.Name, rom.Length.ToString(), rom.Name);
                th.updataEvent += new UpdataHandler(th_updataEvent);
                // run 只开启计时器便立即返回
                th.run();
                // OnExit keeps the wait going until Completed is set, so marking the step
                // completed from elsewhere kills the script.
                if (DosCommandOutput.ExecuteWaitEvent(Command, Param, 1000, OnExit, true) != 0)
                {
                    Error = true;
                    ErrorMessage = "刷机脚本执行失败";
                }
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
            }
            finally
            {
                if (th != null && th.timer != null) th.timer.Dispose();
            }
        }

        private void th_updataEvent(double value, string taskLabel)
        {
            this.Position = value;
            // Using >= still switches pages if the value overshoots 100, and each later update at
            // or above 100 requests the switch again.
            if (value >= 100)
                BrushPhone_Brush.ChangePage("setp4");
        }

        /// <summary>
        /// 任务被终止前一直等待
        /// </summary>
        bool OnExit(Process Sender)
        {
            return !Completed;
        }
    }
}
