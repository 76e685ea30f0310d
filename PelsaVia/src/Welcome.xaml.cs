/*
 * Home page that hosts one of two subpages in frame1: Welcome1 is shown at start, and
 * changWelComePage swaps to Welcome2 when a phone is found or back to Welcome1 otherwise. The
 * subpages and the frame binding are static and recreated by each constructor, so changWelComePage
 * may only be called after a Welcome has been built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelsaVia.mySystem;
using PelsaVia.pages;

namespace PelsaVia
{
    /// <summary>
    /// Welcome.xaml 的交互逻辑（首页）
    /// </summary>
    public partial class Welcome : Page
    {
        public static Welcome1 welcome1Page;//未连接手机
        public static Welcome2 welcome2Page;//已连接手机
        private static BindingClass<Page> pageFrom;

        public Welcome(MainWindow main)
        {
            InitializeComponent();
            welcome1Page = new Welcome1();
            welcome2Page = new Welcome2();
            pageFrom = new BindingClass<Page>(frame1, welcome1Page);
        }

        /// <summary>
        /// Called from task threads, so the switch runs on the UI thread.
        /// </summary>
        public static void changWelComePage(bool phoneFound)
        {
            // Dispatcher.Invoke blocks the calling task thread until the UI thread has made the
            // switch.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (phoneFound)
                    pageFrom.Value = welcome2Page;
                else
                    pageFrom.Value = welcome1Page;
            }));
        }
    }
}
