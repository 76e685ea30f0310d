/*
 * Hosts the main WPF window: it builds the Welcome, MyApplication and BrushPhone pages, shows one
 * of them in frame1 through the static pageFrom binding, and keeps the bound radio buttons in step
 * with the page shown. Startup starts the native download engine, queues tasks on the shared
 * PelsaVia.mySystem.TaskList and starts its service. A window-message hook turns phone plug and
 * unplug events into new task sequences. The static progress bindings and the GlobalVariableClass
 * flags are shared with task code, and IsCheckPhone gates both the hook and page changes. Closing
 * shuts down the engine and the adb server before the process ends.
 */
namespace PelsaVia
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using PelsaVia;
    using PelsaVia.bind;
    using PelsaVia.mySystem;
    using PelsaVia.thread;
    using Microsoft.Win32;
    
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IComponentConnector
    {
        private const int WM_DEVICECHANGED = 0x219;
        private const int WM_IME_NOTIFY = 0x282;
        /// <summary>
        /// Win32 WM_DEVICECHANGE message number and the DBT_ event codes that arrive in its wParam;
        /// WndProc acts only on DBT_DEVICEARRIVAL and DBT_DEVICEREMOVECOMPLETE.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_CONFIGCHANGECANCELED = 0x19;
        public const int DBT_CONFIGCHANGED = 0x18;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_QUERYCHANGECONFIG = 0x17;
        public const int DBT_USERDEFINED = 0xffff;
        public static string Edition = "7";
        public static Welcome welcomePage;
        
        public MyApplication myApplicationPage;
        public static BrushPhone brushPage;
        public ObservableCollection<FuFromBinding> fuFrom = new ObservableCollection<FuFromBinding>();
        /// <summary>
        /// Static so that other classes can switch the page; it ties frame1's content to whichever
        /// Page is assigned to Value.
        /// </summary>
        public static BindingClass<System.Windows.Controls.Page> pageFrom;
        private RadioButtonBind radioButtonBind;
        private static ManualResetEvent m_objEvent = new ManualResetEvent(false);
        /// <summary>
        /// Together with isOnceClick this detects a double click on the title grid: the first click
        /// arms a 200 ms timer, and a second click before it ticks counts as a double click.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer doubleClickTimer;
        private bool isOnceClick = false;
        /// <summary>
        /// Static bindings for the bottom progress bar and its label, written through
        /// UpdataProgress and readable from any task code.
        /// </summary>
        public static BindingClass<int> ProgressBarValue;
        public static BindingClass<string> ProgressBarLabel;

      
        /// <summary>
        /// Native download engine entry points; init runs once in the constructor, and uninit runs
        /// on both the close button and Window_Unloaded.
        /// </summary>
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool XLUninitDownloadEngine();
        [DllImport("XLDownload.dll", CharSet = CharSet.Auto,CallingConvention=CallingConvention.StdCall)]
        public static extern bool XLInitDownloadEngine();

        private bool taskListToggled = false;
        public MainWindow()
        {
            // Must come first, because every later step uses controls created from the XAML
            // (frame1, listBox1, stackPanel, progressBar1).
            this.InitializeComponent();
            DebugLog.Init();
            // The pages receive this window and are built before pageFrom, because the binding
            // starts out showing welcomePage.
            welcomePage = new Welcome(this);
            brushPage = new BrushPhone(this);
            myApplicationPage = new MyApplication(this);
            
            // Caps the size at the desktop work area, which excludes the taskbar, so maximizing
            // leaves the taskbar visible.
            this.MaxWidth = System.Windows.SystemParameters.WorkArea.Width;
            this.MaxHeight = System.Windows.SystemParameters.WorkArea.Height;
          
            //通知Ui更新线程上的数据绑定

            listBox1.ItemsSource = fuFrom;
            pageFrom = new BindingClass<System.Windows.Controls.Page>(frame1, welcomePage);
           

            radioButtonBind = new RadioButtonBind();

            // The radio buttons' checked and enabled states bind to radioButtonBind, so
            // ChangeRadioCheck and ChangeRadioEnabled only need to set its properties.
            stackPanel.DataContext = radioButtonBind;


            // Only buttons 1, 6, 7 and 9 start enabled; these match the pages ChangePage knows (1,
            // 7, 9) and the help link on button 6.
            ChangeRadioEnabled(1, true);
            ChangeRadioEnabled(2, false);
            ChangeRadioEnabled(3, false);
            ChangeRadioEnabled(4, false);
            ChangeRadioEnabled(5, false);
            ChangeRadioEnabled(6, true);
            ChangeRadioEnabled(7, true);
            ChangeRadioEnabled(8, false);
            ChangeRadioEnabled(9, true);
            ChangeRadioEnabled(10, false);

            ChangeRadioCheck(1);


            // Starts with an empty bar and the label saying no download task is running.
            ProgressBarValue = new BindingClass<int>(progressBar1, 0);
            ProgressBarLabel = new BindingClass<string>(progressBarLabel, "暂无下载任务...");
            // The hook can be added only once the HwndSource exists, which happens on
            // SourceInitialized, not in the constructor.
            this.SourceInitialized += new System.EventHandler(this.win_SourceInitialized);
            // IsCheckPhone true lets WndProc and ChangePage act; IsStop false is the running state
            // that the close handlers later set to true.
            GlobalVariableClass.IsCheckPhone = true;
            GlobalVariableClass.StopFlash = false;
            GlobalVariableClass.IsStop = false;
            // A failure or exception while loading XLDownload.dll is only written to debug output,
            // and the window still opens without the engine.
            try
            {
            if (!XLInitDownloadEngine())
            {

                Debug.WriteLine("下载引擎初始化错误");

            }
            }
            catch (Exception err)
            {
                Debug.WriteLine("异常----------MainWindow.Window_Loaded:" + err.Message);
            }


            CutTrayThread mCutTrayThread = new CutTrayThread();
            mCutTrayThread.start();
            PhoneInfos.loadconfig();

            // The update and adb-init tasks are queued before StartTaskService, so they are
            // already waiting when the service starts.
            PelsaVia.mySystem.TaskList.Append(new UpdataItem(), false);
            PelsaVia.mySystem.TaskList.Append(new InitADBItem(), false);
            // User tasks are shown in listBox1 and system tasks in listBox2, both read straight
            // from the shared TaskList.
            listBox1.ItemsSource = PelsaVia.mySystem.TaskList.User;
            listBox2.ItemsSource = PelsaVia.mySystem.TaskList.System;
            PelsaVia.mySystem.TaskList.StartTaskService();
            // Button3 is shown only when the loaded phone config has Debug set.
            if (PhoneInfos.Debug)
            {
                Button3.Visibility = System.Windows.Visibility.Visible;
            }

        }


        private void win_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }


        // 接收window消息     

        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // While a backup or another task has cleared IsCheckPhone, device messages pass
            // through untouched, so plugging or unplugging a phone does not queue new tasks
            // mid-operation.
            if (!GlobalVariableClass.IsCheckPhone)
                return IntPtr.Zero;
            try
            {
                switch (msg)
                {
                    case WM_DEVICECHANGE:
                        Debug.WriteLine(wParam);
                        int type = wParam.ToInt32();
                        switch (type)
                        {

                            case WM_DEVICECHANGE:
                                Debug.Write("\n111ON WM_DEVICECHANGED MESSAGE\n wParam=" + wParam.ToString() + "\nlParam=" + lParam.ToString());
                                break;
                            // A newly attached device covers the welcome page with the lock view,
                            // wipes the cached phone data and queues the same five-step detection
                            // sequence that Window_Loaded queues.
                            case DBT_DEVICEARRIVAL:
                                //插入手机

                                Welcome.welcome1Page.LockView.Value = "Visible";

                                PhoneInfos.clear();
                                PelsaVia.mySystem.TaskList.Append(new StartingItem(), false);
                                PelsaVia.mySystem.TaskList.Append(new WebProviderInfosItem(), false);
                                PelsaVia.mySystem.TaskList.Append(new InitEnvItem(), false);
                                PelsaVia.mySystem.TaskList.Append(new PhoneMessageItem(), false);
                                PelsaVia.mySystem.TaskList.Append(new DownNewPhonePicItem(), false);

                                Debug.Write("\n222ON WM_DEVICECHANGED MESSAGE\n wParam=" + wParam.ToString() + "\nlParam=" + lParam.ToString());
                                break;
                            // On removal the phone data is cleared and only StartingItem is
                            // queued, without the rest of the detection steps.
                            case DBT_DEVICEREMOVECOMPLETE:
                                Debug.Write("\n333ON WM_DEVICECHANGED MESSAGE\n wParam=" + wParam.ToString() + "\nlParam=" + lParam.ToString());

                                PhoneInfos.clear();

                                PelsaVia.mySystem.TaskList.Append(new StartingItem(), false);
                                //拔出手机

                                break;
                        }
                        // Every WM_DEVICECHANGE that gets this far is marked handled, whatever its
                        // wParam.
                        handled = true;
                        break;
                }
            }
            catch (Exception e)
            {

                Debug.WriteLine("消息循环崩溃-----MainWindow.WndProc:" + e.ToString());
           
            }
            return IntPtr.Zero;
        }



      
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {

            this.DragMove();
        }

        private void doubleClickTimer_Tick(object sender, EventArgs e)
        {
            isOnceClick = false;
            doubleClickTimer.Stop();

        }
        /// <summary>
        /// Example: a click at 0 ms arms the timer; a second click at 150 ms toggles maximize;
        /// after the tick at 200 ms the next click starts a new pair.
        /// </summary>
        public void GridMouseDown(object sender, MouseButtonEventArgs args)
        {

            if (!isOnceClick)
            {
                isOnceClick = true;
                // A new timer is made for each first click; its Tick clears the flag and stops it.
                doubleClickTimer = new System.Windows.Threading.DispatcherTimer();
                doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                doubleClickTimer.Start();
                doubleClickTimer.Tick += new EventHandler(doubleClickTimer_Tick);

            }
            else
            {
                btnMax_Click(sender, args);
            }

        }


        //页面跳转

        private void RadioButton1_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePage("Welcome");
        }

        private void RadioButton7_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePage("MyApplication");
        }
        private void RadioButton9_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePage("Brush");
        }

        /// <summary>
        /// Order matters: the native engine and the adb server are stopped and IsStop is raised
        /// before shutdown, and Environment.Exit then ends the process even if other threads are
        /// still running.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
             XLUninitDownloadEngine();
             DosCommandOutput.ADBExec("kill-server", 0, true);
            Debug.WriteLine("关闭------------------");
            GlobalVariableClass.IsStop = true;
           Application.Current.Shutdown(0);
            Environment.Exit(Environment.ExitCode);
        }



        /// <summary>
        /// ResizeMode is set to NoResize before maximizing and restored only after the window
        /// returns to Normal, so a maximized window can't be resized by dragging.
        /// </summary>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.ResizeMode = System.Windows.ResizeMode.CanResize;//还原后可以再调整大小
            }
            else
            {
                this.ResizeMode = System.Windows.ResizeMode.NoResize;
                this.WindowState = System.Windows.WindowState.Maximized;
            }


        }
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            
            this.WindowState = System.Windows.WindowState.Minimized;

        }

        /// <summary>
        /// Any state other than Hidden, Collapsed included, leads to Hidden.
        /// </summary>
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            if (taskListBox.Visibility == System.Windows.Visibility.Hidden)
            {
                taskListBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                taskListBox.Visibility= System.Windows.Visibility.Hidden;
            }
        }

       


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Debug.Write("11111");
            System.Diagnostics.Debug.Write(sender);
        }

        /// <summary>
        /// Runs once the window is shown: it locks the welcome page with a detecting-phone message
        /// and queues the five detection tasks, the same set a device arrival queues.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Welcome.welcome1Page.LockView.Value = "Visible";
            Welcome.welcome1Page.LockMessage.Value = "正在检测Android手机设备";
            CutTrayThread mCutTrayThread = new CutTrayThread();
            mCutTrayThread.start();
            PelsaVia.mySystem.TaskList.Append(new StartingItem(), false);
            PelsaVia.mySystem.TaskList.Append(new WebProviderInfosItem(), false);
            PelsaVia.mySystem.TaskList.Append(new InitEnvItem(), false);
            PelsaVia.mySystem.TaskList.Append(new PhoneMessageItem(), false);
            PelsaVia.mySystem.TaskList.Append(new DownNewPhonePicItem(), false);

            // pelsavia.ini next to the program counts launches. The first launch writes COUNT=1
            // and a new GUID and sends InstallSystem. Later launches add one to COUNT, which must
            // hold a whole number or int.Parse throws. The GUID made here is stored only on the
            // first launch.
            string execPath = MyPath.getCurrentPath()+"\\pelsavia.ini";
            // A GUID is made on each launch but written only when the ini file doesn't exist yet.
            Guid g = Guid.NewGuid();
            if (!System.IO.File.Exists(execPath))
            {
                INIClass ini = new INIClass(execPath);
                ini.IniWriteValue("SYSTEM", "COUNT", "1");
                ini.IniWriteValue("SYSTEM", "GUID", g.ToString());
                FBReport.Send("InstallSystem", "");
            }
            else
            {
                INIClass ini = new INIClass(execPath);

                int count=int.Parse(ini.IniReadValue("SYSTEM", "COUNT"));
                count++;
                ini.IniWriteValue("SYSTEM", "COUNT",count.ToString());
            }
           

        }

        
        /// <summary>
        /// Does nothing while IsCheckPhone is false or when the name is not Welcome, MyApplication
        /// or Brush; otherwise it checks the matching radio button (1, 7 or 9) and swaps the
        /// frame's page.
        /// </summary>
        public void ChangePage(string pageName)
        {
            if (!GlobalVariableClass.IsCheckPhone)
                return;
            switch (pageName)
            {
                case "Welcome":
                    ChangeRadioCheck(1);
                    pageFrom.Value = welcomePage;
                    break;



                case "MyApplication":
                    ChangeRadioCheck(7);
                    pageFrom.Value = myApplicationPage;

                    break;


                case "Brush":
                    ChangeRadioCheck(9);
                    pageFrom.Value = brushPage;

                    break;

            }
        }

        /// <summary>
        /// Only sets the chosen button's check property to true; numbers outside 1 to 10 fall
        /// through without effect.
        /// </summary>
        public void ChangeRadioCheck(int num)
        {
            switch (num)
            {
                case 1:
                    radioButtonBind.RadioButtonCheck1 = true;
                    break;

                case 2:
                    radioButtonBind.RadioButtonCheck2 = true;
                    break;
                case 3:
                    radioButtonBind.RadioButtonCheck3 = true;
                    break;
                case 4:
                    radioButtonBind.RadioButtonCheck4 = true;
                    break;
                case 5:
                    radioButtonBind.RadioButtonCheck5 = true;
                    break;
                case 6:
                    radioButtonBind.RadioButtonCheck6 = true;
                    break;
                case 7:
                    radioButtonBind.RadioButtonCheck7 = true;
                    break;
                case 8:
                    radioButtonBind.RadioButtonCheck8 = true;
                    break;
                case 9:
                    radioButtonBind.RadioButtonCheck9 = true;
                    break;
                case 10:
                    radioButtonBind.RadioButtonCheck10 = true;
                    break;

            }
        }

        /// <summary>
        /// Numbers outside 1 to 10 are ignored; en is written to the matching enabled property.
        /// </summary>
        public void ChangeRadioEnabled(int num, bool en)
        {
            switch (num)
            {
                case 1:
                    radioButtonBind.RadioButtonEnabled1 = en;
                    break;

                case 2:
                    radioButtonBind.RadioButtonEnabled2 = en;
                    break;
                case 3:
                    radioButtonBind.RadioButtonEnabled3 = en;
                    break;
                case 4:
                    radioButtonBind.RadioButtonEnabled4 = en;
                    break;
                case 5:
                    radioButtonBind.RadioButtonEnabled5 = en;
                    break;
                case 6:
                    radioButtonBind.RadioButtonEnabled6 = en;
                    break;
                case 7:
                    radioButtonBind.RadioButtonEnabled7 = en;
                    break;
                case 8:
                    radioButtonBind.RadioButtonEnabled8 = en;
                    break;
                case 9:
                    radioButtonBind.RadioButtonEnabled9 = en;
                    break;
                case 10:
                    radioButtonBind.RadioButtonEnabled10 = en;
                    break;

            }
        }

        /// <summary>
        /// Same cleanup as CloseButton_Click, without the shutdown and exit calls.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
             XLUninitDownloadEngine();
             DosCommandOutput.ADBExec("kill-server", 0, true);
            Debug.WriteLine("关闭------------------");
            GlobalVariableClass.IsStop = true;
        }

        /// <summary>
        /// The clicked button sits in a task row, so its DataContext is that row's TaskItem; the
        /// task is killed before it is removed from the list.
        /// </summary>
        private void FuButton_Click_1(object sender, RoutedEventArgs e)
        {
            TaskItem taskItem = (TaskItem)((Button)sender).DataContext;
            taskItem.Kill();
            PelsaVia.mySystem.TaskList.Delete(taskItem, true);
        }

        public delegate void UpdateUIDelegate(FuFromBinding app);

        /// <summary>
        /// Example: ("pkg", 40) sets the bar to 40 and the label to "pkg"; ("", 40) leaves the
        /// label unchanged; any call with 100 puts the bar back to 0 and the label to its idle
        /// text.
        /// </summary>
        public void UpdataProgress(string downName, int progressValue)
        {
            ProgressBarValue.Value = progressValue;
           
            if (ProgressBarValue.Value == 100)
            {

                ProgressBarValue.Value = 0;
                ProgressBarLabel.Value = "暂无任务处理... ";
            }
            else
            {
                if (downName != "")
                    ProgressBarLabel.Value = downName;

            }
        }

        public void addNewProgress(FuFromBinding progress)
        {
            try
            {
                UpdateUIDelegate delListInvoker = new UpdateUIDelegate(update);
                //这句可以保证同步调用。我们在线程里调用它，但是在listBox被拥有的线程里执行
                listBox1.Dispatcher.Invoke(delListInvoker, new object[] { progress });


            }
            catch (Exception err)
            {
                Debug.WriteLine(err.Message);
            }


        }

        /// <summary>
        /// Runs on the UI thread through addNewProgress; inserting at index 0 keeps the newest
        /// entry at the top.
        /// </summary>
        private void update(FuFromBinding app)
        {
            fuFrom.Insert(0, app);

        }

        /// <summary>
        /// Clears the finished tasks from the shared TaskList.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            TaskList.ClearComplete(true);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Opens Windows Explorer at the program's data folder.
            DosCommandOutput.Execute("explorer", MyPath.getDataPath(), -1, false);
        }

        /// <summary>
        /// The Canvas MouseDown bubbles up to here. taskListToggled, set by progressBarLabel_MouseDown, stops
        /// this handler from hiding the panel that was just toggled, and is then cleared for the
        /// next click.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!taskListToggled)
            {
                taskListBox.Visibility = System.Windows.Visibility.Hidden;
            }
            taskListToggled = false;
        }

        /// <summary>
        /// Sets the flag before toggling, so the Window_MouseDown that runs on the same click
        /// leaves the panel as toggled here.
        /// </summary>
        private void progressBarLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {

            taskListToggled = true;
            if (taskListBox.Visibility == System.Windows.Visibility.Hidden)
            {
                taskListBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                taskListBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Same show and hide toggle as btnDown_Click, applied to the second task panel.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

            if (taskListBox1.Visibility == System.Windows.Visibility.Hidden)
            {
                taskListBox1.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                taskListBox1.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void system_task_button2_Click(object sender, RoutedEventArgs e)
        {
            DebugLog.ShowLog();
        }

        /// <summary>
        /// Opens the help URL from the phone config in the default handler, and does nothing when
        /// no URL was loaded.
        /// </summary>
        private void RadioButton6_Checked(object sender, RoutedEventArgs e)
        {
            string url = PhoneInfos.V2help5;
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(url);
            }
        }
    }
}
