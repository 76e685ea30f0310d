/*
 * Installs an APK on the device through adb while reporting progress. Init takes a slot from the
 * static count. Execute copies an APK from any other folder into data\APK\temp under a free tem
 * name and builds an install command plus a matching ls command for the device staging path. It
 * starts run on its own thread, then polls the staged file's size every 200 ms to raise Position.
 * run records any failure, sets Completed and gives the slot back.
 */
using System;
using System.IO;
using System.Threading;

namespace PelsaVia.mySystem
{
    class InstallApk : ProgressItem
    {
        /// <summary>
        /// Slots, starting at one: Init takes one, run's finally returns it once the thread has
        /// started, and Execute returns it on each exit before that.
        /// </summary>
        private static int count = 1;
      
        protected string installCommand = "";
        protected string checkCommand = "";


        protected string fileName = "";
        public string fileSize = "";
        public string fileAllName = "";
        /// <summary>
        /// Picks the -s install with the /sdcard/tmp check, or the plain install with the
        /// /data/local/tmp check.
        /// </summary>
        public bool installInSDCard = true;
      
        public override bool Init()
        {
            MaxValue = 100;
            Position = 0;
            if (count > 0)
            {
                Interlocked.Decrement(ref count);
                return true;
            }
            return false;
        }
        public override void Execute()
        {
            // Until the install thread starts, a failure here gives the slot back itself.
            bool started = false;
            try
            {
                // An Error already set skips the install; the slot is returned here because run
                // never starts.
                if (Error)
                {
                    Interlocked.Increment(ref count);
                    return;
                }

                // Only directories are compared: an APK already in the temp folder is used in
                // place, and any other is copied there first.
                if (Path.GetDirectoryName(fileAllName) != Path.GetDirectoryName(MyPath.getDataPath() + "\\APK\\temp\\tem.apk"))
                {

                    String sourceFileName = Path.GetFileNameWithoutExtension(fileAllName);
                    String tem_sourcePath = fileAllName;
                    String tem_sourceFileName = sourceFileName;
                    String fileExtension = Path.GetExtension(fileAllName);
                    int sourceFileCount = 1;
                    // Anything but .apk returns the slot and exits without setting Error.
                    if (fileExtension.ToLower() != ".apk")
                    {
                        Interlocked.Increment(ref count);
                        return;
                    }
                    sourceFileName = "tem";
                    tem_sourceFileName = sourceFileName;

                    fileAllName = MyPath.getDataPath() + "\\APK\\temp\\tem.apk";
                    // Tries tem.apk, then tem_1.apk, tem_2.apk and so on until MyPath.SearchFile
                    // no longer finds the name.
                    while (MyPath.SearchFile(fileAllName))
                    {
                        sourceFileName = tem_sourceFileName + "_" + sourceFileCount;
                        fileAllName = Path.GetDirectoryName(fileAllName) + @"\" + sourceFileName + fileExtension;
                        sourceFileCount++;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(fileAllName)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(fileAllName));
                    }

                    File.Copy(tem_sourcePath, fileAllName, true);

                   
                  

                }

                FileInfo tempinfo = new FileInfo(fileAllName);
                fileName = tempinfo.Name;


                if (installInSDCard)
                {
                    // The copy is named by a path relative to the working directory, with fileName
                    // taken from the copy.
                    installCommand = "install -r -s .\\data\\APK\\temp\\" + fileName; //安装程序到sd卡

                    checkCommand = "ls -l /sdcard/tmp/" + fileName;   //查看程序 安装 的百分比
                }
                else
                {
                    installCommand = "install -r .\\data\\APK\\temp\\" + fileName; //安装程序到data

                    checkCommand = "ls -l /data/local/tmp/" + fileName;   //查看程序 安装 的百分比

                }
                Thread installThread = new Thread(new ThreadStart(run));
                installThread.Start();
                started = true;
                // Polls until run sets Completed; e.g. 2,500,000 bytes staged of a fileSize of
                // 10,000,000 gives 25. fileSize must parse as a number, and Position only rises.
                while (!this.Completed)
                {
                    string checkOutput = DosCommandOutput.busyboxExec(checkCommand, 0, true);
                    string currentszie = "0";
                    currentszie = MatchString.GetSize(checkOutput);
                    if (currentszie != "" && System.Text.RegularExpressions.Regex.IsMatch(currentszie, @"\d+"))
                    {

                        double percent = double.Parse(currentszie) * 100 / double.Parse(fileSize);
                        if (percent > this.Position)
                        {

                            Position = percent;

                        }
                    }
                    System.Threading.Thread.Sleep(200);
                }
                // Position is forced to 100 only when run reported no error.
                if (!Error) Position = 100;

            }
            catch (Exception ex)
            {
                this.Error = true;
                this.ErrorMessage = "异常--------InstallApk：" + ex.Message;

                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
                // Once the thread has started, run's finally returns the slot, so it is not given
                // back twice.
                if (!started) Interlocked.Increment(ref count);
            }

        }

        public void run()
        {
            try
            {
                // Blocks this worker thread until adb finishes and returns its output.
                string installOutput = DosCommandOutput.ADBExec(installCommand, 0, true);
                System.Diagnostics.Debug.WriteLine("111111111111111111111111111111111111111111111" + installOutput);
                // adb prints Success only for an installed package; anything else is its failure text.
                if (!installOutput.Contains("Success"))
                {
                    this.Error = true;
                    this.ErrorMessage = "安装失败：" + installOutput.Trim();
                }
            }
            catch (Exception ex)
            {
                this.Error = true;
                this.ErrorMessage = "异常------------InstallApk.run" + ex.Message;
                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
            }
            finally
            {
                //***每个apk安装后都要有执行结果
                this.Completed = true;
                // Runs on success, failure or exception, and it is the only place the slot is
                // returned after the thread starts.
                Interlocked.Increment(ref InstallApk.count);
            }
        }



    }
}
