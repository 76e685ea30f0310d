/*
 * Copies the ROM zip at RomPath to data\ROM\rom.zip and streams its entries. Each .apk and .odex
 * goes into data\ROM\app, while updater-script and boot.img go into data\ROM. Every apk advances
 * both this item's Position and a progress bar on BrushPhonePage. Folders inside the zip are
 * dropped, so entries with the same file name overwrite each other. The loop stops early when
 * GlobalVariableClass.IsStop is set, and exceptions become Error and ErrorMessage.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;

namespace PelsaVia.mySystem
{
    class TakeApkFromRom : ProgressItem
    {
        /// <summary>
        /// This path is built from the current directory when the object is created, not when
        /// Execute runs.
        /// </summary>
        protected string TempRomPath = MyPath.getDataPath() + "\\ROM\\rom.zip";
        public string RomPath = "";

        public override void Execute()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(this.TempRomPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.TempRomPath));
                }

                if (File.Exists(this.TempRomPath))
                {
                    File.Delete(this.TempRomPath);
                }
                // The rest of the method works on the copy, so the file at RomPath is only read.
                File.Copy(this.RomPath, this.TempRomPath, true);

                string script = MyPath.getDataPath() + "\\ROM\\updater-script";
                // The old script is removed so a ROM without one does not leave the previous run's
                // script behind.
                if (File.Exists(script))
                    File.Delete(script);


                // These are WPF controls, so this line and the progress bar update below only work
                // on the thread that owns them. Otherwise WPF throws, and the catch reports the
                // exception as this item's error.
                BrushPhonePage.Brush1_2.romLabel1.Value = Path.GetFileNameWithoutExtension(RomPath);
                // MaxValue is the number of apk files, so Position reaches MaxValue once every apk
                // has been extracted.
                int fileCount = UnZipClass.ReadApkcount(this.TempRomPath);
                this.MaxValue = fileCount;//进度的最大值等于apk个数

                // The archive and the file being written are closed also when reading or writing
                // fails.
                using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(this.TempRomPath)))
                {
                    string BaseDir = MyPath.getDataPath() + "\\ROM\\app";
                    string OutDir = BaseDir;
                    ZipEntry zipEntry;
                    while ((zipEntry = zipInputStream.GetNextEntry()) != null)//遍历压缩包中的文件
                    {
                        if (GlobalVariableClass.IsStop)//如果被终止
                            break;

                        // This is the parent of the app folder, data\ROM, which is created on
                        // every entry.
                        string directoryName = Path.GetDirectoryName(BaseDir);
                        // Only the file name is kept; for example, "system/app/Foo.apk" is written
                        // as data\ROM\app\Foo.apk. Folder entries give an empty name and are
                        // skipped.
                        string fileName = Path.GetFileName(zipEntry.Name);
                        Directory.CreateDirectory(directoryName);

                        // The names and extensions are compared exactly, so ".APK" or "Boot.img"
                        // are not extracted.
                        if (fileName != string.Empty &&
                            (((Path.GetExtension(fileName) == ".apk") || (Path.GetExtension(fileName) == ".odex")) || (fileName == "updater-script") || (fileName == "boot.img")))//只拷贝出apk、odex、updater-script和boot.img文件
                        {
                            if (fileName == "updater-script" || fileName == "boot.img")
                            {
                                OutDir = MyPath.getDataPath() + "\\ROM";//刷机包utater-script脚本写到ROM文件夹下
                            }
                            else
                            {
                                OutDir = BaseDir;//其它刷机包文件写到ROM\app文件夹下

                                if (Path.GetExtension(fileName) == ".apk")
                                {
                                    // Only apk files count toward progress; .odex files are
                                    // extracted without advancing it.
                                    BrushPhonePage.Brush1_1.ProgressBar1.Value += 1;//进度条加1
                                    this.Position += 1;
                                }
                            }

                            if (!Directory.Exists(OutDir))
                            {
                                Directory.CreateDirectory(OutDir);
                            }
                            using (FileStream streamWriter = File.Create(OutDir + "\\" + fileName))
                            {
                                // The current entry is copied in 2048-byte chunks until Read
                                // returns 0 at the end of that entry.
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = zipInputStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;//跳出while循环
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                this.Error = true;
                this.ErrorMessage = "异常-------------TakeApkFromRom：" + exc.Message;
                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
            }
        }   
    }
}
