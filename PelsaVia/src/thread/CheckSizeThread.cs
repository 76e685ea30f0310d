/*
 * Reports install progress of one file on the phone by polling its size. run only starts a 500 ms
 * repeating timer and returns, and each tick runs on a thread-pool thread. A tick reads the size
 * from a busybox ls -l listing and reports it as a percentage of the expected size. Ticking stops
 * when the global stop flag is set or the size reaches 100 percent.
 */
using System;
using System.Threading;
using PelsaVia.pages;
using System.Diagnostics;
using System.Timers;
using PelsaVia.mySystem;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace PelsaVia.thread
{
    class CheckSizeThread : MyThread
    {
        #region 成员变量
        public System.Timers.Timer timer;
        private String fileName;
        private String filePath;
        private String fileSize;//文件总Siz
        private string taskName;//文件名

        //事件
        public event UpdataHandler updataEvent; //完成事件
        #endregion
        public CheckSizeThread(string path, string fName, string size, string tName)
        {
            this.fileName = fName;
            this.filePath = path;
            this.fileSize = size;
            this.taskName = tName;
        }
        public override void run()
        {
            timer = new System.Timers.Timer(500);//默认每半秒检测一次安装情况
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.AutoReset = true;//是否重复执行 
            timer.Enabled = true;//是否执行
        }

        public void timer_Elapsed(object source, ElapsedEventArgs e)
        {
            try
            {
                if (GlobalVariableClass.IsStop == true)//停止线程
                {
                    // Dispose stops further ticks, and this tick ends here.
                    this.timer.Dispose();//停止运行
                    return;
                }

                // filePath and fileName are joined directly, so filePath needs its trailing
                // separator.
                string listing = DosCommandOutput.busyboxExec("ls -l " + filePath + fileName + "");
                string currentSize = "0";
                //正则匹配
                currentSize = MatchString.GetSize(listing);
                Debug.WriteLine("rrrrrrrrrrrrrrr"+currentSize);

                Debug.WriteLine(this.taskName + "---------安装大小----------" + listing);
                // Ticks may overlap, so the handler is read once for this tick.
                UpdataHandler handler = updataEvent;
                // The pattern only needs a digit somewhere; a size that Double.Parse rejects
                // throws into the catch, which logs it, and the timer keeps ticking.
                if (handler != null && currentSize != "" && Regex.IsMatch(currentSize, @"\d+"))
                {
                    // Both sizes are parsed from strings: currentSize 2500000 of fileSize 5000000
                    // gives 50, and 99.6 rounds to 100 and counts as complete.
                    double percent = (Double.Parse(currentSize) * 100) / Double.Parse(this.fileSize);
                    if (percent != 0)
                    {
                        handler(Math.Round(percent, 2), "正在安装  " + taskName);
                    }
                    if ((int)(Math.Round(percent)) == 100)
                    {
                        // Only the tick that takes the handler away reports completion, so it is
                        // reported once; a later tick finds no handler and reports nothing more.
                        handler = Interlocked.Exchange(ref this.updataEvent, null);
                        if (handler != null)
                        {
                            handler(100, "安装完成  " + taskName);
                        }
                        this.timer.Dispose();//停止运行
                    }
                    Debug.WriteLine(this.taskName + "---------安装进度----------" + (int)(Math.Round(percent)));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("异常--------CheckSizeThread：" + ex.Message);
            }
        }
    }
}
