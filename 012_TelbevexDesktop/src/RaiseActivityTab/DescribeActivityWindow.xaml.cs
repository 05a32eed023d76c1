/*
 * A dialog for entering ad hoc descriptions, one per text box, bound to a DescribeActivity_VM
 * seeded with the current descriptions. OK closes only when the view model's CanAccept holds;
 * Cancel always closes with false. Pastes containing line breaks or ';' are cancelled and passed
 * to PasteInto, so they land in separate slots. Enter moves to the next slot or accepts, and
 * focusing is deferred until new slots have item containers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CustomChromeLibrary;

namespace Telbevex.Desktop.RaiseActivityTab
{
  public partial class DescribeActivityWindow : CustomChromeWindow
  {
    private readonly DescribeActivity_VM _vm;

    public DescribeActivityWindow(IEnumerable<string> current)
    {
      InitializeComponent();

      _vm = new DescribeActivity_VM(current);
      DataContext = _vm;

      btnOk.Click += (_, _) => { if (_vm.CanAccept) DialogResult = true; };
      btnCancel.Click += (_, _) => DialogResult = false;

      // The last slot is focused on load; the view model keeps that slot blank.
      Loaded += (_, _) => FocusLine(_vm.Lines.Count - 1);
      PreviewKeyDown += OnPreviewKeyDown;

      /* Only the description boxes split so a slot must be the pasting box */
      DataObject.AddPastingHandler(this, OnPasting);
    }

    /// <summary>
    /// The _cleaned_ descriptions entered so far
    /// </summary>
    public IReadOnlyList<string> Descriptions => _vm.Descriptions;

    /// <summary>
    /// Splits a paste of several descriptions into separate slots
    /// </summary>
    private void OnPasting(object sender, DataObjectPastingEventArgs e)
    {
      if (!(e.OriginalSource is TextBox box) ||
          !(box.DataContext is DescriptionLine_VM line))
        return;

      if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
        return;

      var pasted = e.DataObject.GetData(DataFormats.UnicodeText) as string ?? "";
      // Only a newline, carriage return or ';' triggers splitting.
      if (pasted.IndexOfAny(new[] { '\n', '\r', ';' }) < 0)
        return;                                  //* A single-line paste just goes in as typed

      // Stops the default paste so the text is not also inserted into the box.
      e.CancelCommand();

      _vm.PasteInto(line, pasted);

      FocusLine(_vm.Lines.Count - 1);
    }

    /// <summary>
    /// Enter moves to the next slot rather than closing with partial input
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Enter) return;
      if (!(Keyboard.FocusedElement is TextBox box)) return;

      var slot = ItemsControl.ContainerFromElement(lstLines, box) as FrameworkElement;
      // The index is -1 when the focused box is not inside one of the list's items.
      var index = slot == null ? -1 : lstLines.ItemContainerGenerator.IndexFromContainer(slot);

      // Enter before the last slot moves on; on the last or an unknown slot it accepts only when
      // CanAccept holds, otherwise it is left unhandled.
      if (index >= 0 && index < _vm.Lines.Count - 1)
      {
        FocusLine(index + 1);
        e.Handled = true;
      }
      else if (_vm.CanAccept)
      {
        DialogResult = true;
        e.Handled = true;
      }
    }

    private void FocusLine(int index)
    {
      if (index < 0 || index >= _vm.Lines.Count) return;

      // Queued at Loaded priority so containers for newly added lines exist first; it does nothing
      // if the container or its box is missing.
      Dispatcher.BeginInvoke(new System.Action(() =>
      {
        var slot = lstLines.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
        if (slot == null) return;

        var box = FindBox(slot);
        if (box == null) return;

        box.Focus();
        box.CaretIndex = box.Text.Length;
      }), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// A depth-first search that returns the first TextBox in the visual tree, counting the root
    /// itself.
    /// </summary>
    private static TextBox? FindBox(DependencyObject root)
    {
      if (root is TextBox tb) return tb;

      var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
      for (var i = 0; i < count; i++)
      {
        var found = FindBox(System.Windows.Media.VisualTreeHelper.GetChild(root, i));
        if (found != null) return found;
      }
      return null;
    }
  }
}
