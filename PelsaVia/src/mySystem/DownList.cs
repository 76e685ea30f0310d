/*
 * Queues download items and runs them one at a time on a background thread through the native
 * download engine in XLDownload.dll. AddDwonItem accepts an item into the shared g_DownList only
 * when that list is empty. The polling thread runs DownLoad on each queued item and removes the
 * item afterwards, so a second item is refused until the first has finished. DownLoad starts an
 * engine task, then polls it until it ends. While polling, it copies the task's sizes into the
 * item's MaxValue and Position and sets Completed on success; at the end it stops the task.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    class DownList:List<DownItem>
    {
        #region 迅雷
        /// <summary>
        /// XL_SUCCESS is 0, and every error code is XL_ERROR_FAIL plus an offset, so
        /// XL_ERROR_FILE_ALREADY_EXIST is 0x10000000 + 16 = 0x10000010; DownLoad tests the engine's
        /// return values against these.
        /// </summary>
        public const int XL_SUCCESS = 0;
        public const int XL_ERROR_FAIL = 0x10000000;
        public const int XL_ERROR_UNINITAILIZE = (XL_ERROR_FAIL + 1);
        public const int XL_ERROR_UNSPORTED_PROTOCOL = (XL_ERROR_FAIL + 2);
        public const int XL_ERROR_INIT_TASK_TRAY_ICON_FAIL = (XL_ERROR_FAIL + 3);
        public const int XL_ERROR_ADD_TASK_TRAY_ICON_FAIL = (XL_ERROR_FAIL + 4);
        public const int XL_ERROR_POINTER_IS_NULL = (XL_ERROR_FAIL + 5);
        public const int XL_ERROR_STRING_IS_EMPTY = (XL_ERROR_FAIL + 6);
        public const int XL_ERROR_PATH_DONT_INCLUDE_FILENAME = (XL_ERROR_FAIL + 7);
        public const int XL_ERROR_CREATE_DIRECTORY_FAIL = (XL_ERROR_FAIL + 8);
        public const int XL_ERROR_MEMORY_ISNT_ENOUGH = (XL_ERROR_FAIL + 9);
        public const int XL_ERROR_INVALID_ARG = (XL_ERROR_FAIL + 10);
        public const int XL_ERROR_TASK_DONT_EXIST = (XL_ERROR_FAIL + 11);
        public const int XL_ERROR_FILE_NAME_INVALID = (XL_ERROR_FAIL + 12);
        public const int XL_ERROR_NOTIMPL = (XL_ERROR_FAIL + 13);
        public const int XL_ERROR_TASKNUM_EXCEED_MAXNUM = (XL_ERROR_FAIL + 14);
        public const int XL_ERROR_INVALID_TASK_TYPE = (XL_ERROR_FAIL + 15);
        public const int XL_ERROR_FILE_ALREADY_EXIST = (XL_ERROR_FAIL + 16);
        public const int XL_ERROR_FILE_DONT_EXIST = (XL_ERROR_FAIL + 17);
        public const int XL_ERROR_READ_CFG_FILE_FAIL = (XL_ERROR_FAIL + 18);
        public const int XL_ERROR_WRITE_CFG_FILE_FAIL = (XL_ERROR_FAIL + 19);
        public const int XL_ERROR_CANNOT_CONTINUE_TASK = (XL_ERROR_FAIL + 20);
        public const int XL_ERROR_CANNOT_PAUSE_TASK = (XL_ERROR_FAIL + 21);
        public const int XL_ERROR_BUFFER_TOO_SMALL = (XL_ERROR_FAIL + 22);
        public const int XL_ERROR_INIT_THREAD_EXIT_TOO_EARLY = (XL_ERROR_FAIL + 23);
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLInitDownloadEngine();
        /*
         * 功能：创建一个下载任务
         * 参数：
         *      fileName：指定的输出文件名
         *      URL：指定的下载的资源名
         *      refUrl：引用页URL,可以为空
         *      taskId：如果成功，返回任务的ID
         * 返回：
         *      小于0：操作失败，否则为下载的资源大小(字节数)
         */
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLURLDownloadToFile(string fileName, string url, string refUrl, ref int taskId);

        /// <summary>
        /// Fills status, file size and received size for a task through its ref arguments; DownLoad
        /// and stopDown read them only when the call returns XL_SUCCESS.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLQueryTaskInfo(int taskId, ref int status, ref UInt64 fileSize, ref UInt64 recvSize);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLPauseTask(int taskId, ref int newTaskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern int XLContinueTask(int taskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern void XLStopTask(int taskId);

        [DllImport("XLDownload.dll", CharSet = CharSet.Auto)]
        public static extern bool XLUninitDownloadEngine();
