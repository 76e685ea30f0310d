/*
 * Page with no phone attached. It binds an overlay and its text, which start hidden and empty, for
 * detection code to show and set.
 */
using System.Windows.Controls;
using PelsaVia.mySystem;

namespace PelsaVia.pages
{
    /// <summary>
    /// Welcome1.xaml 的交互逻辑（未连接手机）
    /// </summary>
    public partial class Welcome1 : Page
    {
        public BindingClass<string> LockView;//检测时的遮罩
        public BindingClass<string> LockMessage;//遮罩上的文字

        public Welcome1()
        {
            InitializeComponent();
            LockView = new BindingClass<string>(lockView, "Hidden");
            LockMessage = new BindingClass<string>(lockMessage, "");
        }
    }
}
