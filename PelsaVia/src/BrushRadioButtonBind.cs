/*
 * Keeps four separate boolean flags for data binding and raises PropertyChanged with the matching
 * property name on every set, even when the value is unchanged. Nothing here keeps the flags
 * mutually exclusive; each setter stores only its own value.
 */
using System.ComponentModel;

namespace PelsaVia
{
    public class BrushRadioButtonBind : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields, all false until a setter runs.
        /// </summary>
        private bool radioButtonCheck1;
        private bool radioButtonCheck2;
        private bool radioButtonCheck3;
        private bool radioButtonCheck4;

        public bool RadioButtonCheck1
        {
            get { return radioButtonCheck1; }
            set
            {
                radioButtonCheck1 = value;
                // This string must match the property name exactly, or bound targets listening for
                // that name will not refresh.
                OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck1"));
            }
        }

        public bool RadioButtonCheck2
        {
            get { return radioButtonCheck2; }
            set
            {
                radioButtonCheck2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck2"));
            }
        }

        public bool RadioButtonCheck3
        {
            get { return radioButtonCheck3; }
            set
            {
                radioButtonCheck3 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck3"));
            }
        }

        public bool RadioButtonCheck4
        {
            get { return radioButtonCheck4; }
            set
            {
                radioButtonCheck4 = value;
                OnPropertyChanged(new PropertyChangedEventArgs("RadioButtonCheck4"));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so outside code can also raise the notification; with no subscribers the null
        /// check turns the call into a no-op.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        #endregion
    }
}
