using System;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Interop;
using Telbevex.UI.Core.Toolsets;
using Telbevex.L4.Toolbox.AE;
using Telbevex.WpfInterop;

using System.Windows.Controls;
using System.Windows.Input;

namespace Telbevex.Desktop
{
    public partial class RenameObject
    {
        /// <summary>
        /// When null, the dialog is in prompt mode and OK saves nothing. The caller reads
        /// DialogResult and the text instead.
        /// </summary>
        Obj? _obj = null;

        public RenameObject()
        {
            InitializeComponent();
            // The dialog is owned by the main window so that CenterOwner in the XAML places it
            // over that window.
            Owner = Application.Current.MainWindow;
            btnCancel.Click += OnBtnCancel_Click;
            btnOk.Click += OnBtnOk_Click;
            txtName.PreviewKeyDown += OnTxtName_PreviewKeyDown;
        }

        public void Init(Obj obj)
        {
            _obj = obj;
            txtName.Text = obj.D;
            txtName.SelectAll();
            txtName.Focus();
        }

        /// <summary>
        /// Reuses the dialog as a generic single-line editor. When Init was used
        /// the OK handler saved to _obj; here the caller reads DialogResult and
        /// Text instead.
        /// </summary>
        public void InitPrompt(string title, string? currentValue)
        {
            // Clears any object from an earlier Init, so OK in prompt mode never saves to a
            // previous object.
            _obj = null;
            Title = title;
            txtName.Text = currentValue ?? "";
            txtName.SelectAll();
            txtName.Focus();
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is disabled while the save is in flight, so a second OK or Enter cannot
            // send a duplicate update.
            IsEnabled = false;

            if (_obj != null)
            {
                // The new name is saved remotely before the local object changes. If the call
                // fails (the dispatcher has shown its error) or throws, _obj.D keeps its old value
                // and the dialog is enabled again.
                try
                {
                    if (!await Tools.AE.UpdateObjDAsync(_obj.id, "", txtName.Text))
                    {
                        IsEnabled = true;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    IsEnabled = true;
                    MessageBox.Show(this, ex.Message, Title);
                    return;
                }
                _obj.D = txtName.Text;
                Display.Notify("Renamed", $"{_obj.D} renamed successfully.", Display2.Category.Info);
            }

            DialogResult = true;
            Close();
        }

        private void OnTxtName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is marked handled so the text box does not also process it after the
                // dialog closes.
                OnBtnOk_Click(null, null);
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                OnBtnCancel_Click(null, null);
                e.Handled = true;
            }
        }
    }
}
