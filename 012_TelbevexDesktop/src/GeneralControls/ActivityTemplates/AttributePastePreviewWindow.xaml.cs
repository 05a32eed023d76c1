using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Business;
using CustomChromeLibrary;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
  /// <summary>
  /// Shows the rows read from the clipboard before anything is put on the frame.
  /// Excel-style paste should never silently look wrong (AttributePasteParser).
  /// </summary>
  public partial class AttributePastePreviewWindow : CustomChromeWindow
  {
    /// <summary>
    /// Replaced wholesale by Init; the empty default lets ValidRows answer before Init runs.
    /// </summary>
    List<AttributePasteParser.Row> _rows = new List<AttributePasteParser.Row>();

    public AttributePastePreviewWindow()
    {
      InitializeComponent();
      btnCancel.Click += (_, __) => Close();
      btnOk.Click += (_, __) =>
      {
        DialogResult = true;
        Close();
      };
    }

    /// <summary>The rows the user asked to add — the ones that read cleanly.</summary>
    public IReadOnlyList<AttributePasteParser.Row> ValidRows
    {
      // Filters on every read, so it follows whatever IsValid reports at the moment of reading.
      get { return _rows.Where(r => r.IsValid).ToList(); }
    }

    public void Init(List<AttributePasteParser.Row> rows)
    {
      this._rows = rows;
      dgRows.ItemsSource = rows;

      // Ok is enabled only when at least one row is valid; with zero rows the summary tells the
      // user to copy from Excel first.
      var good = rows.Count(r => r.IsValid);
      var bad = rows.Count - good;

      txtSummary.Text = rows.Count == 0
        ? "Nothing to paste. Copy rows from Excel first."
        : bad == 0
          ? AttributeSetText.Plural(good, "row", "rows") + " read. Nothing is saved until you choose Create."
          : AttributeSetText.Plural(good, "row", "rows") + " can be added. " + AttributeSetText.Plural(bad, "row has", "rows have") + " a problem and will be left out.";

      txtColumns.Text = "Columns, in order: " + string.Join(", ", AttributePasteParser.Columns) + ". Only Name is needed.";

      // "Add 1 row" versus "Add 3 rows"; zero gives "Add 0 rows" on a disabled button.
      btnOk.Content =
        good == 1 ? "Add 1 row"
      : "Add " + good + " rows";
      btnOk.IsEnabled = good > 0;
    }
  }
}
