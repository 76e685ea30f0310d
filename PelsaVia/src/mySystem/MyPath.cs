/*
 * Builds the program's folder paths under the process's current working directory, so every result
 * changes if that directory changes. The faex folder path also depends on the device ids stored in
 * PhoneInfos.
 */
using System.IO;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 此类为静态类，系统的路径配置
    /// </summary>
    public class MyPath
    {
        public static string getDrvPath() //驱动目录  
        {
            string path = Directory.GetCurrentDirectory();
            path += "\\android.driver";
            return path;
        }
        public static string getDataPath()//data数据目录
        {
            string path = Directory.GetCurrentDirectory();
            path += "\\data";
            return path;
        }
        public static string getFaExPath()//返回机型对应的faex目录
        {
            string path = Directory.GetCurrentDirectory();
            // VID and PID are joined with no separator; for example, VID "05c6" and PID "0000"
            // give "<cwd>\data\faex\05c60000".
            path = path + "\\data\\faex\\" + PhoneInfos.VID + PhoneInfos.PID;//用户对应的软件的目录 如：data\faex\05c60000
            return path;
        }
        public static bool IsHavingFaExBat()//if is true return exist
        {
            // True when the faex folder for the current device contains flash.bat.
            return File.Exists(getFaExPath() + "\\flash.bat");
        }
        public static string getCurrentPath()//根目录
        {
            string path = Directory.GetCurrentDirectory();
            return path;
        }

        /// <summary>
        /// Returns File.Exists for the given path as it is.
        /// </summary>
        public static bool SearchFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                return true;
            }
            else
                return false;
        }
    }
}
