/*
 * Walks every present Windows device through the setup API and picks out those whose registry
 * properties point to an Android or debug-bridge interface. Execute opens one device-information
 * list and walks it index by index. For each device it reads several string properties into one
 * shared StringBuilder and lowercases them for matching. A matching device with a usable vendor ID
 * is copied into a new DeviceINfo_bak and stored in Data. The class is also the record type for
 * those results: its properties hold the identifiers read here, plus phone, build and storage
 * fields that Execute does not fill.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
namespace PelsaVia.mySystem
{
/// <summary>
    ///  [备份][系统]-设备检测信息类备份
    /// </summary>
    public class DeviceINfo_bak : ProgressItem
    {
        #region DLL  
        /// <summary>
        /// Flags for SetupDiGetClassDevs: DIGCF_PRESENT limits the list to devices currently
        /// attached, and DIGCF_ALLCLASSES makes the call ignore the class GUID and return devices
        /// of every class.
        /// </summary>
        public const int DIGCF_ALLCLASSES = 0x00000004;
        public const int DIGCF_PRESENT = 0x00000002;
        /// <summary>
        /// Value SetupDiGetClassDevs returns on failure; the returned handle is compared against it
        /// after a cast to IntPtr.
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Buffer length passed with every property read; the StringBuilder capacity is set to the
        /// same value.
        /// </summary>
        public const int MAX_DEV_LEN = 1000;
        /// <summary>
        /// Device-notification, message and property-change codes from the Windows API; Execute
        /// reads none of them.
        /// </summary>
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        public const int DEVICE_NOTIFY_SERVICE_HANDLE = 1;
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const int DBT_DEVNODES_CHANGED = 7;
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DIF_PROPERTYCHANGE = 18;
        public const int DICS_FLAG_GLOBAL = 1;
        public const int DICS_FLAG_CONFIGSPECIFIC = 2;
        public const int DICS_ENABLE = 1;
        public const int DICS_DISABLE = 2;
        /// <summary>
        /// SPDRP codes choose which registry property SetupDiGetDeviceRegistryProperty returns.
        /// Execute reads the device description, hardware ID, compatible IDs, service,
        /// configuration, class and physical device object name.
        /// </summary>
        public const int SPDRP_DEVICEDESC = (0x00000000);
        public const int SPDRP_HARDWAREID = (0x00000001);
        public const int SPDRP_COMPATIBLEIDS = (0x00000002);
        public const int SPDRP_NTDEVICEPATHS = (0x00000003);
        public const int SPDRP_SERVICE = (0x00000004);
        public const int SPDRP_CONFIGURATION = (0x00000005);
        public const int SPDRP_CONFIGURATIONVECTOR = (0x00000006);
        public const int SPDRP_CLASS = (0x00000007);
        public const int SPDRP_CLASSGUID = (0x00000008);
        public const int SPDRP_DRIVER = (0x00000009);
        public const int SPDRP_CONFIGFLAGS = (0x0000000A);
        public const int SPDRP_MFG = (0x0000000B);
        public const int SPDRP_FRIENDLYNAME = (0x0000000C);
        public const int SPDRP_LOCATION_INFORMATION = (0x0000000D);
        public const int SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = (0x0000000E);
        public const int SPDRP_CAPABILITIES = (0x0000000F);
        public const int SPDRP_UI_NUMBER = (0x00000010);
        public const int SPDRP_UPPERFILTERS = (0x00000011);
        public const int SPDRP_LOWERFILTERS = (0x00000012);
        public const int SPDRP_MAXIMUM_PROPERTY = (0x00000013);

        /// <summary>
        /// Execute passes an empty class GUID, no enumerator and no parent window, together with
        /// the flags above, and gets back one handle to a list of every present device.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevs", SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref System.Guid gClass, uint iEnumerator, IntPtr hParent, uint nFlags);

        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", SetLastError = true)]
        public static extern int SetupDiDestroyDeviceInfoList(IntPtr lpInfoSet);
        
        /// <summary>
        /// Returns false once dwIndex passes the last device, and that false result is what ends
        /// the enumeration loop in Execute.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr lpInfoSet, uint dwIndex, SP_DEVINFO_DATA devInfoData);

        /// <summary>
        /// RequiredSize is passed as null, so callers get no needed length back. For multi-string
        /// properties such as hardware and compatible IDs, the marshalled StringBuilder text ends
        /// at the first null, so only the first ID is seen.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr lpInfoSet, SP_DEVINFO_DATA DeviceInfoData, uint Property, uint PropertyRegDataType,
            StringBuilder PropertyBuffer, uint PropertyBufferSize, IntPtr RequiredSize);
        #endregion
        private string devicedesc;
        private string hardwareId;
        private string compatibleIds;
        private string deviceName;
        private string vID;
        private string pID;
        private string rEV;
        private string mI;
        private string phoneNum;
        private string WebPageString;
        private string model;
        private string serialno;
        private string manufacturer;
        private string carrier;
        private string bootloader;
        private string radio;
        private string version;
        private string build;
        private string kernel;
        /// <summary>
        /// The storage figures start as "0" strings rather than null, unlike the other fields;
        /// Execute leaves them unchanged.
        /// </summary>
        private string phoneUnUsed = "0";
        private string phoneTotal = "0";
        private string sDCardUnUsed = "0";
        private string sDCardTotal = "0";

        public string Devicedesc
        {
            get { return devicedesc; }
            set { devicedesc = value; }
        }
        public string HardwareId
        {
            get { return hardwareId; }
            set { hardwareId = value; }
        }
        public string CompatibleIds
        {
            get { return compatibleIds; }
            set { compatibleIds = value; }
        }
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }
        public string VID
        {
            get { return vID; }
            set { vID = value; }
        }
        public string PID
        {
            get { return pID; }
            set { pID = value; }
        }
        public string REV
        {
            get { return rEV; }
            set { rEV = value; }
        }
        public string MI
        {
            get { return mI; }
            set { mI = value; }
        }


        public string PhoneNum
        {
            get { return phoneNum; }
            set { phoneNum = value; }
        }
        public string webPageString
        {
            get { return WebPageString; }
            set { WebPageString = value; }
        }
        public string Model
        {
            get { return model; }
            set { model = value; }
        }
        public string Serialno
        {
            get { return serialno; }
            set { serialno = value; }
        }
        public string Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }
        public string Carrier
        {
            get { return carrier; }
            set { carrier = value; }
        }
        public string Bootloader
        {
            get { return bootloader; }
            set { bootloader = value; }
        }
        public string Radio
        {
            get { return radio; }
            set { radio = value; }
        }
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        public string Build
        {
            get { return build; }
            set { build = value; }
        }
        public string Kernel
        {
            get { return kernel; }
            set { kernel = value; }
        }
        public string PhoneUnUsed
        {
            get { return phoneUnUsed; }
            set { phoneUnUsed = value; }
        }
        public string PhoneTotal
        {
            get { return phoneTotal; }
            set { phoneTotal = value; }
        }
        public string SDCardUnUsed
        {
            get { return sDCardUnUsed; }
            set { sDCardUnUsed = value; }
        }
        public string SDCardTotal
        {
            get { return sDCardTotal; }
            set { sDCardTotal = value; }
        }

        /// <summary>
        /// Scans every present device and fills a DeviceINfo_bak for each one that looks like an
        /// Android or debug-bridge device; the last one is kept in Data. Any exception ends the
        /// scan silently.
        /// </summary>
        public override void Execute()
        {
            // Starts at Zero so that finally can tell whether a list was ever opened.
            System.IntPtr pHDI = System.IntPtr.Zero;
            try
            {
                System.Guid guid = System.Guid.Empty;
                pHDI = SetupDiGetClassDevs(ref guid, 0, System.IntPtr.Zero,  DIGCF_PRESENT | DIGCF_ALLCLASSES);
                // An invalid handle means no list exists. Returning here still runs finally, which
                // skips the release because of its own check.
                if (pHDI == (System.IntPtr)INVALID_HANDLE_VALUE)
                {
                    return;
                }

                SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
                // cbSize tells the setup API which structure layout is being passed; 28 is 4 + 16
                // + 4 + 4 bytes for cbSize, the class GUID, devInst and a 4-byte reserved field.
                DeviceInfoData.cbSize = 28;
                DeviceInfoData.devInst = 0;
                DeviceInfoData.classGuid = Guid.Empty;
                DeviceInfoData.reserved = 0;

                uint iDevice = 0;
                // One buffer serves every property read in the loop. Each read overwrites it, so
                // its text is copied out right after each successful call.
                StringBuilder propertyBuffer = new StringBuilder("");
                propertyBuffer.Capacity = MAX_DEV_LEN;

                // iDevice counts from 0, and the loop stops at the first index the API rejects.
                // The same DeviceInfoData object is passed for every device.
                for (iDevice = 0; SetupDiEnumDeviceInfo(pHDI, iDevice, DeviceInfoData); iDevice++)
                {
                    DeviceINfo_bak tDeviceINfo_bak;
                    // Each property starts as an empty string. A failed read then leaves nothing
                    // from the previous device or property, and ToLower below always has a
                    // non-null value.
                    string compatible_ids = "";
                    string dev_desc = "";
                    string Service = "";
                    string bSPDRP_CONFIGURATION = "";
                    string bSPDRP_CLASS = "";
                    if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_COMPATIBLEIDS, 0, propertyBuffer,
                            MAX_DEV_LEN, System.IntPtr.Zero))
                    {
                        compatible_ids = propertyBuffer.ToString();
                    }

                    // Lowercasing makes the substring tests below case-insensitive. For example,
                    // "Android ADB Interface" becomes "android adb interface" and matches both
                    // "android" and "adb".
                    compatible_ids = compatible_ids.ToLower();

                    if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_DEVICEDESC, 0, propertyBuffer,
                            MAX_DEV_LEN, System.IntPtr.Zero))
                    {
                        dev_desc = propertyBuffer.ToString();
                    }

                    dev_desc = dev_desc.ToLower();

                    if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_SERVICE, 0, propertyBuffer, MAX_DEV_LEN,
                            System.IntPtr.Zero))
                    {
                        Service = propertyBuffer.ToString();
                    }

                    Service = Service.ToLower();

                    if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_CONFIGURATION, 0, propertyBuffer,
                            MAX_DEV_LEN, System.IntPtr.Zero))
                    {
                        bSPDRP_CONFIGURATION = propertyBuffer.ToString();
                    }

                    bSPDRP_CONFIGURATION = bSPDRP_CONFIGURATION.ToLower();

                    if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_CLASS, 0, propertyBuffer, MAX_DEV_LEN,
                            System.IntPtr.Zero))
                    {
                        bSPDRP_CLASS = propertyBuffer.ToString();
                    }

                    bSPDRP_CLASS = bSPDRP_CLASS.ToLower();

                    // A device qualifies if its first compatible ID starts with
                    // usb\class_ff&subclass_42 (IndexOf == 0 is a prefix test), or if "android" or
                    // "adb" appears anywhere in its description, service, configuration or class.
                    // Because "adb" is tested as a plain substring, any value containing those
                    // three letters also matches.
                    if (compatible_ids.IndexOf("usb\\class_ff&subclass_42") == 0 ||
                        dev_desc.IndexOf("android") != -1 || dev_desc.IndexOf("adb") != -1 ||
                        Service.IndexOf("android") != -1 || Service.IndexOf("adb") != -1 ||
                        bSPDRP_CONFIGURATION.IndexOf("android") != -1 || bSPDRP_CONFIGURATION.IndexOf("adb") != -1 ||
                        bSPDRP_CLASS.IndexOf("android") != -1 || bSPDRP_CLASS.IndexOf("adb") != -1)
                    {
                        // Properties are read again into the new record without lowercasing, so
                        // the record keeps the original casing.
                        tDeviceINfo_bak = new DeviceINfo_bak();
                        if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_HARDWAREID, 0, propertyBuffer,
                                MAX_DEV_LEN, System.IntPtr.Zero))
                        {
                            tDeviceINfo_bak.HardwareId = propertyBuffer.ToString();
                            // The hardware ID is uppercased before parsing, so the keys compared
                            // below are uppercase. Each returned array is read as a key at [0] and
                            // a value at [1]; a pair {"VID","18D1"} sets VID to 18D1, and keys
                            // other than VID, PID, REV and MI are ignored.
                            List<string[]> strPID_VID_REV = MatchString.MatchVID(propertyBuffer.ToString().ToUpper());
                            foreach (string[] tkeyvalue in strPID_VID_REV)
                            {
                                if (tkeyvalue.Length < 2)
                                {
                                    continue;
                                }

                                if (tkeyvalue[0] == "VID")
                                {
                                    tDeviceINfo_bak.VID = tkeyvalue[1];
                                }

                                if (tkeyvalue[0] == "PID")
                                {
                                    tDeviceINfo_bak.PID = tkeyvalue[1];
                                }

                                if (tkeyvalue[0] == "REV")
                                {
                                    tDeviceINfo_bak.REV = tkeyvalue[1];
                                }

                                if (tkeyvalue[0] == "MI")
                                {
                                    tDeviceINfo_bak.MI = tkeyvalue[1];
                                }
                            }

                            // A device whose hardware ID yields no VID is skipped without touching
                            // Data. If the hardware ID read itself failed, this check is not
                            // reached, and the record is kept with VID null.
                            if (tDeviceINfo_bak.VID == "" || tDeviceINfo_bak.VID == null)
                            {
                                continue;
                            }

                            tDeviceINfo_bak.HardwareId = propertyBuffer.ToString();
                        }

                        // The description is read again here because propertyBuffer now holds the
                        // hardware ID.
                        if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_DEVICEDESC, 0, propertyBuffer,
                                MAX_DEV_LEN, System.IntPtr.Zero))
                        {
                            tDeviceINfo_bak.Devicedesc = propertyBuffer.ToString();
                        }

                        if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_COMPATIBLEIDS, 0, propertyBuffer,
                                MAX_DEV_LEN, System.IntPtr.Zero))
                        {
                            tDeviceINfo_bak.CompatibleIds = propertyBuffer.ToString();
                        }

                        if (SetupDiGetDeviceRegistryProperty(pHDI, DeviceInfoData, SPDRP_PHYSICAL_DEVICE_OBJECT_NAME, 0,
                                propertyBuffer, MAX_DEV_LEN, System.IntPtr.Zero))
                        {
                            // The physical device object name is stored as DeviceName.
                            tDeviceINfo_bak.DeviceName = propertyBuffer.ToString();
                        }
                        // Each qualifying device overwrites Data, so with two matching devices
                        // only the one enumerated later remains.
                        Data = tDeviceINfo_bak;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The info list from SetupDiGetClassDevs must be released once enumeration is
                // done, also when it ended with an exception.
                if (pHDI != System.IntPtr.Zero && pHDI != (System.IntPtr)INVALID_HANDLE_VALUE)
                    SetupDiDestroyDeviceInfoList(pHDI);
            }
        }
    }
}
