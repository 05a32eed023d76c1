/*
 * Asks the user for a new display name for an Obj in a small dialog. Init must follow construction
 * to set the owner and prefill the box, and the caller reads NewValue after the dialog closes with
 * OK or Cancel.
 */
using System.Windows.Controls;
using System.Windows;
using Telbevex.Base.Objects;
using System.Windows.Input;

namespace Telbevex.WpfInterop
{
    /// <summary>
    /// Interaction logic for RenameObject.xaml
    /// </summary>
    public partial class RenameObject : Window
    {
        private Obj _obj;

        public string NewValue { get {
                return txtName.Text;
            } 
        }
        public RenameObject()
        {
            InitializeComponent();
            btnCancel.Click += new RoutedEventHandler(OnBtnCancel_Click);
            btnOk.Click += new RoutedEventHandler(OnBtnOk_Click);
            txtName.PreviewKeyDown += OnTxtName_PreviewKeyDown;
        }

        public void Init(Window owner, Obj obj)
        {
            this.Owner = owner;
            _obj = obj;

            txtName.Text = obj.D;
            // Selecting all the text and focusing the box lets typing replace the old name at
            // once.
            txtName.SelectAll();
            txtName.Focus();
        }
        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws unless the window was opened with ShowDialog.
            this.DialogResult = false;
            this.Close();
        }
        private void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void OnTxtName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter and Escape reuse the button handlers, and marking the key as handled stops
                // it from reaching the text box.
                OnBtnOk_Click(null,null);
                e.Handled=true;
            }
            if (e.Key == Key.Escape)
            {
                OnBtnCancel_Click(null, null);
                e.Handled = true;
            }
        }
    }
}
