/*
 * A log window that is hidden rather than destroyed when closed, and that stretches its list's
 * second column to fill whatever width the other columns leave.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVia
{
    /// <summary>
    /// LogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LogWindow : Window
    {
        
        private void listView1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                var gv = listView1.View as GridView;
                double otherWidth = 0;
                // Example: a list 500 wide whose other columns total 200 gives column 1 a width of
                // 290, keeping a 10 unit margin.
                for (int i = 0; i < gv.Columns.Count; i++)
                {
                    if (i != 1)
                        otherWidth += gv.Columns[i].Width;
                }
                double restWidth = listView1.ActualWidth - otherWidth;
                gv.Columns[1].Width = restWidth-10;
            }
        }

        public LogWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Cancelling the close keeps this instance alive so it can be shown again.
            e.Cancel = true;
            this.Hide();
        }
    }
}
