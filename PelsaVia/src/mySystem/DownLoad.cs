/*
 * Downloads url to saveToFileName through the native XLDownload.dll engine and reports percent
 * done through Position. If the target already exists with the expected SHA-1, the download is
 * skipped. A leftover ".td" partial file is resumed if possible; otherwise the download starts
 * fresh. The task is then polled every 100 ms until the engine reports success, and a failed
 * status is retried from the partial file up to ten times. Init admits one Download at a time
 * through the static count, which Execute's finally returns. Failures are reported through Error
 * and ErrorMessage, not by throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

using System.Runtime.InteropServices; //DllImport所属的名字空间
using System.Windows;
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    class Download : ProgressItem
    {
        //--------------begin--------------创建下载对象引擎XLDownload.dll需要用到的参数
        #region 下载调用的类

        enum enumTaskStatus
        {
            /// <summary>
            /// These are the status codes XLQueryTaskInfo writes into its status argument. Execute
            /// acts on Fail (12) and Success (11); the other codes keep the polling loop running.
            /// </summary>
            enumTaskStatus_Connect = 0, //正在连接/准备下载 
            enumTaskStatus_Download = 2, //正在下载
            enumTaskStatus_Pause = 10,   //下载暂停
            enumTaskStatus_Success = 11, //下载完成
            enumTaskStatus_Fail = 12,     //下载失败
        }

        /// <summary>
        /// Every uint result from the engine is compared with XL_SUCCESS. A non-zero code is turned
        /// into text by GetErrorMessage instead of being matched against the constants below.
        /// </summary>
        public const int XL_SUCCESS = 0; //一切正常

        /// <summary>
        /// Execute uses this as the starting result code, so when no partial file exists the
        /// fresh-download branch runs.
        /// </summary>
        public const int XL_ERROR_FAIL = 0x10000000; //通用失败
        public const int XL_ERROR_UNINITAILIZE = 0x10000001; //未初始化
        public const int XL_ERROR_UNSPORTED_PROTOCOL = 0x10000002; //不支持此种协议
        public const int XL_ERROR_INIT_TASK_TRAY_ICON_FAIL = 0x10000003; //初始化下载托盘图标失败
        public const int XL_ERROR_ADD_TASK_TRAY_ICON_FAIL = 0x10000004; //在下载托盘图标上添加下载任务失败
        public const int XL_ERROR_POINTER_IS_NULL = 0x10000005; //指针为空
        public const int XL_ERROR_STRING_IS_EMPTY = 0x10000006; //字符串为空
        public const int XL_ERROR_PATH_DONT_INCLUDE_FILENAME = 0x10000007; //不包含文件名
        public const int XL_ERROR_CREATE_DIRECTORY_FAIL = 0x10000008; //创建文件夹失败
        public const int XL_ERROR_MEMORY_ISNT_ENOUGH = 0x10000009; //内存分配失败
        public const int XL_ERROR_INVALID_ARG = 0x1000000A; //参数无效
        public const int XL_ERROR_TASK_DONT_EXIST = 0x1000000B; //任务不存在
        public const int XL_ERROR_FILE_NAME_INVALID = 0x1000000C; //文件名无效
        public const int XL_ERROR_NOTIMPL = 0x1000000D; //没有实现
        public const int XL_ERROR_TASKNUM_EXCEED_MAXNUM = 0x1000000E; //下载任务数量已经达到最大值
        public const int XL_ERROR_INVALID_TASK_TYPE = 0x1000000F; //无效的任务类型
        public const int XL_ERROR_FILE_ALREADY_EXIST = 0x10000010; //下载文件已经存在
        public const int XL_ERROR_FILE_DONT_EXIST = 0x10000011; //下载文件不存在
        public const int XL_ERROR_READ_CFG_FILE_FAIL = 0x10000012; //读取配置文件失败
        public const int XL_ERROR_WRITE_CFG_FILE_FAIL = 0x10000013; //写配置文件失败
        public const int XL_ERROR_CANNOT_CONTINUE_TASK = 0x10000014; //无法恢复该任务
        public const int XL_ERROR_CANNOT_PAUSE_TASK = 0x10000015; //无法暂停该任务
        public const int XL_ERROR_BUFFER_TOO_SMALL = 0x10000016; //缓冲区太小
        public const int XL_ERROR_INIT_THREAD_EXIT_TOO_EARLY = 0x10000017; //初始化线程提前退出);

        #endregion
        //XLDownload.dll需要的动态链接库
        #region dll 接口
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLInitDownloadEngine();


        /// <summary>
        /// On success, the engine writes the new task's id into taskId; the polling and stop calls
        /// need that id.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern uint XLURLDownloadToFile(String fileName, String url, String refUrl, ref int taskId);

        /// <summary>
        /// Fills in the task's status code, the total file size and the bytes received so far, all
        /// by reference.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern uint XLQueryTaskInfo(int taskId, ref int status, ref ulong fileSize, ref ulong recvSize);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern uint XLPauseTask(int taskId, ref int newTaskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern uint XLContinueTask(int taskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern void XLStopTask(int taskId);

        /// <summary>
        /// Resumes a download from a ".td" partial file and writes the resumed task's id into
        /// taskId.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern uint XLContinueTaskFromTdFile(String fileName, ref int taskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLUninitDownloadEngine();

        #endregion
        //-------------------------------------------------------------------------------
        public static int count = 1;
        /// <summary>
        /// url and saveToFileName must be set before Execute runs. An empty or whitespace sha1
        /// turns off hash checking in Execute.
        /// </summary>
        public string url = "";
        public string saveToFileName = "";
        public string sha1 = "";

        /// <summary>
        /// The static count starts at 1, so only one Download passes Init until a running Execute
        /// reaches its finally block.
        /// </summary>
        public override bool Init()
        {
            if (count > 0)
            {
                Interlocked.Decrement(ref count);
                return true;
            }
            return false;
        }

        public bool CheckDownloadSha1()
        {
            string checksha1 = FileMD5.SHA1File(saveToFileName).ToLower();
            string expectedSha1 = sha1.ToLower();

            // Returns true only when an expected hash is set, the file exists and both lower-cased
            // hex strings are equal. The hash is computed before the existence test.
            bool val = ((expectedSha1 != "") && File.Exists(saveToFileName) && (expectedSha1 == checksha1));

            if (PhoneInfos.Debug)
            {
                MessageBox.Show(string.Format("升级校验 sha1:{0} 保存文件名:{1} 文件 sha1:{2} 返回:{3}", expectedSha1, saveToFileName, checksha1,val.ToString()));
            }

            return val;
        }
        /// <summary>
        /// 获取错误码对应的错误信息
        /// </summary>
        /// <param name="errcode">错误码</param>
        public string GetErrorMessage(uint errcode)
        {
            // The buffer holds 2048 characters, and its size is passed by reference to
            // XLGetErrorMsg.
            int iBuffsize = 2048;
            StringBuilder msg = new StringBuilder(iBuffsize);
            XLGetErrorMsg(errcode, msg, ref iBuffsize);
            return msg.ToString();
        }
        public override void Execute()
        {
            string localfilename = saveToFileName;


            try
            {
                // An item already marked as failed or completed (for example by Kill) does
                // nothing. The return still runs the finally block, so the slot is released.
                if (Error || Completed) return;

                string localfilepath = System.IO.Path.GetDirectoryName(localfilename);//文件目录

                this.MaxValue = 100;
                this.Position = 0;

                if (!Directory.Exists(localfilepath))
                    Directory.CreateDirectory(localfilepath);

                // An existing target is kept only if its hash matches the expected one, in which
                // case progress jumps to 100 and no download happens. Without an expected hash, or
                // on a mismatch, the file is deleted so the engine writes a new copy.
                if (File.Exists(localfilename))
                {
                    if (String.IsNullOrWhiteSpace(sha1))
                    {
                        File.Delete(localfilename);
                    }
                    else
                    {
                        string s = FileMD5.SHA1File(localfilename);
                        if (sha1.ToLower() == s.ToLower())
                        {
                            this.Position = this.MaxValue;
                            return;
                        }
                        else
                        {
                            File.Delete(localfilename);
                        }
                    }
                }

                int taskId = -1;
                //判断此任务本上次有无下载文件，如果有，从断点开始下载
                uint ucode = XL_ERROR_FAIL;

                // For "D:\x\a.apk" these names are "D:\x\a.apk.td" and "D:\x\a.apk.td.cfg". The
                // retry loop below resumes from the same ".td" name.
                string completeTdFileName = String.Format("{0}.td", localfilename);
                string completeTdCfgFileName = String.Format("{0}.td.cfg", localfilename);

                if (File.Exists(completeTdFileName))
                {
                    ucode = XLContinueTaskFromTdFile(completeTdFileName, ref taskId);
                    if (ucode != XL_SUCCESS)
                        ErrorMessage = localfilename + "断点续传失败:" + GetErrorMessage(ucode);
                }

                // This branch handles both cases: no partial file (the code is still
                // XL_ERROR_FAIL) and a failed resume. The field is cleared directly, so the debug
                // message box in the ErrorMessage setter is not shown. The stale partial files are
                // removed so the fresh download does not pick them up.
                if (XL_SUCCESS != ucode) //通过断点续传失败       
                {
                    FErrorMessage = "";//重新下载，断点续传的错误不再适用
                    File.Delete(completeTdFileName);
                    File.Delete(completeTdCfgFileName);

                    string refUrl = "";
                    ucode = XLURLDownloadToFile(saveToFileName, url, refUrl, ref taskId);
                }

                // If neither resuming nor starting a new task succeeded, there is no task id to
                // poll, so the item fails here.
                if (XL_SUCCESS != ucode)
                {
                    Error = true;
                    ErrorMessage = localfilename + GetErrorMessage(ucode);
                    return;
                }
                //开始下载
                ulong filesize = 0;
                ulong recvsize = 0;

                int status = -1;
                this.Position = 0;

                int maxDownRetryCount = 10;
                // The budget allows ten Fail statuses; the tenth one ends the download.
                int downRetryCount = maxDownRetryCount;
                do
                {
                    ucode = XLQueryTaskInfo(taskId, ref status, ref filesize, ref recvsize);
                    // A failed query stops the task and fails the item at once, unlike a Fail
                    // status, which is retried.
                    if (XL_SUCCESS != ucode)
                    {
                        XLStopTask(taskId);
                        Error = true;
                        ErrorMessage = localfilename + "下载失败:" + GetErrorMessage(ucode);
                        return;
                    }

                    // On a Fail status, the task is stopped and the loop waits one second before
                    // using up a retry. The download then resumes from the ".td" file, which gives
                    // it a new task id.
                    if ((int)enumTaskStatus.enumTaskStatus_Fail == status)//如果下载失败，重试10次
                    {
                        XLStopTask(taskId);
                        System.Threading.Thread.Sleep(1000);
                        downRetryCount--;
                        if (downRetryCount <= 0)
                        {
                            Error = true;
                            ErrorMessage = string.Format("下载失败，重试超过{0}次。", maxDownRetryCount);
                            return;
                        }


                        ucode = XLContinueTaskFromTdFile(completeTdFileName, ref taskId);

                        if (XL_SUCCESS != ucode)
                        {
                            Error = true;
                            ErrorMessage = localfilename + "重试中断点续传失败:" + GetErrorMessage(ucode);
                            return;
                        }
                    }
                    else
                    {
                        // Progress is updated only once both sizes are non-zero. For example,
                        // 3,000 of 12,000 bytes gives 25.
                        if ((0 != filesize) && (0 != recvsize))
                            this.Position = (double)recvsize / (double)filesize * 100;//计算进度
                    }

                    System.Threading.Thread.Sleep(100);
                } while ((int)enumTaskStatus.enumTaskStatus_Success != status && !Completed); //只有下载完成的状态才返回
                // The finished task is stopped so the engine drops it after success.
                XLStopTask(taskId);
                //下载完成------------
                System.Threading.Thread.Sleep(1000);//延迟保证完全下载成功

                //判断文件存在
                if (File.Exists(localfilename))
                {
                    if (String.IsNullOrWhiteSpace(sha1))
                    {
                        this.Position = this.MaxValue;
                    }
                    else
                    {
                        string s = FileMD5.SHA1File(localfilename);
                        if (sha1.ToLower() == s.ToLower())
                        {
                            this.Position = this.MaxValue;
                        }
                        else
                        {
                            Error = true;
                            ErrorMessage = localfilename + "文件校验失败:" + localfilename;
                            return;
                        }
                    }
                }
                else
                {
                    Error = true;
                    ErrorMessage = "下载文件丢失:" + localfilename;
                    return;
                }
                // A CutTrayThread is started only after the file has been confirmed; every earlier
                // return skips it.
                thread.CutTrayThread ctt = new PelsaVia.thread.CutTrayThread();
                ctt.start();
            }
            catch (Exception exc)
            {
                // Any exception is reported in the same way as engine failures, with the target
                // file name as a prefix.
                Error = true;
                ErrorMessage = localfilename + "下载过程中发生异常：" + exc.Message;
            }
            finally
            {
                // Gives back the slot taken in Init, whichever path Execute took.
                Interlocked.Increment(ref count);
            }
        }
        /// <summary>
        /// Used by GetErrorMessage to fill the caller's StringBuilder with text for an engine error
        /// code.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLGetErrorMsg(uint dwErrorId, System.Text.StringBuilder pszBuffer, ref int dwSize);
    }//end class
}//end namespace
