/*
 * Shows the ROM-transfer step: the constructor binds a static int to the page's progress bar, and
 * loading the page sets the shared step image and label on BrushPhone_Brush.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush3_2.xaml 的交互逻辑
    /// </summary>
    public partial class Brush3_2 : Page
    {
        private BrushPhone_Brush brushPage;
        public static PelsaVia.mySystem.BindingClass<int> ProgressBar1;
        public Brush3_2(BrushPhone_Brush bPage)
        {
           
            InitializeComponent();
            this.brushPage = bPage;
            // Static, so the last page built owns ProgressBar1; the bar starts at 0.
            ProgressBar1 = new PelsaVia.mySystem.BindingClass<int>(this.progressBar1, 0);
            
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
            BrushPhone_Brush.stepNum.Value = "/PelsaVia;component/image/刷机STEP3/刷机-step3-2.png";
            BrushPhone_Brush.stepLabelStr.Value = "正在传输ROM，请等候...";
 

        }

    }
}
