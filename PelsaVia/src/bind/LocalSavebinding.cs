/*
 * Row model for a backup list: a backup's name and a checked flag, each raising PropertyChanged
 * with its property name on every set so bound checkboxes and labels refresh.
 */
using System.ComponentModel;

namespace PelsaVia.bind
{
    /// <summary>
    /// 手机上的一个备份，备份与恢复列表的行
    /// </summary>
    public class LocalSavebinding : INotifyPropertyChanged
    {
        private string name;
        private bool isChecked;

        /// <summary>
        /// The name goes through the Name setter; no handler is attached yet, so the event it
        /// raises reaches no one.
        /// </summary>
        public LocalSavebinding(string name)
        {
            Name = name;
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, e);
        }
    }
}
