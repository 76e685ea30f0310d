/*
 * Confirmation dialog for deleting a backup: the constructor builds the prompt text around the
 * given backup name, and the OK and cancel buttons close it with DialogResult true or false, which
 * the caller reads from ShowDialog.
 */
using System.Windows;
using PelsaVia.mySystem;

namespace PelsaVia
{
    /// <summary>
    /// DeletBackupWindow.xaml 的交互逻辑（删除备份确认）
    /// </summary>
    public partial class DeletBackupWindow : Window
    {
        BindingClass<string> LabelValue;

        public DeletBackupWindow(string name)
        {
            InitializeComponent();
            LabelValue = new BindingClass<string>(textBlock, "确定要删除备份“" + name + "”吗？");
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
