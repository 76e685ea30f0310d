/*
 * Looks for a newer program version. It first refreshes the configuration, and then compares V2ver
 * with the running Edition. When V2ver is larger, it copies the package address, hash, name and
 * parameters into the public fields and sets Update.
 */
using System;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 刷新配置，V2ver 大于 MainWindow.Edition 时设置 Update，并带出升级包的地址、校验、文件名和参数
    /// </summary>
    class Updata : ProgressItem
    {
        public bool Update = false;
        public string Url = "";
        public string Hash = "";
        public string v2name = "";
        public string v2param = "";

        public override void Execute()
        {
            try
            {
                PhoneInfos.netupdate();
            }
            catch (Exception ex)
            {
                // 刷新失败时用已载入的配置比较版本
                System.Diagnostics.Debug.WriteLine("异常--------Updata：" + ex.Message);
            }
            int ver;
            // If V2ver is not an integer, Update stays false. With Edition 5, a V2ver of 7 sets
            // Update and a V2ver of 5 does not.
            if (int.TryParse(PhoneInfos.V2ver, out ver) && ver > int.Parse(MainWindow.Edition))
            {
                Url = PhoneInfos.V2url;
                Hash = PhoneInfos.V2hash;
                v2name = PhoneInfos.V2name;
                v2param = PhoneInfos.V2param;
                Update = true;
            }
        }
    }
}
