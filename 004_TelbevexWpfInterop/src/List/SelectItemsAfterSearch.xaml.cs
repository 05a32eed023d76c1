/*
 * Modal picker window that binds to a GenericList_VM through Init and reports its choice through
 * _selected and _selecteds once it closes. OK copies the view model's current selection as User
 * objects, None clears both fields and still returns true, and Cancel returns false and leaves
 * them untouched. Callers must call Init before showing the window and read Results or _selected
 * after ShowDialog.
 */
using Telbevex.Base.Objects;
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
        /// <summary>
        /// Read after the dialog closes; None resets this to null while OK takes the list's selection.
        /// </summary>
        public Obj _selected = null;
        /// <summary>
        /// Both fields are null before any choice and again after None, so a caller can tell None
        /// from Cancel only by DialogResult.
        /// </summary>
        public List<Obj> _selecteds = null;


        public SelectItemsAfterSearch()
        {
            InitializeComponent();
            btnNone.Click += OnBtnNone_Click;
            btnOk.Click += OnOk_Click;
            btnCancel.Click += OnCancel_Click;
        }

        #region properties

        public bool set_NoneButtonVisible
        {
            set
            {
                if (value == false)
                {
                    // Hidden rather than Collapsed, so the button keeps its layout space.
                    btnNone.Visibility = Visibility.Hidden;
                    return;
                }
                btnNone.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region misc functions

        public List<Telbevex.Base.Objects.Obj> Results { get { return _selecteds; } }


        public void Init(GenericList_VM vm)
        {
            this.DataContext = vm;
        }

        #endregion


        #region event handlers

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
        private void OnBtnNone_Click(object sender, RoutedEventArgs e)
        {
            _selected = null;
            _selecteds = null;
            this.DialogResult = true;
            Close();
        }
        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            var vm = (GenericList_VM)this.DataContext;
            _selected = ((UserListItem_VM)vm._selected)?.User;
            // Both casts assume every selected item is a UserListItem_VM; a null selection in the
            // view model passes through here as null.
            _selecteds = vm._selecteds?.Cast<UserListItem_VM>().Select(i => i.User).ToList<Obj>();
            this.DialogResult = true;
            Close();
        }


        #endregion
    }
}
