/*
 * Enumerates every present device of every class through the Win32 SetupAPI and reads several
 * registry properties of each into lowercased strings. It looks for devices whose compatible IDs
 * begin with the USB class ff, subclass 42 pattern. For each such device, the hardware ID is split
 * by MatchString.MatchVID into VID, PID, REV and MI values. Those values, plus the description,
 * compatible IDs and physical device object name, are written to PhoneInfos, so a later match
 * overwrites an earlier one. Execute, the ProgressItem override, reports success or failure
 * through Message, Error and ErrorMessage, and in PhoneInfos.Debug mode also shows the outcome in
 * a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
namespace PelsaVia.mySystem
{
    class QueryOnlineDeviceAction : ProgressItem
    {
        #region 导入api
        /// <summary>
        /// Values copied from the Win32 SetupAPI, DBT and window-message headers; they must match
        /// the native definitions exactly, because they are passed straight to setupapi.dll.
        /// </summary>
        public const int DIGCF_ALLCLASSES = 0x00000004;

        public const int DIGCF_PRESENT = 0x00000002;

        public const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Used both as the StringBuilder capacity and as the byte size passed to every property
        /// read.
        /// </summary>
        public const int MAX_DEV_LEN = 1000;

        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        public const int DEVICE_NOTIFY_SERVICE_HANDLE = 1;
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const int DBT_DEVNODES_CHANGED = 7;

        public const int WM_DEVICECHANGE = 0x0219;
        public const int DIF_PROPERTYCHANGE = 0x12;

        public const int DICS_FLAG_GLOBAL = 0x00000001;

        public const int DICS_FLAG_CONFIGSPECIFIC = 0x00000002;

        public const int DICS_ENABLE = 0x00000001;
        public const int DICS_DISABLE = 0x00000002;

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

        private int status = 0;

        /// <summary>
        /// No CharSet is given, so the default ANSI marshaling applies to the StringBuilder buffer
        /// in the property call below.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid gClass,
       UInt32 iEnumerator, IntPtr hParent, UInt32 nFlags);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int SetupDiDestroyDeviceInfoList(IntPtr
       lpInfoSet);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr
       lpInfoSet, UInt32 dwIndex, SP_DEVINFO_DATA devInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(IntPtr lpInfoSet, SP_DEVINFO_DATA DeviceInfoData,
           UInt32 Property, UInt32 PropertyRegDataType, System.Text.StringBuilder PropertyBuffer,
           UInt32 PropertyBufferSize, IntPtr RequiredSize);
        #endregion
        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        /// <summary>
        /// Walks the device list built by SetupDiGetClassDevs, filters it by compatible ID, and
        /// fills PhoneInfos for matches; any exception is turned into Error and ErrorMessage rather
        /// than propagated.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // An empty class GUID combined with DIGCF_ALLCLASSES asks for devices of every
                // setup class, and DIGCF_PRESENT limits the set to devices currently attached.
                Guid guid = Guid.Empty;
                IntPtr hDevInfoSet =
                    SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero,
                                        DIGCF_PRESENT | DIGCF_ALLCLASSES);

                SP_DEVINFO_DATA devInfo;
                devInfo = new SP_DEVINFO_DATA();
                // cbSize must equal the native SP_DEVINFO_DATA size, and 28 is 4 (cbSize) + 16
                // (GUID) + 4 (devInst) + 4 (reserved).
                devInfo.cbSize = 28;
                devInfo.devInst = 0;
                devInfo.classGuid = System.Guid.Empty;
                devInfo.reserved = 0;

                uint i;
                // A single buffer is reused for every property read of every device, so its text
                // after a failed read is whatever the previous successful read left.
                System.Text.StringBuilder szBuffer = new System.Text.StringBuilder(1024);
                szBuffer.Capacity = MAX_DEV_LEN;
                // SetupDiEnumDeviceInfo returns false once the index passes the last device, which
                // ends the loop; the index counts up from zero without gaps.
                for (i = 0; SetupDiEnumDeviceInfo(
                   hDevInfoSet, i, devInfo); i++)
                {

                    #region 读取设备属性
                    // Each property string starts empty and is assigned only when its read
                    // succeeds, so stale buffer text never leaks into a device whose property is
                    // missing.
                    String CompatibleIDs = "";
                    String strDevDesc = "";
                    String strClass = "";
                    String szService = "";
                    String szConfiguration = "";
                    if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_COMPATIBLEIDS,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        CompatibleIDs = szBuffer.ToString();

                    // Lowercasing here lets the lowercase pattern below match IDs reported in any
                    // case.
                    CompatibleIDs = CompatibleIDs.ToLower();
                    if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_DEVICEDESC,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        strDevDesc = szBuffer.ToString();
                    strDevDesc = strDevDesc.ToLower();

                    if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_SERVICE,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        szService = szBuffer.ToString();
                    szService = szService.ToLower();
                    if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_CONFIGURATION,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        szConfiguration = szBuffer.ToString();
                    szConfiguration = szConfiguration.ToLower();


                    if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_CLASS,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        strClass = szBuffer.ToString();
                    strClass = strClass.ToLower();
                    #endregion
                    #region
                    // IndexOf(...) == 0 means the compatible IDs must start with the pattern; an
                    // occurrence later in the string does not count.
                    if (CompatibleIDs.IndexOf("usb\\class_ff&subclass_42") == 0)
                    {
                        // The hardware ID is read directly rather than from the lowercased strings
                        // above, and it is uppercased before parsing, so keys compare against
                        // uppercase names like "VID".
                        if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_HARDWAREID,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                        {
                            PhoneInfos.HardwareId = szBuffer.ToString();
                            //VID_04E8&PID_685D&REV_0222&MI_02
                            List<string[]> result = MatchString.MatchVID(szBuffer.ToString().ToUpper());
                            // Each entry is expected as key then value; shorter entries are
                            // skipped, and unknown keys are ignored, so a hardware ID without a
                            // REV leaves the previous PhoneInfos.REV in place.
                            foreach (string[] keyValue in result)
                            {
                                if (keyValue.Length < 2)
                                    continue;
                                if (keyValue[0] == "VID")
                                {
                                    PhoneInfos.VID = keyValue[1];
                                }
                                if (keyValue[0] == "PID")
                                {
                                    PhoneInfos.PID = keyValue[1];
                                }
                                if (keyValue[0] == "REV")
                                {
                                    PhoneInfos.REV = keyValue[1];
                                }
                                if (keyValue[0] == "MI")
                                {
                                    PhoneInfos.MI = keyValue[1];
                                }
                            }
                            System.Diagnostics.Debug.WriteLine("55555555555555555--------------------------VID:" + PhoneInfos.VID + "------------PID:" + PhoneInfos.PID + "-----------REV:" + PhoneInfos.REV);
                            // When no VID is set, the device is skipped before its description and
                            // other properties are stored, though HardwareId has already been
                            // written above.
                            if(String .IsNullOrEmpty (PhoneInfos .VID))
                            {
                                continue;
                            }
                            PhoneInfos.HardwareId = szBuffer.ToString();
                        }
                        // These three reads overwrite PhoneInfos fields only on success; a failed
                        // read keeps the value from an earlier matching device.
                        if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_DEVICEDESC,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                            PhoneInfos.Devicedesc = szBuffer.ToString();

                        if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_COMPATIBLEIDS,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                            PhoneInfos.CompatibleIds = szBuffer.ToString();

                        if (SetupDiGetDeviceRegistryProperty(
                        hDevInfoSet,
                        devInfo,
                        SPDRP_PHYSICAL_DEVICE_OBJECT_NAME,
                        0,
                        szBuffer,
                        MAX_DEV_LEN,
                        IntPtr.Zero))
                            PhoneInfos.DeviceName = szBuffer.ToString();
                    }
                    #endregion

                }

                // Frees the device information set returned by SetupDiGetClassDevs once the loop
                // has finished.
                SetupDiDestroyDeviceInfoList(hDevInfoSet);
                this.Message = "手机查询完成";
            }
            catch (System.Exception ex)
            {
                // Error and ErrorMessage carry the failure back through ProgressItem; the
                // exception text is appended to a fixed prefix.
                this.Error = true;
                this.ErrorMessage = "手机查询失败:" +ex.Message;
            }
            // Debug mode shows either the error text or the parsed VID:PID pair, for example
            // "…:04E8:685D" for a hardware ID containing VID_04E8&PID_685D.
            if (PhoneInfos.Debug)
            {
                if (this.Error == true)
                {
                    System.Windows.MessageBox.Show("出错了:" + this.ErrorMessage);
                }
                else
                {
                    System.Windows.MessageBox.Show("完成了，没出错:"+PhoneInfos .VID +":"+PhoneInfos .PID );
                }
            }

        }

    }
}
