/*
 * Task with one download step that saves the phone model's picture under data\image, named by the
 * phone's VID followed by its PID. The step's Init holds back until the VID has been checked and a
 * picture URL is configured, and Execute skips the download when there is no VID or the file
 * already exists.
 */
using System.IO;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 下载机型图片到 data\image\VIDPID.png，PhonePage.changePhone 在那里找它
    /// </summary>
    class DownNewPhonePicItem : TaskItem
    {
        public DownNewPhonePicItem()
        {
            Name = "下载机型图片";
            DownNewPhonePicAction task1 = new DownNewPhonePicAction();
            task1.OnProgress += new ProgressHandler(UpdateProgressMessage);
            task1.OnCompleted += new ProgressHandler(UpdateProgressMessage);
            List.Add(task1);
        }
    }

    class DownNewPhonePicAction : Download
    {
        /// <summary>
        /// 等到手机已识别并且配置里有图片地址
        /// </summary>
        public override bool Init()
        {
            // The && chain short-circuits, so base.Init is called only when both conditions hold.
            return PhoneInfos.IsCheckVid && !string.IsNullOrEmpty(PhoneInfos.v2picaddr) && base.Init();
        }

        public override void Execute()
        {
            url = PhoneInfos.v2picaddr;
            // Example: VID 18D1 and PID 4EE2 give data\image\18D14EE2.png, with no separator
            // between the two.
            saveToFileName = MyPath.getDataPath() + "\\image\\" + PhoneInfos.VID + PhoneInfos.PID + ".png";
            // 没有手机，或图片已下载过，就不再下载；归还 Init 取得的下载名额
            if (string.IsNullOrEmpty(PhoneInfos.VID) || File.Exists(saveToFileName))
            {
                System.Threading.Interlocked.Increment(ref count);
                return;
            }
            base.Execute();
        }
    }
}
