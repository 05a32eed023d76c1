/*
 * A bindable sample item with a name and an order. Each setter raises change notifications so
 * bound views refresh.
 */
using System.ComponentModel;

namespace Telbevex.WpfInterop.ResequenceItems;

public class TestDataItem : INotifyPropertyChanged
{
    #region Constructors and Destructors

    public TestDataItem(string name, int order)
    {
        this.Name = name;
        this.Order = order;
    }

    #endregion

    #region Public Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region Fields

    private string? _name;

    private int _order;

    #endregion

    #region Public Properties

    public string? Name
    {
        get
        {
            return _name;
        }

        set
        {
            // The notifications fire even when the new value equals the old one.
            _name = value;
            OnPropertyChanged("Name");
            OnPropertyChanged("FullName");
        }
    }

    public int Order
    {
        get
        {
            return _order;
        }

        set
        {
            _order = value;
            OnPropertyChanged("Order");
            OnPropertyChanged("FullName");
        }
    }

    #endregion

    #region Public Methods and Operators

    public override string ToString()
    {
        // Gives, for example, "Test string 3 97." for the item named "Test string 3" with order
        // 97.
        return string.Format("{0} {1}.", Name, Order);
    }

    public void OnPropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
