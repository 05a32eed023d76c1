/*
 * Sample item with a name and an order. Setting either one raises PropertyChanged for that
 * property and also for the name "FullName", so bindings on a combined value refresh. ToString
 * joins both, for example "Test string 0 100.".
 */
using System.ComponentModel;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public class TestDataItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _name;
        private int _order;

        public TestDataItem(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged("FullName");
            }
        }

        public int Order
        {
            get => _order;
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Order));
                OnPropertyChanged("FullName");
            }
        }

        public override string ToString()
        {
            return $"{Name} {Order}.";
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
