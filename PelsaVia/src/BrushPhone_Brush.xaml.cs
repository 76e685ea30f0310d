/*
 * Hosts the flashing wizard. The constructor builds one instance of every step page and stores it
 * in a static field. The static ChangePage method swaps which of those pages the frame shows by a
 * string key, so other classes can switch steps without holding a reference to this page. The
 * start button queues a FlashItem2, locks the wipe and backup check boxes, and jumps to step 2.
 * Loading the page hides the OK button and both boxes and unlocks them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using PelsaVia.mySystem;
using PelsaVia.BrushPhonePage;
using System.Resources;

namespace PelsaVia
{
    public partial class BrushPhone_Brush : Page
    {
        /// <summary>
        /// These fields are static, so every BrushPhone_Brush shares one set, and building a second
        /// instance replaces all of these pages and bindings.
        /// </summary>
        public static BindingClass<Page> pageFrom;
        protected static Brush1_1 brush1_1Page;
        public static Brush1_2 brush1_2Page;
        protected static Brush2 brush2Page;
        protected static Brush3_1 brush3_1Page;
        protected static Brush3_2 brush3_2Page;
        protected static Brush4 brush4Page;
        protected static Brush5_1 brush5_1Page;
        protected static Brush5_2 brush5_2Page;

        public static BindingClass<String> stepNum;
        public static BindingClass<String> stepLabelStr;
        public static BindingClass<String> buttonOK;
        public BindingClass<String> buttonCancel;
          
        public static BindingClass<String> WipeVisibility;
        public static BindingClass<String> BackupVisibility;
        /// <summary>
        /// Public static flags that the check boxes' click handlers copy into. Both start true, and
        /// Page_Loaded does not reset them, so they keep the last choice across page loads.
        /// </summary>
        public static bool chbWipeIsChecked = true;
        public static bool chbBackupIsChecked = true;

        public String fileAllName;
        public String RomPath = "";
        public String RomName = "";

        private MainWindow mainPage;

        public BrushPhone_Brush(MainWindow main)
        {
            InitializeComponent();

            mainPage = main;

            brush1_1Page = new Brush1_1(this);
            brush1_2Page = new Brush1_2(this);
            brush2Page = new Brush2();
            brush3_1Page = new Brush3_1();
            brush3_2Page = new Brush3_2(this);
            brush4Page = new Brush4();
            brush5_1Page = new Brush5_1(mainPage);
            brush5_2Page = new Brush5_2();

            // Each wrapper is built from a control and its starting value. The frame opens on the
            // first step, and the OK button and both check boxes start hidden.
            pageFrom = new BindingClass<Page>(BrushPageFrame, brush1_1Page);
            stepNum = new BindingClass<string>(SetpNum, "/PelsaVia;component/image/刷机STEP1/刷机-step1-7.png");
            stepLabelStr = new BindingClass<string>(stepLabel, "选择你要刷机的ROM文件");
            buttonOK = new BindingClass<string>(ButtonOK, "Hidden");
            WipeVisibility = new BindingClass<string>(chbWipe, "Hidden");
            BackupVisibility = new BindingClass<string>(chbBackup, "Hidden");
        }

        /// <summary>
        /// Keys are matched exactly and are spelled with "setp". An unknown key falls through to
        /// default and leaves the current page unchanged. For example, ChangePage("setp4") shows
        /// brush4Page, while "step4" does nothing.
        /// </summary>
        public static void ChangePage(String pageName)
        {
            switch (pageName)
            {
                case "setp1_1": pageFrom.Value = brush1_1Page;
                     break;
                case "setp1_2": pageFrom.Value = brush1_2Page;
                     break;
                case "setp2": pageFrom.Value = brush2Page;
                     break;
                case "setp3_1": pageFrom.Value = brush3_1Page;
                     break;
                case "setp3_2": pageFrom.Value = brush3_2Page;
                     break;
                case "setp4": pageFrom.Value = brush4Page;
                     break;
                case "setp5_1": pageFrom.Value = brush5_1Page;
                     break;
                case "setp5_2": pageFrom.Value = brush5_2Page;
                     break;
                default: break;
            }
            return;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                System.Diagnostics.Debug.WriteLine("开始一键刷机");
                // The item is queued before the page switch, and the check boxes are then disabled
                // so the wipe and backup choices can't change once the job is queued. Any
                // exception is only written to debug output.
                TaskList.Append(new FlashItem2(), false);
                chbWipe.IsEnabled = false;
                chbBackup.IsEnabled = false;
                ChangePage("setp2");
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("异常--------------------BrushPhone_Brush.Button1_Click:"+ex.Message);
            }
        }

        private void chbWipe_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable. Reading Value relies on the box not being three-state, so
            // here it is only true or false.
            chbWipeIsChecked =  (sender as CheckBox).IsChecked.Value;
        }

        private void chbBackup_Click(object sender, RoutedEventArgs e)
        {
           chbBackupIsChecked = (sender as CheckBox).IsChecked.Value;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Undoes Button1_Click's locking each time the page loads, while the stored flags keep
            // their last values.
            buttonOK.Value = "Hidden";
            WipeVisibility.Value = "Hidden";
            BackupVisibility.Value = "Hidden";
            chbWipe.IsEnabled = true;
            chbBackup.IsEnabled = true;
        }

        /// <summary>
        /// 刷机完成
        /// </summary>
        public static void FlashCompelete()
        {
            TaskList.Append(new InitEnvItem(), false);
            TaskList.Append(new PhoneMessageItem(), false);
        }

    }
}
