/*
 * Task with one InitEnvAction step whose completion handler sets PhoneInfos.IsHaveBusyBox only
 * when the step reports no error; otherwise the flag is left as it was and the label shows
 * failure.
 */
namespace PelsaVia.mySystem
{
    /// <summary>
    /// 初始化手机环境（工具包与busybox），成功后设置PhoneInfos.IsHaveBusyBox，查询手机信息等待它
    /// </summary>
    class InitEnvItem : TaskItem
    {
        private InitEnvAction task1 = null;

        public InitEnvItem()
        {
            Name = "初始化手机环境";
            task1 = new InitEnvAction();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            List.Add(task1);
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始初始化手机环境";
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                LabelValue = "初始化失败";
            }
            else
            {
                // Nothing here clears the flag, so a later failed run does not undo an earlier
                // success.
                PhoneInfos.IsHaveBusyBox = true;
                LabelValue = "完成";
            }
        }
    }
}
