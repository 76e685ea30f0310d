/*
 * A modal dialog with three buttons that each set DialogResult and then close, so a caller using
 * ShowDialog gets true from button1 or buttonOK and false from buttonConcal; button1 also opens a
 * forum thread first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace PelsaVia
{
    /// <summary>
    /// NoRootWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NoRootWindow : Window
    {
        public NoRootWindow()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The link is opened before DialogResult is set, so if Process.Start throws, the
            // window stays open.
            Process.Start("http://forum.example/thread-582680-1-1.html");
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
