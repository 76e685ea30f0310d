/*
 * Holds one checkable list item for data binding: an icon, name, company, size text, an uninstall
 * count and two file names. Each displayed property raises PropertyChanged through
 * OnPropertyChanged, so a bound view refreshes when a value changes. ApkName and OdexName are
 * plain storage and raise no event.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace PelsaVia.bind
{
    public class RomBinding : INotifyPropertyChanged
    {

        private bool isCheck;
        private Icon myIcon;
        private String name;
        private String company;
        private String size;
        private Double unInstalleUsers;
        private string apkName;
        private string odexName;

        public bool IsCheck
        {
            get { return isCheck; }
            set
            {
                isCheck = value;
                // The string passed to PropertyChangedEventArgs must match the property name
                // exactly, or a binding on that property will not refresh; Sizes, for example,
                // reports "Sizes" although its field is size.
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsCheck"));
            }
        }
        public Icon MyIcon
        {
            get { return myIcon; }
            set
            {
                myIcon = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("MyIcon"));
            }
        }

        public String Name
        {
            get { return name; }
            set
            {
                name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        public String Company
        {
            get { return company; }
            set
            {
                company = value;
               this.OnPropertyChanged(new PropertyChangedEventArgs("Company"));
            }
        }


        public String Sizes
        {
            get { return size; }
            set
            {
                size = value;
                 this.OnPropertyChanged(new PropertyChangedEventArgs("Sizes"));
            }
        }

        public Double UnInstalledUsers
        {
            get { return unInstalleUsers; }
            set
            {
                unInstalleUsers = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("UnInstalledUsers"));
            }
        }
        /// <summary>
        /// Changing this after binding raises no notification, so a view bound to it keeps showing
        /// the old value.
        /// </summary>
        public string ApkName
        {
            get { return apkName; }
            set { apkName = value; }
        }

        public string OdexName
        {
            get { return odexName; }
            set { odexName = value; }
        }
        /// <summary>
        /// Assigns through the setters, so each assignment raises PropertyChanged; MyIcon, Sizes,
        /// ApkName and OdexName stay null until they are set later.
        /// </summary>
        public RomBinding(bool isCheck, String name, String company, Double uninstalledUsers)
        {
            this.IsCheck = isCheck;
            this.Company = company;
            this.Name = name;
            this.UnInstalledUsers = uninstalledUsers;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Without the null check, raising the event with no subscribers would throw a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
}
