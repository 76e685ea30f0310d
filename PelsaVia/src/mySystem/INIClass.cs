/*
 * Reads and writes key=value pairs under [section] headers of an ini text file by loading all its
 * lines, editing the list and writing the whole file back. Section and key names match
 * case-insensitively and ignore surrounding spaces, and a section runs until the next line
 * starting with "[". One static lock serializes every read and write across all instances, so no
 * instance in this process sees another's write half done.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 读写 ini 文件（[节] 下的 键=值），纯托管代码
    /// </summary>
    class INIClass
    {
        /// <summary>
        /// 各线程共用，一次读写完成后才开始下一次
        /// </summary>
        private static object fileLock = new object();
        public string path;

        public INIClass(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// 写入键值，节或键不存在时添加
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            lock (fileLock)
            {
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
                int i = FindSection(lines, Section);
                // A missing section is appended at the end of the file, and i points just past its
                // new header so the key goes right after it.
                if (i < 0)
                {
                    lines.Add("[" + Section + "]");
                    i = lines.Count;
                }
                else
                {
                    // 找到该节中的键，或该节的末尾
                    i++;
                    while (i < lines.Count && !lines[i].Trim().StartsWith("[") && !IsKey(lines[i], Key)) i++;
                }
                // Example: for lines "[a]", "x=1", "[b]", writing a/y=2 stops at "[b]" (index 2)
                // and inserts "y=2" before it, while writing a/x=3 replaces "x=1".
                if (i < lines.Count && IsKey(lines[i], Key))
                    lines[i] = Key + "=" + Value;
                else
                    lines.Insert(i, Key + "=" + Value);
                // The rewritten line uses the Key and Value exactly as passed, dropping the old
                // line's spacing and key casing.
                File.WriteAllLines(path, lines.ToArray());
            }
        }

        /// <summary>
        /// 读取键值，没有时返回""
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            lock (fileLock)
            {
                if (!File.Exists(path)) return "";
                List<string> lines = new List<string>(File.ReadAllLines(path));
                int i = FindSection(lines, Section);
                if (i < 0) return "";
                for (i++; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                {
                    // Only the first matching key counts, and the value is everything after the
                    // first '=', trimmed: "k = a=b" gives "a=b".
                    if (IsKey(lines[i], Key))
                        return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
                }
                return "";
            }
        }

        private static int FindSection(List<string> lines, string Section)
        {
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + Section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsKey(string line, string Key)
        {
            int eq = line.IndexOf('=');
            // eq > 0 rejects lines with no '=' and lines starting with '=', so an empty key never
            // matches.
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
