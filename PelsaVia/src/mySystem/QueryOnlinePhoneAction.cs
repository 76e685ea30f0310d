/*
 * Finds the first device listed by "adb devices" and stores its serial and state in PhoneInfos,
 * after sending adb root and remount. Init lets the item run only when PhoneInfos.AdbClear is set,
 * and Execute does nothing unless PhoneInfos.VID is non-empty. Exceptions are turned into Error
 * and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;

namespace PelsaVia.mySystem
{
    class QueryOnlinePhoneAction : ProgressItem
    {
        public override bool Init()
        {
            if (PhoneInfos.AdbClear)//如果adb2.3没问题
            {
                return true;
            }
            else
                return false;
        }

        public override void Execute()
        {
            try
            {
                if (!(string.IsNullOrEmpty(PhoneInfos.VID)))
                {
                    List<string[]> devices = null;
                    // The list is read up to three times, 500 ms apart. The loop is skipped when
                    // PhoneNum is already set; devices then stays null and nothing changes.
                    for (int i = 0; i < 3 && string.IsNullOrEmpty(PhoneInfos.PhoneNum); i++)
                    {
                        string output = DosCommandOutput.ADBExec("devices", 2000, true);

                        devices = MatchString.MatchPhoneList(output);

                        if (devices.Count != 0)
                            break;

                        Thread.Sleep(500);
                    }

                    if (devices != null)
                    {
                        if (devices.Count() > 0)
                        {
                            // The first row must have at least two columns: index 0 becomes the
                            // serial and index 1 the state.
                            if (devices.First().Count() > 1)
                            {
                                // root and remount are sent before the device is recorded; their
                                // output is not checked.
                                DosCommandOutput.ADBExec("root", 2000, true);
                                DosCommandOutput.ADBExec("remount", 2000, true);

                                PhoneInfos.PhoneNum = devices.First()[0];
                                PhoneInfos.PhoneCondition = devices.First()[1];
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this.Error = true;
                this.ErrorMessage = exc.Message;
            }
        }
    }
}
