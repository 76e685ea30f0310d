/*
 * Timing log shown in a LogWindow list: each instance tracks one task entry and its current step
 * entry, every Log call closes the previous step and opens a new indented one, and End closes
 * both. Times come from one shared Stopwatch, in seconds since the type was initialized. Entries
 * are created on worker threads, so changes to the shared list are posted to the UI context
 * captured by Init; before Init they are applied directly under a lock on the list.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;

namespace PelsaVia.mySystem
{
    /// <summary>
    /// 任务日志：每个 TaskItem 一个实例，任务和它的每一步各记一条 LogItem（名称、耗时），在 LogWindow 中列出
    /// </summary>
    public class DebugLog
    {
        private static ObservableCollection<LogItem> items = new ObservableCollection<LogItem>();
        private static Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// 界面线程，日志从工作线程加入，列表只在界面线程上改动
        /// </summary>
        private static SynchronizationContext ui = null;
        /// <summary>
        /// LogWindow，类型写作 object，使不加载 WPF 也能使用 Begin/Log/End
        /// </summary>
        private static object logWindow = null;

        private LogItem task = null;
        private LogItem step = null;

        /// <summary>
        /// 在界面线程上调用一次
        /// </summary>
        public static void Init()
        {
            // Must run on the UI thread: OnUI later posts list changes to the context captured
            // here, and falls back to direct changes if it is null.
            ui = SynchronizationContext.Current;
            LogWindow win = new LogWindow();
            win.listView1.ItemsSource = items;
            logWindow = win;
        }

        public static void ShowLog()
        {
            // Requires Init to have run; before that logWindow is null and Show throws.
            LogWindow win = (LogWindow)logWindow;
            win.Show();
            win.Activate();
        }

        public void Begin(string name)
        {
            // Locking the instance keeps Begin, Log and End calls for one task from interleaving
            // their updates of task and step.
            lock (this)
            {
                task = Start(name);
            }
        }

        public void Log(string text)
        {
            Debug.WriteLine(text);
            lock (this)
            {
                // On the first Log, step is still null and Finish ignores it, so only a new entry
                // is opened.
                Finish(step);
                step = Start("    " + text);
            }
        }

        public void End()
        {
            lock (this)
            {
                Finish(step);
                Finish(task);
                step = null;
                task = null;
            }
        }

        private static LogItem Start(string name)
        {
            LogItem item = new LogItem();
            item.Name = name;
            item.StartTime = clock.Elapsed.TotalSeconds;
            OnUI(delegate { items.Add(item); });
            return item;
        }

        private static void Finish(LogItem item)
        {
            if (item == null) return;
            item.EndTime = clock.Elapsed.TotalSeconds;
            // 原位替换同一条，列表重新显示它的耗时
            OnUI(delegate
            {
                // Assigning the same item back at its index raises a replace notification, which
                // makes the list redraw the row with its new end time; an item not found in the
                // list is skipped.
                int i = items.IndexOf(item);
                if (i >= 0) items[i] = item;
            });
        }

        private static void OnUI(SendOrPostCallback action)
        {
            // Without a captured context the action runs synchronously on the caller's thread,
            // locked on the list so concurrent callers do not change it at the same time.
            if (ui != null)
                ui.Post(action, null);
            else
                lock (items) action(null);
        }
    }
}
