/*
 * Installs a USB driver for the connected phone. Init copies the VID, PID, MI and device
 * description from PhoneInfos. Execute reads the android_winusb.inf template from the driver
 * folder and replaces a marker line with a device entry built from those IDs. It writes the result
 * as pelsavia.inf and runs dpinst64.exe on 64-bit Windows, or x32.dll with an update command on
 * 32-bit. It then deletes the generated file, and Message names each stage as Position moves from
 * 0 to 3.
 */
using System;
using System.IO;
using System.Windows;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 安装驱动
    /// </summary>
    class InstallDriverAction : ProgressItem
    {
        public string devicedesc;
        public string mi;
        public string vid;
        public string pid;
        /// <summary>
        /// 初始化
        /// </summary>
        public override bool Init()
        {
            // VID, PID and description are required; MI may be empty and only changes the hardware
            // ID.
            if (!string.IsNullOrEmpty(PhoneInfos.VID) &&
                !string.IsNullOrEmpty(PhoneInfos.PID) &&
                    !string.IsNullOrEmpty(PhoneInfos.Devicedesc))
            {

                vid = PhoneInfos.VID;
                pid = PhoneInfos.PID;
                mi = PhoneInfos.MI;
                devicedesc = PhoneInfos.Devicedesc;
                return true;
            }
            else return false;
        }
        public override void Execute()
        {
            this.MaxValue = 3;
            this.Position = 0;
            try
            {
          



                String driverPath = MyPath.getDrvPath();

                Message = "检测配置文件";
                Position = 1;
                String location = driverPath + "\\android_winusb.inf";
                if (!MyPath.SearchFile(location))
                {
                    this.Error = true;
                    this.ErrorMessage = "驱动配置文件丢失:" + location;
                    System.Diagnostics.Debug.WriteLine(this.ErrorMessage);
                    return;
                }
                string keycontent;
                // E.g. vid abcd, pid 12ef and mi 01 give USB\VID_ABCD&PID_12EF&MI_01 after
                // ToUpper; with no mi the &MI_ part is dropped.
                if (string.IsNullOrEmpty(mi))
                    keycontent = "USB\\VID_" + vid + "&PID_" + pid;
                else
                    keycontent = "USB\\VID_" + vid + "&PID_" + pid + "&MI_" + mi;
                keycontent = keycontent.ToUpper();

                // Model line in INF form: description = install section, hardware ID.
                string newlines = devicedesc + "= USB_Install, " + keycontent;
                System.Diagnostics.Debug.WriteLine(newlines);


                String infPath = driverPath + "\\pelsavia.inf";
                Message = "驱动文件生成";
                Position = 1;

                string content;
                using (StreamReader rd = new StreamReader(location))
                {
                    content = rd.ReadToEnd();
                    // The marker comment becomes the device line; if the template lacks the
                    // marker, it is written out unchanged.
                    content = content.Replace(";//net.renneto.fbrom.mul.custom", newlines);
                }
                using (StreamWriter w = new StreamWriter(infPath))
                {
                    w.Write(content);
                }
                String exe;
                String command;
                if (Environment.Is64BitOperatingSystem)
                {
                    Message = "64位安装";

                    exe = "\"" + driverPath + "\\dpinst64.exe\"";

                    // dpinst gets the whole driver folder, where pelsavia.inf now sits, rather
                    // than one file.
                    command = "/SW /SE /PATH \"" + driverPath + "\"";
                }
                else
                {
                    Message = "32位安装";

                    exe = "\"" + driverPath + "\\x32.dll\"";
                    // On 32-bit the generated inf and the hardware ID are passed explicitly.
                    command = "update" + " \"" + driverPath + "\\pelsavia.inf\" \"" + keycontent + "\"";
                }
                Position = 2;
                if (PhoneInfos.Debug)
                 MessageBox.Show(exe+" "+command);
                String ret = DosCommandOutput.Execute(exe, command, 0, true);
                // The generated inf is deleted once the installer returns; its output goes into
                // Message.
                File.Delete(infPath);
                Message = "安装完成:" + ret;
                Position = MaxValue;
            }
            catch (Exception ex)
            {
                this.Error = true;

                this.ErrorMessage = "驱动安装出错:" + ex.Message;
            }

        }
    }
}
