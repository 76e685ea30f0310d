/*
 * Holds three background jobs. TakeIconWeb downloads an image from url into bitmap and falls back
 * to a built-in default icon; a static counter serves as a single slot that Init takes and Execute
 * gives back. InitEnvAction runs only when PhoneInfos reports both flags set; it installs the
 * tools package over adb, starts it, and pushes busybox when it is missing. DownLoadProgressThread
 * drives the native XLDownload.dll engine on its own thread. Its run starts a task, polls it until
 * it ends and raises progress and completion events, then stops the task and starts a
 * CutTrayThread; a static lock lets only one run proceed at a time.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.IO;
using PelsaVia.bind;
using PelsaVia.pages;
using PelsaVia.thread;
using System.Net;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Timers;
using PelsaVia.mySystem;
using System.Runtime.InteropServices;
using System.Threading;

namespace PelsaVia.mySystem
{
    class TakeIconWeb : ProgressItem
    {
        /// <summary>
        /// Starts at 1: Init passes only while it is positive and takes it to 0, and Execute's
        /// finally raises it back, so a second Init returns false until the first fetch finishes.
        /// </summary>
        private static int count = 1;
        public System.Drawing.Bitmap bitmap = null;
        public string url = "";

        public override bool Init()
        {
            if (count > 0)
            {
                Interlocked.Decrement(ref count);
                return true;
            }
            else
                return false;
        }

        public override void Execute()
        {
            HttpWebRequest webrequest;
            HttpWebResponse myResponse = null;
            Stream s = null;
            try
            {
                webrequest = (HttpWebRequest)WebRequest.Create(url);
                // Timeout bounds the wait for the response and ReadWriteTimeout bounds each read
                // of the stream, both in milliseconds.
                webrequest.Timeout = 3000;
                webrequest.ReadWriteTimeout = 5000;
                myResponse = (HttpWebResponse)webrequest.GetResponse();  //获取网页响应结果
                s = myResponse.GetResponseStream();
                // A copy, so the bitmap stays usable once the stream is closed below.
                bitmap = new System.Drawing.Bitmap(System.Drawing.Image.FromStream(s));
            }
            catch (Exception e)
            {
                // Any failure, such as a timeout, a bad URL or data that is not an image, lands
                // here. Only ErrorMessage is set, not Error, and the default icon is used, so
                // after Execute bitmap holds either the fetched image or that icon.
                ErrorMessage = "正常异常----------Util.TakeIconWeb" + e.Message;
                System.Diagnostics.Debug.WriteLine(ErrorMessage);
                bitmap = new System.Drawing.Bitmap(PelsaVia.Properties.Resources.deficon);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
                if (myResponse != null)
                {
                    myResponse.Close();
                }
                // Given back in finally, so the slot returns after a failed fetch too.
                Interlocked.Increment(ref count);
            }
        }

    }
}

namespace PelsaVia.mySystem
{
    /// <summary>
    /// Installs the tools package and starts it on the phone. If busybox is missing, it is pushed
    /// to /data/local/tmp/pelsavia.
    /// </summary>
    class InitEnvAction : ProgressItem
    {
        public override bool Init()
        {
            // Both flags must be set; otherwise the action reports that it cannot run.
            if (PhoneInfos.AdbClear && PhoneInfos.IsCheckVid)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Execute()
        {
            try
            {
                // adb install -r replaces an installed copy of the package instead of failing.
                string installArgs = "install -r pelsaviatools.apk";
                string adb_install_apk = DosCommandOutput.ADBExec(installArgs);
                Debug.WriteLine("InitEnvAction-------------------------" + adb_install_apk);

                //在手机端启动安装程序
                DosCommandOutput.ADBShell("am start -n com.pelsavia.tools/.pelsaviatools");
                string is_bbm_in = DosCommandOutput.ADBShell("ls /data/local/tmp/pelsavia");
                Debug.WriteLine("InitEnvAction-------------------------" + is_bbm_in);
                // Busybox is pushed only when "bb" appears nowhere in the listing text; the
                // outputs of the adb commands are kept but never checked.
                if (is_bbm_in.IndexOf("bb") == -1)
                {
                    // Order matters: the folder must exist before the push into it, and chmod 755
                    // makes the pushed binary executable.
                    string adb_mkdir = DosCommandOutput.ADBShell("mkdir /data/local/tmp/pelsavia/");

                    string adb_push = DosCommandOutput.ADBExec("push busybox /data/local/tmp/pelsavia/");

                    string adb_bb_chmod = DosCommandOutput.ADBShell("chmod 755 /data/local/tmp/pelsavia/busybox");
                }
            }
            catch (Exception e)
            {
                // Only a thrown exception marks failure; a command that runs but reports an error
                // in its output does not.
                Error = true;
                ErrorMessage = e.Message;
                return;
            }
        }

    }
}

namespace PelsaVia.thread
{
    //下载线程
    class DownLoadProgressThread : MyThread
    {
        // downloadengine.h

        public const int XL_SUCCESS = 0;//成功
        /// <summary>
        /// Native result codes: each error is 0x10000000 plus an index, and run compares the
        /// results of XLURLDownloadToFile and XLQueryTaskInfo against them.
        /// </summary>
        public const int XL_ERROR_FAIL = 0x10000000 + 0;//失败
        public const int XL_ERROR_UNINITAILIZE = 0x10000000 + 1;//XLInitDownloadEngine尚未被成功调用
        public const int XL_ERROR_UNSPORTED_PROTOCOL = 0x10000000 + 2;//不支持该协议类型
        public const int XL_ERROR_INIT_TASK_TRAY_ICON_FAIL = 0x10000000 + 3;//初始化任务栏图标失败
        public const int XL_ERROR_ADD_TASK_TRAY_ICON_FAIL = 0x10000000 + 4;//显示任务列表图标失败
        public const int XL_ERROR_POINTER_IS_NULL = 0x10000000 + 5;//指针参数不能为空
        public const int  XL_ERROR_STRING_IS_EMPTY = 0x10000000 + 6;//字符串参数不能为空
        /* 字符串参数中没有包含文件名中则将默认采用参考地址的文件名为下载后的文件名字
         * 这里是在最后一个'/'或'\\'后的字符串作为文件名，支持文件名样式需要满足 text.a
         * 如果获取文件名失败则系统将不支持该URL
         */
        public const int XL_ERROR_PATH_DONT_INCLUDE_FILENAME = 0x10000000 + 7;
        public const int XL_ERROR_CREATE_DIRECTORY_FAIL = 0x10000000 + 8;//创建目录失败
        public const int XL_ERROR_MEMORY_ISNT_ENOUGH = 0x10000000 + 9;//内存资源不够
        public const int XL_ERROR_INVALID_ARG = 0x10000000 + 10;//无效参数
        public const int XL_ERROR_TASK_DONT_EXIST = 0x10000000 + 11;//任务不存在
        public const int XL_ERROR_FILE_NAME_INVALID = 0x10000000 + 12;//文件名为空或者文件名中含有无效字符
        public const int XL_ERROR_NOTIMPL = 0x10000000 + 13;//接口未实现
        public const int XL_ERROR_TASKNUM_EXCEED_MAXNUM = 0x10000000 + 14;//同时启动的的任务超过最大个数
        public const int XL_ERROR_INVALID_TASK_TYPE = 0x10000000 + 15;//无效的任务类型
        public const int XL_ERROR_FILE_ALREADY_EXIST = 0x10000000 + 16;// 任务对应的文件已经存在
        public const int XL_ERROR_FILE_DONT_EXIST  = 0x10000000 + 17;// 任务对应的文件不存在
        public const int XL_ERROR_READ_CFG_FILE_FAIL  = 0x10000000 + 18;// 读配置文件时出错
        public const int XL_ERROR_WRITE_CFG_FILE_FAIL  = 0x10000000 + 19;// 写配置文件时出错
        public const int XL_ERROR_CANNOT_CONTINUE_TASK  = 0x10000000 + 20;// 任务不能继续
        public const int XL_ERROR_CANNOT_PAUSE_TASK  = 0x10000000 + 21;// 任务不能暂停
        public const int XL_ERROR_BUFFER_TOO_SMALL  = 0x10000000 + 22;// 缓冲区太小
        // 初始化引擎工作线程超时，线程未正常进入正常状态
        public const int XL_ERROR_INIT_THREAD_EXIT_TOO_EARLY  = 0x10000000 + 23;

        #region 任务状态定义
        /// <summary>
        /// These values must match what XLQueryTaskInfo writes to status. The loop ends on Success,
        /// Fail or Pause; any other value counts as still running.
        /// </summary>
        private enum enumTaskStatus
        {
            enumTaskStatus_Connect = 0, // 任务正在建立连接
            enumTaskStatus_Download = 2, // 任务正在下载
            enumTaskStatus_Pause = 10, // 任务被暂停
            enumTaskStatus_Success = 11, // 任务成功完成
            enumTaskStatus_Fail = 12, // 任务失败
        }
        #endregion
        //窗体更新事件
        public event UpdataHandler updataEvent;
        //下载完成事件
        public event downCompleteHandler downCompleteEvent;
        //安装完成事件
        public event FACompleteHandler FACompleteEvent;

        /// <summary>
        /// Shared with the page that created the thread: run stores the native task id in
        /// progress.num and sets progress.Status on start errors.
        /// </summary>
        public DownloadProgress progress;//下载进度
        private string url;//完整apk的下载地址
        private string fileAllName;//包含路径在内的完整名称
        private string fileName;//文件的名称

        #region 构造函数
        public DownLoadProgressThread(DownloadProgress pro, String u, String fName, String fAllName)
        {
            Debug.WriteLine("开始初始化一个DownloadProgressThread类");
            this.progress = pro;
            this.url = u;
            this.fileAllName = fAllName;
            this.fileName = fName;
        }
        #endregion

        #region 迅雷插件
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLInitDownloadEngine();
        /// <summary>
        /// Starts a download of url into fileName and writes the engine's task id into taskId;
        /// CharSet.Auto passes the strings as UTF-16 on NT-family Windows.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLURLDownloadToFile(String fileName,String url,String refUrl,ref int taskId);
        //查询任务状态及进度
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLQueryTaskInfo(int taskId, ref int status, ref UInt64 fileSize, ref UInt64 recvSize);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        //暂停下载，暂停后得到一个新的任务ID
        public static extern int XLPauseTask(int taskId,ref int newTaskId);
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        //继续下载
        public static extern int XLContinueTask(int taskId);
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        //停止下载
        public static extern void XLStopTask(int taskId);
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLUninitDownloadEngine();
        #endregion

        #region run
        /// <summary>
        /// Static, so every instance shares it: a second download blocks in run until the first
        /// leaves the lock, including its whole polling loop.
        /// </summary>
        static Object locker = new Object();
        public override void run()
        {
            lock (locker)
            {
                String originalUrl = url;
                int taskId = 0;//任务ID
                int iret;//返回状态
                int index = originalUrl.LastIndexOf('/');
                int dlIndex = originalUrl.LastIndexOf("dl=http://");
                url = dlIndex == -1 ? originalUrl : originalUrl.Substring(dlIndex + 3);
                String refUrl = "";
                Debug.WriteLine("-------------开始下载------------\n文件名：" + fileName + "\n下载地址：" + originalUrl + "\n存储位置：" + fileAllName);
                iret = XLURLDownloadToFile(fileAllName, url, refUrl, ref taskId);
                if (this.progress != null)
                {
                    // Stored one higher than the task id; stopDown subtracts one to get it back.
                    this.progress.num = taskId + 1;//用于停止
                }
                // Only XL_SUCCESS goes on to polling. The two listed errors set Status to 3, and
                // any other code returns without touching progress; none of these early returns
                // stops a task or starts the tray thread.
                switch (iret)
                {
                    case XL_SUCCESS:
                        {
                            Debug.WriteLine("开始下载");
                        }
                        break;
                    case XL_ERROR_UNSPORTED_PROTOCOL:
                        {
                            Debug.WriteLine("不支持的协议，目前只支持HTTP");
                            if (this.progress != null)
                            {
                                this.progress.Status = 3;
                            }
                        }
                        return;
                    case XL_ERROR_FILE_ALREADY_EXIST:
                        {
                            Debug.WriteLine("文件已经存在");
                            if (this.progress != null)
                            {
                                this.progress.Status = 3;
                            }
                        }
                        return;
                    default:
                        return;
                }

                UInt64 fileSize = 0;
                UInt64 recvSize = 0;
                do
                {
                    // Checked on every pass; stopDown stops the native task, and polling goes on
                    // until the query reports an ending status or fails.
                    if (GlobalVariableClass.IsStop)
                    {
                        stopDown();
                    }
                    // Reset before each query, so if the call leaves status unchanged the pass
                    // counts as still running.
                    int status = -1;
                    iret = XLQueryTaskInfo(taskId, ref status, ref fileSize, ref recvSize);
                    // A failed query ends the loop through the while condition, just as an ending
                    // status does.
                    if (XL_SUCCESS == iret)
                    {
                        if ((int)enumTaskStatus.enumTaskStatus_Success == status)
                        {
                            //事件通知
                            if (updataEvent != null)
                            {
                                // Events are raised on this background thread in this order: final
                                // progress, then downCompleteEvent with the paths, then
                                // FACompleteEvent; handlers that touch the UI must marshal the
                                // call themselves.
                                updataEvent(100, "下载完成  " + fileName);
                            }
                            if (downCompleteEvent != null)
                            {
                                downCompleteEvent(progress, fileName, fileAllName);
                            }

                            if (FACompleteEvent != null)
                            {
                                FACompleteEvent();
                            }
                            break;
                        }
                        else if ((int)enumTaskStatus.enumTaskStatus_Fail == status || (int)enumTaskStatus.enumTaskStatus_Pause == status)
                        {
                            // A failed or paused task makes no more progress, so polling ends.
                            Debug.WriteLine("下载失败  " + fileName);
                            break;
                        }
                        else
                        {
                            // Integer math in tenths of a percent: recvSize 1234567 of fileSize
                            // 5000000 gives 1234567000/5000000 = 246, so per is 24.6. A size of 0,
                            // before the total is known, skips the update.
                            if (fileSize != 0)
                            {
                                UInt64 tenthsOfPercent = recvSize * 1000 / fileSize;
                                double per = tenthsOfPercent / 10d;
                                if (updataEvent != null)
                                {
                                    updataEvent(Math.Round(per,2), "正在下载  " + fileName);
                                }
                            }
                            else
                            {
                                Debug.WriteLine("文件长度为0");
                            }
                        }
                    }
                    
                } while (XL_SUCCESS == iret);

                // Reached after success, a failed or paused task, or a failed query. All paths end
                // with the task stopped and the tray switched.
                XLStopTask(taskId);
                Debug.WriteLine("关闭迅雷");

                CutTrayThread trayTh = new CutTrayThread();//切换托盘
                trayTh.start();

            }
        }

        public void stopDown()
        {
            UInt64 fileSize = 0;
            UInt64 recvSize = 0;
            int status = -1;
            // Uses the task id that run stored in progress.num, so it only works once run has
            // started a task. A finished task is left alone, any other status is stopped, and a
            // failed query does nothing.
            int iret = XLQueryTaskInfo(this.progress.num - 1, ref status, ref fileSize, ref recvSize);
            if (XL_SUCCESS == iret)
            {
                if ((int)enumTaskStatus.enumTaskStatus_Success == status)
                {
                    //事件通知
                    Debug.WriteLine("下载完成");
                }
                else
                {
                    XLStopTask(this.progress.num - 1);
                }
            }
        }
        #endregion
    }
}
