/*
 * Page shown while flashing runs: it spins image1 endlessly as a busy sign and, once loaded, sets
 * the shared step image and the status text ("flashing, please wait") on the flash page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PelsaVia.mySystem;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Interaction logic for Brush4.xaml
    /// </summary>
    public partial class Brush4 : Page
    {
        static Storyboard LockViewStoryboard;

        public Brush4()
        {
            InitializeComponent();
            //开始锁行为
            DoubleAnimation da = new DoubleAnimation();
            da.Name = "fan";
            da.From = 0;
            da.To = 359;
            da.Duration = TimeSpan.FromSeconds(0.8);
            da.RepeatBehavior = RepeatBehavior.Forever;
            LockViewStoryboard = new Storyboard();
            LockViewStoryboard.Children.Add(da);
            Storyboard.SetTargetName(this.image1, "fan");
            // The path expects image1's RenderTransform to be a RotateTransform; one turn from 0
            // to 359 degrees takes 0.8 seconds and repeats forever.
            Storyboard.SetTargetProperty(da, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            LockViewStoryboard.Begin(this.image1, true);
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.stepNum.Value = "/PelsaVia;component/image/刷机STEP4/刷机-step4-2.png";
            BrushPhone_Brush.stepLabelStr.Value = "正在刷机,请耐心等候...";
        }

    }
}
