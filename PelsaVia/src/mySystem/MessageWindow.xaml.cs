/*
 * Reads a connected Android phone's model, device, build ID, manufacturer and release version
 * through adb getprop, then its storage sizes through busybox df, and stores them all in
 * PhoneInfos. Init lets this step run only when busybox is present, since Execute uses it for the
 * capacity query. Any exception ends Execute early, leaving the later fields unset, and records
 * the message in Error and ErrorMessage.
 */
using System;


using System.Diagnostics;

using System.Linq;

using System.Windows;

using System.Windows.Controls;







using PelsaVia.mySystem;


namespace PelsaVia.mySystem
{
    internal class PhoneMessageAction : ProgressItem
    {
        public override bool Init()
        {
            if (PhoneInfos.IsHaveBusyBox)
            {
                return true;
            }
            else
            {
                return false;
            }
            
        }
        public override void Execute()
        {
            try
            {



                // Each getprop output is trimmed of carriage returns and line feeds at both ends,
                // so the stored value holds only the property text.
                PhoneInfos.Model = DosCommandOutput.ADBShell("getprop ro.product.model", 0, true).Trim("\r\n".ToCharArray());
                PhoneInfos.Device = DosCommandOutput.ADBShell("getprop ro.product.device", 0, true).Trim("\r\n".ToCharArray());
                PhoneInfos.RomID = DosCommandOutput.ADBShell("getprop ro.build.display.id", 0, true).Trim("\r\n".ToCharArray());
                PhoneInfos.Manufacturer = DosCommandOutput.ADBShell("getprop ro.product.manufacturer", 0, true).Trim("\r\n".ToCharArray());
                PhoneInfos.Version = DosCommandOutput.ADBShell("getprop ro.build.version.release", 0, true).Trim("\r\n".ToCharArray());
                Debug.WriteLine("4444444444444444444--------------------------Model:" + PhoneInfos.Model + "------------Manufacturer:" + PhoneInfos.Manufacturer + "-----------Version:" + PhoneInfos.Version);
                string capacityInfo = DosCommandOutput.busyboxExec("df /data /sdcard", 0, true);
                Debug.WriteLine("PhoneMessageAction-------------------------"+capacityInfo);
                var matches = MatchString.MatchCapacity(capacityInfo);
                // Match 0 fills the phone figures and match 1, if there is one, the SD card
                // figures; with a single match the SD card values stay "0". In each match, index 0
                // is the total and index 1 the unused amount.
                if (matches.Count > 0)
                {
                    PhoneInfos.PhoneUnUsed = matches[0][1];
                    PhoneInfos.PhoneTotal = matches[0][0];
                    PhoneInfos.SDCardUnUsed = "0";
                    PhoneInfos.SDCardTotal = "0";
                    if (matches.LongCount() > 1)
                    {
                        PhoneInfos.SDCardUnUsed = matches[1][1];
                        PhoneInfos.SDCardTotal = matches[1][0];
                    }

                }

            }
            catch (Exception e)
            {
                Error = true;
                ErrorMessage = e.Message;
            }
            finally
            {

            }

        }
    }
}
