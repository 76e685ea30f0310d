/*
* 文件名称 :MatchString
* 文件功能 :对字符串的正则匹配
*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelsaVia.mySystem
{
    class MatchString
    {
        /// <summary>
        /// Splits command output into lines, skips the first non-empty line as a header, and splits
        /// each remaining line on tabs and spaces. Rows come back in reverse order because each one
        /// is inserted at index 0. Example: "hdr\nA 1\nB 2" yields [["B","2"],["A","1"]]. Input
        /// with one line or none yields an empty list.
        /// </summary>
        public static List<string[]> MatchPhoneList(string regexString)
        {
            // System.Diagnostics.Debug output is compiled only into builds that define DEBUG, so
            // these traces are absent from release builds.
            System.Diagnostics.Debug.WriteLine("MatchPhoneList-----------" + regexString);
            List<string[]> returnlist = new List<string[]>();
            // In "\r\n" the gap between the two separators becomes an empty entry, which
            // RemoveEmptyEntries drops, so Windows and Unix line endings give the same lines.
            // Blank lines vanish too, so the skipped first line is the first non-blank one.
            string[] lines = regexString.Split(new Char[] { '\n','\r' },StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] fields = line.Split(new Char[] { '\t',' ' }, StringSplitOptions.RemoveEmptyEntries);
                returnlist.Insert(0, fields);
            }
            System.Diagnostics.Debug.WriteLine("MatchPhoneList-----------" + regexString);
            return returnlist;
        }

        /// <summary>
        /// Splits on '&amp;' and '\', skips the first piece, then splits each later piece on '_',
        /// keeping input order. Example: "X\VID_12&amp;PID_34" gives [["VID","12"],["PID","34"]]. A
        /// piece without '_' becomes a one-element array, and a piece with several '_' gives more
        /// than two elements.
        /// </summary>
        public static List<string[]> MatchVID(string regexString)
        {
            List<string[]> returnlist = new List<string[]>();
            string[] parts = regexString.Split(new Char[] { '&', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < parts.Length; i++)
            {
                string part = parts[i];
                string[] keyValue = part.Split(new Char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                returnlist.Add(keyValue);
            }
            return returnlist;
        }

        /// <summary>
        /// Splits on line breaks and spaces and returns the fifth token. Example: tokens "a b c d
        /// 4096 f" give "4096". If there are fewer than six tokens the result is "". If the fifth
        /// token is the word "file", the result is "0".
        /// </summary>
        public static string GetSize(string regexString)
        {
            string size = "";
            string[] fields = regexString.Split(new Char[] { '\n', '\r', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Six tokens are required although only the fifth is read, so a five-token input
            // returns "".
            if(fields.Length > 5) {
                size = fields[4];//例如：19327352832
            }
            if (size == "file") {
                size = "0";
            }
            return size;
        }
        /// <summary>
        /// 匹配应用资料
        /// </summary>
        /// <param name="regexString"></param>
        /// <param name="app"></param>
        /// <param name="pkg"></param>
        /// <param name="ver"></param>
        /// <param name="code"></param>
        /// <param name="sys"></param>
        /// <param name="len"></param>
        /// <param name="file"></param>
        public static void PhoneApplicationInfo(string regexString, ref string app,ref string pkg,ref string ver,ref string code,ref string sys,ref string len,ref string file)
        {
            //返回的格式如下 为友好界面，先做简化，去掉
            //count=44
            //app=模拟CD:pkg=com.CDROM.FlashInstaller:ver=18.0.1:code=836:sys=user:len=19327352832:file=/data/app/com.CDROM.Flash.Installer-1.apk
            //拆分（获取到44个 记录）
            Regex r = new Regex("app=(?<app>[^;]*)");
            // Each pattern is unanchored and takes the first occurrence of its key anywhere in the
            // text. The value runs from just after the key to the next ';' or to the end of input,
            // so ':' and line breaks do not end it.
            Match m = r.Match(regexString);
            // When a key is absent, the caller's ref variable keeps whatever it held before the
            // call, so callers must preset their defaults.
            if (m.Success)
            {
                app =  m.Groups["app"].Value;
            }
            r = new Regex("pkg=(?<pkg>[^;]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                pkg = m.Groups["pkg"].Value;
            }
            r = new Regex("ver=(?<ver>[^;]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                ver = m.Groups["ver"].Value;
            }
            r = new Regex("code=(?<code>[^;]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                code = m.Groups["code"].Value;
            }
            r = new Regex("sys=(?<sys>[^;]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                sys = m.Groups["sys"].Value;
            }
            r = new Regex("len=(?<len>[^;]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                len = m.Groups["len"].Value;
            }
            // "[^\0]*" excludes only the NUL character, so file receives everything after "file="
            // to the end of the input.
            r = new Regex("file=(?<file>[^\\0]*)");
            m = r.Match(regexString);
            if (m.Success)
            {
                file = m.Groups["file"].Value;
            }
        }

        /// <summary>
        /// Returns the text after the first "name=" up to the next ';' or end of input. It returns
        /// "" for empty input or an absent key, and for null input Regex.Match throws
        /// ArgumentNullException. name is placed into the pattern unescaped, so regex
        /// metacharacters in it act as syntax. Example: getValue("a=1;b=2","b") returns "2".
        /// </summary>
        public static string getValue(string regexString,string name)
        {
            if (regexString == "")
            {
                return "";
            }
            else
            {
                string rstr = name + "=(?<app>[^;]*)";
                //app=模拟CD:pkg=com.CDROM.FlashInstaller:ver=18.0.1:code=836:sys=user:len=19327352832:file=/data/app/com.CDROM.Flash.Installer-1.apk
                Regex r = new Regex(rstr);
                Match m = r.Match(regexString);
                if (m.Success)
                {
                    return m.Groups["app"].Value;
                }
                else
                {
                    return "";
                }
            }
            
        }

        public static int PhoneApplicationCount(string regexString)
        {
            //返回的格式如下 为友好界面，先做简化，去掉
            //count=44
            //app=模拟CD:pkg=com.CDROM.FlashInstaller:ver=18.0.1:code=836:sys=user:len=19327352832:file=/data/app/com.CDROM.Flash.Installer-1.apk
            //拆分（获取到44个 记录）
            Regex r = new Regex("count=(?<count>\\d*)?");
            // With the header line "count=44" in the input, the digits after the first "count="
            // parse to 44.
            Match m = r.Match(regexString);
            if (m.Success)
            {
                return int.Parse( m.Groups["count"].Value);
            }
            return 0;
        }
        /// <summary>
        /// 仅获取 /data与/mnt/sdcard的已使用 / 总空间
        /// </summary>
        /// <param name="regexString"></param>
        /// <returns></returns>
        public static List<string[]> MatchCapacity(string regexString)
        {
            // Returns one [total, available] pair for each line whose mount column is exactly
            // "/data" or "/mnt/sdcard", in the order the lines appear. The numbers stay in the df
            // output's own units, 1K blocks in the sample.
            List<string[]> retstl = new List<string[]>();
            //Filesystem             1K-blocks      Used Available Use% Mounted on
            //tmpfs                    1009536     30144    979392   4% /dev
            //rootfs                     22482      6822     15660  31% /sbin
            //tmpfs                    1009536     30144    979392   4% /mnt/asec
            //tmpfs                    1009536         0   1009536   0% /mnt/secure
            //nand                      417344    402968      14376  97% /system
            //tmpfs                    1009536         0   1009536   0% /mnt/sdcard/.android_secure
            //ext2                      253952    183732     70220  73% /data
            //tmpfs                    1009536         4   1009532   0% /ext_card/.android_secure
            //tmpfs                    1009536         0   1009536   0% /mnt/secure
            //tmpfs                    1009536         0   1009536   0% /mnt/sdcard/.android_secure
            //vfat                     1986360    373068   1613292  19% /mnt/sdcard
            //tmpfs                    1009536        28   1009508   0% /mnt/asec

            //tmpfs                     772028    104324    667704  14% /dev
            //tmpfs                     772028         0    772028   0% /mnt/asec
            ///dev/block/nandrootfs      98304     52272     46032  54% /system
            ///dev/block/mtdblock5      183040    162376     20664  89% /data
            string[] lines = regexString.Split(new Char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Starting at 1 skips the df header line.
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] fields = line.Split(new Char[] { '\t',' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < fields.Length; j++)
                {
                    // Exact comparison means "/mnt/sdcard/.android_secure" does not match, and a
                    // mount listed twice yields two pairs.
                    if (fields[j] == "/data" || fields[j] == "/mnt/sdcard")
                    {
                        string[] memory = new string[2];
                        // Counting back from the mount column, j-4 is the size column and j-2 the
                        // available column. Example: "ext2 253952 183732 70220 73% /data" gives
                        // j=5, so the pair is ["253952","70220"]. The mount must be at least the
                        // fifth token for these indexes to exist.
                        memory[0] = fields[j - 4];//总数
                        memory[1] = fields[j - 2];//未使用
                        retstl.Add(memory);
                    }
                }
            }
            return retstl;
        }

        /// <summary>
        /// Returns the ninth whitespace-separated token of each line that has at least nine tokens,
        /// in line order. Null or empty input, and input with no such line, both return null rather
        /// than an empty list, so callers must null-check.
        /// </summary>
        public static List<string>  MatchBackuoList(string regexString)
        {
            if (string.IsNullOrEmpty(regexString))
            {
                return null;
            }

            //返回的格式如下 为友好界面，先做简化，去掉
            //~ # find /sdcard/backup/115.777.288.36:5555
            //find /sdcard/backup/115.777.288.36:5555
            ///sdcard/backup/115.777.288.36:5555
            //drwxrwxr-x root     sdcard_rw         2012-09-12 15:57 sys_rom_4.0.3_关机铃声
            //drwxrwxr-x root     sdcard_rw         2012-09-12 15:57 sys_rom_4.0.3_截图
            //拆分返回 关机铃声,截图 返回
            List<string> backuplist = new List<string>();

            string[] lines = regexString.Split(new Char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] fields = line.Split(new Char[] { '\t',' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Count() < 9) {
                    continue;
                }
                // A name containing spaces is cut at its first space, since only the ninth token
                // is kept.
                backuplist.Add(fields[8]);
            }
            if (backuplist.Count == 0) {
                return null;
            }
            return backuplist;




        }

        /// <summary>
        /// 判断字符串是否是中文
        /// </summary>
        /// <param name="CString"></param>
        /// <returns></returns>
        public static bool IsChina(string CString)
        {
            bool BoolValue = false;
            // Returns true as soon as any character has a code of 128 or more, so any non-ASCII
            // character counts, not only Chinese. An empty string returns false.
            for (int i = 0; i < CString.Length; i++)
            {
                if (Convert.ToInt32(Convert.ToChar(CString.Substring(i, 1))) < Convert.ToInt32(Convert.ToChar(128)))
                {
                    BoolValue = false;
                }
                else
                {
                    return BoolValue = true;
                }
            }
            return BoolValue;
        }
        /// <summary>
        /// 根据是否被64整除与正则判断
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns></returns>
        public bool IsBase64Decode(string str)
        {
            // Base64 text comes in groups of 4 characters, so any other length is rejected first.
            // This is an instance method, unlike the other members, so it needs a MatchString
            // object.
            if (str.Length % 4 != 0) //取余
            {
                return false;
            }
            // IgnoreCase lets the pattern accept letters of either case, digits, '/', '+' and '='.
            // An empty string passes both checks and returns true.
            if (!Regex.IsMatch(str, "^[A-Z0-9/+=]*$", RegexOptions.IgnoreCase))
            {
                return false;
            }
            return true;
        }
        
        
    }
}
