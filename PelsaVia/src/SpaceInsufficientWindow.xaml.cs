/*
 * Code-behind for a modal dialog whose buttons report the user's choice through DialogResult.
 * button1 and buttonOK both return true, buttonConcal returns false, and each handler then closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia
{
    /// <summary>
    /// SpaceInsufficientWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SpaceInsufficientWindow : Window
    {
        public SpaceInsufficientWindow()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
             
            this.DialogResult = true;
            this.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
           
            this.DialogResult = true;
            this.Close();
        }

        private void buttonConcal_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
