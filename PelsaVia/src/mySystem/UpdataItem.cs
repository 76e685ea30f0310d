/*
 * Runs a software update with two tasks in its list: an Updata check and a Download. When the
 * check reports no update, the item completes with an up-to-date label. When the download starts,
 * it takes its file name, SHA-1 and URL from the check and shows percent progress. A download with
 * a matching hash opens a prompt on the UI thread. If the user accepts, the installer is launched
 * and the application exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

namespace PelsaVia.mySystem
{
    class UpdataItem : TaskItem
    {
        public UpdataItem()
            : base()
        {
            Name = "软件更新";
            update_default_path = MyPath.getCurrentPath();


            task1 = new Updata();
            task1.OnCompleted += task1_OnCompleted;

            task2 = new Download();
            task2.OnProgress += task2_OnProgress;
            task2.OnStart += task2_OnStart;
            task2.OnCompleted += task2_OnCompleted;


            List.Add(task1);
            List.Add(task2);
        }
        private Updata task1 = null;

        private Download task2 = null;



        /// <summary>
        /// Folder the downloaded file is saved in; set to the current path in the constructor.
        /// </summary>
        string update_default_path = "";


        string update_filename = "";



        private void task1_OnCompleted(ProgressItem Sender)
        {

            if (!((Updata)Sender).Update)
            {

                LabelValue = "已是最新";
                Complete();

            }

        }

        private void task2_OnProgress(ProgressItem Sender)
        {

            if (Sender.MaxValue != 0)
            {
                this.SizeValue = (int)Sender.Position;
                // SizeValue gets the raw Position, while Sizes gets a percent: 512 of 2048 gives
                // 25.00%. A MaxValue of 0 leaves Sizes unchanged.
                Sizes = String.Format("{0:f2}%", Math.Round(Sender.Position / Sender.MaxValue * 100, 2));

            }
            else
                this.SizeValue = 0;
        }

        public string GetUserAppDataPath()
        {
            string sDataPath = String.Empty;
            Assembly thisAssembly = Assembly.GetEntryAssembly();
            Type t = typeof(AssemblyCompanyAttribute);
            object[] output =
              thisAssembly.GetCustomAttributes(t, false);
            // output[0] requires the entry assembly to carry an AssemblyCompany attribute, giving
            // AppData\company\version.
            AssemblyCompanyAttribute aca =
              (AssemblyCompanyAttribute)output[0];
            sDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            sDataPath = sDataPath + "\\" + aca.Company;
            sDataPath = sDataPath + "\\" + thisAssembly.GetName().Version.ToString();
            return sDataPath;
        }





        public void task2_OnStart(ProgressItem Sender)
        {
            LabelValue = "下载中...";
            // With no v2name, update_filename keeps its previous value, empty at first.
            if (task1.v2name != "")
                update_filename = update_default_path + "\\" + task1.v2name;

            task2.saveToFileName = update_filename;
            task2.sha1 = task1.Hash;
            task2.url = task1.Url;

        }
        private void task2_OnCompleted(ProgressItem Sender)
        {
            Sizes = "100%";
            SizeValue = 100;
            LabelValue = "下载完成";
            // The prompt appears only when the downloaded file matches the hash from the check.
            if (task2.CheckDownloadSha1())
                UIQueryUpdate();
        }

        private delegate bool DoTask();
        private void UIQueryUpdate()
        {
            // Invoke blocks the calling thread until the dialog closes and hands back its result.
            bool ret = (bool)Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(DoMyTask));

            if (ret)
            {
                if (task1.v2param != "")
                {
                    // A v2param runs through cmd with the current edition appended; otherwise
                    // v2name is started directly.
                    DosCommandOutput.Execute("cmd", "/c " + task1.v2param + " /ver " + MainWindow.Edition, -1, false);
                }
                else
                    Process.Start(task1.v2name);
                Environment.Exit(Environment.ExitCode);
            }
        }






        private bool DoMyTask()
        {
            UpdatePromptWindow f1 = new UpdatePromptWindow();
            // True when the user accepts the update prompt.
            return f1.ShowDialog().Value;

        }


        
    }
}
