/*
 * Dialog window whose button closes it with a true DialogResult, so a caller using ShowDialog
 * receives true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace PelsaVia
{
    /// <summary>
    /// NoLinkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoLinkWindow : Window
    {
        public NoLinkWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult before Close makes ShowDialog return true instead of the default
        /// false.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
