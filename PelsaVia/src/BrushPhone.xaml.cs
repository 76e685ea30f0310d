/*
 * Hosts the flashing section: a frame (frame10) switches between a web ROM page and the flash,
 * backup and restore pages, while a left-hand radio group shows which one is active. The
 * constructor builds all four pages once and binds the frame through pageFrom, starting on the web
 * page. ChangePage is the single switch point for the radio clicks and for outside callers, and it
 * keeps the radio state in step with the page shown. ReLoaded pushes a new ROM address into the
 * web page only when it has changed.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaVia.mySystem;

namespace PelsaVia
{
    /// <summary>
    /// Interaction logic for BrushPhone.xaml
    /// </summary>
    public partial class BrushPhone : Page
    {
        private MainWindow mainPage;//传输主窗体的指针
        private WebPage webpage;//刷机论坛界面
        /// <summary>
        /// Static so other pages can reach the shared instances; each new BrushPhone replaces them.
        /// </summary>
        public static BrushPhone_Brush BrushPage;//一键刷机
        public static BrushPhone_Backup BackupPage;//备份
        public static BrushPhone_Resume ResumePage;//恢复
        private BrushRadioButtonBind radioButtonBind;//用于切换的单选按钮绑定
        /// <summary>
        /// Last address handed to the web page by ReLoaded; empty until the first load.
        /// </summary>
        private string oldv2homeurl = "";//用于检测2代ROM界面url的改变
        public bool ComeFromWelcome = false;//用于判断是不是从WELCOME页跳转过来的

        public BindingClass<Page> pageFrom;

        public BrushPhone(MainWindow main)
        {
            InitializeComponent();
            mainPage = main;
            webpage = new WebPage();
            BrushPage = new BrushPhone_Brush(mainPage);
            BackupPage = new BrushPhone_Backup();
            ResumePage = new BrushPhone_Resume();
            radioButtonBind = new BrushRadioButtonBind();
            this.LeftGrid.DataContext = radioButtonBind;
            // The frame starts on the web page; later pages are swapped by assigning
            // pageFrom.Value.
            this.pageFrom = new BindingClass<Page>(frame10, webpage);

        }
        //一键刷机
        private void RadioButton1_Click(object sender, RoutedEventArgs e)
        {
            if (!GlobalVariableClass.IsCheckPhone) return;
            ChangePage("Brush");
        }
        //备份
        private void RadioButton2_Click(object sender, RoutedEventArgs e)
        {
            ChangePage("Backup");
        }
        private void RadioButton3_Click(object sender, RoutedEventArgs e)
        {
            ChangePage("Resume");
        }
        private void RadioButton4_Click(object sender, RoutedEventArgs e)
        {
            ChangePage("Rom");
        }
        //转换页面
        public void ChangePage(string pageName)
        {
            // Nothing switches until the phone check flag is set, so early clicks leave the
            // current page in place; names other than the four cases are ignored.
            if (!GlobalVariableClass.IsCheckPhone) return;
            switch (pageName)
            {
                case "Rom":
                    ChangeRadioCheck(4);
                    pageFrom.Value = webpage;
                    break;
                case "Brush":
                    ChangeRadioCheck(1);
                    pageFrom.Value = BrushPage;
                    break;
                case "Backup":
                    ChangeRadioCheck(2);
                    pageFrom.Value = BackupPage;
                    break;
                case "Resume":
                    ChangeRadioCheck(3);
                    pageFrom.Value = ResumePage;
                    break;
            }
        }
        //单选按钮切换
        public void ChangeRadioCheck(int num)
        {
            // Sets only the chosen flag to true, which the LeftGrid binding shows as the checked
            // button; numbers outside 1 to 4 do nothing.
            switch (num)
            {
                case 1: radioButtonBind.RadioButtonCheck1 = true; break;
                case 2: radioButtonBind.RadioButtonCheck2 = true; break;
                case 3: radioButtonBind.RadioButtonCheck3 = true; break;
                case 4: radioButtonBind.RadioButtonCheck4 = true; break;
            }
        }
        //用于检测2代ROM界面url是否改变（并改变后重新加载）
        public void ReLoaded()
        {
            if (!string.IsNullOrEmpty(PhoneInfos.V2romurl))
            {
                string url = PhoneInfos.V2romurl;
                // Example: a first call with address A loads it, a repeat with A is skipped, and a
                // later change to B loads B; an empty address never reaches the web page.
                if (oldv2homeurl != url || oldv2homeurl == "")
                {
                    webpage.changUrl(url);

                    oldv2homeurl = url;
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
