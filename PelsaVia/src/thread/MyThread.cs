/*
 * start runs run on a new background thread, which does not keep the process alive; each start
 * replaces the stored thread, and stop aborts it only while it is still alive.
 */
using System.Threading;

namespace PelsaVia.thread
{
    /// <summary>
    /// 线程基类：start() 在后台线程上执行 run()，stop() 结束该线程
    /// </summary>
    abstract class MyThread
    {
        private Thread thread = null;

        public abstract void run();

        public void start()
        {
            thread = new Thread(run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void stop()
        {
            Thread t = thread;
            if (t != null && t.IsAlive)
            {
                t.Abort();
            }
        }
    }
}
