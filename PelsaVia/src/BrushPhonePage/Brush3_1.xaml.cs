/*
 * When loaded, the page sets the shared step image and status text on BrushPhone_Brush to the
 * third step's ROM-transfer state; the constructor only builds the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush3_1.xaml 的交互逻辑
    /// </summary>
    public partial class Brush3_1 : Page
    {
        public Brush3_1()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = "/PelsaVia;component/image/刷机STEP3/刷机-step3-2.png";
            BrushPhone_Brush.stepLabelStr.Value = "正在准备传输ROM，请等候...";
        }
    }
}
