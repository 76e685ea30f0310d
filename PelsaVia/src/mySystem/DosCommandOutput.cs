/*
 * Runs external programs without a window and, when asked, collects their output; the adb helpers
 * build on Execute by adding the adb path, then "shell", then the busybox path. ExecuteWaitEvent
 * instead polls a caller-supplied handler while the program runs, so a long script can be stopped
 * from outside, and returns the exit code, or -1 if the program has still not exited when the wait
 * ends.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 运行外部命令（adb、busybox、批处理）并取得其输出
    /// </summary>
    class DosCommandOutput
    {
        /// <summary>
        /// busybox 由 InitEnvAction 推送到手机的位置
        /// </summary>
        private const string BusyBoxPath = "/data/local/tmp/pelsavia/busybox";

        /// <summary>
        /// 不显示窗口运行程序。wait 为 true 时返回程序的输出（标准输出加错误输出），
        /// 最多等待 timeout 毫秒（0 表示等到结束），超时则结束该程序；wait 为 false 时只启动，返回 ""
        /// </summary>
        public static string Execute(string exe, string args, int timeout, bool wait)
        {
            Process p = new Process();
            p.StartInfo.FileName = exe;
            p.StartInfo.Arguments = args;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            // Without waiting no stream is redirected, so the program's output is never read.
            if (!wait)
            {
                p.Start();
                return "";
            }
            // adb、busybox、aapt 输出的是 UTF-8（备份名可为中文）
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            p.StartInfo.StandardErrorEncoding = Encoding.UTF8;
            p.Start();
            // 两个流同时读，避免一个缓冲区写满后程序卡住
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            Task<string> error = p.StandardError.ReadToEndAsync();
            // timeout bounds the wait for exit and, separately, the wait for both readers, so a
            // call can take up to about twice timeout: 5000 allows roughly 10 seconds.
            if (timeout > 0)
            {
                if (!p.WaitForExit(timeout))
                {
                    try
                    {
                        // Kill can throw if the program has already ended on its own; the error is
                        // only logged.
                        p.Kill();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("异常----------DosCommandOutput.Execute:" + ex.Message);
                    }
                }
                Task.WaitAll(new Task[] { output, error }, timeout);
            }
            else
            {
                p.WaitForExit();
                Task.WaitAll(output, error);
            }
            // A reader that has not finished in time contributes an empty string; all standard
            // output comes before all error output, never interleaved.
            string ret = (output.IsCompleted ? output.Result : "") + (error.IsCompleted ? error.Result : "");
            p.Close();
            return ret;
        }

        /// <summary>
        /// 运行程序目录下的 adb
        /// </summary>
        public static string ADBExec(string args, int timeout = 0, bool wait = true)
        {
            // adb is run from the directory given by MyPath.getCurrentPath, not looked up on PATH.
            return Execute(MyPath.getCurrentPath() + "\\adb", args, timeout, wait);
        }

        /// <summary>
        /// adb shell 命令
        /// </summary>
        public static string ADBShell(string cmd, int timeout = 0, bool wait = true)
        {
            return ADBExec("shell " + cmd, timeout, wait);
        }

        /// <summary>
        /// 用手机上的 busybox 运行命令
        /// </summary>
        public static string busyboxExec(string cmd, int timeout = 0, bool wait = true)
        {
            // Example: busyboxExec("ls") runs adb with the arguments "shell
            // /data/local/tmp/pelsavia/busybox ls".
            return ADBShell(BusyBoxPath + " " + cmd, timeout, wait);
        }

        /// <summary>
        /// 启动命令，运行期间每隔 interval 毫秒询问一次 handler，返回 false 则结束等待并结束该程序。
        /// 返回程序的退出码
        /// </summary>
        public static int ExecuteWaitEvent(string command, string param, int interval, ProcessWaitHandler handler, bool hide)
        {
            Process p = new Process();
            p.StartInfo.FileName = command;
            p.StartInfo.Arguments = param;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = hide;
            // 在脚本所在目录运行，脚本参数里的相对路径（如 ..\..\ROM\rom.zip）以它为准
            p.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(command.Trim('"'));
            p.Start();
            // WaitForExit returns false after each interval while the program runs, so interval
            // 1000 asks the handler about once a second; a program that ends within the first
            // interval never reaches the handler.
            while (!p.WaitForExit(interval))
            {
                if (!handler(p))
                {
                    try
                    {
                        p.Kill();
                        // Waiting after Kill lets HasExited become true, so an exit code can be
                        // read below.
                        p.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("异常----------DosCommandOutput.ExecuteWaitEvent:" + ex.Message);
                    }
                    break;
                }
            }
            int exitCode = p.HasExited ? p.ExitCode : -1;
            p.Close();
            return exitCode;
        }
    }
}
