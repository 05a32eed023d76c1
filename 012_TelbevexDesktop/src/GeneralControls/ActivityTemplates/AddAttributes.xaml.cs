/*
 * A WPF control that gathers one or more attribute rows, either to create new fields under a
 * parent object or to edit existing ones. Init_AddAsync or Init_EditAsync must run first: each
 * sets the mode, parent and category and fills the spRows panel with AddAttributesRow controls,
 * each bound to an AddAttributesRow_VM as its DataContext. Rows can be added, removed or pasted
 * from clipboard text through a preview dialog. The create/save button validates every row,
 * creates or edits them in panel order, collects the resulting DataAtt objects in _results and
 * raises OkClicked; cancel raises CancelClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
    public partial class AddAttributes : UserControl
    {
        /// <summary>
        /// Add starts from a single empty row, while Edit shows one row per attribute passed in and
        /// hides the add and paste controls.
        /// </summary>
        public enum Mode
        {
            Add = 1,
            Edit = 2
        }

        /// <summary>
        /// Sequence number for the first created row, raised by one per row during create, so three
        /// rows starting at 5 get 5, 6 and 7.
        /// </summary>
        private int _initialSeq;
        private Obj _parent;
        private DataAtt.Category _category;
        public Mode _mode;
        /// <summary>
        /// Rebuilt on every create/save click and read by the owner after OkClicked; after a partly
        /// failed add it holds only the fields created before the failure.
        /// </summary>
        public List<DataAtt> _results { get; private set; }

        public event EventHandler CancelClicked;
        public event EventHandler OkClicked;

        public AddAttributes()
        {
            InitializeComponent();

            btnCancel.Click += OnBtnCancel_Click;
            btnCreate.Click += OnBtnCreate_Click;
            btnAddRow.Click += OnBtnAddRow_Click;
            btnRemRow.Click += OnBtnRemRow_Click;
            btnPaste.Click += OnBtnPaste_Click;

            btnPaste.ToolTip =
                "Copy rows from Excel with these columns, in this order. Only Name is needed.\n" +
                "1 Name: the label users see\n" +
                "2 Description: shown under the name\n" +
                "3 Required: 1, yes or true\n" +
                "4 Kind: Text, Number, Yes / no, Pick list, Date, Web link, Barcode or Map location (or the code: 1, 3, 4, 7, 2, 5, 9, 10)\n" +
                "5 Pick list choices: separated by ;\n" +
                "6 Category\n" +
                "7 DAD attribute id: the DAD attribute the value comes from\n" +
                "A first row headed Name is skipped. Export to Excel on the Attribute List writes these columns.";

            // Remove stays disabled while only one row exists; AddRowAsync and OnBtnRemRow_Click
            // keep it in step with the row count.
            btnRemRow.IsEnabled = false;
        }

        public async Task Init_AddAsync(Obj parent, DataAtt.Category category, int initialSeq)
        {
            _mode = Mode.Add;
            _parent = parent;
            _category = category;
            _initialSeq = initialSeq;

            tiMain.Header = "New field";
            btnCreate.Content = "Create";

            spRows.Children.Clear();
            // Any earlier rows are dropped, and the single new row is numbered 1.
            await AddRowAsync(new AddAttributesRow_VM(_category, 1, parent));
        }

        public async Task Init_EditAsync(Obj parent, DataAtt.Category category, List<DataAtt> atts)
        {
            // A single field is headed by its name, several fields by their count
            tiMain.Header = atts.Count == 1 ? 
                string.IsNullOrWhiteSpace(atts[0].D) ? "Field" : atts[0].D.Trim() : $"{atts.Count} fields";
            btnCreate.Content = "Save";
            _mode = Mode.Edit;
            _parent = parent;
            _category = category;

            // Adding and pasting rows belong to the add mode, so neither control is shown here
            spAddButtons.Visibility = Visibility.Collapsed;
            lblPasteFromExcel.Visibility = Visibility.Collapsed;

            spRows.Children.Clear();

            bool first = true;
            foreach (DataAtt att in atts)
            {
                AddAttributesRow row = new AddAttributesRow();
                // Because first is negated, the first attribute's view model gets false and every
                // later one gets true.
                AddAttributesRow_VM row_vm = new AddAttributesRow_VM(! first, att, _parent);
                await row_vm.Init();
                // Edit rows are built here rather than through AddRowAsync, so they get no
                // PasteRows handler and the remove button state is not updated.
                await row.InitAsync(row_vm);
                first = false;
                spRows.Children.Add(row);
            }
        }

        private async Task<AddAttributesRow> AddRowAsync(AddAttributesRow_VM vm)
        {
            AddAttributesRow row = new AddAttributesRow();
            // Pasting from inside a row reaches the same PasteRowsAsync flow as the paste button.
            row.PasteRows += OnAAR_PasteRows;
            await row.InitAsync(vm);
            spRows.Children.Add(row);
            btnRemRow.IsEnabled = spRows.Children.Count > 1;
            return row;
        }

        // A row nobody has typed in yet, so pasting over it does not trip the duplicate name message
        private static bool IsBlank(AddAttributesRow r)
        {
            AddAttributesRow_VM vm = (AddAttributesRow_VM)r.DataContext;
            return string.IsNullOrWhiteSpace(vm?.ShortDesc);
        }

        private async Task PasteRowsAsync()
        {
            string text = null;
            // Clipboard.GetText can throw when the clipboard is busy; the error is swallowed and
            // text stays null, which is passed to the parser as is.
            try { text = System.Windows.Clipboard.GetText(TextDataFormat.Text); } catch { }

            var parsed = AttributePasteParser.Parse(text);

            var dlg = new AttributePastePreviewWindow();
            dlg.Owner = Window.GetWindow(this);
            dlg.Init(parsed);
            // ShowDialog-style results are nullable, so both null and false count as cancel and
            // nothing is pasted.
            if (! ModalDialog.Show(dlg, null).GetValueOrDefault())
            {
return;
}

            var rows = dlg.ValidRows;
            if (rows.Count == 0)
            {
return;
}

            // Rows that nobody has typed in are pasted over rather than left above the new ones
            if (spRows.Children.OfType<AddAttributesRow>().All(IsBlank))
            {
                spRows.Children.Clear();
}

            foreach (var r in rows)
            {
                // The number is Count + 1 at the time of each add, so after clearing three rows
                // get 1, 2, 3, and below one named row they get 2, 3, 4.
                await AddRowAsync(new AddAttributesRow_VM(spRows.Children.Count + 1, _category, r, _parent));
            }
        }

        private async void OnAAR_PasteRows(object sender, EventArgs e)
        {
            await PasteRowsAsync();
        }

        private async void OnBtnPaste_Click(object sender, RoutedEventArgs e)
        {
            await PasteRowsAsync();
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(this, null);
        }

        private async void OnBtnCreate_Click(object sender, RoutedEventArgs e)
        {
            _results = new List<DataAtt>();
            bool goodData = true;
            bool succeeded = false;

            try
            {
                // Disabling the whole control blocks repeat clicks while the awaits run; the
                // finally block turns it back on on every path, including the early return.
                IsEnabled = false;

                // The loop does not stop at the first failure, so ValidityTest runs on every row.
                // If any row fails, the return leaves the method and no event is raised.
                foreach (object child in spRows.Children)
                {
                    if (! ((AddAttributesRow)child).ValidityTest())
                    {
                        goodData = false;
                    }
                }

                if (! goodData)
                {
                    return;
                }

                int count = spRows.Children.Count;

                if (_mode == Mode.Edit)
                {
                    foreach (object child in spRows.Children)
                    {
                        AddAttributesRow row = (AddAttributesRow)child;
                        await row.PerformEdit();
                        // When PerformEdit leaves _result null, the view model's own DataAtt is
                        // reported instead.
                        _results.Add(row._result ?? ((AddAttributesRow_VM)row.DataContext).da);
                    }
                    Display.Notify("Saved", count == 1 ? "1 field saved." : $"{count} fields saved.", Display2.Category.Success);
                }
                else
                {
                    foreach (object child in spRows.Children)
                    {
                        AddAttributesRow row = (AddAttributesRow)child;
                        await row.Create(_initialSeq);
                        _results.Add(row._result);
                        // Raised only after a successful Create, so a failure leaves the remaining
                        // rows without numbers.
                        _initialSeq++;
                    }
                    Display.Notify("Created", count == 1 ? "1 field created." : $"{count} fields created.", Display2.Category.Success);
                }
                succeeded = true;
            }
            catch (Exception ex)
            {
                Display.Notify(_mode == Mode.Edit ? "The field could not be saved" : "The fields could not be created",
                    ex.Message, Display2.Category.Error);
            }
            finally
            {
                IsEnabled = true;
            }

            if (! succeeded)
            {
                // An edit stays open so it can be retried, and so does an add that created nothing.
                if (_mode == Mode.Edit || _results.Count == 0)
                {
                    return;
                }
                // Some fields were created before the failure. _results holds them and the parent grid still needs refreshing.
            }

            OkClicked?.Invoke(this, null);
        }

        // A new row takes the kind selected in the row above it
        private async void OnBtnAddRow_Click(object sender, RoutedEventArgs e)
        {
            AddAttributesRow newAAR = await AddRowAsync(new AddAttributesRow_VM(_category, spRows.Children.Count + 1, _parent));

            // The new row is now last, so Count - 2 is the row that was last before it. With a
            // single row there is no kind to copy.
            if (spRows.Children.Count > 1)
            {
                if (spRows.Children[spRows.Children.Count - 2] is AddAttributesRow oldAAR)
                {
                    if (oldAAR.DataContext is AddAttributesRow_VM oldVM)
                    {
                        newAAR.SelectKind(oldVM.DataType);
                    }
                }
            }
        }

        private void OnBtnRemRow_Click(object sender, RoutedEventArgs e)
        {
            // At least one row always remains; only the last row is removed, whichever row the
            // user was working in.
            if (spRows.Children.Count <= 1)
            {
                return;
            }

            spRows.Children.RemoveAt(spRows.Children.Count - 1);
            btnRemRow.IsEnabled = spRows.Children.Count > 1;
        }
    }
}
