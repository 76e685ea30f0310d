/*
 * Holds the connected Android device's identity, storage figures and a server-supplied
 * configuration as process-wide static properties, with no locking. update parses a config text of
 * name=value entries through MatchString.getValue into the V2* and related properties, and a
 * property keeps its old value when its key is missing or blank. loadconfig feeds update from the
 * local netconfig file. netupdate reads model, device and build id over adb, queries the update
 * server, and on success saves the reply back to that file. netupdateapkgroup then fetches from
 * the address update placed in V2apkgroup, and clear resets most fields to their defaults.
 */
using System;
using System.Linq;

namespace PelsaVia.mySystem
{
    public class PhoneInfos
    {
        /// <summary>
        /// The device fields from here through phoneNum start as "" and are set by callers; clear
        /// empties each of them.
        /// </summary>
        private static string devicedesc = "";
        public static string Devicedesc
        {
            get { return PhoneInfos.devicedesc; }
            set { PhoneInfos.devicedesc = value; }
        }

        private static string hardwareId = "";
        public static string HardwareId
        {
            get { return PhoneInfos.hardwareId; }
            set { PhoneInfos.hardwareId = value; }
        }

        private static string compatibleIds = "";
        public static string CompatibleIds
        {
            get { return PhoneInfos.compatibleIds; }
            set { PhoneInfos.compatibleIds = value; }
        }

        private static string deviceName = "";
        public static string DeviceName
        {
            get { return PhoneInfos.deviceName; }
            set { PhoneInfos.deviceName = value; }
        }

        /// <summary>
        /// netupdate sends VID and PID only when both are non-empty; otherwise both query values go
        /// out blank.
        /// </summary>
        private static string vID = "";
        public static string VID
        {
            get { return PhoneInfos.vID; }
            set { PhoneInfos.vID = value; }
        }

        private static string pID = "";
        public static string PID
        {
            get { return PhoneInfos.pID; }
            set { PhoneInfos.pID = value; }
        }

        private static string rEV = "";
        public static string REV
        {
            get { return PhoneInfos.rEV; }
            set { PhoneInfos.rEV = value; }
        }

        private static string mI = "";
        public static string MI
        {
            get { return PhoneInfos.mI; }
            set { PhoneInfos.mI = value; }
        }

