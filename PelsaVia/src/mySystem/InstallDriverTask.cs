/*
 * Task item that wraps one InstallDriverAction: the constructor subscribes to its progress and
 * completion events and adds it to List. The handlers turn those events into the task's
 * percentage, message and final label.
 */
using System.Collections.Generic;

namespace PelsaVia.mySystem
{
    class InstallDriverTask : TaskItem
    {
        private InstallDriverAction install;
        public InstallDriverTask()
        {
            Name = "驱动安装";
            install = new InstallDriverAction();
            install.OnCompleted += new ProgressHandler(install_OnCompleted);
            install.OnProgress += new ProgressHandler(install_OnProgress);
            List.Add(install);
        }
        private void install_OnProgress(ProgressItem Sender)
        {
            // Progress becomes a whole percentage, truncated by the cast: Position 30 of MaxValue
            // 120 gives 25.
            SizeValue = (int)(Sender.Position / Sender.MaxValue * 100);
            Sizes = Sender.Message;
        }
        private void install_OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                LabelValue = "出错";
                Sizes = Sender.ErrorMessage;
            }
            else
            {
                LabelValue = "完成";
            }
        }
    }
}
