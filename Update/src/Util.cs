/*
 * Two helpers for the updater. Fetch reads a URL as text in a named encoding, with one timeout for
 * connecting and reading, and turns any failure into an empty string. getValue pulls the value for
 * a given name out of text made of name=value; pairs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Update
{
    /// <summary>
    /// 网络和字符串工具
    /// </summary>
    class Util
    {
        /// <summary>
        /// 取网页内容,失败返回""
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="timeout">超时(毫秒)</param>
        /// <param name="encoding">编码名</param>
        public static string Fetch(string url, int timeout, string encoding)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 取 name=值; 中的值,没有返回""
        /// </summary>
        public static string getValue(string regexString, string name)
        {
            if (regexString == "")
            {
                return "";
            }
            // The first match wins, and the value runs up to the next semicolon or the end of the
            // text: getValue("ver=3;url=x", "ver") gives "3".
            Match m = new Regex(name + "=(?<app>[^;]*)").Match(regexString);
            return m.Success ? m.Groups["app"].Value : "";
        }
    }
}
