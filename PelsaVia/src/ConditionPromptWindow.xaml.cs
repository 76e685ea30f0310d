/*
 * Modal prompt window whose OK button closes it with DialogResult true, so a ShowDialog call on it
 * returns true.
 */
using System.Windows;

namespace PelsaVia
{
    /// <summary>
    /// ConditionPromptWindow.xaml 的交互逻辑（手机离线时提示允许USB调试）
    /// </summary>
    public partial class ConditionPromptWindow : Window
    {
        public ConditionPromptWindow()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
