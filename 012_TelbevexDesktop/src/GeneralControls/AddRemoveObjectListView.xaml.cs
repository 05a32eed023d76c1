/*
 * Shows a list of Obj items bound to a caller-supplied ObservableCollection and manages the add
 * and remove controls beside it. Init must run first: it swaps in the caller's collection and
 * selection mode, then calls UpdateUI. AddIfNotAlready appends items, skipping any whose id is
 * already listed. The remove button deletes the selected items by id. Both paths refresh the
 * remove button, the empty label and the add button, then raise Changed. In single mode the add
 * button is disabled once one item is present.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for AddRemoveObjectListView.xaml
    /// </summary>
    public partial class AddRemoveObjectListView
    {
        /////////////////////////
        #region Instance variables
        public bool _allowMultiple = false;
        /// <summary>
        /// Init replaces this with the caller's collection reference, so adds and removes here show
        /// up in the caller's collection too.
        /// </summary>
        public ObservableCollection<Obj> _currentItems { get; private set; } = new ObservableCollection<Obj>();
        #endregion
        /////////////////////////
        #region Constructors and initialization
        public AddRemoveObjectListView()
        {
            InitializeComponent();
            btnRemRow.Click += OnBtnRemRow_Click;
            lvw.SelectionChanged += OnLvw_SelectionChanged;
        }
        #endregion
        /////////////////////////
        #region Public interface
        public event System.EventHandler Changed;
        /// <summary>
        /// Call before any add or remove. The empty description is shown whenever the collection
        /// has no items.
        /// </summary>
        public void Init(ObservableCollection<Obj> currentItems, bool allowMultiple, string emptyDescription, Orientation buttonOrientation)
        {
            this._allowMultiple = allowMultiple;
            this._currentItems = currentItems;
            lvw.ItemsSource = currentItems;

            lblEmpty.Content = emptyDescription;
            // Multiple selection lets one remove click delete several items.
            if (allowMultiple) lvw.SelectionMode = SelectionMode.Multiple;
            else lvw.SelectionMode = SelectionMode.Single;

            spButtons.Orientation = buttonOrientation;
            UpdateUI();
        }

		public void AddIfNotAlready(Obj o)
		{
            this.AddIfNotAlready(new List<Obj> { o });
		}

		/// <summary>
		/// Duplicates are detected only by id, through a linear scan per incoming item. For
		/// example, with current ids {3, 5} and incoming ids {5, 7}, only 7 is added. A null list
		/// adds nothing but still refreshes the UI and raises Changed.
		/// </summary>
		public void AddIfNotAlready(List<Obj> objects)
		{
            // Just to make sure teh list is always up to 
            if (lvw.ItemsSource != this._currentItems) lvw.ItemsSource = this._currentItems;
            if (objects != null)
            {
                foreach (var item in objects)
                {
                    var alreadyThere = false;
                    foreach (var x in this._currentItems)
                    {
                        if (x.id == item.id)
                        {
                            alreadyThere = true;
                            break;
                        }
                    }
                    if (!alreadyThere) this._currentItems.Add(item);
                }
            }

            if (this._currentItems == null || this._currentItems.Count == 0)
            {
                this.btnAddRow.IsEnabled = true;
                this.lblEmpty.Visibility = Visibility.Visible;
            }
            else
            {
                // In single mode, one item is the limit, so adding is disabled until that item is
                // removed.
                if (!this._allowMultiple && this._currentItems.Count >= 1) this.btnAddRow.IsEnabled = false;
                else this.btnAddRow.IsEnabled = true;
                this.lblEmpty.Visibility = Visibility.Collapsed;
            }
            // Raised even when every incoming item was already present.
            this.Changed?.Invoke(this, null);
        }
		#endregion
		/////////////////////////
		#region Private helpers
		public void UpdateUI()
        {
            // The remove button is shown only while something is selected.
            if (this.lvw.SelectedItems == null || this.lvw.SelectedItems.Count == 0) this.btnRemRow.Visibility = Visibility.Collapsed;
            else this.btnRemRow.Visibility = Visibility.Visible;

            if (this._currentItems == null || this._currentItems.Count == 0) this.lblEmpty.Visibility = Visibility.Visible;
            else this.lblEmpty.Visibility = Visibility.Collapsed;

            if (!this._allowMultiple && this._currentItems.Count >= 1) this.btnAddRow.IsEnabled = false;
            else this.btnAddRow.IsEnabled = true;
        }

        /// <summary>
        /// The ids are copied first because removing items changes SelectedItems while it is being
        /// enumerated. The inner break stops the foreach right after the Remove call, so the
        /// modified collection is not iterated further.
        /// </summary>
        private void OnBtnRemRow_Click(object sender, RoutedEventArgs e)
        {
            var items = this.lvw.SelectedItems;
            var itemsToBeRemoved = new List<int>();
            foreach (Obj obj in items) itemsToBeRemoved.Add(obj.id);

            foreach (int id in itemsToBeRemoved)
            {
                foreach (Obj origObj in this._currentItems)
                {
                    if (origObj.id == id)
                    {
                        this._currentItems.Remove(origObj);
                        break;
                    }
                }
            }
            this.UpdateUI();
            this.Changed?.Invoke(this, null);
        }

        /// <summary>
        /// Selection changes drive the remove button's visibility.
        /// </summary>
        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateUI();
        }
        #endregion
    }
}
