/*
 * Task whose single step restarts the adb server and then polls "adb devices" until its output
 * contains "List of devices", setting PhoneInfos.AdbClear. It tries up to ten times with a
 * one-second pause after each miss and ends in error if the flag is still unset or an exception is
 * thrown; the item's handlers only turn the outcome into label text.
 */
using System;
using System.Threading;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 启动时重启adb服务，adb应答后设置PhoneInfos.AdbClear，查询手机和初始化环境都等待它
    /// </summary>
    class InitADBItem : TaskItem
    {
        private InitADBAction task1 = null;

        public InitADBItem()
        {
            Name = "启动ADB服务";
            task1 = new InitADBAction();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            List.Add(task1);
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始启动ADB服务";
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
                LabelValue = "ADB服务启动失败";
            else
                LabelValue = "完成";
        }
    }

    class InitADBAction : ProgressItem
    {
        public override void Execute()
        {
            try
            {
                // kill-server and start-server get their own limits of 5 and 10 seconds, and their
                // output is ignored.
                DosCommandOutput.ADBExec("kill-server", 5000, true);
                DosCommandOutput.ADBExec("start-server", 10000, true);
                // adb 应答 "List of devices attached" 即表示服务已启动
                for (int i = 0; i < 10 && !PhoneInfos.AdbClear; i++)
                {
                    if (DosCommandOutput.ADBExec("devices", 5000, true).Contains("List of devices"))
                        PhoneInfos.AdbClear = true;
                    else
                        Thread.Sleep(1000);
                }
                // Worst case: ten queries, each allowed 5000 ms for exit plus up to as much again
                // for its readers, with a 1 s sleep after every miss, so failure can take over a
                // minute; if AdbClear was already true, no query is made at all.
                if (!PhoneInfos.AdbClear)
                {
                    Error = true;
                    ErrorMessage = "ADB服务没有应答";
                }
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
            }
        }
    }
}
