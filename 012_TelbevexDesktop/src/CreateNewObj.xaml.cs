/*
 * Dialog that creates one or more objects of one chosen type, one per name typed. One of the Init
 * overloads must run before showing: it fills `_ab` with the type choices and builds the radio
 * buttons, whose selection is held in `result_ab`. `_names` is the single source for the rows.
 * Each edit, removal or paste changes `_names` and then calls `rebuild_rows`, which redraws the
 * rows and, through `update_counts`, the labels and the Create button. On Create, each non-blank
 * name is sent to `Tools.AE` in order. Names that succeed are removed from `_names` and their ids
 * are added to `result_ids`, so a retry after an error creates only the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop.Icons;
using CustomChromeLibrary;
using Material.Icons;
using Material.Icons.WPF;

namespace Telbevex.Desktop;

public partial class CreateNewObj : CustomChromeWindow
{
    /// <summary>
    /// Type choices offered to the user. Each pair holds the object type and the value written to
    /// the new object's `B`, and the first pair is the default selection.
    /// </summary>
    private List<Tuple<ObjTypes, int>> _ab;
    private const int max_names = 100;
    /// <summary>
    /// Marker stored in `txtMessage.Tag`. A message tagged with it stays visible when
    /// `update_counts` clears ordinary messages.
    /// </summary>
    private const string sticky = "sticky";
    /// <summary>
    /// One entry per real row, in order. It starts with one empty entry so a single blank row
    /// shows, and every removal path adds "" back if the list would otherwise be empty.
    /// </summary>
    private readonly List<string> _names = new() { "" };
    /// <summary>
    /// When set, a relation is created after each new object, with `idC` set to that object's id.
    /// </summary>
    private Rel? _rel;

    public CreateNewObj()
    {
        InitializeComponent();

        btnCancel.Click += OnCancel_Click;
        btnCreate.Click += OnCreate_Click;

        // Rows are built on `Loaded`, after Init has normally run, so `update_counts` sees the
        // chosen type and index 0 gets focus.
        Loaded += (_, _) => rebuild_rows(0);
    }

    public string? PlaceName { get; set; }
    public List<int> result_ids;
    public Tuple<ObjTypes, int> result_ab;

    public void Init(ObjTypes a, Rel? rel)
    {
        _ab = new List<Tuple<ObjTypes, int>> { new(a, 0) };
        _rel = rel;

        init_types();
    }

    public void Init(ObjTypes a, int b, Rel? rel)
    {
        _ab = [new Tuple<ObjTypes, int>(a, b)];
        _rel = rel;

        init_types();
    }

    public void Init(List<Tuple<ObjTypes, int>> ab)
    {
        _ab = ab;

        init_types();
    }
    private void init_types()
    {
        // Null when `_ab` is empty. `apply_type` then returns at once and Create stays disabled.
        result_ab = _ab.FirstOrDefault();

        spTypes.Children.Clear();

        foreach (Tuple<ObjTypes, int> tpl in _ab)
        {
            RadioButton rb = new RadioButton
            {
                Content = capitalise(noun(tpl.Item1)),
                Tag = tpl,
                IsChecked = spTypes.Children.Count == 0,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            rb.Checked += (_, _) =>
            {
                result_ab = (Tuple<ObjTypes, int>)rb.Tag;
                apply_type();
            };
            spTypes.Children.Add(rb);
        }
        // The picker is hidden when there is only one type to choose.
        spTypes.Visibility = _ab.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

        apply_type();
        Title = "New " + noun(result_ab?.Item1 ?? ObjTypes.Folder);
    }

    private void apply_type()
    {
        if (result_ab == null)
        {
            return;
        }

        icoType.Kind = IconCatalog.ForObjType(result_ab.Item1, result_ab.Item2, 0).Kind;
        WindowIconKind = result_ab.Item1 switch
        {
            ObjTypes.Folder => IconCatalog.KindFor(AppIcon.Folder),
            ObjTypes.WorkPackage => IconCatalog.KindFor(AppIcon.PackageAdd),
            _ => MaterialIconKind.FileDocumentOutline
        };

        update_counts();
    }

    private static string noun(ObjTypes t, int n = 1)
    {
        string s = t switch
        {
            ObjTypes.ActivityTemplate => "activity template",
            ObjTypes.Client => "organisation",
            ObjTypes.Asset => "asset",
            ObjTypes.Project => "project",
            ObjTypes.Folder => "folder",
            ObjTypes.PivotTreeSavedScope => "saved scope",
            ObjTypes.Team => "team",
            ObjTypes.WorkPackage => "work package",
            _ => "item"
        };
        // The plural is the singular plus "s", so `WorkPackage` with n=3 gives "work packages".
        return n != 1 ? s + "s" : s;
    }

    private static string capitalise(string s)
    {
        if (s.Length == 0)
        {
            return s;
        }
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    private void update_counts()
    {
        if (result_ab == null)
        {
            btnCreate.IsEnabled = false;
            return;
        }

        // Only names that are non-blank after trimming count, so ["a", " ", ""] gives one.
        List<string> ok = _names.Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
        int n_ok = ok.Count;
        bool many = n_ok > 1;
        ObjTypes t = result_ab.Item1;

        // Worked example for `Team` with 3 counted names: heading "New teams", count "3 teams",
        // button "Create 3 teams". With one name the count text is empty and the button reads
        // "Create team".
        txtHeading.Text = "New " + noun(t, many ? 2 : 1);
        txtNamesLabel.Text = many ? "Names" : "Name";
        txtCount.Text = many ? $"{n_ok} {noun(t, 2)}" : "";
        btnCreate.Content = many ? $"Create {n_ok} {noun(t, 2)}" : "Create " + noun(t);
        btnCreate.IsEnabled = n_ok > 0;

        // `txtPlace` is shown here but never hidden again here.
        if (!string.IsNullOrWhiteSpace(PlaceName))
        {
            txtPlace.Text = (many ? "Go in " : "Goes in ") + PlaceName;
            txtPlace.Visibility = Visibility.Visible;
        }

        // Duplicates are matched ignoring case, so "Alpha" and "alpha" trigger the warning; both
        // are still created.
        var dup = ok.GroupBy(n => n, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
        if (dup != null)
        {
            show_message($"\"{dup.Key}\" is in the list more than once. Each one will be made.");
        }
        else if (txtMessage.Tag as string != sticky)
        {
            txtMessage.Visibility = Visibility.Collapsed;
        }
    }

    private void show_message(string s, bool sticky = false)
    {
        txtMessage.Text = s;
        // The parameter shadows the constant, so the class-qualified name reaches the constant.
        txtMessage.Tag = sticky ? CreateNewObj.sticky : null;
        txtMessage.Visibility = Visibility.Visible;
    }

    private void rebuild_rows(int? focus_index)
    {
        const int max_names = CreateNewObj.max_names;

        spNames.Children.Clear();
        // One row per name plus a trailing "Add another…" row, until the limit is reached. For
        // example, 3 names give 4 rows, and 100 names give 100 rows with no add row.
        int shown = _names.Count < max_names ? _names.Count + 1 : _names.Count;
        for (int i = 0; i < shown; i++)
            spNames.Children.Add(make_row(i, isAddRow: i == _names.Count));
        update_counts();

        // Focus is posted at `Input` priority so the newly added boxes are in the visual tree and
        // laid out before focusing and scrolling.
        if (focus_index is int idx and >= 0 && idx < spNames.Children.Count)
        {
            var box = row_box(idx);
            Dispatcher.BeginInvoke(() =>
            {
                box.Focus();
                box.CaretIndex = box.Text.Length;
                box.BringIntoView();
            }, System.Windows.Threading.DispatcherPriority.Input);
        }
    }

    /// <summary>
    /// Relies on the layout from `make_row`: child 1 of a row is the field grid, and that grid's
    /// child 0 is the `TextBox`. Reordering children in `make_row` breaks this and every focus
    /// jump.
    /// </summary>
    private TextBox row_box(int i) =>
        (TextBox)((Grid)((Grid)spNames.Children[i]).Children[1]).Children[0];

    private Grid make_row(int i, bool isAddRow)
    {
        var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        row.Children.Add(new TextBlock
        {
            Text = isAddRow ? "" : (i + 1).ToString(),
            Foreground = (Brush)FindResource("TextFaint"),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        });

        var box = new TextBox { Text = isAddRow ? "" : _names[i], Padding = new Thickness(5), VerticalContentAlignment = VerticalAlignment.Center, MaxLength = 250 };
        if (isAddRow)
        {
            box.SetResourceReference(Control.BackgroundProperty, "DialogFooter");
        }

        var field = new Grid();
        Grid.SetColumn(field, 1);
        field.Children.Add(box);
        if (isAddRow)
        {
            field.Children.Add(new TextBlock
            {
                Text = "Add another…",
                Foreground = (Brush)FindResource("TextFaint"),
                IsHitTestVisible = false,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0)
            });
        }
        row.Children.Add(field);

        // `Hidden` rather than `Collapsed`, so the column keeps its width. The button is not shown
        // on the add row or when only one name exists.
        var remove = new Button
        {
            Style = (Style)FindResource("RowRemoveButton"),
            Visibility = isAddRow || _names.Count < 2 ? Visibility.Hidden : Visibility.Visible
        };
        // `i` is captured when the row is built. It stays correct because every change to the
        // number of names rebuilds all rows.
        remove.Click += (_, _) =>
        {
            _names.RemoveAt(i);
            if (_names.Count == 0)
            {
                _names.Add("");
            }
            rebuild_rows(Math.Min(i, _names.Count - 1));
        };

        Grid.SetColumn(remove, 2);
        row.Children.Add(remove);

        box.TextChanged += (_, _) =>
        {
            // The first character typed into the add row becomes a new name. The rebuild moves
            // focus to that row with the caret at its end, and a fresh add row appears below it.
            if (isAddRow)
            {
                if (box.Text.Length == 0)
                {
                    return;
                }
                _names.Add(box.Text);
                rebuild_rows(_names.Count - 1);
            }
            else
            {
                // Edits to a real row update `_names` in place without rebuilding, so the box
                // keeps focus while typing.
                _names[i] = box.Text;
                update_counts();
            }
        };

        box.PreviewKeyDown += (_, e) => OnRow_PreviewKeyDown(i, isAddRow, box, e);
        DataObject.AddPastingHandler(box, (_, e) => OnRow_Pasting(i, isAddRow, e));

        return row;
    }

    private void OnRow_PreviewKeyDown(int i, bool isAddRow, TextBox box, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            // Enter moves to the next row, including the add row; on the last row it does nothing.
            if (i + 1 < spNames.Children.Count)
            {
                row_box(i + 1).Focus();
            }
        }
        else if (e.Key == Key.Back && !isAddRow && box.Text.Length == 0 && _names.Count > 1)
        {
            e.Handled = true;
            _names.RemoveAt(i);
            rebuild_rows(Math.Max(0, i - 1));
        }
    }

    private void OnRow_Pasting(int i, bool isAddRow, DataObjectPastingEventArgs e)
    {
        if (e.DataObject.GetData(DataFormats.UnicodeText) is not string s)
        {
            return;
        }

        // A paste with no line break inside its trimmed text falls through to the normal paste.
        if (!s.Trim().Contains('\n'))
        {
            return;
        }

        e.CancelCommand();

        // Keeps each line's first tab-separated cell, trimmed. For example, a copied spreadsheet
        // block "A\tx\r\nB\ty" gives ["A", "B"], and `Trim` removes the `\r`.
        var pasted = s.Split('\n')
                      .Select(l => l.Split('\t')[0].Trim())
                      .Where(l => l.Length > 0).ToList();

        // Pasting into the add row appends to all non-blank names. Pasting into row i replaces
        // that row with the pasted lines, keeping the names before and after it.
        var kept = isAddRow
                    ? _names.Where(n => n.Trim().Length > 0).ToList()
                    : _names.Take(i).ToList();
        var rest = isAddRow ? new List<string>() : _names.Skip(i + 1).ToList();

        var all = kept.Concat(pasted).Concat(rest).ToList();
        // For example, 95 kept or following names plus 10 pasted give 105 names, so 5 are clipped
        // from the end.
        int clipped = Math.Max(0, all.Count - max_names);

        _names.Clear();
        _names.AddRange(all.Take(max_names));
        // Focus lands on the last pasted row, or on the last kept row if clipping cut the paste
        // short.
        rebuild_rows(Math.Min(kept.Count + pasted.Count, _names.Count) - 1);

        if (clipped > 0)
        {
            show_message($"{clipped} names were left off. The limit is {max_names} at a time.", sticky: true);
        }
    }

    private void OnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private async void OnCreate_Click(object sender, RoutedEventArgs e)
    {
        // Re-enabled only when an error leads to a rebuild, through `update_counts`.
        btnCreate.IsEnabled = false;
        // Kept from an earlier click that stopped part way, so the items made then are reported too.
        result_ids ??= new List<int>();

        try
        {
            // The list is snapshotted with `ToList` so that removing finished names from `_names`
            // inside the loop is allowed.
            foreach (string name in _names.Select(n => n.Trim()).Where(n => n.Length > 0).ToList())
            {
                Obj o = Obj.ObjFromType(result_ab.Item1);
                o.B = result_ab.Item2;
                o.D = name;
                // Items are created one at a time, in list order; a failure part way leaves the
                // earlier items created and out of the list, and the dialog stays open.
                Obj n = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)o.A, o.B, o.C, o.D, o.E);
                o.id = n.id;
                o.SystemAtts = n.SystemAtts;
                result_ids.Add(o.id);
                // The finished name is removed so that a retry does not create it again.
                _names.Remove(_names.First(x => x.Trim() == name));

                if (_rel != null)
                {
                    _rel.idC = o.id;
                    // The relation returned here replaces `_rel` and is the one used for the next
                    // item.
                    _rel = await Tools.AE.CreateRelAsync(_rel);
                }
            }
        }
        catch (Exception ex)
        {
            // At least one row must remain for `rebuild_rows`.
            if (_names.Count == 0) _names.Add("");
            rebuild_rows(0);
            show_message($"{result_ids.Count} made before an error stopped the rest: {ex.Message}", sticky: true);
            return;
        }

        // Setting `DialogResult` closes the dialog; the caller reads `result_ids` and `result_ab`.
        DialogResult = true;
    }

}
