/*
 * Page with a phone connected. It hosts a WebPage in frame1 and binds the storage labels, device
 * labels and two usage bars, which show zero placeholders until values arrive. ReLoaded can be
 * called again and again: it points the web page at PhoneInfos.V2homeurl only when that URL is set
 * and differs from the URL last loaded.
 */
using System.Windows.Controls;
using PelsaVia.mySystem;

namespace PelsaVia.pages
{
    /// <summary>
    /// Welcome2.xaml 的交互逻辑（已连接手机）
    /// </summary>
    public partial class Welcome2 : Page
    {
        private WebPage webpage;//首页网页
        private string oldv2homeurl = "";//用于检测首页url的改变

        public BindingClass<string> LabelValue1;//SD卡已用
        public BindingClass<string> LabelValue2;//SD卡总量
        public BindingClass<string> LabelValue3;//手机内存已用
        public BindingClass<string> LabelValue4;//手机内存总量
        public BindingClass<string> LabelValue5;//厂商、型号
        public BindingClass<string> LabelValue6;//型号、Android版本
        public BindingClass<int> ProgressBarValue1;//SD卡已用百分比
        public BindingClass<int> ProgressBarValue2;//手机内存已用百分比

        public Welcome2()
        {
            InitializeComponent();
            webpage = new WebPage();
            frame1.Content = webpage;
            LabelValue1 = new BindingClass<string>(label1, "0MB");
            LabelValue2 = new BindingClass<string>(label2, "/0M");
            LabelValue3 = new BindingClass<string>(label3, "0MB");
            LabelValue4 = new BindingClass<string>(label4, "/0M");
            LabelValue5 = new BindingClass<string>(label5, "");
            LabelValue6 = new BindingClass<string>(label6, "");
            ProgressBarValue1 = new BindingClass<int>(progressBar1, 0);
            ProgressBarValue2 = new BindingClass<int>(progressBar2, 0);
        }

        //用于检测首页url是否改变（并改变后重新加载）
        public void ReLoaded()
        {
            if (!string.IsNullOrEmpty(PhoneInfos.V2homeurl))
            {
                string url = PhoneInfos.V2homeurl;
                // Checking against the last URL stops a repeated call from reloading the same
                // page. An empty V2homeurl leaves both the page and the remembered URL as they
                // are.
                if (oldv2homeurl != url)
                {
                    webpage.changUrl(url);
                    oldv2homeurl = url;
                }
            }
        }
    }
}
