/*
 * Extracts the APKs from a chosen ROM and then displays them, as two steps added to the item's
 * List in that order. The handlers copy progress into SizeValue and Sizes and set status text on
 * the first step page. When the second step ends, they delete the extracted app folder and switch
 * the wizard to step 1_2.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PelsaVia.BrushPhonePage;

using System.IO;

namespace PelsaVia.mySystem
{
    class FlashItem : TaskItem
    {
        #region 属性
        private TakeApkFromRom task1 = null;
        private PresentApkFromRom task2 = null;
        protected String RomPath = "";
        #endregion

        public FlashItem(String romPath)
        {
            RomPath = romPath;
            Name = "选取ROM";

            task1 = new TakeApkFromRom();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);
            task1.OnProgress += new ProgressHandler(task1_OnProgress);

            task2 = new PresentApkFromRom();
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);
            task2.OnProgress += new ProgressHandler(task2_OnProgress);

            List.Add(task1);

            List.Add(task2);
        }

        void task2_OnProgress(ProgressItem Sender)
        {
            // A zero maximum would divide by zero, so SizeValue is set to 0 and Sizes keeps its
            // old text. Otherwise, for Position 60 and MaxValue 60, SizeValue becomes 100 and
            // Sizes reads "100.00%".
            if (Sender.MaxValue == 0) { SizeValue = 0; return; }

            SizeValue = (int)Math.Round(Sender.Position / Sender.MaxValue * 100);
            Sizes = (String.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100, 2)));
        }

        void task2_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "显示APK完成";

            // Recursively deletes the extracted app folder before the page switch and before the
            // first page's label and progress bar are reset.
            Directory.Delete(MyPath.getDataPath() + "\\ROM\\app", true);

            BrushPhone_Brush.ChangePage("setp1_2");
            Brush1_1.label.Value = "";
            Brush1_1.ProgressBar1.Value = 0;
        }

        void task2_OnStart(ProgressItem Sender)
        {
            (Sender as PresentApkFromRom).MaxValue = task1.MaxValue;
            LabelValue = "开始显示APK";
            Brush1_1.label.Value = "正在读取ROM信息，请稍候...";
            Brush1_1.ProgressBar1.Value = 0;
        }

        void task1_OnProgress(ProgressItem Sender)
        {
            if (Sender.MaxValue == 0) { SizeValue = 0; return; }

            SizeValue = (int)Math.Round(Sender.Position / Sender.MaxValue * 100);
            Sizes = (String.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100, 2)));
        }

        private void task1_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "提取APK完成";
        }

        void task1_OnStart(ProgressItem Sender)
        {
            (Sender as TakeApkFromRom).RomPath = RomPath;
            LabelValue = "开始提取APK";

            Brush1_1.label.Value = "正在提取...";
        }
    }
}
