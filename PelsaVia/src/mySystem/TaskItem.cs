/*
 * Bindable task that runs its ordered ProgressItem steps one at a time, each on its own worker
 * thread. The owner calls Update repeatedly: it advances id past a step that finished cleanly and
 * starts the next one once no worker is running and that step's Init accepts. A failed step halts
 * the sequence. Complete and Kill jump id past the end, which makes Completed true.
 * UpdateProgressMessage maps a step's position and message onto the bound fields. A DebugLog,
 * created on the first Update, records each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVia.bind;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

namespace PelsaVia.mySystem
{
    public class TaskItem : INotifyPropertyChanged
    {
        #region
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region SendPropertyEvent
        private void SendPropertyEvent(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion

        private System.Drawing.Bitmap myIcon;
        private string name;
        private string sizes;
        private int sizeValue;
        private string labelValue;

        /// <summary>
        /// Steps run in index order; id is the index of the current step and is changed only under
        /// lock(this).
        /// </summary>
        protected List<ProgressItem> List = new List<ProgressItem>();
        protected int id = 0;
        protected Thread CurrentWorkThread = null;
        protected DebugLog D = null;

        public bool Completed
        {
            get
            {
                // A negative id or one past the end counts as done, so a task with no steps is
                // complete from the start.
                return (id < 0) || (id >= List.Count);
            }
        }
        /// <summary>
        /// Only moves id past the end and closes the log; a step already running on its worker
        /// thread is not stopped.
        /// </summary>
        public void Complete()
        {
            lock (this)
            {
                id = List.Count;
                if (D != null) D.End();
            }
        }
        /// <summary>
        /// Runs on the worker thread. Exceptions are recorded on the step instead of escaping the
        /// thread, and the step is marked completed even on error, so Update sees the error and
        /// stops there.
        /// </summary>
        protected virtual void Execute(Object thread_param)
        {
            ProgressItem p = (ProgressItem)thread_param;
            D.Log("执行" + p.Name);
            try
            {
                p.Runing = true;
                p.Execute();
            }
            catch (Exception ex)
            {
                p.Error = true;
                p.ErrorMessage = ex.Message;
                if (PhoneInfos.Debug)
                    System.Windows.MessageBox.Show(p.Name + "的执行代码悲剧了：" + p.ErrorMessage);
                Debug.WriteLine("异常------------------TaskItem.Execute:" + p.Name + "--------" + p.ErrorMessage);
            }
            finally
            {
                p.Runing = false;
                p.Completed = true;
                CurrentWorkThread = null;
                // The log is closed when the step that just finished is the last one, whether it
                // failed or not.
                if (id == List.Count - 1) if (D != null) D.End();
            }
        }
        protected virtual void StartWorkThread(ProgressItem step)
        {
            CurrentWorkThread = new Thread(new ParameterizedThreadStart(Execute));
            CurrentWorkThread.Start(step);
        }
        /// <summary>
        /// The log is named after the task on the first call, so Name should be set before Update
        /// is first called.
        /// </summary>
        public void Update()
        {

            if (D == null)
            {
                D = new DebugLog();
                D.Begin(Name);
            }

            lock (this)
            {
                ProgressItem p = null;
                if (Completed) return;
                p = List[id];
                // At most one step is passed per call: with step 0 done cleanly, id becomes 1 and
                // step 1 may start. After an error, id stays put and the task stays incomplete
                // until Kill or Complete.
                if (p.Completed)
                {
                    if (p.Error)
                    {
                        return;
                    }
                    else
                    {
                        id++;
                        if (Completed) return;
                        p = List[id];
                    }
                }
                // If Init returns false the step stays pending, and a later Update tries it again.
                if ((CurrentWorkThread == null) && (!p.Runing) && (!p.Completed) && p.Init())
                    StartWorkThread(p);
            }
        }
        /// <summary>
        /// Kills the current step, if one remains, then marks the whole task complete.
        /// </summary>
        public void Kill()
        {
            lock (this)
            {
                if (!Completed) List[id].Kill();
                id = List.Count;
            }
        }


        protected void UpdateProgressMessage(ProgressItem Sender)
        {

            // A zero MaxValue would make the division meaningless, so progress shows 0 and the
            // message is used as is. Position 200 of MaxValue 200 gives 100, shown as "100.00%"
            // when the message is empty.
            if (Sender.MaxValue != 0)
            {
                double percent = Sender.Position / Sender.MaxValue * 100.0;
                SizeValue = (int)percent;
                if ("" == Sender.Message)
                    Sizes = string.Format("{0:f2}%", Math.Round(percent, 2));
                else
                    Sizes = Sender.Message;
            }
            else
            {
                SizeValue = 0;
                Sizes = Sender.Message;
            }
            // The label changes only once the step has finished, to "完成" or to "失败:" followed by
            // the error message.
            if (Sender.Completed)
            {
                if (Sender.Error)
                {
                    LabelValue = "失败:" + Sender.ErrorMessage;
                }
                else
                {
                    LabelValue = "完成";
                }
            }
        }


        public System.Drawing.Bitmap MyIcon
        {
            set
            {
                myIcon = value;
                this.SendPropertyEvent(new PropertyChangedEventArgs("MyIcon"));
            }
            get
            {
                return myIcon;
            }
        }
        public String Name
        {
            set
            {
                name = value;
                this.SendPropertyEvent(new PropertyChangedEventArgs("Name"));
            }
            get
            {
                return name;
            }
        }

        public String Sizes
        {
            set
            {
                sizes = value;
                this.SendPropertyEvent(new PropertyChangedEventArgs("Sizes"));
            }
            get
            {
                return sizes;
            }
        }
        public int SizeValue
        {
            set
            {
                sizeValue = value;
                this.SendPropertyEvent(new PropertyChangedEventArgs("SizeValue"));
            }
            get
            {
                return sizeValue;
            }
        }
        public string LabelValue
        {
            set
            {
                labelValue = value;
                this.SendPropertyEvent(new PropertyChangedEventArgs("LabelValue"));
            }
            get
            {
                return labelValue;
            }
        }
	}
}
