/*
 * A bindable item holding an icon, a selection flag and a name. Each setter stores the value, then
 * raises PropertyChanged with the property's name so bound controls refresh. The constructor goes
 * through the setters, but no handler can be attached yet. MyIcon stays null until assigned.
 */
using System.ComponentModel;
using System.Drawing;

namespace PelsaVia.bind
{
    class PackageApplicationBinding : INotifyPropertyChanged
    {
        public Icon MyIcon
        {
            get { return myIcon; }
            set
            {
                myIcon = value;
                // The string must match the property name exactly, or bindings to it won't update.
                this.OnPropertyChanged(new PropertyChangedEventArgs("MyIcon"));
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The event is raised even when the new value equals the old one.
                isSelected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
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

        public PackageApplicationBinding(bool isSelected, string name)
        {
            IsSelected = isSelected;
            Name = name;
        }

        private Icon myIcon;
        private bool isSelected;
        private string name;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the event is null, so raising is skipped.
            if (this.PropertyChanged != null) this.PropertyChanged(this, e);
        }
    }
}
