/*
 * Lets the user pick a ROM zip for flashing, stores its full path and its file name without
 * extension on the owning BrushPhone_Brush page, and passes a FlashItem built from that path to
 * TaskList.Append. The static label and ProgressBar1 bindings are recreated by each constructor,
 * so outside code always reaches the newest instance's controls.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PelsaVia.mySystem;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush1_1.xaml 的交互逻辑（选择ROM文件）
    /// </summary>
    public partial class Brush1_1 : Page
    {
        public static BindingClass<string> label;
        public static BindingClass<int> ProgressBar1;
        private BrushPhone_Brush brushPage;

        public Brush1_1(BrushPhone_Brush bPage)
        {
            InitializeComponent();
            brushPage = bPage;
            label = new BindingClass<string>(label1, "");
            ProgressBar1 = new BindingClass<int>(progressBar1, 0);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "ROM files (*.zip)|*.zip";
            // A cancelled or closed dialog (false or null result) leaves RomPath and RomName
            // unchanged and queues nothing.
            if (fileDialog.ShowDialog() != true)
                return;

            brushPage.RomPath = fileDialog.FileName;
            brushPage.RomName = Path.GetFileNameWithoutExtension(fileDialog.FileName);
            TaskList.Append(new FlashItem(brushPage.RomPath), false);
        }
    }
}
