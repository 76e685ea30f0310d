/*
 * Downloads one update file into a temporary .part file beside the target, reporting each chunk
 * through OnData. It then checks the file's SHA-1 against the expected hash, and only then
 * replaces any existing file with that name. clearmission deletes .part files left in a folder by
 * an earlier run. A failed download or a hash mismatch throws with the file name and leaves the
 * .part file where it is.
 */
using System;
using System.IO;
using System.Net;

namespace Update
{
    /// <summary>
    /// 下载升级文件到临时目录
    /// </summary>
    class xldownload
    {
        /// <summary> 下载进度, OnData(1,文件名,本次收到的字节数) </summary>
        public event OnProgressHandler OnData;

        /// <summary>
        /// 清除上次中断的下载留下的未完成文件
        /// </summary>
        public void clearmission(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir, "*.part"))
                File.Delete(file);
        }

        /// <summary>
        /// 下载文件,失败或HASH不符抛出异常
        /// </summary>
        /// <param name="url">下载地址</param>
        /// <param name="dir">存放目录</param>
        /// <param name="name">文件名</param>
        /// <param name="hash">文件SHA1</param>
        /// <param name="length">文件大小</param>
        public void down(string url, string dir, string name, string hash, int length)
        {
            // dir is joined by plain concatenation, so it must end with a path separator.
            string file = dir + name;
            string part = file + ".part";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(part))
                {
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        if (OnData != null)
                            OnData(1, name, n);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("下载{0}失败:{1}", name, e.Message));
            }

            // The comparison ignores case, since FileMD5 returns lowercase hex and the expected
            // hash may be uppercase.
            if (FileMD5.SHA1File(part).ToUpper() != hash.ToUpper())
                throw new Exception(string.Format("下载{0}校验失败", name));

            // File.Move will not overwrite, so an older copy is deleted first.
            if (File.Exists(file))
                File.Delete(file);
            File.Move(part, file);
        }
    }
}