        private static string phoneNum = "";
        public static string PhoneNum
        {
            get { return PhoneInfos.phoneNum; }
            set { PhoneInfos.phoneNum = value; }
        }
        /// <summary>
        /// Unlike the fields above it, clear leaves phoneCondition unchanged.
        /// </summary>
        private static string phoneCondition = "";
        public static string PhoneCondition
        {
            get { return PhoneInfos.phoneCondition; }
            set { PhoneInfos.phoneCondition = value; }
        }
        ///// <summary>
        ///// 保存所有config内容
        ///// </summary>
        private static string FWebPageString = "";
        /// <summary>
        /// Read-only from outside. update is its only writer and replaces the text whole. clear
        /// does not reset it, so getvalue still sees the last config after clear.
        /// </summary>
        public static string webPageString
        {
            get { return FWebPageString; }
        }
        ///// <summary>
        ///// 应用分组列表
        ///// </summary>
        private static string ApkgroupString = "";
        /// <summary>
        /// netupdateapkgroup fills this with the fetched text and writes the same text to
        /// apkgroupfile; clear does not reset it.
        /// </summary>
        public static string apkgroupString
        {
            get { return PhoneInfos.ApkgroupString; }
            set { PhoneInfos.ApkgroupString = value; }
        }
        ///// <summary>
        ///// apk隐藏列表
        ///// </summary>
        private static string ApkHideListString = "";
        /// <summary>
        /// loadconfig fills this from apkhidelistfile, and clear does not reset it. It is separate
        /// from v2apkhidelist, which update sets.
        /// </summary>
        public static string apkHideListString
        {
            get { return PhoneInfos.ApkHideListString; }
            set { PhoneInfos.ApkHideListString = value; }
        }
        /// <summary>
        /// 已连接ROM的型号
        /// </summary>
        private static string FModel = "";
        /// <summary>
        /// netupdate sets Model, Device and RomID from getprop before it fetches, so they hold the
        /// device's values even when the fetch fails.
        /// </summary>
        public static string Model
        {
            get { return PhoneInfos.FModel; }
            set { PhoneInfos.FModel = value; }
        }
        /// <summary>
        /// ROM device code
        /// </summary>
        private static string FDevice = "";
        public static string Device
        {
            get { return PhoneInfos.FDevice; }
            set { PhoneInfos.FDevice = value; }
        }
        /// <summary>
        /// ROM ID
        /// </summary>
        private static string FRomID = "";
        public static string RomID
        {
            get { return PhoneInfos.FRomID; }
            set { PhoneInfos.FRomID = value; }
        }
        /// <summary>
        /// adb 设备号
        /// </summary>
        private static string serialno = "";
        public static string Serialno
        {
            get { return PhoneInfos.serialno; }
            set { PhoneInfos.serialno = value; }
        }
        /// <summary>
        /// ro.product.manufacturer
        /// </summary>
        private static string manufacturer = "";
        public static string Manufacturer
        {
            get { return PhoneInfos.manufacturer; }
            set { PhoneInfos.manufacturer = value; }
        }
        /// <summary>
        /// ro.carrier
        /// </summary>
        private static string carrier = "";
        public static string Carrier
        {
            get { return PhoneInfos.carrier; }
            set { PhoneInfos.carrier = value; }
        }
        /// <summary>
        /// ro.bootloader
        /// </summary>
        private static string bootloader = "";
        public static string Bootloader
        {
            get { return PhoneInfos.bootloader; }
            set { PhoneInfos.bootloader = value; }
        }
        /// <summary>
        /// gsm.version.baseband
        /// </summary>
        private static string radio = "";
        public static string Radio
        {
            get { return PhoneInfos.radio; }
            set { PhoneInfos.radio = value; }
        }
        /// <summary>
        /// ro.build.version.release
        /// </summary>
        private static string version = "";
        public static string Version
        {
            get { return PhoneInfos.version; }
            set { PhoneInfos.version = value; }
        }
        /// <summary>
        /// ro.build.id
        /// </summary>
        private static string build = "";
        public static string Build
        {
            get { return PhoneInfos.build; }
            set { PhoneInfos.build = value; }
        }
        /// <summary>
        /// kernel version
        /// </summary>
        private static string kernel = "";
        public static string Kernel
        {
            get { return PhoneInfos.kernel; }
            set { PhoneInfos.kernel = value; }
        }
        /// <summary>
        /// Each V2* property from here on, plus Vname, Pname, Cname, Curl, Gurl and Typeid, is
        /// filled by update from the config key that is the property's name in lower case. Example:
        /// V2romurl comes from "v2romurl=...".
        /// </summary>
        private static string FV2help2 = "";
        public static string V2help2 { get => FV2help2; set => FV2help2 = value; }
        private static string FV2help1 = "";
        public static string V2help1 { get => FV2help1; set => FV2help1 = value; }
        private static string FV2help3 = "";
        public static string V2help3 { get => FV2help3; set => FV2help3 = value; }
        private static string FV2help4 = "";
        public static string V2help4 { get => FV2help4; set => FV2help4 = value; }
        private static string FV2help5 = "";
        public static string V2help5 { get => FV2help5; set => FV2help5 = value; }
        private static string FV2ver = "";
        public static string V2ver { get => FV2ver; set => FV2ver = value; }
        private static string FV2url = "";
        public static string V2url { get => FV2url; set => FV2url = value; }
        /// <summary>
        /// clear does not reset V2hash, v2apkhidelist, V2name, V2param or v2picaddr, so these keep
        /// their last value until a config supplies new ones.
        /// </summary>
        private static string FV2hash = "";
        public static string V2hash { get => FV2hash; set => FV2hash = value; }
        private static string FV2text = "";
        public static string V2text { get => FV2text; set => FV2text = value; }
        private static string FV2apkhidelist = "";
        public static string v2apkhidelist { get => FV2apkhidelist; set => FV2apkhidelist = value; }
        private static string FV2name = "";
        public static string V2name { get => FV2name; set => FV2name = value; }
        private static string FV2param = "";
        public static string V2param { get => FV2param; set => FV2param = value; }
        private static string FV2picaddr = "";
        public static string v2picaddr { get => FV2picaddr; set => FV2picaddr = value; }
        private static string FV2apkurl = "";
        public static string V2apkurl { get => FV2apkurl; set => FV2apkurl = value; }
        private static string FV2apkqueryinfo = "";
        public static string V2apkqueryinfo { get => FV2apkqueryinfo; set => FV2apkqueryinfo = value; }
        private static string FV2count = "";
        public static string v2count { get => FV2count; set => FV2count = value; }
        private static string FV2memo = "";
        public static string V2memo { get => FV2memo; set => FV2memo = value; }
        private static string FV2apkgroup = "";
        /// <summary>
        /// netupdateapkgroup uses this value as its fetch address and does nothing while it is
        /// empty.
        /// </summary>
        public static string V2apkgroup { get => FV2apkgroup; set => FV2apkgroup = value; }
        private static string FV2errorpage = "";
        public static string V2errorpage { get => FV2errorpage; set => FV2errorpage = value; }
        private static string FVname = "";
        public static string Vname { get => FVname; set => FVname = value; }
        private static string FPname = "";
        public static string Pname { get => FPname; set => FPname = value; }
        private static string FCname = "";
        public static string Cname { get => FCname; set => FCname = value; }
        private static string FCurl = "";
        public static string Curl { get => FCurl; set => FCurl = value; }
        private static string FGurl = "";
        public static string Gurl { get => FGurl; set => FGurl = value; }
        private static string FTypeid = "";
        public static string Typeid { get => FTypeid; set => FTypeid = value; }
        private static string FV2homeurl = "";
        public static string V2homeurl { get => FV2homeurl; set => FV2homeurl = value; }
        private static string FV2romurl = "";
        public static string V2romurl { get => FV2romurl; set => FV2romurl = value; }
        private static string FV2flashzip = "";
        public static string V2flashzip { get => FV2flashzip; set => FV2flashzip = value; }
        private static string FV2flashziphash = "";
        public static string V2flashziphash { get => FV2flashziphash; set => FV2flashziphash = value; }
        private static string FV2flashrepot = "";
        public static string V2flashrepot { get => FV2flashrepot; set => FV2flashrepot = value; }
        private static string FV2installapkreport = "";
        public static string V2installapkreport { get => FV2installapkreport; set => FV2installapkreport = value; }
        private static string FV2apkgroupitem = "";
        public static string V2apkgroupitem { get => FV2apkgroupitem; set => FV2apkgroupitem = value; }
        private static bool adbClear = false;
        /// <summary>
        /// Neither clear nor update touches this flag.
        /// </summary>
        public static bool AdbClear
        {
            get { return PhoneInfos.adbClear; }
            set { PhoneInfos.adbClear = value; }
        }

