/*
 * Success page for flashing: on load it shows the fifth step's image and text on BrushPhone_Brush,
 * and on unload it restores the first step's image and prompt and switches the flow back to page
 * "setp1_1", so the user can start another flash.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush5_1.xaml 的交互逻辑（刷机成功）
    /// </summary>
    public partial class Brush5_1 : Page
    {
        public Brush5_1(MainWindow main)
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = @"/PelsaVia;component/image/刷机STEP5/刷机-step5-2.png";
            BrushPhone_Brush.stepLabelStr.Value = "刷机成功:)";
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = @"/PelsaVia;component/image/刷机STEP1/刷机-step1-7.png";
            BrushPhone_Brush.stepLabelStr.Value = "选择你要刷机的ROM文件";
            BrushPhone_Brush.ChangePage("setp1_1");
        }
    }
}
