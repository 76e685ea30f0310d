/*
 * Shows a message in a dialog and closes with DialogResult set to true when its button is pressed.
 */
namespace PelsaVia
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Markup;
    using PelsaVia.mySystem;

    /// <summary>
    /// ShowMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShowMessageWindow : Window
    {
        public ShowMessageWindow(string lValue)
        {
            this.InitializeComponent();
            this.labelValue = lValue;
            // The label shows the message with six spaces in front of it.
            LabelValue = new BindingClass<string>(label, "      " + labelValue);
        }
        BindingClass<string> LabelValue;
        string labelValue;

        
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
