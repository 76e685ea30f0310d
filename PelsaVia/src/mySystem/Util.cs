/*
 * Helpers for the phone pages. There are HTTP fetches that return an empty string, or a copy of
 * the default icon, in place of throwing. There are adb and busybox commands for the root check
 * and for reading or deleting a backup on the phone. There are string helpers that cut a file name
 * or extension out of a URL and strip text down to characters that are safe in a backup name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 网络、备份和文件名工具
    /// </summary>
    class Util
    {
        /// <summary>
        /// 手机上备份所在的目录
        /// </summary>
        private const string BackupPath = "/sdcard/clockworkmod/backup/";

        /// <summary>
        /// 取网页内容，失败返回""
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="timeout">超时(毫秒)</param>
        /// <param name="encoding">编码名</param>
        public static string Fetch(string url, int timeout, string encoding)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // The same number of milliseconds bounds both waiting for the response and each
                // read of the body.
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding)))
                {
                    // The body is decoded with the named encoding. An unknown encoding name throws
                    // inside the try, so it also gives an empty string.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("异常----------Util.Fetch:" + e.Message);
                // Every failure, a 404 or a timeout included, gives an empty string, so callers
                // cannot tell a failure from an empty page.
                return "";
            }
        }

        /// <summary>
        /// 取 url 处的图片，失败时返回默认图标的副本
        /// </summary>
        public static Bitmap FetchIcon(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 3000;
                request.ReadWriteTimeout = 5000;
                using (WebResponse response = request.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (Image image = Image.FromStream(s))
                {
                    // 复制一份，流关闭后图片仍可用
                    return new Bitmap(image);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("异常----------Util.FetchIcon:" + e.Message);
                // A new Bitmap is built from the resource, so on both paths the caller owns what
                // it gets.
                return new Bitmap(PelsaVia.Properties.Resources.deficon);
            }
        }

        /// <summary>
        /// 手机的 adb shell 是否以 root 运行
        /// </summary>
        public static bool IsRoot()
        {
            // True when the output of id contains uid=0, as in "uid=0(root) gid=0(root)". Any
            // other user, or no output, gives false.
            return DosCommandOutput.ADBShell("id", 0, true).Contains("uid=0");
        }

        /// <summary>
        /// 新备份的名称：sys_rom_安卓版本_时间，如 sys_rom_4.0.3_20120912155700
        /// </summary>
        public static string GetBackupName()
        {
            // The version is cleaned first, so "4.0.3 (beta)" gives sys_rom_4.0.3beta_ followed by
            // the timestamp. A null version leaves two underscores in a row.
            return "sys_rom_" + GetClearPYString(PhoneInfos.Version) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// 读取手机上该备份的说明，没有时返回""
        /// </summary>
        public static string GetBackupReadme(string name)
        {
            // Errors go to /dev/null and the output is trimmed, so a missing readme gives an empty
            // string.
            return DosCommandOutput.busyboxExec("cat " + BackupPath + name + "/readme.txt 2>/dev/null", 0, true).Trim();
        }

        /// <summary>
        /// 删除手机上的该备份
        /// </summary>
        public static void DeleteBackup(string name)
        {
            DosCommandOutput.busyboxExec("rm -r " + BackupPath + name, 0, true);
        }

        /// <summary>
        /// url 路径中的文件名（含扩展名），如 http://a/b/c.apk?x=1 得到 c.apk
        /// </summary>
        public static string GetWebFileAllName(string url)
        {
            string path = url;
            // The query and the fragment are cut off first, so a slash inside them is not taken as
            // part of the path.
            int end = path.IndexOfAny(new char[] { '?', '#' });
            if (end >= 0) path = path.Substring(0, end);
            return Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
        }

        /// <summary>
        /// url 路径中的文件名（不含扩展名）
        /// </summary>
        public static string GetWebFileName(string url)
        {
            string name = GetWebFileAllName(url);
            int dot = name.LastIndexOf('.');
            // With dot > 0, a name that starts with a dot stays whole: ".apk" stays ".apk", while
            // "c.tar.gz" gives "c.tar".
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// url 路径中文件的扩展名（含"."），没有时返回""
        /// </summary>
        public static string GetWebEndName(string url)
        {
            string name = GetWebFileAllName(url);
            int dot = name.LastIndexOf('.');
            // The same rule applies here: "c.tar.gz" gives ".gz", while ".apk" and "c" give "".
            return dot > 0 ? name.Substring(dot) : "";
        }

        /// <summary>
        /// 只保留备份名可用的字符：文字、数字、"."、"_"、"-"
        /// </summary>
        public static string GetClearPYString(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                // IsLetterOrDigit accepts any Unicode letter, so Chinese characters are kept,
                // while spaces, slashes and brackets are dropped.
                if (char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-')
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
