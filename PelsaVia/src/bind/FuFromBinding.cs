/*
 * Bindable progress row with an icon, name, size text, integer progress and a status label; each
 * setter raises PropertyChanged for WPF bindings. The first assignment to Name also fires
 * addProgressEvent once. updata turns a percentage into the progress fields, forwards it to
 * updataProgressEvent, and at 100 marks the row finished. The finalizer raises unloadEvent when
 * the object is collected.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelsaVia.bind
{
    public class FuFromBinding : INotifyPropertyChanged
    {
        public event UnLoadHandler unloadEvent;

        public event UpdataProgressHandler updataProgressEvent;

        public event AddProgressHandler addProgressEvent;


        private System.Drawing.Bitmap myIcon;
        private string name;
        private string sizes;
        private int sizeValue;
        private string labelValue;
        public System.Drawing.Bitmap MyIcon
        {
            set
            {
                myIcon = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("MyIcon"));
            }
            get
            {
                return myIcon;
            }
        }
        public String Name
        {
            set {
                name = value;
                // One-shot: subscribers are called with this row before the change notification,
                // then all are dropped, so later renames only notify.
                if (null != addProgressEvent)
                {
                    addProgressEvent(this);
                    addProgressEvent =null;
                }
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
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
                this.OnPropertyChanged(new PropertyChangedEventArgs("Sizes"));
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
                this.OnPropertyChanged(new PropertyChangedEventArgs("SizeValue"));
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
                this.OnPropertyChanged(new PropertyChangedEventArgs("LabelValue"));
            }
            get
            {
                return labelValue;
            }
        }

        #region

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region OnPropertyChanged
        #region OnPropertyChanged
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion
        #endregion

        /// <summary>
        /// The setters run here too, but no binding can be listening yet, and Name stays unset, so
        /// addProgressEvent is not raised.
        /// </summary>
        public FuFromBinding(String size, int sizeValue)
        {
            this.Sizes = size;
            this.SizeValue = sizeValue;
        }

        /// <summary>
        /// A value of 42.7 gives SizeValue 42 (the cast truncates) and Sizes "42.7%", with the
        /// decimal separator of the current culture.
        /// </summary>
        public void updata(double value, string taskLabel)
        {
            SizeValue = (int)value;
            Sizes = value.ToString()+"%";
            System.Diagnostics.Debug.WriteLine(SizeValue);
            System.Diagnostics.Debug.WriteLine(Sizes);
            System.Diagnostics.Debug.WriteLine(Name+"-----------"+value);
            if (null != updataProgressEvent)
            {
                updataProgressEvent(taskLabel, SizeValue);
            }

            // Exact comparison: 99.99 never finishes the row. After this the progress fields still
            // change on later calls, but nothing is forwarded.
            if (value == 100)
            {
                LabelValue = "完成";
                updataProgressEvent = null;
            }

        }

        /// <summary>
        /// Finalizers run on the garbage collector's finalizer thread at an unpredictable time, so
        /// unloadEvent handlers run there and must not touch the UI directly.
        /// </summary>
        ~FuFromBinding()
        {
            if (null != unloadEvent)
            {
                unloadEvent();
            }
            System.Diagnostics.Debug.WriteLine("wwwwwwwwwwwwwwwwwwwwwwwwwwwwwwwwwwwww");
        }

    }
}
