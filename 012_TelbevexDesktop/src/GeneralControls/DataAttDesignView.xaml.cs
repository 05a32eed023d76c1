/*
 * Builds one editable row for a DataAtt. The row shows a numbered name label and, in grdContent,
 * an input control chosen by the attribute's data type, filled from the stored record. GetValue
 * reads the control back as a string, and GetChange compares that string with the stored value to
 * report an edit. Init must run before either method, because both expect the input control to be
 * the grid's first child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.GeneralControls
{
    /// <summary>
    /// Interaction logic for DataAttDesignView.xaml
    /// </summary>
    public partial class DataAttDesignView : UserControl
    {
        private bool _isDataEntryAllowed;
        private bool _isTemplateEdit;
        public DataAtt da { get; set; }
        public bool isChecked
        {
            get
            {
                return this.chk.IsChecked.Value;
            }
        }
        /// <summary>
        /// Write-only setter: for example, 3 is shown as "3.".
        /// </summary>
        public int Row { set { this.lblRowNum.Content = value.ToString() + "."; } }

        public DataAttDesignView()
        {
            InitializeComponent();
        }

        public void Init(DataAtt da, int row, bool isTemplateEdit, bool isDataEntryAllowed)
        {
            this.da = da;
            this.Row = row;
            _isDataEntryAllowed = isDataEntryAllowed;
            _isTemplateEdit = isTemplateEdit;

            // A row of zero or less hides the number label.
            if (row <= 0) this.lblRowNum.Visibility = Visibility.Hidden;
            if (isTemplateEdit) this.chk.Visibility = System.Windows.Visibility.Visible;
            DataRec sys;
            try
            {
                // The display name comes from the first system attribute. If that is empty, the
                // name falls back to D. Any exception, such as a missing entry, also falls back to
                // D, but in that case no tooltip is set.
                sys = this.da.SystemAtts[0].DataRec;
                this.txtName.Text = sys.vString();
                if (this.txtName.Text == "") this.txtName.Text = this.da.D;
                this.txtName.ToolTip = this.da.D;
            }
            catch (Exception)
            {
                this.txtName.Text = this.da.D;
            }

            switch (this.da.C)
            {
                case DataAtt.DataTypes.Boolean:
                    CheckBox c = new CheckBox();
                    c.Padding = new Thickness(3);
                    c.Margin = new Thickness(2);
                    // A layout transform, unlike a render transform, makes the enlarged checkbox
                    // take up its larger size in layout.
                    c.LayoutTransform = new ScaleTransform(1.5, 1.5);
                    c.HorizontalAlignment = HorizontalAlignment.Left;
                    if (this.da.DataRec != null) c.IsChecked = this.da.DataRec.vBoolean();
                    this.grdContent.Children.Add(c);
                    break;

                case DataAtt.DataTypes.Date:
                    DatePicker d = new DatePicker();
                    d.Padding = new Thickness(3);
                    d.Margin = new Thickness(2);
                    d.HorizontalAlignment = HorizontalAlignment.Left;
                    d.MinWidth = 150;
                    d.FontSize = 12;
                    if (this.da.DataRec != null) d.SelectedDate = this.da.DataRec.vDate();
                    this.grdContent.Children.Add(d);
                    break;

                case DataAtt.DataTypes.PickList:
                    ComboBox cb = new ComboBox();
                    cb.VerticalAlignment = VerticalAlignment.Center;
                    try
                    {
                        sys = this.da.SystemAtts[2].DataRec;
                        // Options come from the third system attribute as a semicolon-separated
                        // string, trimmed, with blanks dropped. For example, "Red; Green;;Blue"
                        // gives Red, Green and Blue. On any exception the list is emptied.
                        foreach (string item in sys.vString().Split(';'))
                        {
                            if (item.Trim().Length > 0)
                            {
                                cb.Items.Add(new ComboBoxItem() { Content = item.Trim() });
                            }
                        }
                    }
                    catch (Exception)
                    {
                        cb.Items.Clear();
                    }
                    this.grdContent.Children.Add(cb);
                    // SelectedValue is matched against the Content of each ComboBoxItem.
                    cb.SelectedValuePath = "Content";
                    // This is set after SelectedValuePath so the match works. A stored value that
                    // is not among the options leaves nothing selected.
                    if (this.da.DataRec != null) cb.SelectedValue = this.da.DataRec.vString();
                    break;

                case DataAtt.DataTypes.Numeric:
                case DataAtt.DataTypes.Currency:
                    // Numeric and currency values get an editable multi-line text box only when
                    // data entry is allowed. Otherwise they get a plain label, or no child at all
                    // when there is no record.
                    if (_isDataEntryAllowed)
                    {
                        TextBox tbval = new TextBox();
                        tbval.Padding = new Thickness(3);
                        tbval.Margin = new Thickness(2);
                        tbval.FontSize = 12;
                        tbval.TextWrapping = TextWrapping.Wrap;
                        tbval.AcceptsReturn = true;
                        if (this.da.DataRec != null) tbval.Text = this.da.DataRec.vString();
                        this.grdContent.Children.Add(tbval);
                    }
                    else
                    {
                        if (this.da.DataRec != null) this.grdContent.Children.Add(new Label() { Content = this.da.DataRec.vString() });
                    }
                    break;
            }
            // Disabling the grid disables whatever control it holds, which makes the row
            // read-only.
            if (!_isDataEntryAllowed) this.grdContent.IsEnabled = false;
        }

        public string GetValue()
        {
            switch (this.da.C)
            {
                case DataAtt.DataTypes.Boolean:
                    CheckBox c = (CheckBox)this.grdContent.Children[0];
                    // Booleans are returned as "1" or "0", and an indeterminate checkbox counts as
                    // "0".
                    if (c.IsChecked??false) return "1";
                    else return "0";

                case DataAtt.DataTypes.Date:
                    DatePicker dp = (DatePicker)this.grdContent.Children[0];
                    long ticks = 0;
                    // A date is returned as the DateTime tick count in decimal, and "0" means no
                    // date was picked.
                    if (dp.SelectedDate.HasValue) ticks = dp.SelectedDate.Value.Ticks;
                    return ticks.ToString();

                case DataAtt.DataTypes.Numeric:
                case DataAtt.DataTypes.Currency:
                    TextBox tbval = (TextBox)this.grdContent.Children[0];
                    return tbval.Text;

                case DataAtt.DataTypes.PickList:
                    ComboBox cb = (ComboBox)this.grdContent.Children[0];
                    // An empty selection returns "".
                    return (cb.SelectedItem as ComboBoxItem)?.Content as string ?? "";

                // Other types fall through to here and are reported with an empty string.
                default: return "";
            }
        }

        /// <summary>
        /// Returns null when the value is unchanged, otherwise the tuple (id, new value, ""). The
        /// check is plain string equality against the stored record's string. With no stored
        /// record, the comparison is against null, so even an unchecked boolean ("0") counts as a
        /// change.
        /// </summary>
        public Tuple<int,string,string> GetChange()
        {
            string newVal = this.GetValue();
            try
            {
                if (newVal == this.da.DataRec?.vString()) return null;
                return new Tuple<int, string, string>(this.da.id, newVal, "");
            }
            catch (Exception ex)
            {
                Display.Notify("Error", "Error determining activity changes. " + ex.Message, Display2.Category.Error);
                // A failure is shown to the user and reported as "no change".
                return null;
            }
        }
    }
}
