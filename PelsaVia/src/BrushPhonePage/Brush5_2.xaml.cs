/*
 * Page shown when flashing fails: loading puts the failure image and label into BrushPhone_Brush's
 * shared step values, unloading restores the first-step values and requests the "setp1_1" page,
 * and the button opens a help target.
 */
using PelsaVia.mySystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush5_2.xaml 的交互逻辑
    /// </summary>
    public partial class Brush5_2 : Page
    {
        public Brush5_2()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = @"/PelsaVia;component/image/刷机STEP5/刷机-step5-2.png";
            BrushPhone_Brush.stepLabelStr.Value = "刷机失败:(";

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = @"/PelsaVia;component/image/刷机STEP1/刷机-step1-7.png";
            BrushPhone_Brush.stepLabelStr.Value = "选择你要刷机的ROM文件";
            // Leaving this page unconditionally sends the flow back to ROM selection.
            BrushPhone_Brush.ChangePage("setp1_1");
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            String urlHelpStr = PhoneInfos.V2help4;

            // Process.Start throws on an empty file name, so nothing opens when no help target is
            // set.
            if (!string.IsNullOrEmpty(urlHelpStr))
            {
                Process.Start(urlHelpStr);
            }
        }

    }
}
