/*
 * Builds 100 TestDataItems once and exposes them as Items. Item i gets order 100-i, so order runs
 * from 100 down to 1.
 */
using System.Collections.ObjectModel;

namespace Telbevex.WpfInterop.ResequenceItems;

public class TestDataSource
{
    private readonly ObservableCollection<TestDataItem> _collection;
    
    public TestDataSource()
    {
        _collection = new ObservableCollection<TestDataItem>();
        for (int i = 0; i < 100; i++)
        {
            TestDataItem item = new TestDataItem(string.Format("Test string {0}", i), 100-i);
            _collection.Add(item);
        }
    }

    public ObservableCollection<TestDataItem> Items
    {
        get { return _collection; }
    }
}
