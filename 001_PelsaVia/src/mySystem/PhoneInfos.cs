using System;
using System.Linq;

namespace PelsaVia.mySystem
{
    public class PhoneInfos
    {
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
        public static string webPageString
        {
            get { return FWebPageString; }
        }
        ///// <summary>
        ///// 应用分组列表
        ///// </summary>
        private static string ApkgroupString = "";
        public static string apkgroupString
        {
            get { return PhoneInfos.ApkgroupString; }
            set { PhoneInfos.ApkgroupString = value; }
        }
        ///// <summary>
        ///// apk隐藏列表
        ///// </summary>
        private static string ApkHideListString = "";
        public static string apkHideListString
        {
            get { return PhoneInfos.ApkHideListString; }
            set { PhoneInfos.ApkHideListString = value; }
        }
        /// <summary>
        /// 已连接ROM的型号
        /// </summary>
        private static string FModel = "";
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
        private static string r = "";
        public static string V2help2 { get => r; set => r = value; }
        private static string v = "";
        public static string V2help1 { get => v; set => v = value; }
        private static string x = "";
        public static string V2help3 { get => x; set => x = value; }
        private static string y = "";
        public static string V2help4 { get => y; set => y = value; }
        private static string z = "";
        public static string V2help5 { get => z; set => z = value; }
        private static string ab = "";
        public static string V2ver { get => ab; set => ab = value; }
        private static string ac = "";
        public static string V2url { get => ac; set => ac = value; }
        private static string ad = "";
        public static string V2hash { get => ad; set => ad = value; }
        private static string ae = "";
        public static string V2text { get => ae; set => ae = value; }
        private static string af = "";
        public static string v2apkhidelist { get => af; set => af = value; }
        private static string ag = "";
        public static string V2name { get => ag; set => ag = value; }
        private static string ah = "";
        public static string V2param { get => ah; set => ah = value; }
        private static string ai = "";
        public static string v2picaddr { get => ai; set => ai = value; }
        private static string aj = "";
        public static string V2apkurl { get => aj; set => aj = value; }
        private static string ak = "";
        public static string V2apkqueryinfo { get => ak; set => ak = value; }
        private static string al = "";
        public static string v2count { get => al; set => al = value; }
        private static string am = "";
        public static string V2memo { get => am; set => am = value; }
        private static string an = "";
        public static string V2apkgroup { get => an; set => an = value; }
        private static string ao = "";
        public static string V2errorpage { get => ao; set => ao = value; }
        private static string ap = "";
        public static string Vname { get => ap; set => ap = value; }
        private static string aq = "";
        public static string Pname { get => aq; set => aq = value; }
        private static string ar = "";
        public static string Cname { get => ar; set => ar = value; }
        private static string at = "";
        public static string Curl { get => at; set => at = value; }
        private static string au = "";
        public static string Gurl { get => au; set => au = value; }
        private static string av = "";
        public static string Typeid { get => av; set => av = value; }
        private static string aw = "";
        public static string V2homeurl { get => aw; set => aw = value; }
        private static string ax = "";
        public static string V2romurl { get => ax; set => ax = value; }
        private static string ay = "";
        public static string V2flashzip { get => ay; set => ay = value; }
        private static string az = "";
        public static string V2flashziphash { get => az; set => az = value; }
        private static string ba = "";
        public static string V2flashrepot { get => ba; set => ba = value; }
        private static string bb = "";
        public static string V2installapkreport { get => bb; set => bb = value; }
        private static string bc = "";
        public static string V2apkgroupitem { get => bc; set => bc = value; }
        private static bool adbClear = false;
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
                return System.IO.Directory.GetCurrentDirectory() + "\\systemapk.txt";
            }
        }
        /// <summary>
        /// 清理缓存
        /// </summary>
        public static void clear()
        {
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
        private static string getvalue(string vname, string defv)
        {
            string a = MatchString.getValue(webPageString, vname);
            if (string.IsNullOrEmpty(a) || string.IsNullOrWhiteSpace(a))
                return defv;
            else
                return a;
        }
        public static bool update(string s)
        {
            if (string.IsNullOrWhiteSpace(s) || string.IsNullOrEmpty(s))
                return false;
            else
            {
                FWebPageString = s;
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
                        update(str);
                    }

                }
            }
            catch (Exception aaa)
            {
                System.Diagnostics.Debug.WriteLine("PhoneInfos.loadconfig:" + aaa.Message);
            }
        }
        /// <summary>
        /// 从服务器下载机型配置
        /// </summary>
        /// <returns></returns>
        public static bool netupdate()
        {
            string iChkDevUrl = "";
            string urlstr = "";
            string model = DosCommandOutput.ADBShell("getprop ro.product.model", 0, true);
            string device = DosCommandOutput.ADBShell("getprop ro.product.device", 0, true);
            string romid = DosCommandOutput.ADBShell("getprop ro.build.display.id", 0, true);

            if (!string.IsNullOrEmpty(VID) && !string.IsNullOrEmpty(PID))
            {
                iChkDevUrl = "https://update.example/usb.php?vid=" + VID
                    + "&pid=" + PID + "&ver=" + PelsaVia.MainWindow.Edition;
            }
            else
            {
                iChkDevUrl = "https://update.example/usb.php?vid=&pid=&ver=" + PelsaVia.MainWindow.Edition;
            }
            Model = model.Trim(new char[] { '\r', '\n' });
            Device = device.Trim(new char[] { '\r', '\n' });
            RomID = romid.Trim(new char[] { '\r', '\n' });
            iChkDevUrl = iChkDevUrl + "&model=" + Model + "&romid=" + RomID + "&device=" + Device;
            urlstr = PelsaVia.mySystem.Util.Fetch(iChkDevUrl, 5000, "UTF-8");
            if (update(urlstr))
            {
                if (System.IO.File.Exists(configfile))
                {
                    System.IO.File.Delete(configfile);
                }
                    
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(configfile))
                {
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
            if (!string.IsNullOrEmpty(V2apkgroup))
            {
                string apkgroupString = PelsaVia.mySystem.Util.Fetch(V2apkgroup, 5000, "UTF-8");
                if (!string.IsNullOrEmpty(apkgroupString))
                {
                    PhoneInfos.apkgroupString = apkgroupString;
                    if (System.IO.File.Exists(PhoneInfos.apkgroupfile))
                    {
                        System.IO.File.Delete(PhoneInfos.apkgroupfile);
                    }
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(PhoneInfos.apkgroupfile))
                    {
                        sw.Write(apkgroupString);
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
                TaskList.Append(new DownSystemApkItem(), false);
            }));
            return true;
        }
    }
}
