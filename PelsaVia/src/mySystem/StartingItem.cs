/*
 * Runs the startup checks for a phone and updates LabelValue, Sizes and the Welcome pages as each
 * step starts or finishes. The constructor builds four actions and wires their events, but it puts
 * only the device query (task1) and the phone query (task2) into List. When task2 completes, a VID
 * with no phone number appends the driver install, and the install's completion appends task4, a
 * second phone query. Those handlers read and write the shared PhoneInfos and Welcome state. If a
 * found phone is "offline", a modal prompt window is opened on the UI thread.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 程序启动时的自动运行任务
    /// </summary>
    class StartingItem: TaskItem
    {
        /// <summary>
        /// Has the same no-argument signature as DoMyTask, so that method can be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void DoTask();
        private QueryOnlineDeviceAction task1= null;
        private QueryOnlinePhoneAction task2 = null;
        private InstallDriverAction install = null;
        /// <summary>
        /// A separate QueryOnlinePhoneAction instance with its own handlers, used to query the
        /// phone again after the driver install.
        /// </summary>
        private QueryOnlinePhoneAction task4 = null;
        public StartingItem()
        {
            this.Name = "程序启动";
            task1 = new QueryOnlineDeviceAction();
            task1.OnStart+=new ProgressHandler(task1_OnStart);
            
            task2 = new QueryOnlinePhoneAction();
            task2.OnStart += new ProgressHandler(task2_OnStart);
            task2.OnCompleted+=new ProgressHandler(task2_OnCompleted);

            install = new InstallDriverAction();
            install.OnStart += new ProgressHandler(install_OnStart);
            install.OnCompleted += new ProgressHandler(install_OnCompleted);
            install.OnProgress += new ProgressHandler(install_OnProgress);

            task4 = new QueryOnlinePhoneAction();
            task4.OnStart += new ProgressHandler(task4_OnStart);
            task4.OnCompleted += new ProgressHandler(task4_OnCompleted);

            // install and task4 are left out here. They are appended later by task2_OnCompleted
            // and install_OnCompleted.
            this.List.Add(task1);
            this.List.Add(task2);
        }
        /// <summary>
        /// 开始安装驱动
        /// </summary>
        /// <param name="Sender"></param>
        void install_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始安装驱动";
        }

        void task4_OnCompleted(ProgressItem Sender)
        {
            // If no phone number appears even after the install, Sender is marked with an error
            // and this task calls Complete itself.
            if (string.IsNullOrEmpty(PhoneInfos.PhoneNum) )
            {
                Sender.Error = true;
                Sender.ErrorMessage = "没有找到手机";
                this.LabelValue = "没有找到手机";               
                Welcome.changWelComePage(false);
                this.Complete();
            }
            else
            {
                this.Sizes = "找到手机设备";
                this.LabelValue = PhoneInfos.PhoneCondition;
                if (PhoneInfos.PhoneCondition == "offline")
                {
                    // Dispatcher.Invoke waits until DoMyTask returns, and ShowDialog is modal. So
                    // LockView is hidden and IsCheckVid is set only after the user closes the
                    // prompt.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(DoMyTask));

                }
                else
                {
                    Welcome.changWelComePage(true);
                }
            }
            Welcome.welcome1Page.LockView.Value = "Hidden";
            PhoneInfos.IsCheckVid = true;
        }
        /// <summary>
        /// 开始查询手机列表
        /// </summary>
        /// <param name="Sender"></param>
        void task4_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始查询手机列表";
        }
        void install_OnProgress(ProgressItem Sender)
        {
            // Turns the install's Position against MaxValue into a 0–100 value and casts it to int
            // for SizeValue.
            this.SizeValue = (int)(Sender.Position / Sender.MaxValue * 100);
            this.Sizes = Sender.Message;
        }

        void install_OnCompleted(ProgressItem Sender)
        {
            if (Sender.Error)
            {
                LabelValue = "驱动安装出错";
                this.Sizes = Sender.ErrorMessage;
            }
            else
            {
                LabelValue = "驱动完成";
            }
            // task4 is appended whether or not the install reported an error, so the phone is
            // always queried again.
            this.List.Add(task4);
        }

        void task2_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "查询手机列表完成";
            // With no VID, no device was seen at all, so the lock view is hidden and IsCheckVid is
            // set at once, without installing anything.
            if (!string.IsNullOrEmpty(PhoneInfos.VID))
            {
                // A VID was seen but there is no phone number, so the driver is installed.
                // LockMessage shows the install and IsCheckVid stays unset until task4 finishes.
                if (string.IsNullOrEmpty(PhoneInfos.PhoneNum))
                {
                    this.List.Add(install);
                    Welcome.welcome1Page.LockMessage.Value = "正在安装手机驱动程序...";
                    
                    LabelValue = "没有找到手机";
                    Welcome.changWelComePage(false);
                }
                else
                {
                    this.Sizes = "找到手机设备";
                    this.LabelValue = PhoneInfos.PhoneCondition;
                    if (PhoneInfos.PhoneCondition == "offline")
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new DoTask(DoMyTask));
                    }
                    else
                    {
                        Welcome.changWelComePage(true);
                    }
                    Welcome.welcome1Page.LockView.Value = "Hidden";
                    PhoneInfos.IsCheckVid = true;
                }
            }
            else//没有检测到手机
            {                
                Welcome.changWelComePage(false);
                Welcome.welcome1Page.LockView.Value = "Hidden";
                PhoneInfos.IsCheckVid = true;
            }

        }

        void task2_OnStart(ProgressItem Sender)
        {
            this.LabelValue = "开始查询手机列表";
        }

        void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始查询VID、PID";
            // Resets the welcome2Page counters and both progress bars to zero before a new check
            // starts.
            Welcome.welcome2Page.LabelValue1.Value = "0MB";
            Welcome.welcome2Page.LabelValue2.Value = "/0M";
            Welcome.welcome2Page.LabelValue3.Value = "0MB";
            Welcome.welcome2Page.LabelValue4.Value = "/0M";
            Welcome.welcome2Page.LabelValue5.Value = "";
            Welcome.welcome2Page.LabelValue6.Value = "";
            Welcome.welcome2Page.ProgressBarValue1.Value = 0;
            Welcome.welcome2Page.ProgressBarValue2.Value = 0; 
        }

        /// <summary>
        /// Must run on the UI thread, because it creates a window. Both completion handlers route
        /// it through Application.Current.Dispatcher.
        /// </summary>
        private void DoMyTask() //在UI线程上执行，打开窗口提醒用户操作手机
        {            
            ConditionPromptWindow promptWindow = new ConditionPromptWindow();          
            promptWindow.ShowDialog();   
        }
    }
}
