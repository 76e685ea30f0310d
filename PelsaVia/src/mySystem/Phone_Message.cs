/*
 * Fills the welcome page's storage and device labels once a phone-information query finishes.
 * PhoneMessageItem is a one-step task around PhoneMessageAction. Its completion handler reads the
 * static PhoneInfos values and writes formatted results into Welcome.welcome2Page's bound values.
 * Internal storage and SD card go through the same conversion, each only when both its total and
 * free values are present, and the device labels are set from manufacturer, model, version and
 * Pname in turn. DownloadProgressList holds one static list of DownloadProgress objects.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace PelsaVia.mySystem
{
    //
    // 查询手机信息任务.
    //
    class PhoneMessageItem : TaskItem
    {
        private PhoneMessageAction task1 = null;

        public PhoneMessageItem()
        {
            Name = "查询手机信息";
            task1 = new PhoneMessageAction();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            List.Add(task1);
        }

        /// <summary>
        /// Each block is skipped when its inputs are empty, which leaves the previous label values
        /// on screen; float.Parse throws if a present value is not numeric.
        /// </summary>
        private void task1_OnCompleted(ProgressItem Sender)
        {
            double total;
            double usedS;
            string totalText;
            string usedText;
            int usedPercent= 0;
            //phone
            if (PhoneInfos.Debug)
            {
                MessageBox.Show(String.Format("{0}.见鬼了 1 ！！--{1}--{2}--", ToString(), PhoneInfos.PhoneTotal, PhoneInfos.PhoneUnUsed));
            }

            if (!String.IsNullOrEmpty(PhoneInfos.PhoneTotal) && !String.IsNullOrEmpty(PhoneInfos.PhoneUnUsed))
            {
                // Raw values are divided by 1024 here and again below for the larger unit:
                // PhoneTotal "2097152" and PhoneUnUsed "1048576" give total 2048 and used 1024, so
                // 50 percent, "2G" total and, since 1024 is not above 1024, "1024MB" used.
                total = float.Parse(PhoneInfos.PhoneTotal) / 1024;
                usedS = (float.Parse(PhoneInfos.PhoneTotal) - float.Parse(PhoneInfos.PhoneUnUsed)) / 1024;                
                // A zero total leaves the percentage at 0 instead of dividing by zero.
                if (total != 0)
                {
                    double percent = (usedS * 100 / total);
                    percent = Math.Round(percent, 0);
                    usedPercent = (int)Math.Round(percent);
                }

             

                // Above 1024 the value is shown one unit up with one decimal, otherwise rounded to
                // a whole number; totals get "G" or "M" and used amounts get "GB" or "MB".
                if (total > 1024)
                {
                    total = total / 1024;
                    total = Math.Round(total, 1);
                    totalText = total.ToString() + "G";
                }
                else
                {
                    total = Math.Round(total, 0);
                    totalText = total.ToString() + "M";
                }

                if (usedS > 1024)
                {
                    usedS = usedS / 1024;
                    usedS = Math.Round(usedS, 1);
                    usedText = usedS.ToString() + "GB";
                }
                else
                {
                    usedS = Math.Round(usedS, 0);
                    usedText = usedS.ToString() + "MB";
                }


                Welcome.welcome2Page.ProgressBarValue2.Value = usedPercent;
                Welcome.welcome2Page.LabelValue3.Value = usedText;
                Welcome.welcome2Page.LabelValue4.Value = "/" + totalText;
            }
            //SD
            if (PhoneInfos.Debug)
            {
                MessageBox.Show(String.Format("{0}.见鬼了 2 ！！--{1}--{2}--", ToString(), PhoneInfos.SDCardTotal, PhoneInfos.SDCardUnUsed));
            }
            if (!String.IsNullOrEmpty(PhoneInfos.SDCardTotal) && !String.IsNullOrEmpty(PhoneInfos.SDCardUnUsed))
            {
                total = float.Parse(PhoneInfos.SDCardTotal) / 1024;
                usedS = (float.Parse(PhoneInfos.SDCardTotal) - float.Parse(PhoneInfos.SDCardUnUsed)) / 1024;

                // The reset is needed so that a zero SD total cannot carry over the internal
                // storage percentage.
                usedPercent = 0;
                if (total != 0)
                {
                    double percent = (usedS * 100 / total);
                    percent = Math.Round(percent, 0);
                    usedPercent = (int)Math.Round(percent);
                }

                if (total > 1024)
                {
                    total = total / 1024;
                    total = Math.Round(total, 1);
                    totalText = total.ToString() + "G";
                }
                else
                {
                    total = Math.Round(total, 0);
                    totalText = total.ToString() + "M";
                }

                if (usedS > 1024)
                {
                    usedS = usedS / 1024;
                    usedS = Math.Round(usedS, 1);
                    usedText = usedS.ToString() + "GB";
                }
                else
                {
                    usedS = Math.Round(usedS, 0);
                    usedText = usedS.ToString() + "MB";
                }


                // SD card values go to ProgressBarValue1 and labels 1 and 2, while internal
                // storage went to ProgressBarValue2 and labels 3 and 4.
                Welcome.welcome2Page.ProgressBarValue1.Value = usedPercent;
                Welcome.welcome2Page.LabelValue1.Value = usedText;
                Welcome.welcome2Page.LabelValue2.Value = "/" + totalText;
            }
            //Version
            if (PhoneInfos.Debug)
            {
                MessageBox.Show(String.Format("{0}.见鬼了 3 ！！--{1}--{2}--", ToString(), PhoneInfos.Manufacturer, PhoneInfos.Model));
            }

            // LabelValue5 gets manufacturer and model here, but it is overwritten below when Pname
            // is set.
            if (!String.IsNullOrEmpty(PhoneInfos.Manufacturer) && !String.IsNullOrEmpty(PhoneInfos.Model))
            {
                System.Diagnostics.Debug.WriteLine("1111111111111111--------------------------" + PhoneInfos.Manufacturer + " " + PhoneInfos.Model);
                Welcome.welcome2Page.LabelValue5.Value = PhoneInfos.Manufacturer + " " + PhoneInfos.Model;
            }

            if (PhoneInfos.Debug)
            {
                MessageBox.Show(String.Format("{0}.见鬼了 4 ！！--{1}--{2}--", ToString(), PhoneInfos.Model, PhoneInfos.Version));
            }
            if (!String.IsNullOrEmpty(PhoneInfos.Model) && !String.IsNullOrEmpty(PhoneInfos.Version))
            {
                System.Diagnostics.Debug.WriteLine("22222222222222222--------------------------" + PhoneInfos.Model + "，Android " + PhoneInfos.Version);
                Welcome.welcome2Page.LabelValue6.Value = PhoneInfos.Model + "，Android " + PhoneInfos.Version;
            }

            if (PhoneInfos.Debug)
            {
                MessageBox.Show(String.Format("{0}.见鬼了 5 ！！--{1}--", ToString(), PhoneInfos.Pname));
            }
            if (!String.IsNullOrEmpty(PhoneInfos.Pname))
            {
                System.Diagnostics.Debug.WriteLine("333333333333333333--------------------------" + PhoneInfos.Pname);
                Welcome.welcome2Page.LabelValue5.Value = PhoneInfos.Pname;
            }

            LabelValue = "查询完成";
        }

        private void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始查询";
        }

    };

    /// <summary>
    /// One static list of DownloadProgress objects; this class adds no synchronisation around it.
    /// </summary>
    class DownloadProgressList
    {
        public static List<DownloadProgress> taskList = new List<DownloadProgress>();
    }


}
