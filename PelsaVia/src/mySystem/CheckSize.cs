/*
 * Reads internal storage and SD card capacity by running busybox df on /data and /sdcard, parses
 * the rows with MatchString.MatchCapacity and publishes the figures in PhoneInfos. Each parsed row
 * is read as total at index 0 and free at index 1, with /data first. CheckSize does this as a
 * ProgressItem: its Init admits one item at a time through a static counter, and Execute hands the
 * slot back in its finally block. CheckSizeClass runs the same query synchronously, with no gate
 * and no error flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 检测存储容量的线程类
    /// </summary>
    class CheckSize : ProgressItem
    {
        //-------------begin--------------创建下载执行对象CheckSizeDriverAction.cs需要用到的参数-----------------//
        static int count = 1; //控制同一时刻并发量

        /// <summary>
        /// Each value stays "0" when df yields no rows. The SD values also stay "0" when only one
        /// row comes back.
        /// </summary>
        public string PhoneUnUsed = "0";
        public string PhoneTotal = "0";
        public string SDCardUnUsed = "0";
        public string SDCardTotal = "0";
        

        public override bool Init()
        {
            MaxValue = 100;
            Position = 0;
            // The counter starts at 1, so the first Init takes the slot and returns true; later
            // calls return false until Execute increments it again.
            if (count > 0)
            {
                System.Threading.Interlocked.Decrement(ref count);
                return true;
            }
            return false;
        }

        //---------------end-------------创建下载执行对象CheckSizeDriverAction.cs需要用到的参数-----------------------//
        public override void Execute()
        {
            Debug.WriteLine("开始检测手机容量大小");
            try
            {
                string dfOutput = DosCommandOutput.busyboxExec("df /data /sdcard", 0, true);
           
          
                List<string[]> info = MatchString.MatchCapacity(dfOutput);
                if (info.Count > 0)
                {                           
                    // Row 0 belongs to /data. Index 1 is stored as free space and index 0 as
                    // total.
                    PhoneUnUsed = info[0][1];
                    PhoneTotal = info[0][0];
                    // The SD fields change only when a second row exists; otherwise their current
                    // values are still copied into PhoneInfos below.
                    if (info.LongCount() > 1)
                    {
                        SDCardUnUsed = info[1][1];
                        SDCardTotal = info[1][0];
                    }
                    PhoneInfos.PhoneTotal = PhoneTotal;
                    PhoneInfos.PhoneUnUsed = PhoneUnUsed;
                    PhoneInfos.SDCardTotal = SDCardTotal;
                    PhoneInfos.SDCardUnUsed = SDCardUnUsed;
                }

            }
            catch (System.Exception exc)
            {
                Error = true;
                ErrorMessage = "异常------CheckSize：" + exc.Message;
                Debug.WriteLine(ErrorMessage);
            }
            finally
            {
                // The slot is released even when the command or parsing throws, so the next
                // CheckSize can pass Init.
                System.Threading.Interlocked.Increment(ref count);
            }
        }
    }

    class CheckSizeClass
    {
        public static void Inquiry()
        {
            // Locals are reset on every call, so a reply without an SD row publishes "0" for the
            // card rather than an earlier value.
            string PhoneUnUsed = "0";
            string PhoneTotal = "0";
            string SDCardUnUsed = "0";
            string SDCardTotal = "0";
            try
            {
                string dfOutput = DosCommandOutput.busyboxExec("df /data /sdcard", 0, true);

                List<string[]> info = MatchString.MatchCapacity(dfOutput);
                if (info.Count > 0)
                {
                    PhoneUnUsed = info[0][1];
                    PhoneTotal = info[0][0];
                    if (info.LongCount() > 1)
                    {
                        SDCardUnUsed = info[1][1];
                        SDCardTotal = info[1][0];
                    }
                    PhoneInfos.PhoneTotal = PhoneTotal;
                    PhoneInfos.PhoneUnUsed = PhoneUnUsed;
                    PhoneInfos.SDCardTotal = SDCardTotal;
                    PhoneInfos.SDCardUnUsed = SDCardUnUsed;
                }

            }
            catch (System.Exception exc)
            {
                // Failures are only logged here, and PhoneInfos keeps whatever it held before.
                Debug.WriteLine("异常------CheckSizeClass：" + exc.Message);
            }

        }
    }
}