        private static bool isHaveBusyBox = false;
        /// <summary>
        /// 设备是否有busybox
        /// </summary>
        public static bool IsHaveBusyBox
        {
            get { return PhoneInfos.isHaveBusyBox; }
            set { PhoneInfos.isHaveBusyBox = value; }
        }

        private static bool isCheckVid = false;
        /// <summary>
        /// 是否设置Vid
        /// </summary>
        public static bool IsCheckVid
        {
            get { return PhoneInfos.isCheckVid; }
            set { PhoneInfos.isCheckVid = value; }
        }

        /// <summary>
        /// Defaults to true, and clear sets it back to true rather than false.
        /// </summary>
        private static bool isCheckPhone = true;
        /// <summary>
        /// 是否查看ROM兼容性
        /// </summary>
        public static bool IsCheckPhone
        {
            get { return PhoneInfos.isCheckPhone; }
            set { PhoneInfos.isCheckPhone = value; }
        }

        /// <summary>
        /// 手机1内存 剩余 字节数
        /// </summary>
        private static string phoneUnUsed = "0";
        /// <summary>
        /// The four storage figures start at "0" and clear resets them to "0", unlike the other
        /// text fields, which use "".
        /// </summary>
        public static string PhoneUnUsed
        {
            get { return PhoneInfos.phoneUnUsed; }
            set { PhoneInfos.phoneUnUsed = value; }
        }

