/*
 * Flashing preparation page whose constructor exposes its progress bar and status label through
 * static bindings, replacing any earlier instance's, so other code can update them by class name.
 */
using System.Windows.Controls;
using PelsaVia.mySystem;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush2.xaml 的交互逻辑（刷机准备）
    /// </summary>
    public partial class Brush2 : Page
    {
        public static BindingClass<int> ProgressBar1;
        public static BindingClass<string> LabelString;

        public Brush2()
        {
            InitializeComponent();
            ProgressBar1 = new BindingClass<int>(progressBar1, 0);
            LabelString = new BindingClass<string>(label1, "正在进行刷机准备工作……");
        }
    }
}
