/*
 * Observable collection that re-raises its items' property changes from the collection itself.
 * OnCollectionChanged hooks a handler on added items and unhooks it from removed ones.
 * ItemPropertyChanged passes the item's property name on through the collection's own
 * PropertyChanged event.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Traffic_Assistant.Model
{
    public class ObservableCollectionEx<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ObservableCollectionEx() : base() { }

        /// <summary>
        /// Adds items one by one through Add, so each passes through OnCollectionChanged and gets a
        /// handler.
        /// </summary>
        public ObservableCollectionEx(IEnumerable<T> pItems) : this()
        {
            foreach (var item in pItems) {
                this.Add(item);
            }
        }
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (e.NewItems != null)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                    item.PropertyChanged += ItemPropertyChanged;
            }

            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                    item.PropertyChanged -= ItemPropertyChanged;
            }
        }
        /// <summary>
        /// The base Clear raises a Reset event with no OldItems, which would leave handlers
        /// attached; removing from the end instead raises one Remove per item, so each is unhooked.
        /// </summary>
        protected override void ClearItems()
        {
            while (this.Count > 0)
                this.RemoveAt(this.Count - 1);
        }


        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName);
        }

        // Basic INotifyPropertyChanged Implementation
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
