/*
 * Runs background tasks by polling: a worker thread updates every unfinished task on the system
 * list every 500 ms. Two static collections are kept, one for user-visible tasks and one for all
 * tasks. The static Append, Delete and ClearComplete keep the two in step under a lock on the
 * system list. StartTaskService must be called before queued tasks make progress, and
 * StopTaskService lets the thread finish its current pass and exit.
 */
using System.Collections.ObjectModel;
using System.Threading;


namespace PelsaVia.mySystem
{
    public class TaskList : ObservableCollection<TaskItem>
    {
        private Thread TaskService;
        private bool RunService = true;

        //
        //  任务调度.
        //
        public void UpdateTask()
        {
            // Count is re-read on each pass, so tasks appended meanwhile are updated in the same
            // pass. Append, Delete and ClearComplete take the same lock, so no task is removed
            // while the pass reads the list.
            lock (SystemList)
                for (int i = 0; i < Count; i++)
                    if (!this[i].Completed)
                        this[i].Update();
        }

        //
        //  任务调度服务.
        //
        private void TaskServiceRun()
        {
            // The flag is checked once per cycle, so after StopTaskService the thread exits within
            // one pass plus up to 500 ms.
            while (RunService)
            {
                UpdateTask();
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// List holds only user tasks; SystemList holds every task and is the one the worker
        /// updates.
        /// </summary>
        protected static TaskList List = new TaskList();
        protected static TaskList SystemList = new TaskList();

        //
        //  后台服务开启.
        //
        public static void StartTaskService()
        {
            SystemList.RunService = true;
            // Each call starts a new thread on SystemList.
            SystemList.TaskService = new Thread(SystemList.TaskServiceRun);
            SystemList.TaskService.Start();
        }

        //
        //  后台服务关闭.
        //
        public static void StopTaskService()
        {
            TaskList.List.RunService = false;
            SystemList.RunService = false;
        }

        //
        //  删除任务.
        //
        public static void Delete(TaskItem task, bool UserTask = true)
        {
            lock (SystemList)
            {
                if (UserTask)
                {
                    List.Remove(task);
                }
                SystemList.Remove(task);
            }
        }

        //
        //  添加用户任务.
        //
        public static void Append(TaskItem task, bool UserTask = true)
        {
            lock (SystemList)
            {
                if (UserTask)
                {
                    List.Add(task);
                }
                // Every task goes on the system list; UserTask decides only whether it also
                // appears in the user list.
                SystemList.Add(task);
            }
        }

        //
        //  添加阻塞清除任务.
        //
        public static void ThreadAppend(TaskItem task, bool UserTask = true)
        {
        }

        //
        //  清除已完成任务.
        //
        public static void ClearComplete(bool UserTask = true)
        {
            TaskItem task;

            // Walks backwards so that deleting an item does not shift the indices still to visit.
            // Delete takes the same lock again, which the Monitor behind lock allows on the same
            // thread. With UserTask false, completed tasks are removed only from the system list.
            lock (SystemList)
                for (int i = SystemList.Count - 1; i >= 0; i--)
                {
                    task = SystemList[i];
                    if (task.Completed)
                        Delete(task, UserTask);
                }
        }

        //
        //  获取任务列表.
        //
        public static TaskList User { get { return List; } }
        public static TaskList System { get { return SystemList; } }
    };
}
