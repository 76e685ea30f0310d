/*
 * Reads an APK's icon and label. Execute runs aapt dump badging on the file's copy in
 * data\apk\temp and takes the icon entry path and the label from their quoted values. It then
 * opens filePath as a zip and decodes that entry into a bitmap. Failures fall back to
 * Util.FetchIcon(""). The static count gives one slot, which Init takes and finally returns.
 */
using System;
using System.IO;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using System.Drawing;

/// <summary>
/// 本地取图标
/// </summary>
namespace PelsaVia.mySystem
{
    class TakeIconLocal : ProgressItem
    {
        public string filePath = "";
        public Bitmap bitmap = null;
        
        public string apkName = "";

        private static int count = 1;
        public override bool Init()
        {
            if (count > 0)
            { System.Threading.Interlocked.Decrement(ref count); return true; }
            return false;
        }
        public override void Execute()
        {
            string iconname = "";

            ZipFile zipFile = null;
            string apkPath = @".\data\apk\temp\" + Path.GetFileName(filePath);

            try
            {


                String badging = DosCommandOutput.Execute("aapt.exe", "dump badging \"" + apkPath + "\"", 2000, true).Trim();

                // A badging without an icon attribute leaves iconname empty: the default icon.
                if (badging.Contains("application:") && badging.Contains("icon="))
                {

                    // Skips icon= (5) and the opening quote (1) in the first icon= of the output;
                    // e.g. icon='res/a.png' yields res/a.png up to the closing quote.
                    int startIndex = badging.IndexOf("icon=") + 5 + 1;
                    iconname = badging.Substring(startIndex);
                    int endIndex = iconname.IndexOf("'");
                    iconname = iconname.Substring(0, endIndex);
                }

                if (badging.Contains("application:"))
                {

                    // Same parse for the first label=, which runs whether or not an icon was
                    // found.
                    int startIndex = badging.IndexOf("label=") + 6 + 1;
                    this.apkName = badging.Substring(startIndex);
                    int endIndex = apkName.IndexOf("'");
                    this.apkName = apkName.Substring(0, endIndex);
                }

                if (string.IsNullOrEmpty(iconname))
                {
                    // Lands in the outer catch, which sets the default icon.
                    throw new Exception("Cannot find icon path!");
                }
                try{
                // A copy, so the bitmap stays usable once the archive is closed below.
                zipFile = new ZipFile(filePath); bitmap=new Bitmap(Bitmap.FromStream(zipFile.GetInputStream(zipFile.FindEntry(iconname, true))));
                }catch(Exception e){
                    System.Diagnostics.Debug.WriteLine("异常--------------TakeIconLocal"+e.Message);
                    bitmap = Util.FetchIcon("");
                }
                zipFile.Close();


            }
            catch (Exception ex)
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
                System.Diagnostics.Debug.WriteLine("正常异常------------TakeIconLocal" + ex.Message);
                bitmap = Util.FetchIcon("");
            }
            finally
            {
                // Returns the slot on every path, including the thrown ones.
                System.Threading.Interlocked.Increment(ref count);
            }
            

        }
    }
}
