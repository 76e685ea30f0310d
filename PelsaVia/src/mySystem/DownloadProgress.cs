/*
 * Plain holder of one download's counter, status code, list row binding and URL, with no behaviour
 * of its own.
 */
using PelsaVia.bind;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 一个网页下载任务：引擎任务号+1 (num)、状态、列表行、下载地址
    /// </summary>
    class DownloadProgress
    {
        public int num = 0;
        public int Status = 0;
        public FuFromBinding fuFrom = null;
        public string url = "";
    }
}
