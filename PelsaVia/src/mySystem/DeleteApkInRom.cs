/*
 * Step that removes from the ROM zip at RomPath every APK, plus its odex when one is named, whose
 * row in RomBindingList is unchecked. The archive is rewritten in place through SharpZipLib's
 * update mode, with progress counted as one unit per deleted entry plus one for the commit. Any
 * exception becomes the step's Error and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using PelsaVia.bind;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 从ROM包（RomPath）中去掉第1_2步里取消勾选的APK及其odex
    /// </summary>
    class DeleteApkInRom : ProgressItem
    {
        public string RomPath = "";

        public override void Execute()
        {
            try
            {
                List<string> names = new List<string>();
                foreach (RomBinding rom in RomBindingList.romBindingList.ToList())
                {
                    if (rom.IsCheck) continue;
                    names.Add(rom.ApkName);
                    if (!string.IsNullOrEmpty(rom.OdexName))
                        names.Add(rom.OdexName);
                }
                // With nothing unchecked the archive is never opened, and MaxValue and Position
                // keep their previous values.
                if (names.Count == 0) return;

                using (ZipFile zip = new ZipFile(RomPath))
                {
                    // 与 TakeApkFromRom 一样只按文件名匹配
                    List<ZipEntry> entries = zip.Cast<ZipEntry>().Where(e => names.Contains(Path.GetFileName(e.Name))).ToList();
                    // The extra unit stands for the commit: for 3 matched entries MaxValue is 4,
                    // Position reaches 3 after the deletions and 4 after CommitUpdate.
                    this.MaxValue = entries.Count + 1;
                    zip.BeginUpdate();
                    foreach (ZipEntry entry in entries)
                    {
                        zip.Delete(entry);
                        this.Position += 1;
                    }
                    zip.CommitUpdate();
                    this.Position += 1;
                }
            }
            catch (Exception exc)
            {
                this.Error = true;
                this.ErrorMessage = "异常-------------DeleteApkInRom：" + exc.Message;
                System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
            }
        }
    }
}
