/*
 * Holds a Check flag and an Enabled flag for each of ten numbered slots as bool properties that
 * report changes through INotifyPropertyChanged. Each setter writes its backing field first and
 * then calls OnPropertyChanged with its own property name, so a handler that reads the property
 * back already sees the new value. The only shared state is the twenty backing fields and the one
 * PropertyChanged event. No property reads or changes another, so any grouping or exclusion among
 * the Check flags is left to whoever sets them.
 */
using System.ComponentModel;

namespace PelsaVia
{
    /// <summary>
    /// Indexes 1 to 10 all follow one pattern: a private bool field plus a public property whose
    /// setter assigns and notifies. Adding an eleventh pair means copying both parts and changing
    /// the name literal.
    /// </summary>
    public class RadioButtonBind : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields default to false, so a new instance reports every Check and Enabled flag
        /// as false until a setter runs.
        /// </summary>
        private bool radioButtonCheck1;
        public bool RadioButtonCheck1
        {
            get { return radioButtonCheck1; }
            set
            {
                // No equality check comes before the notification. Setting RadioButtonCheck1 to
                // true when it is already true still raises PropertyChanged with
                // "RadioButtonCheck1", so two identical assignments give two events.
                radioButtonCheck1 = value;
                // The literal must match the property name exactly, because listeners match on it.
                // Renaming the property without changing this string leaves them waiting for a
                // name that is never sent.
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck1"));
            }
        }
        private bool radioButtonEnabled1;
        public bool RadioButtonEnabled1
        {
            get { return radioButtonEnabled1; }
            set
            {
                // Enabled flags are independent of Check flags. Setting RadioButtonEnabled1 to
                // false leaves radioButtonCheck1 unchanged and raises only the
                // "RadioButtonEnabled1" notification.
                radioButtonEnabled1 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled1"));
            }
        }
        private bool radioButtonCheck2;
        public bool RadioButtonCheck2
        {
            get { return radioButtonCheck2; }
            set
            {
                // Setting RadioButtonCheck2 to true does not clear RadioButtonCheck1 or any other
                // Check flag. After both setters run with true, both getters return true.
                radioButtonCheck2 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck2"));
            }
        }
        private bool radioButtonEnabled2;
        public bool RadioButtonEnabled2
        {
            get { return radioButtonEnabled2; }
            set
            {
                radioButtonEnabled2 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled2"));
            }
        }


        private bool radioButtonCheck3;
        public bool RadioButtonCheck3
        {
            get { return radioButtonCheck3; }
            set
            {
                radioButtonCheck3 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck3"));
            }
        }
        private bool radioButtonEnabled3;
        public bool RadioButtonEnabled3
        {
            get { return radioButtonEnabled3; }
            set
            {
                radioButtonEnabled3 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled3"));
            }
        }


        private bool radioButtonCheck4;
        public bool RadioButtonCheck4
        {
            get { return radioButtonCheck4; }
            set
            {
                radioButtonCheck4 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck4"));
            }
        }
        private bool radioButtonEnabled4;
        public bool RadioButtonEnabled4
        {
            get { return radioButtonEnabled4; }
            set
            {
                radioButtonEnabled4 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled4"));
            }
        }

        private bool radioButtonCheck5;
        public bool RadioButtonCheck5
        {
            get { return radioButtonCheck5; }
            set
            {
                radioButtonCheck5 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck5"));
            }
        }
        private bool radioButtonEnabled5;
        public bool RadioButtonEnabled5
        {
            get { return radioButtonEnabled5; }
            set
            {
                radioButtonEnabled5 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled5"));
            }
        }

        private bool radioButtonCheck6;
        public bool RadioButtonCheck6
        {
            get { return radioButtonCheck6; }
            set
            {
                radioButtonCheck6 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck6"));
            }
        }
        private bool radioButtonEnabled6;
        public bool RadioButtonEnabled6
        {
            get { return radioButtonEnabled6; }
            set
            {
                radioButtonEnabled6 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled6"));
            }
        }

        private bool radioButtonCheck7;
        public bool RadioButtonCheck7
        {
            get { return radioButtonCheck7; }
            set
            {
                radioButtonCheck7 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck7"));
            }
        }
        private bool radioButtonEnabled7;
        public bool RadioButtonEnabled7
        {
            get { return radioButtonEnabled7; }
            set
            {
                radioButtonEnabled7 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled7"));
            }
        }

        private bool radioButtonCheck8;
        public bool RadioButtonCheck8
        {
            get { return radioButtonCheck8; }
            set
            {
                radioButtonCheck8 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck8"));
            }
        }
        private bool radioButtonEnabled8;
        public bool RadioButtonEnabled8
        {
            get { return radioButtonEnabled8; }
            set
            {
                radioButtonEnabled8 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled8"));
            }
        }

        private bool radioButtonCheck9;
        public bool RadioButtonCheck9
        {
            get { return radioButtonCheck9; }
            set
            {
                radioButtonCheck9 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck9"));
            }
        }
        private bool radioButtonEnabled9;
        public bool RadioButtonEnabled9
        {
            get { return radioButtonEnabled9; }
            set
            {
                radioButtonEnabled9 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled9"));
            }
        }

        /// <summary>
        /// Index 10 is the last pair. Nothing maps a number to a property, so code that needs slot
        /// n must name RadioButtonCheckn or RadioButtonEnabledn directly.
        /// </summary>
        private bool radioButtonCheck10;
        public bool RadioButtonCheck10
        {
            get { return radioButtonCheck10; }
            set
            {
                radioButtonCheck10 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck10"));
            }
        }
        private bool radioButtonEnabled10;
        public bool RadioButtonEnabled10
        {
            get { return radioButtonEnabled10; }
            set
            {
                radioButtonEnabled10 = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonEnabled10"));
            }
        }

        /// <summary>
        /// One event serves all twenty properties. Handlers tell them apart only by PropertyName in
        /// the event arguments.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is public, so outside code can raise a notification for any name, including
        /// one that matches no property here. The sender passed to handlers is always this
        /// instance.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscriber the event is null and the method returns without doing anything.
            // Setters therefore work before any listener attaches, and the values set then are
            // simply read later.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
