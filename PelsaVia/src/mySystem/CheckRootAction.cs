/*
 * Step that asks the user through a modal NoRootWindow on the UI thread and then fails unless the
 * user confirmed and Util.IsRoot reports root; it returns at once if already Completed.
 */
using System.Windows;
using System.Windows.Threading;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 检测root权限。已root的手机在 OnStart 里就完成了本步；否则用 NoRootWindow 询问，
    /// 用户确认后再检测一次，仍无root则本步出错，整个任务停止
    /// </summary>
    class CheckRootAction : ProgressItem
    {
        public override void Execute()
        {
            if (Completed) return;
            // Invoke blocks this worker thread until the dialog closes, because the window must be
            // created and shown on the UI thread.
            bool confirmed = (bool)Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(DoMyTask));
            if (!(confirmed && Util.IsRoot()))
            {
                Error = true;
                ErrorMessage = "手机没有root权限";
            }
        }

        private delegate bool DoTask();
        private bool DoMyTask()
        {
            NoRootWindow window = new NoRootWindow();
            return window.ShowDialog().Value;
        }
    }
}
