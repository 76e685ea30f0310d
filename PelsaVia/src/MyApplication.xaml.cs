/*
 * Shows application groups on the left and the apps of the selected group on an inner page. On
 * load it clears both lists and takes the group list text from the PhoneInfos cache. Failing that,
 * it downloads the text and saves it both in memory and to the apkgroup file, then adds one radio
 * entry per valid group. The first group is selected automatically: its name and item count go to
 * the inner page, and a PhoneApplicationThread for its id feeds apps through addEvent into that
 * page. Picking another group repeats this behind a debounce, and unloading detaches the handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using PelsaVia.bind;
using PelsaVia.mySystem;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.IO;
using PelsaVia.thread;
using System.Diagnostics;

namespace PelsaVia
{
    public partial class MyApplication : Page
    {
        public MyApplication_1 myApplication_1Page;
        public BindingClass<Page> pageFrom;
        private MainWindow mainPage;
        /// <summary>
        /// A running clock for the debounce in RadioButton_Checked. lastClickMs holds its reading
        /// at the last selection, whether that selection was accepted or ignored.
        /// </summary>
        private Stopwatch lastClickTime;
        private PhoneApplicationThread PhoneApplication;

        public ObservableCollection<LeftPackageBinding> leftPackageList = new ObservableCollection<LeftPackageBinding>();
        public String apkgroupPath = Directory.GetCurrentDirectory() + "\\apkgroup";

        private long lastClickMs = 0L;

        public MyApplication(MainWindow main)
        {
            InitializeComponent();
            
            mainPage = main;

            myApplication_1Page = new MyApplication_1(mainPage);

            pageFrom = new BindingClass<Page>(frame2,myApplication_1Page);


            PackageListBox.ItemsSource = leftPackageList;

            lastClickTime = Stopwatch.StartNew();
            lastClickMs = lastClickTime.ElapsedMilliseconds;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            while (leftPackageList.Count != 0)
            {
                leftPackageList.RemoveAt(0);
            }

            while (myApplication_1Page.appList.Count > 0)
            {
                myApplication_1Page.appList.Clear();
            }

            String apkgroupString = "";

            //判断PhoneInfos.apkgroupString是否为空 如果有值 则读取全局变量
            if (!String.IsNullOrEmpty(PhoneInfos.apkgroupString))
            {
                apkgroupString = PhoneInfos.apkgroupString;
            }
            else
            {
                if (!String.IsNullOrEmpty(PhoneInfos.V2apkgroup))
                {
                    // Reached only when nothing is cached. A non-empty reply is stored in
                    // PhoneInfos and also written to apkgroupPath, replacing any older file.
                    apkgroupString = Util.Fetch(PhoneInfos.V2apkgroup, 5000, "UTF-8");

                    if (!String.IsNullOrEmpty(apkgroupString))
                    {
                        PhoneInfos.apkgroupString = apkgroupString;
                        if (File.Exists(apkgroupPath)) File.Delete(apkgroupPath);
                        using (StreamWriter sw = new StreamWriter(apkgroupPath)) sw.Write(apkgroupString);
                    }
                }
            }


            if (apkgroupString != "")
            {
                // The text holds numbered keys: groupcount, then groupname1/groupid1 up to
                // groupnameN/groupidN. Without groupcount the method returns before any group is
                // selected, and a non-numeric count makes Convert.ToInt32 throw.
                string groupCountText = MatchString.getValue(apkgroupString, "groupcount");
                if (groupCountText == "") return;
                int groupCount = Convert.ToInt32(groupCountText);
                if (leftPackageList.Count != groupCount)
                    for (int i = 1; i <= groupCount; i++)
                    {
                        String groupname = MatchString.getValue(apkgroupString, "groupname" + i);
                        string groupid = MatchString.getValue(apkgroupString, "groupid" + i);
                        // Groups missing a name or an id are skipped, so the list can be shorter
                        // than the count. For example, groupcount 3 with groupid2 missing yields
                        // entries 1 and 3 only.
                        if (groupname != "" && groupid != "")
                        {
                            LeftPackageBinding leftPackage = new LeftPackageBinding(groupname, groupid);
                            leftPackageList.Add(leftPackage);
                        }
                    }
            }
        
            if (leftPackageList.Count >= 1)
            {
                while (myApplication_1Page.appList.Count != 0)
                {
                    myApplication_1Page.appList.RemoveAt(0);
                }

                (leftPackageList.First()).IsChecked = true;
                myApplication_1Page.packageNameLabel.Value = (leftPackageList.First()).GroupName;

                // The item count comes from a separate request keyed by the group id. An empty
                // reply leaves the previous count label unchanged.
                String thisData = Util.Fetch("http://zs.appcatalog.example/plus/zstc.php?typeid=" + (leftPackageList.First()).GroupID, 5000, "UTF-8");
                if (thisData != "")
                {
                    String numPackage = MatchString.getValue(thisData, "itemcount");
                    myApplication_1Page.packageNumLabel.Value = numPackage;
                }
                #region 开始线程任务

                // The handler is attached before start is called. Apps found by the thread reach
                // the inner page only while this handler stays attached.
                PhoneApplication = new PhoneApplicationThread((leftPackageList.First()).GroupID);
                PhoneApplication.addEvent += new addPhoneApplicationHandler(
                   myApplication_1Page.addPhoneApplication
                    );
                PhoneApplication.start();

                #endregion
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // A selection within 1500 ms of the previous one is ignored, and the ignored selection
            // also resets lastClickMs, so a burst of selections counts only after a 1.5 s pause.
            // For example, selections at 1000 ms and then 2000 ms after the last recorded time are
            // both ignored, because each comes 1000 ms after the one before it.
            if (lastClickTime.ElapsedMilliseconds - lastClickMs < 1500)
            {
                lastClickMs = lastClickTime.ElapsedMilliseconds;
                return;
            }

            lastClickMs = lastClickTime.ElapsedMilliseconds;
            myApplication_1Page.checkboxAll.Value = true;

            if (PhoneApplication != null)
            {
                // A fresh delegate still removes the earlier subscription, because delegates
                // compare equal by target and method. This stops the previous group's thread from
                // adding to the list.
                PhoneApplication.addEvent -= new addPhoneApplicationHandler(
                    myApplication_1Page.addPhoneApplication
                    );
            }

            while (myApplication_1Page.appList.Count != 0)
            {
                myApplication_1Page.appList.RemoveAt(0);
            }

            // Each radio button's DataContext is its LeftPackageBinding entry from
            // leftPackageList.
            LeftPackageBinding left = (LeftPackageBinding)((RadioButton)sender).DataContext;
            myApplication_1Page.packageNameLabel.Value = left.GroupName;

            
            String thisData = Util.Fetch("http://zs.appcatalog.example/plus/zstc.php?typeid=" + left.GroupID, 5000, "UTF-8");
            if (thisData != "")
            {
                String numPackage = MatchString.getValue(thisData, "itemcount");
                myApplication_1Page.packageNumLabel.Value = numPackage;
            }

            # region 开始线程任务
            PhoneApplication = new PhoneApplicationThread((left.GroupID));
            PhoneApplication.addEvent += new addPhoneApplicationHandler(
                myApplication_1Page.addPhoneApplication
                );
            PhoneApplication.start();
            #endregion
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the most recent thread's handler is detached. PhoneApplication stays null if no
            // group was ever selected.
            if (PhoneApplication != null)
            {
                PhoneApplication.addEvent -= new addPhoneApplicationHandler(
                    myApplication_1Page.addPhoneApplication
                    );
            }
        }
    }
}
