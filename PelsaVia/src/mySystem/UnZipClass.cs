/*
 * Extracts and creates zip archives with SharpZipLib and counts entries of a given type. UnZip
 * takes only .apk files and an updater-script out of an archive and writes them flat into separate
 * folders. UnZipFile extracts every entry under a destination folder and keeps its relative path.
 * ZipFile packs one file into a new archive, and ReadApkcount and ReadImgcount count .apk or .img
 * entries. Each method is static and works on its own, copying data in 2048-byte blocks.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using System.Security.Cryptography;


namespace PelsaVia.mySystem
{
    internal class UnZipClass
    {

        public static void UnZip(string sourceFileName, string destPath)
        {

            using (ZipInputStream s = new ZipInputStream(File.OpenRead(sourceFileName)))
            {
                string targetDir = destPath;
                ZipEntry theEntry;


                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // directoryName comes from destPath and not from the entry, so the same
                    // folder, the parent of destPath, is created for every entry.
                    string directoryName = Path.GetDirectoryName(destPath);
                    string fileName = Path.GetFileName(theEntry.Name);
                    Directory.CreateDirectory(directoryName);
                    // && binds tighter than ||, so this reads as (non-empty name and .apk
                    // extension) or name equals "updater-script"; any other entry is skipped and
                    // the loop moves to the next one.
                    if (fileName != String.Empty && Path.GetExtension(fileName) == ".apk" || fileName == "updater-script")
                    {
                        if (Path.GetExtension(fileName) != ".apk")
                        {
                            // Only updater-script reaches this branch, and it goes to the ROM
                            // folder under the data path; .apk files go straight into destPath.
                            targetDir = MyPath.getDataPath() + @"\ROM";
                        }
                        else
                        {
                            targetDir = destPath;
                        }
                        if (!Directory.Exists(targetDir))
                        {
                            Directory.CreateDirectory(targetDir);
                        }
                        // Only the entry's file name is kept, so archive folders are flattened and
                        // a later entry with the same name overwrites the earlier file.
                        using (FileStream streamWriter = File.Create(targetDir + @"\" + fileName))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // Read returns bytes of the current entry only and returns 0 at
                                // its end, which ends the copy for this entry.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

        }

        public static void ZipFile(string SrcFile, string DstFile)
        {
            int size = 2048;
            // The streams are closed in reverse order, also after an exception. Closing zs writes
            // the archive directory into fsTarget, so it has to happen before fsTarget is closed.
            using (FileStream fsSource = new FileStream(SrcFile, FileMode.Open, FileAccess.Read))
            using (FileStream fsTarget = new FileStream(DstFile, FileMode.Create, FileAccess.Write))
            using (ZipOutputStream zs = new ZipOutputStream(fsTarget))
            {
                byte[] data = new byte[size];
                // The entry is named by the source's file name alone, so the archive holds the
                // file without any folder.
                ZipEntry ze = new ZipEntry(Path.GetFileName(SrcFile));
                zs.PutNextEntry(ze);
                do
                {
                    size = fsSource.Read(data, 0, data.Length);
                    zs.Write(data, 0, size);
                }
                while (size > 0);
            }

        }
        public static void UnZipFile(string SrcFile, string DstDir)
        {

            int size = 2048;
            FileStream fsSource = new FileStream(SrcFile, FileMode.Open, FileAccess.Read);
            if (!Directory.Exists(DstDir))
            {
                Directory.CreateDirectory(DstDir);
            }
            // The trailing separator keeps a sibling such as "out2" from passing the prefix check
            // for root "out".
            string destRoot = Path.GetFullPath(DstDir + "\\");

            using (ZipInputStream zs = new ZipInputStream(fsSource))
            {
                ZipEntry ze;
                while ((ze = zs.GetNextEntry()) != null)
                {
                    Console.WriteLine(ze.Name);

                    string targetPath = Path.GetFullPath(DstDir + "\\" + ze.Name);
                    // An entry such as "../a.txt" resolves to the parent of DstDir and fails this
                    // prefix test, so it is not written; the comparison ignores case, as Windows
                    // paths do.
                    if (!targetPath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string directoryName = Path.GetDirectoryName(targetPath);
                    string fileName = Path.GetFileName(ze.Name);
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // A folder entry, whose name ends in a separator, has an empty file name, so
                    // only its folder is created above.
                    if (fileName != String.Empty)
                    {
                        using (FileStream streamWriter = File.Create(targetPath))
                        {
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = zs.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            fsSource.Close();

        }
        public static int ReadApkcount(string sourceFileName)
        {
            int i = 0;
            try
            {

                using (ZipFile s = new ZipFile(sourceFileName))
                {

                    foreach (ZipEntry theEntry in s)
                    {
                        
                        // The extension check is exact and case-sensitive, so "a.APK" is not
                        // counted; a folder entry has no extension.
                        if (Path.GetExtension(theEntry.Name) == ".apk")
                        {

                            i++;
                        }
                    }
                    return i;
                }
            }
            catch (Exception w)
            {
                // If the archive cannot be opened, the result is 0; an error during the loop
                // returns the count reached so far.
                Debug.WriteLine(w.Message);
            }
            return i;
        }
        public static int ReadImgcount(string sourceFileName)
        {
            int i = 0;
            try
            {
               
                using (ZipFile s = new ZipFile(sourceFileName))
                {

                    foreach (ZipEntry theEntry in s)
                    {
                        // Counts the same way as ReadApkcount, with ".img" compared exactly and
                        // case-sensitively.
                        if (Path.GetExtension(theEntry.Name) == ".img")
                        {

                            i++;
                        }
                    }
                    return i;
                }
            }
            catch (Exception w)
            {
                Debug.WriteLine(w.Message);
            }
            return i;
        }
       
    }
}
