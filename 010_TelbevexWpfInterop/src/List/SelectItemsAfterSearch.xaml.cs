/*
 * Modal window that shows a GenericList_VM of users and reports the choice back through _selected,
 * _selecteds and Results. OK copies the list's selected rows as Obj users, and None closes with
 * DialogResult true and null results. Cancel closes with DialogResult false.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Files.Convert;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop.List.UserList;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Telbevex.WpfInterop.List
{
    /// <summary>
    /// Interaction logic for SelectItemsAfterSearch.xaml
    /// </summary>
    public partial class SelectItemsAfterSearch : Window
    {
        public Obj _selected;
        public List<Obj> _selecteds;

        public SelectItemsAfterSearch()
        {
            InitializeComponent();
            btnNone.Click += OnBtnNone_Click;
            btnOk.Click += OnOk_Click;
            btnCancel.Click += OnCancel_Click;
        }

        /// <summary>
        /// Write-only switch for showing or hiding the None button.
        /// </summary>
        public bool set_NoneButtonVisible
        {
            set
            {
                if (!value)
                    btnNone.Visibility = Visibility.Collapsed;
                else
                    btnNone.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The users selected when OK was pressed; null after None or with nothing selected.
        /// </summary>
        public List<Obj> Results { get { return _selecteds; } }

        public void Init(GenericList_VM vm)
        {
            // The view model becomes the DataContext, so the bound list control writes its
            // selection into it.
            DataContext = vm;
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Close dialog as a Cancel with presses on the X or Cancel
            this.DialogResult = false;
            this.Close();
        }

        private void OnBtnNone_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult true with null results lets callers tell "no user" apart from Cancel.
            _selected = null;
            _selecteds = null;
            this.DialogResult = true;
            this.Close();
        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            var vm = (GenericList_VM)DataContext;
            // Rows are cast to UserListItem_VM to read their User, so the list must hold user
            // rows; a null selection stays null.
            _selected = ((UserListItem_VM)vm._selected)?.User;
            _selecteds = vm._selecteds?.Cast<UserListItem_VM>().Select(i => i.User).ToList<Obj>();
            this.DialogResult = true;
            this.Close();
        }
    }
}
