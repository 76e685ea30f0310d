/*
 * Fills the ROM binding list with one checked row per .apk file in the data folder's ROM\app
 * directory. An APK is skipped when its file name or its name without extension is on the hide
 * list. The list is cleared on the UI thread first, so if the folder is missing the list stays
 * empty. Every APK, whether listed or hidden, moves the page progress bar and Position on by one.
 * An exception ends the loop and is reported through Error and ErrorMessage instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using PelsaVia.bind;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 把 TakeApkFromRom 提取到 data\ROM\app 的每个APK列到第1_2步（默认勾选），
    /// 系统程序白名单里的不列出；Position 为已处理的APK数
    /// </summary>
    class PresentApkFromRom : ProgressItem
    {
        public override void Execute()
        {
            try
            {
                string appDir = MyPath.getDataPath() + "\\ROM\\app";
                // 列表只显示这一个ROM的APK
                Application.Current.Dispatcher.Invoke(new Action(RomBindingList.romBindingList.Clear));
                if (!Directory.Exists(appDir)) return;
                // The hide list is split on line breaks, tabs, spaces, commas and semicolons, and
                // empty entries are dropped, so "a.apk, b" gives a.apk and b.
                string[] hideList = PhoneInfos.apkHideListString.Split(new char[] { '\r', '\n', '\t', ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string apkFile in Directory.GetFiles(appDir, "*.apk"))
                {
                    string apkName = Path.GetFileName(apkFile);
                    string name = Path.GetFileNameWithoutExtension(apkFile);
                    // An entry may name the APK with or without its extension: both Phone.apk and
                    // Phone hide Phone.apk.
                    if (!hideList.Contains(apkName) && !hideList.Contains(name))
                    {
                        RomBinding rom = new RomBinding(true, name, "", 0);
                        // Size in kilobytes, rounded to two places: a 1536-byte file shows as
                        // 1.5KB.
                        rom.Sizes = Math.Round(new FileInfo(apkFile).Length / 1024d, 2) + "KB";
                        rom.ApkName = apkName;
                        // OdexName is set only when an .odex file with the same base name sits
                        // beside the APK.
                        if (File.Exists(Path.Combine(appDir, name + ".odex")))
                            rom.OdexName = name + ".odex";
                        RomBindingList.Append(rom);
                    }
                    // Hidden APKs are counted here too, so the final count equals the number of
                    // .apk files in the folder.
                    BrushPhonePage.Brush1_1.ProgressBar1.Value += 1;
                    this.Position += 1;
                }
            }
            catch (Exception exc)
            {
                this.Error = true;
                this.ErrorMessage = "异常-------------PresentApkFromRom：" + exc.Message;
                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
            }
        }
    }
}
