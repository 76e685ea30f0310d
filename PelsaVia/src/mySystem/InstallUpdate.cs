/*
 * Launches the file at filePath with Process.Start and sets no progress, completion or error
 * state.
 */
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    //-------------------------------------------------------------------------
    //运行升级程序

    class InstallUpdate : ProgressItem
    {
        public string filePath = "";
        public override void Execute()
        {
            Process.Start(filePath);
        }
    }
}
