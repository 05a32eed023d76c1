using System.Collections.ObjectModel;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public class TestDataSource {
        readonly ObservableCollection<TestDataItem> _collection;

        /// <summary>
        /// Creates 100 sample items whose order counts down: item 0 gets 100, item 99 gets 1, so
        /// the orders start out opposite to the names.
        /// </summary>
        public TestDataSource() {
            _collection = new ObservableCollection<TestDataItem>();

            for (var i = 0; i < 100; i++) {
                _collection.Add(
                    new TestDataItem($"Test string {i}", 100 - i));
            }
        }

        public ObservableCollection<TestDataItem> Items => _collection;
    }
}
