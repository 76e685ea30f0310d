/*
 * Groups two query actions under one task named for a network-interface query. Each completion
 * sets the label and refreshes the welcome and brush pages.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using PelsaVia.pages;
using System.Windows.Threading;

namespace PelsaVia.mySystem
{
    class WebProviderInfosItem : TaskItem
    {
        static int num = 0;
        WebProviderInfosAction task1 = null;
        WebProviderInfosAction1 task2 = null;

        public WebProviderInfosItem() : base()
        {
            Name = "查询网络接口信息";

            task1 = new WebProviderInfosAction();
            task1.OnStart += new ProgressHandler(task1_OnStart);
            task1.OnCompleted += new ProgressHandler(task1_OnCompleted);

            task2 = new WebProviderInfosAction1();
            task2.OnCompleted += new ProgressHandler(task2_OnCompleted);

            this.List.Add(task1);
            this.List.Add(task2);
        }

        void task2_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "查询完成";
            // Dispatcher.Invoke is synchronous: this handler waits until each page's UI thread
            // reaches idle priority and ReLoaded has run, first on the welcome page, then on the
            // brush page.
            Welcome.welcome2Page.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(Welcome.welcome2Page.ReLoaded));

            MainWindow.brushPage.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(MainWindow.brushPage.ReLoaded));
        }

        /// <summary>
        /// Does the same as task2_OnCompleted, so the pages reload after each of the two actions.
        /// </summary>
        void task1_OnCompleted(ProgressItem Sender)
        {
            LabelValue = "查询完成";
            Welcome.welcome2Page.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(Welcome.welcome2Page.ReLoaded));

            MainWindow.brushPage.Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(MainWindow.brushPage.ReLoaded));
        }
        private void task1_OnStart(ProgressItem Sender)
        {
            LabelValue = "开始查询";
        }
    }
}
