/*
 * Wraps one value of type T as the data context of a WPF element. The constructor stores the
 * initial value and makes itself the element's DataContext. Every assignment to Value raises
 * PropertyChanged for "Value", so bindings on that element refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace PelsaVia.mySystem
{
    public class BindingClass<T> : INotifyPropertyChanged
    {  
        private T nativeValue;
        public T Value
        {
           get { return nativeValue; }
           // Notification is raised on every assignment, even when the value is unchanged.
           set { nativeValue = value; OnPropertyChanged(new PropertyChangedEventArgs("Value")); }
        }
        public BindingClass(FrameworkElement E, T pValue)
        {
            Value = pValue;
            E.DataContext = this;
        }
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
          add { propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged,value); }
          remove { propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged,value); }
        }
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
         if (propertyChanged != null) propertyChanged(this, e);
        }
    }
}