        /// <summary>
        /// 手机1内存 总
        /// </summary>
        private static string phoneTotal = "0";
        public static string PhoneTotal
        {
            get { return PhoneInfos.phoneTotal; }
            set { PhoneInfos.phoneTotal = value; }
        }

        /// <summary>
        /// 手机2内存 剩余 字节数
        /// </summary>
        private static string sDCardUnUsed = "0";
        public static string SDCardUnUsed
        {
            get { return PhoneInfos.sDCardUnUsed; }
            set { PhoneInfos.sDCardUnUsed = value; }
        }

        /// <summary>
        /// 手机2内存 总
        /// </summary>
        private static string sDCardTotal = "0";
        public static string SDCardTotal
        {
            get { return PhoneInfos.sDCardTotal; }
            set { PhoneInfos.sDCardTotal = value; }
        }

        private static bool FDebug = false;
        /// <summary>
        /// clear leaves this flag unchanged.
        /// </summary>
        public static bool Debug
        {
            get { return PhoneInfos.FDebug; }
            set { PhoneInfos.FDebug = value; }
        }

        /// <summary>
        /// 站点配置文件
        /// </summary>
        public static string configfile
        {
            get
            {
                // The path is rebuilt from the current working directory on every read, not from
                // the executable's folder. Changing the working directory therefore changes where
                // the file is read and written.
                return System.IO.Directory.GetCurrentDirectory() + "\\netconfig";
            }
        }

