/*
 * Lists the backups in the phone's /sdcard/clockworkmod/backup/ folder and lets the user start a
 * backup, view a backup's readme or delete a backup. The list lives in a static
 * ObservableCollection that every instance of the page shares. It is rebuilt from a directory
 * listing run through DosCommandOutput.busyboxExec, both when the page loads and when
 * CompletionUpdate is called. Starting a backup shows the lock view and queues a BackupItem on the
 * system task list; BackupCompelete then queues refresh tasks and reloads the list. LockView and
 * LabelValue are static, so they point at the controls of the most recently constructed page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using PelsaVia.bind;
using PelsaVia.mySystem;

using System.Windows.Automation.Peers;
using System.Windows.Automation;

using System.Diagnostics;


namespace PelsaVia
{
    public partial class BrushPhone_Backup : Page
    {
        /// <summary>
        /// Spins image1 for the whole life of the page; it is started once in the constructor and
        /// is not stopped here.
        /// </summary>
        private static System.Windows.Media.Animation.Storyboard LockViewStoryboard;

        public static BindingClass<string> LockView;

        /// <summary>
        /// Static, so its contents outlive any one page; it is emptied and refilled rather than
        /// replaced, which keeps listBox1's ItemsSource binding pointing at live data.
        /// </summary>
        private static ObservableCollection<LocalSavebinding> localList = new ObservableCollection<LocalSavebinding>();
        public static BindingClass<string> LabelValue;

        public BrushPhone_Backup()
        {
            InitializeComponent();

            listBox1.ItemsSource = localList;

            // Rotates from 0 to 359 degrees, repeating every 0.8 seconds; the property path below
            // resolves only if image1's RenderTransform is a RotateTransform.
            System.Windows.Media.Animation.DoubleAnimation myDoubleAnimation2 =
         new System.Windows.Media.Animation.DoubleAnimation();
            // Give the DoubleAnimation a name so that it can be targeted by the storyboard.
            myDoubleAnimation2.Name = "fan";
            // Rotate the element through a full turn.
            myDoubleAnimation2.From = 0;
            myDoubleAnimation2.To = 359;
            // Create a duration of 0.8 seconds.
            myDoubleAnimation2.Duration = new System.Windows.Duration(TimeSpan.FromSeconds(0.8));
            myDoubleAnimation2.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            // Create a storyboard to contain the animation.
            LockViewStoryboard = new System.Windows.Media.Animation.Storyboard();
            LockViewStoryboard.Children.Add(myDoubleAnimation2);
            System.Windows.Media.Animation.Storyboard.SetTargetName(image1, "fan");
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(myDoubleAnimation2,
                new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));


            // image1 is the containing object, and passing true makes the storyboard controllable.
            LockViewStoryboard.Begin(image1, true);

            // Re-created on each construction, so static callers such as Button_Click drive the
            // lock view of the newest page; it starts hidden.
            LockView = new BindingClass<string>(lockView, "Hidden");
            LabelValue = new BindingClass<string>(textBlock, "");



        }

        private void Label_NameMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The label's DataContext is the LocalSavebinding item of the row that was clicked.
            LocalSavebinding local = ((Label)sender).DataContext as LocalSavebinding;
            string readme = Util.GetBackupReadme(local.Name);
            // A blank or missing readme leaves the current text in place.
            if (!string.IsNullOrWhiteSpace(readme))
                LabelValue.Value = readme;
        }


        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LocalSavebinding local = ((Label)sender).DataContext as LocalSavebinding;
            DeletBackupWindow dw = new DeletBackupWindow(local.Name);

            // Nothing is deleted unless the dialog returns true; false or null keeps the backup.
            bool? b = dw.ShowDialog();
            if (b == true)
            {
                // The item disappears at once, then Page_Loaded rebuilds the whole list from the
                // phone after the deletion, so the list shows what is really left on the card.
                localList.Remove(local);
                Util.DeleteBackup(local.Name);
                Page_Loaded(null, null);

                // Both refresh tasks go only on the system list (UserTask false), so they run
                // without appearing among the user tasks.
                TaskList.Append(new InitEnvItem(), false);
                TaskList.Append(new PhoneMessageItem(), false);
                
            }
        }

        //
        //  一键备份.
        //
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Without a phone number the phone is treated as not connected, so a dialog is shown
            // and no task is queued.
            if (String.IsNullOrEmpty(PhoneInfos.PhoneNum))
            {
                NoLinkWindow noLinkWindow = new NoLinkWindow();
                noLinkWindow.ShowDialog();
                return;
            }
            Debug.WriteLine("开始一键备份");
            LockView.Value = "Visible";
            GlobalVariableClass.IsCheckPhone = false;
            TaskList.Append(new BackupItem(), false);
        }

        ///
        /// 普通刷机完成时检查备份列表
        /// 解决刷机后备份条目无法刷新问题.
        ///
        public static void CompletionUpdate()
        {
            // Clears and refills the shared list the same way Page_Loaded does, but it leaves the
            // label text alone so it can be called from task code without a page event.
            while (localList.Count != 0)
            {
                localList.RemoveAt(0);
            }
            string line = DosCommandOutput.busyboxExec("ls -l /sdcard/clockworkmod/backup/");

            List<string> list = MatchString.MatchBackuoList(line);
            // A null parse result leaves the list empty.
            if (list == null) return;

            for (int x = 0; x < list.Count; x++)
            {
                localList.Add(new LocalSavebinding(list[x]) { });
            }

           
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            while (localList.Count != 0)
            {
                localList.RemoveAt(0);
            }
            string line = DosCommandOutput.busyboxExec("ls -l /sdcard/clockworkmod/backup/");

            List<string> list = MatchString.MatchBackuoList(line);
            // On a null parse result the method returns before resetting the label text.
            if (list == null) return;

            for (int x = 0; x < list.Count; x++)
            {
                localList.Add(new LocalSavebinding(list[x]) { });
            }

            LabelValue.Value = "点击“一键备份”，为您的系统创建一个还原点！";
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            LabelValue.Value = "点击“一键备份”，为您的系统创建一个还原点！";
        }



        public static void BackupCompelete()
        {

            TaskList.Append(new InitEnvItem(), false);
            TaskList.Append(new PhoneMessageItem(), false);

            // The list is reloaded unless the SD card total reads as the string "0"; an empty or
            // null value still triggers the reload.
            if (PhoneInfos.SDCardTotal != "0")
            {
                CompletionUpdate();
            }

        }

    }
}
