/*
 * Lists the restore points under /sdcard/clockworkmod/backup on the phone and lets the user read,
 * delete or restore one. Page_Loaded rebuilds the list from busybox ls output parsed by
 * MatchString.MatchBackuoList and preselects the first entry; radio buttons write the chosen name
 * to the static ResumeString. The restore button checks that a phone is connected, shows a lock
 * overlay with a spinning image and queues a ResumeItem on TaskList. The work itself runs there.
 * Static bindings LockView and LabelValue, and ResumeCompelete, let code without a page reference
 * update the overlay, the hint text and the phone state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using PelsaVia.mySystem;
using PelsaVia.bind;
using System.Collections.ObjectModel;

namespace PelsaVia
{
    /// <summary>
    /// BrushPhone_Resume.xaml 的交互逻辑
    /// </summary>
    public partial class BrushPhone_Resume : Page
    {
        /// <summary>
        /// Name of the backup to restore. It is static, so every instance of this page shares one
        /// value. It is set by the radio buttons and by a load, which clears it when it finds no
        /// backup.
        /// </summary>
        public static string ResumeString = "";
        /// <summary>
        /// Static and shared across instances; each constructor replaces it with one bound to its
        /// own image1.
        /// </summary>
        static System.Windows.Media.Animation.Storyboard LockViewStoryboard;
        /// <summary>
        /// Public static so other code can hide the overlay once the restore ends; each new page
        /// rebinds it to its own lockView.
        /// </summary>
        public static BindingClass<string> LockView;
        public static BindingClass<string> LabelValue;
        ObservableCollection<LocalSavebinding> localList = new ObservableCollection<LocalSavebinding>();
        public BrushPhone_Resume()
        {
            InitializeComponent();

            this.listBox1.ItemsSource = localList;

            System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation();
            animation.Name = "fan";
            animation.From = 0;
            animation.To = 359;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.8));


            animation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            LockViewStoryboard = new System.Windows.Media.Animation.Storyboard();
            LockViewStoryboard.Children.Add(animation);
            System.Windows.Media.Animation.Storyboard.SetTargetName(this.image1, "fan");
            // This path only resolves if image1's RenderTransform is a RotateTransform; the angle
            // runs from 0 to 359 every 0.8 seconds, forever.
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

            // Passing true makes the storyboard controllable, so it can later be paused or stopped
            // through the same image1.
            LockViewStoryboard.Begin(this.image1, true);



            LockView = new BindingClass<string>(lockView, "Hidden");
            LabelValue = new BindingClass<string>(this.textBlock, "");

        }

        /// <summary>
        /// Shows the clicked backup's readme in the text block; an empty or whitespace readme
        /// leaves the previous text.
        /// </summary>
        private void Label_NameMouseUp(object sender, MouseButtonEventArgs e)
        {
            LocalSavebinding backup = (LocalSavebinding)((Label)sender).DataContext;

            string readme = Util.GetBackupReadme(backup.Name);
            if (!string.IsNullOrWhiteSpace(readme))
                LabelValue.Value  = readme;
        }

        /// <summary>
        /// Only a true dialog result deletes: the backup is removed from the list and the device,
        /// the list is rebuilt by calling Page_Loaded (which ignores its arguments), and
        /// environment and phone info tasks are queued.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LocalSavebinding backup = (LocalSavebinding)((Label)sender).DataContext;

            DeletBackupWindow db = new DeletBackupWindow(backup.Name);
            if (true == db.ShowDialog())
            {
                localList.Remove(backup);
                mySystem.Util.DeleteBackup(backup.Name);
                this.Page_Loaded(null, null);
                    TaskList.Append(new InitEnvItem(), false);
                    TaskList.Append(new PhoneMessageItem(), false);
                
            }

        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            LocalSavebinding backup = (LocalSavebinding)((RadioButton)sender).DataContext;
            ResumeString=backup.Name;
        }

        /// <summary>
        /// Without a phone number no phone is connected, so only the NoLinkWindow is shown and
        /// nothing is queued.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(PelsaVia.mySystem.PhoneInfos.PhoneNum))
            {
                NoLinkWindow noLinkWindow = new NoLinkWindow();
                noLinkWindow.ShowDialog();
                return;
            }

            Debug.WriteLine("开始一键恢复");
            LockView.Value = "Visible";
            // The phone check is switched off before the restore task is queued.
            GlobalVariableClass.IsCheckPhone = false;
            TaskList.Append(new ResumeItem(), false);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Empties the collection item by item before refilling it from the device.
            while (localList.Count != 0)
            {
                localList.RemoveAt(0);
            }
            // No stale or deleted name stays selected; ResumeItem refuses an empty one.
            ResumeString = "";
            string listing = DosCommandOutput.busyboxExec(
                "ls -l /sdcard/clockworkmod/backup/"
                , 0, true);
            List<string> nameList = MatchString.MatchBackuoList(listing);
            // When the parser returns null, the list and ResumeString stay empty and the hint text
            // keeps whatever it showed before.
            if (nameList == null) return;

            for (int i = 0; i < nameList.Count; i++)
            {
                localList.Add(new LocalSavebinding(nameList[i]));
            }
            // The first backup is preselected. With an empty list ResumeString stays empty.
            if (localList.Count > 0)
            {
                ResumeString = localList[0].Name;
                localList[0].IsChecked = true;
            }
            
            LabelValue.Value = "点击“一键恢复”，将您的系统恢复至任意还原点！";
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            LabelValue.Value = "点击“一键恢复”，将您的系统恢复至任意还原点！";
        }

        /// <summary>
        /// Public static so restore code can refresh the environment and phone info, queuing the
        /// same two tasks as a delete.
        /// </summary>
        public static void ResumeCompelete()
        {
            TaskList.Append(new InitEnvItem(), false);
            TaskList.Append(new PhoneMessageItem(), false);
        }

    }
}
