/*
 * Row model for a grouped list: holds a group's name, its ID and a checked flag, and raises
 * PropertyChanged with the matching property name on every set so bound controls refresh.
 */
using System.ComponentModel;

namespace PelsaVia.bind
{
    /// <summary>
    /// 应用商店的一个分组，我的应用左侧列表的行
    /// </summary>
    public class LeftPackageBinding : INotifyPropertyChanged
    {
        private string groupName;
        private string groupID;
        private bool isChecked;

        /// <summary>
        /// Assigns through the setters, but since no handler can be attached yet, these events
        /// reach no one.
        /// </summary>
        public LeftPackageBinding(string groupName, string groupID)
        {
            GroupName = groupName;
            GroupID = groupID;
        }

        public string GroupName
        {
            get { return groupName; }
            set
            {
                groupName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("GroupName"));
            }
        }

        public string GroupID
        {
            get { return groupID; }
            set
            {
                groupID = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("GroupID"));
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The event is raised on every assignment, even when the new value equals the old
                // one.
                isChecked = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is skipped, so setting a property on an unbound row
            // does nothing more than store the value.
            if (this.PropertyChanged != null) this.PropertyChanged(this, e);
        }
    }
}