#endregion
        ProgressHandler progressHandler;
        //用于异步下载
        public Thread downTh = null;
        //构造函数
        public DownList()
        {
            // Every DownList instance starts its own polling thread as soon as it is constructed,
            // in the background so that it does not keep the process running.
            downTh = new Thread(new ThreadStart(Go));
            downTh.IsBackground = true;
            downTh.Start();
        }
        public bool AddDwonItem(DownItem downItem)
        {
            // Locks and fills g_DownList rather than this instance, so items always go to the
            // shared list, whichever instance is called.
            lock (g_DownList)
            {
                //没有其他正在下载的任务
                if (g_DownList.Count > 0)
                {
                    // An item stays in the list until its DownLoad call returns, so a new item is
                    // refused for the whole length of a running download, not only while the item
                    // waits.
                    return false;
                }
                g_DownList.Add(downItem);
                return true;
            }
        }
        private void Go()
        {
            // Each pass runs DownLoad on every item in the list and then removes it, then waits
            // 500 ms before the next pass. The pass walks a copy, so an item added meanwhile waits
            // for the next pass.
            while (true)
            {
                DownItem[] items;
                // Only the copy is taken under the lock, so the lock is not held during a
                // download, and AddDwonItem can still answer, with false, meanwhile.
                lock (this) items = ToArray();
                foreach (DownItem item in items)
                {
                    DownLoad(item);
                    lock (this) Remove(item);
                }
                Thread.Sleep(500);
            }
        }
        //同步下载
        private void DownLoad(DownItem downItem)
        {
            string fileName = downItem.FileAllName;
            string fileNameNoExt = string.Empty;
            String url = downItem.Url;
            string reUrlStr = string.Empty;
            int lTaskId = 0;

            //找最后一个'/'
            int lastLinkIndex = url.LastIndexOf('/');

            //域名前缀不同，sis和signiture文件分开
            int dlIndex = url.LastIndexOf("dl=http://");
            //如果没有
            if (dlIndex == -1)
            {
                reUrlStr = url;
            }
                //把"dl=http://"去掉
            else
            {
                reUrlStr = url.Substring(dlIndex + 3);
            }
            string strRefUrl = "";
            Debug.WriteLine("-------------开始下载------------\n文件名：" + fileNameNoExt + "\n下载地址：" + url + "\n存储位置：" + fileName);
            //正在下载
            downItem.Runing = true;
            // Only the two codes handled below end the method early, which skips the stop call and
            // the CutTrayThread; any other result goes on to the polling loop.
            int nRet = XLURLDownloadToFile(fileName, reUrlStr, strRefUrl, ref lTaskId);
            switch (nRet)
            {
                //正确开始下载
                case XL_SUCCESS:
                    Debug.WriteLine("开始下载");
                    break;

                //是支持的协议类型只有http
                case XL_ERROR_UNSPORTED_PROTOCOL:
                    Debug.WriteLine("不支持的协议，目前只支持HTTP");
                    return;

                ///文件已经存在
                case XL_ERROR_FILE_ALREADY_EXIST:
                    Debug.WriteLine("文件已经存在");
                    return;
            }

            UInt64 lFileSize = 0;
            UInt64 lRecvSize = 0;
            // The loop ends on the finished status, which marks the item Completed, on a failed or
            // paused task, or on a failed query; the task is stopped on all paths.
            do
            {
                //暂停下载
                if (GlobalVariableClass.IsStop)
                {
                    // While the global stop flag is set, stopDown runs on every pass and stops the
                    // task unless it has already reached status 11. The loop itself still ends
                    // only through the status and query checks below.
                    stopDown(lTaskId);
                }
                int status = -1;
                nRet = XLQueryTaskInfo(lTaskId, ref status, ref lFileSize, ref lRecvSize);
                if (XL_SUCCESS == nRet)
                {
                    // 11 is the only status that sets Completed; an item that ends any other way
                    // keeps its Completed value.
                    if (11 == status)
                    {
                        Debug.WriteLine(fileNameNoExt + "------下载完成------");
                        downItem.Completed = true;
                        break;
                    }
                    else if (12 == status || 10 == status)
                    {
                        // A failed or paused task makes no more progress.
                        Debug.WriteLine(fileNameNoExt + "------下载失败------");
                        break;
                    }
                    else
                        if (0 != lFileSize)
                        {
                            Debug.WriteLine("-----正在现在" + downItem.Name + "-----\n" + lRecvSize + "/" + lFileSize);
                            // The sizes are copied as doubles, so 262144 received of 1048576 makes
                            // Position / MaxValue = 0.25; a zero file size leaves the previous
                            // values in place.
                            downItem.MaxValue = (double)lFileSize;
                            downItem.Position = (double)lRecvSize;
                        }
                        else
                        {
                            Debug.WriteLine("文件长度为0");
                        }
                }
            }
            while (XL_SUCCESS == nRet);
            //关闭迅雷
            XLStopTask(lTaskId);
            Debug.WriteLine("关闭迅雷");
            // A new CutTrayThread is started after every download that reached the polling loop,
            // whatever its result.
            PelsaVia.thread.CutTrayThread cthread = new PelsaVia.thread.CutTrayThread();
            cthread.start();
        }

        //暂停下载(关闭下载任务)
        private void stopDown(int lTaskId)
        {
            UInt64 lFileSize = 0;
            UInt64 lRecvSize = 0;
            int status = -1;
            // stopDown makes its own query, apart from the polling loop, and calls XLStopTask only
            // when that query succeeds with a status other than 11; a failed query stops nothing.
            int nRet = XLQueryTaskInfo(lTaskId, ref status, ref lFileSize, ref lRecvSize);
            if (XL_SUCCESS == nRet)
            {
                //下载完成
                if (11 == status)
                {
                    Debug.WriteLine("下载完成");
                }
                    //没有下载完成
                else
                {
                    XLStopTask(lTaskId);
                }

            }
        }
        /// <summary>
        /// The shared instance is built when DownList is first used, and its constructor starts the
        /// polling thread that serves it.
        /// </summary>
        public static DownList g_DownList = new DownList();
    }
}
