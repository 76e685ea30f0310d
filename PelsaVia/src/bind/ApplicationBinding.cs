/*
 * Holds one row of an application list for data binding: an icon, a selection flag, several
 * display strings, an int Life, and a set of Item* strings. Most setters store the value and then
 * call OnPropertyChanged with the property's own name, so a bound view re-reads that one property.
 * ItemUrl, ItemdLaddr, ItemIcon and ItemText only store their value and raise nothing, so a view
 * bound to them shows only what was there when it first read them.
 */
using System.ComponentModel;
using System.Drawing;

namespace PelsaVia.bind
{
    /// <summary>
    /// Each notifying setter raises the event even when the new value equals the old one, so
    /// handlers see repeated assignments.
    /// </summary>
    public class ApplicationBinding : INotifyPropertyChanged
    {
        private Bitmap myIcon;
        public Bitmap MyIcon
        {
            get { return myIcon; }
            set
            {
                myIcon = value;
                // The string passed here must match the property name exactly, or bindings to
                // MyIcon are never refreshed.
                this.OnPropertyChanged(new PropertyChangedEventArgs("MyIcon"));
            }
        }

        private bool isSelected;
        /// <summary>
        /// 是否勾选
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }
        private string name;

        public string Name
        {
            get { return name; }
            set 
            {
                name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        private string pri;

        public string Pri
        {
            get { return pri; }
            set 
            {
                pri = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Pri"));
            }
        }
        private string sizes;

        public string Sizes
        {
            get { return sizes; }
            set 
            {
                sizes = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Sizes"));
            }
        }

        private string local;

        public string Local
        {
            get { return local; }
            set { local = value;
            this.OnPropertyChanged(new PropertyChangedEventArgs("Local"));
            }
        }
        private string advise;

        public string Advise
        {
            get { return advise; }
            set 
            {
                advise = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Advise"));
            }
        }


        private int life;

        public int Life
        {
            get { return life; }
            set 
            {
                life = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Life"));
            }
            
        }
        /// <summary>
        /// No notification is raised here, so changes made after the view has read ItemUrl stay
        /// invisible until it reads again.
        /// </summary>
        private string itemUrl;

        public string ItemUrl
        {
            get { return itemUrl; }
            set { itemUrl = value; }
        }
        private string itemdLaddr;

        public string ItemdLaddr
        {
            get { return itemdLaddr; }
            set { itemdLaddr = value; }
        }
        private string itemIcon;

        public string ItemIcon
        {
            get { return itemIcon; }
            set { itemIcon = value; }
        }
        private string itemText;

        public string ItemText
        {
            get { return itemText; }
            set { itemText = value; }
        }
        private string itemSize;

        public string ItemSzie
        {
            get { return itemSize; }
            set
            {
                itemSize = value;
                // The event carries the property name ItemSzie, not the field name itemSize,
                // because bindings look up the property by that name.
                this.OnPropertyChanged(new PropertyChangedEventArgs("ItemSzie"));
            }
        }
        private string itemRank;

        public string ItemRank
        {
            get { return itemRank; }
            set
            {
                itemRank = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("ItemRank"));
            }
        }

        /// <summary>
        /// All fields keep their defaults until set: strings and MyIcon are null, IsSelected is
        /// false and Life is 0.
        /// </summary>
        public ApplicationBinding()
        {
            
        }

        

        #region INotifyPropertyChanged 成员
        /// <summary>
        /// 定义操作变化时执行的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        /// <summary>
        /// 控件的可视属性发生改变时，执行的方法
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscriber attached, raising the event does nothing. The method is public,
            // so other code can also raise a change for any name it passes.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        } 
    }
}