        /// <summary>
        /// 游戏配置文件
        /// </summary>
        public static string apkgroupfile
        {
            get
            {
                // Follows the same working-directory rule as configfile.
                return System.IO.Directory.GetCurrentDirectory() + "\\apkgroup";
            }
        }
        /// <summary>
        /// 系统程序白名单
        /// </summary>
        public static string apkhidelistfile
        {
            get
            {
                // Follows the same working-directory rule as configfile.
                return System.IO.Directory.GetCurrentDirectory() + "\\systemapk.txt";
            }
        }
        /// <summary>
        /// 清理缓存
        /// </summary>
        public static void clear()
        {
            // Model, Device and RomID go through their setters while the rest are written
            // directly; both routes reach the same static storage. Calling this before update is
            // the way to drop values that the new config no longer supplies.
            devicedesc = "";
            hardwareId = "";
            compatibleIds = "";
            deviceName = "";
            vID = "";
            pID = "";
            rEV = "";
            mI = "";
            phoneNum = "";
            Model = "";
            Device = "";
            RomID = "";
            serialno = "";
            manufacturer = "";
            carrier = "";
            bootloader = "";
            radio = "";
            version = "";
            build = "";
            kernel = "";
            phoneUnUsed = "0";
            phoneTotal = "0";
            sDCardUnUsed = "0";
            sDCardTotal = "0";            

            V2help2 = "";
            V2help1 = "";
            V2help3 = "";
            V2help4 = "";
            V2help5 = "";
            V2ver = "";
            V2url = "";
            V2text = "";
            V2apkurl = "";
            V2apkqueryinfo = "";
            v2count = "";
            V2memo = "";
            V2apkgroup = "";
            V2errorpage = "";
            Vname = "";
            Pname = "";
            Cname = "";
            Curl = "";
            Gurl = "";
            Typeid = "";
            V2homeurl = "";
            V2romurl = "";
            V2flashzip = "";
            V2flashziphash = "";
            V2flashrepot = "";
            V2installapkreport = "";
            V2apkgroupitem = "";
            isCheckPhone = true;
            isCheckVid = false;
            isHaveBusyBox = false;
        }
        /// <summary>
        /// Looks up vname in the stored config text and falls back to defv when the key is missing
        /// or its value is empty or only whitespace. Example: with config "v2ver=2;v2url= ;",
        /// getvalue("v2url","old") returns "old".
        /// </summary>
        private static string getvalue(string vname, string defv)
        {
            string value = MatchString.getValue(webPageString, vname);
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                return defv;
            else
                return value;
        }
        /// <summary>
        /// Null, empty or whitespace-only input returns false and changes nothing. Otherwise the
        /// text is stored, each config property is refreshed, and the result is true even if no key
        /// was found.
        /// </summary>
        public static bool update(string s)
        {
            if (string.IsNullOrWhiteSpace(s) || string.IsNullOrEmpty(s))
                return false;
            else
            {
                // This assignment must come before the getvalue calls, because getvalue reads
                // webPageString, not s.
                FWebPageString = s;
                // Passing the current value as the default means a key absent from the new text
                // keeps the previous setting.
                V2help1 = getvalue("v2help1",V2help1);
                V2help2 = getvalue("v2help2",V2help2);
                V2help3 = getvalue("v2help3", V2help3);
                V2help4 = getvalue("v2help4", V2help4);
                V2help5 = getvalue("v2help5", V2help5);
                V2ver = getvalue("v2ver",V2ver);
                V2url = getvalue("v2url",V2url);
                V2hash = getvalue("v2hash", V2hash);
                V2text = getvalue("v2text",V2text);
                v2apkhidelist = getvalue("v2apkhidelist", v2apkhidelist);
                V2name = getvalue("v2name",V2name);
                V2param = getvalue("v2param", V2param);
                v2picaddr = getvalue("v2picaddr", v2picaddr);
                V2apkurl = getvalue("v2apkurl", V2apkurl);
                V2apkqueryinfo = getvalue("v2apkqueryinfo", V2apkqueryinfo);
                v2count = getvalue("v2count", v2count);
                V2memo = getvalue("v2memo", V2memo);
                V2apkgroup = getvalue("v2apkgroup", V2apkgroup);
                V2errorpage = getvalue("v2errorpage", V2errorpage);
                Vname = getvalue("vname", Vname);
                Pname = getvalue("pname", Pname);
                Cname = getvalue("cname", Cname);
                Curl = getvalue("curl", Curl);
                Gurl = getvalue("gurl", Gurl);
                Typeid = getvalue("typeid", Typeid);
                V2homeurl = getvalue("v2homeurl", V2homeurl);
                V2romurl = getvalue("v2romurl", V2romurl);
                V2flashzip = getvalue("v2flashzip", V2flashzip);
                V2flashziphash = getvalue("v2flashziphash", V2flashziphash);
                V2flashrepot = getvalue("v2flashrepot", V2flashrepot);
                V2installapkreport = getvalue("v2installapkreport", V2installapkreport);
                V2apkgroupitem = getvalue("v2apkgroupitem", V2apkgroupitem);
                return true;
            }
        }
        /// <summary>
        ///应用信息系统
        /// </summary>
        public static void loadconfig()
        {
            try
            {

                // The hide list is read before the config. Both reads share one try block, so an
                // exception while reading the hide list also skips loading the config.
                if (System.IO.File.Exists(apkhidelistfile))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(apkhidelistfile))
                    {
                        ApkHideListString = sr.ReadToEnd();
                    }
                }

