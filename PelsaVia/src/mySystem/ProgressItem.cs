/*
 * Abstract base for the background tasks here. Subclasses override Init and Execute and report
 * through Position, Completed, Error and ErrorMessage. State lives in the F-prefixed fields behind
 * the properties. Three events fire from setters: OnProgress when Position changes, OnStart when
 * Runing turns true, and OnCompleted each time Completed is set to true. An exception from any
 * handler is caught and stored as Error and ErrorMessage, so it never reaches the code that set
 * the property.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace PelsaVia.mySystem
{
    public abstract class ProgressItem
    {
        #region 事件

        /// <summary>
        /// 完成进度事件
        /// </summary>
        public event ProgressHandler OnCompleted;

        /// <summary>
        /// 进度改变时事件
        /// </summary>
        public event ProgressHandler OnProgress;

        /// <summary>
        /// 开始执行事件
        /// </summary>
        public event ProgressHandler OnStart;

        #endregion

        #region 字段

        /// <summary>
        /// Position is not limited by MaxValue. Subclasses treat MaxValue as 100 percent or as an
        /// item count.
        /// </summary>
        protected double FPosition = 0;
        protected double FMaxValue = 0;
        protected string FMessage = "";
        protected string FErrorMessage = "";

        protected bool FCompleted = false;
        protected bool FRuning = false;
        protected object FData = null;
        protected string FName = "";
        protected bool FError = false;

        #endregion

        #region 方法

        /// <summary>
        /// 返回进度条需要改变时调用
        /// </summary>
        public double Position
        {
            get
            {
                return FPosition;
            }
            set
            {
                // The event fires only on an actual change; setting 0 twice raises OnProgress
                // once.
                if (FPosition != value)//如果不相等
                {
                    FPosition = value;//设置值

                    if (OnProgress != null)// 如果不为空则执行
                    {
                        try
                        {
                            // The handler runs on the thread that sets Position, which is the
                            // thread running Execute.
                            OnProgress(this);//进度委托事件
                        }
                        catch (Exception exc)//捕获运行异常
                        {
                            // A handler failure is written to the fields directly, which bypasses
                            // the debug message box in the ErrorMessage setter.
                            FError = true;//错误设置为真
                            FErrorMessage = exc.Message;//设置错误信息
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public double MaxValue
        {
            get { return FMaxValue; }
            set
            {
                FMaxValue = value;
            }
        }

        /// <summary>
        /// 设置要显示的消息
        /// </summary>
        public string Message
        {
            get { return FMessage; }
            set
            {
                FMessage = value;
            }
        }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMessage
        {
            get { return FErrorMessage; }
            set
            {
                FErrorMessage = value;
                // In debug mode each assignment shows a modal message box, which blocks the
                // setting thread until it is closed.
                if (PhoneInfos.Debug)
                {
                    System.Windows.MessageBox.Show(String.Format("{2}.({0})悲剧发生！：{1}", FName, FErrorMessage, this.ToString()));
                }
            }
        }

        /// <summary>
        /// 是否有错误
        /// </summary>
        public bool Error
        {
            get { return FError; }
            set { FError = value; }
        }

        /// <summary>
        /// 完成
        /// </summary>
        public bool Completed
        {
            get { return FCompleted; }
            set
            {
                // OnCompleted fires on every assignment of true while a handler is attached, even
                // if the item is already complete. FCompleted is set first, so handlers already
                // see Completed as true.
                if (value && OnCompleted != null)//如果为真并且任务完成指标委托不为空
                {
                    FCompleted = value;
                    try
                    {
                        OnCompleted(this);//执行任务完成指标委托
                    }
                    catch (Exception exc)//捕获异常
                    {
                        FError = true;
                        FErrorMessage = exc.Message;
                        if (PhoneInfos.Debug)
                        {
                            System.Windows.MessageBox.Show(Name + "的完成代码悲剧了：" + ErrorMessage);
                        }
                        Debug.WriteLine(FErrorMessage);
                    }
                }
                // This store also covers a false value and the case with no handler attached.
                FCompleted = value;
            }
        }

        /// <summary>
        /// 执行体，由其它模块改写此执行体
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// 任务数据
        /// </summary>
        public object Data
        {
            get { return FData; }
            set { FData = value; }
        }

        /// <summary>
        /// 任务名
        /// </summary>
        public string Name
        {
            get { return FName; }
            set { FName = value; }
        }

        /// <summary>
        /// 运行状态
        /// </summary>
        public bool Runing
        {
            get { return FRuning; }
            set
            {
                // OnStart fires only on a change from false to true. FRuning is updated after the
                // handler, so during the handler Runing still reads false.
                if (value && (value != FRuning) && OnStart != null)//如果为真并且值不等于当前值并且开始委托不为空
                {
                    try
                    {
                        OnStart(this);//执行开始委托
                    }
                    catch (Exception exc)
                    {
                        FError = true;
                        FErrorMessage = exc.Message;
                    }
                }
                FRuning = value;
            }
        }

        /// <summary>
        /// 任务初始化，有此函数的类，会在当前线程执行
        /// </summary>
        /// <returns>true:初始化成功 false:初始化失败，此任务单元将直接标记为完成</returns>
        public virtual bool Init()
        {
            // The default Init lets every item run.
            return true;
        }

        /// <summary>
        /// 终止任务
        /// </summary>
        public virtual bool Kill()
        {
            // Kill writes the fields directly, so OnCompleted is not raised. It returns true, and
            // a Download polling Completed leaves its loop.
            FErrorMessage = "被用户终止";
            FError = true;
            FCompleted = true;
            return Completed;
        }
        #endregion
    }
}
