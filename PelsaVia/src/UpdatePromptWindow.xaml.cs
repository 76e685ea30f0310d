/*
 * A yes/no prompt: OK makes ShowDialog return true, the other button false.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia
{
    /// <summary>
    /// UpdatePromptWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePromptWindow : Window
    {
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a modal dialog.
            DialogResult = true;

            Close();
        }

        private void buttonConcal_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            
            Close();
        }

        public UpdatePromptWindow()
        {
            InitializeComponent();
            
        }
    }
}