                if (System.IO.File.Exists(configfile))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(configfile))
                    {
                        string str = sr.ReadToEnd();
                        // update ignores a blank file and leaves the properties as they were.
                        update(str);
                    }

                }
            }
            catch (Exception e)
            {
                // Errors go only to debug output; the caller gets no sign of failure.
                System.Diagnostics.Debug.WriteLine("PhoneInfos.loadconfig:" + e.Message);
            }
        }
        /// <summary>
        /// 从服务器下载机型配置
        /// </summary>
        /// <returns></returns>
        public static bool netupdate()
        {
            string iChkDevUrl = "";
            string configText = "";
            string model = DosCommandOutput.ADBShell("getprop ro.product.model", 0, true);
            string device = DosCommandOutput.ADBShell("getprop ro.product.device", 0, true);
            string romid = DosCommandOutput.ADBShell("getprop ro.build.display.id", 0, true);

            // Both VID and PID must be set to be sent; if either is empty the request carries an
            // empty vid and pid.
            if (!string.IsNullOrEmpty(VID) && !string.IsNullOrEmpty(PID))
            {
                iChkDevUrl = "https://update.example/usb.php?vid=" + VID
                    + "&pid=" + PID + "&ver=" + PelsaVia.MainWindow.Edition;
            }
            else
            {
                iChkDevUrl = "https://update.example/usb.php?vid=&pid=&ver=" + PelsaVia.MainWindow.Edition;
            }
            // Trim removes only CR and LF, from both ends; spaces are kept.
            Model = model.Trim(new char[] { '\r', '\n' });
            Device = device.Trim(new char[] { '\r', '\n' });
            RomID = romid.Trim(new char[] { '\r', '\n' });
            iChkDevUrl = iChkDevUrl + "&model=" + Model + "&romid=" + RomID + "&device=" + Device;
            // The fetched text goes straight to update. A null, empty or whitespace reply makes
            // update return false, leaving the stored config and configfile untouched.
            configText = PelsaVia.mySystem.Util.Fetch(iChkDevUrl, 5000, "UTF-8");
            if (update(configText))
            {
                // The previous file is deleted before writing, so the cache holds only the newest
                // config, which a later loadconfig reads back.
                if (System.IO.File.Exists(configfile))
                {
                    System.IO.File.Delete(configfile);
                }
                    
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(configfile))
                {
                    // This writes webPageString, which update has just set to configText.
                    sw.Write(PhoneInfos.webPageString);
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 从网站更新游戏数据库
        /// </summary>
        /// <returns></returns>
        public static bool netupdateapkgroup()
        {
            // Does nothing and returns false until update has set V2apkgroup.
            if (!string.IsNullOrEmpty(V2apkgroup))
            {
                string apkgroupString = PelsaVia.mySystem.Util.Fetch(V2apkgroup, 5000, "UTF-8");
                // An empty reply leaves apkgroupString and the file unchanged.
                if (!string.IsNullOrEmpty(apkgroupString))
                {
                    // The PhoneInfos prefix selects the static property; the bare name here is the
                    // local variable that shadows it.
                    PhoneInfos.apkgroupString = apkgroupString;
                    if (System.IO.File.Exists(PhoneInfos.apkgroupfile))
                    {
                        System.IO.File.Delete(PhoneInfos.apkgroupfile);
                    }
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(PhoneInfos.apkgroupfile))
                    {
                        sw.Write(apkgroupString);
                        // Returning inside the using block still disposes the writer, which
                        // flushes the text to the file first.
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 从网站更新隐藏名单
        /// </summary>
        /// <returns></returns>
        public static bool netupdateapkhidelist()
        {
            // Called on a task's worker thread; TaskList.System is bound to MainWindow's listBox2.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // Dispatcher.Invoke runs this delegate on the UI thread and blocks the calling
                // thread until it has finished.
                TaskList.Append(new DownSystemApkItem(), false);
            }));
            // true is returned once the append call comes back; the outcome of the appended item
            // is not checked here.
            return true;
        }
    }
}
