/*
 * Declares the delegate types through which task steps, screen capture refreshes, process waits,
 * list bindings and worker threads report to their listeners, grouped into the mySystem, bind and
 * thread namespaces.
 */
using System.Diagnostics;
using PelsaVia.bind;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 任务单元的开始、进度、完成事件
    /// </summary>
    public delegate void ProgressHandler(ProgressItem Sender);

    /// <summary>
    /// 手机截屏刷新事件
    /// </summary>
    public delegate void RefreshHandler(TranslateFramebuffer trans);

    /// <summary>
    /// ExecuteWaitEvent 等待时的询问，返回 false 结束等待
    /// </summary>
    public delegate bool ProcessWaitHandler(Process Sender);
}

namespace PelsaVia.bind
{
    public delegate void UnLoadHandler();
    public delegate void UpdataProgressHandler(string downName, int progressValue);
    public delegate void AddProgressHandler(FuFromBinding progress);
}

namespace PelsaVia.thread
{
    public delegate void UpdataHandler(double value, string taskLabel);
    /// <summary>
    /// Declared without an access modifier, so unlike the others here it is internal and usable
    /// only inside this assembly.
    /// </summary>
    delegate void downCompleteHandler(PelsaVia.mySystem.DownloadProgress progress, string fileName, string fileAllName);
    public delegate void FACompleteHandler();
    public delegate void addPhoneApplicationHandler(ApplicationBinding app);
    public delegate void SendRomCompleteHandler();
    public delegate void SendRomUpdataHandler(int value);
}
