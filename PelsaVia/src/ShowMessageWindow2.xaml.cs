/*
 * Modal yes/no dialog that shows the given text in its label; OK sets DialogResult to true and
 * cancel to false, and ShowDialog returns that value to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaVia.mySystem;
using System.Windows.Controls.Primitives;

namespace PelsaVia
{
    /// <summary>
    /// ShowMessageWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class ShowMessageWindow2 : Window
    {
        private BindingClass<string> LabelValue;
        string labelValue;
        public ShowMessageWindow2(string lValue)
        {
            InitializeComponent();
            labelValue = lValue;
            LabelValue = new BindingClass<string>(this.label, labelValue);
            
        }

        private void buttonConcal_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
