/*
 * Runs a modal window that creates a new attribute set or edits an existing one. The static entry
 * points build the window and await LoadAsync, which fills the saved baseline of name,
 * description, members and usage; ModalDialog.Show then runs the window. Edits stay in memory
 * until Save: _members is compared with _savedMembers, and the text boxes with _savedName and
 * _savedDescription. Save checks the name, dry-runs each removal and the addition to word the
 * confirmations, and only then writes. Async button handlers go through Guard, whose _busy counter
 * blocks re-entry, keyboard moves, drops and closing while a call runs. Closing asks before
 * discarding unsaved changes unless a finished save or delete set _done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using System.Windows.Input;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Attributes;
using CustomChromeLibrary;
using Material.Icons;
using GongSolutions.Wpf.DragDrop;
using Material.Icons.WPF;
using DataAtt = Telbevex.Base.Objects.DataAtt;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    /// <summary>Create a set of attributes, or edit one.</summary>
    /// <remarks>
    ///   The name is not saved until the set is: a name change is committed with the
    ///   other changes, so backing out throws away the name as well as the members.
    /// </remarks>
    public partial class AttributeSetsWindow : CustomChromeWindow, IDropTarget
    {
        /// <summary>
        /// Used as the window title for a new set, and also as the title of the notice shown after
        /// a new set is made.
        /// </summary>
        private const string NewTitle = "New attribute set";

        /// <summary>
        /// Null for a new set; IsNew, LoadAsync, DeleteSetAsync and SaveAsync all branch on it.
        /// </summary>
        private readonly SetChoice _set;
        /// <summary>
        /// The folder a new set is filed into once it exists; EditAsync passes 0, and SaveNewAsync
        /// skips filing unless it is positive.
        /// </summary>
        private readonly int _folderId;
        /// <summary>
        /// May be null, as EditAsync passes it; SaveNewAsync then reads the tree for the project
        /// itself.
        /// </summary>
        private readonly AttributeFolderTree _tree;
        /// <summary>
        /// The working member list in the order the window shows it; every add, remove and move
        /// changes this list.
        /// </summary>
        private readonly List<DataAtt> _members = new();
        /// <summary>
        /// The members as loaded, left untouched during the edit, so the save can work out removed
        /// and added ids by set difference.
        /// </summary>
        private readonly List<DataAtt> _savedMembers = new();
        /// <summary>
        /// Kept index-for-index with _members: RemoveAt and MoveTo change both at the same index,
        /// and RenderMembers rebuilds the rows from the list.
        /// </summary>
        private readonly ObservableCollection<MemberRowItem> _memberRows = new();
        /// <summary>
        /// Grouped rows for the usage panel, cleared and refilled by each ShowUsage call.
        /// </summary>
        private readonly ObservableCollection<TypeRowItem> _usedOn = new();
        private string _savedName = "";
        private string _savedDescription = "";
        /// <summary>
        /// Whether the usage panel is open; ShowTypes keeps it false while there are no rows to
        /// show.
        /// </summary>
        private bool _usageOpen;
        /// <summary>
        /// A counter rather than a flag; SetBusy never lets it drop below zero.
        /// </summary>
        private int _busy;
        /// <summary>
        /// Set only after a successful save or delete, so the Closing handler lets the window go
        /// without the discard prompt.
        /// </summary>
        private bool _done;

        /// <summary>
        /// Falls back to 0 when no project is open.
        /// </summary>
        private int ProjectId => GeneralContext.projAE?.id ?? 0;
        private bool IsNew => _set == null;
        /// <summary>
        /// The title of this window's dialogs; the window's own Title shows the set's name when
        /// editing.
        /// </summary>
        private string WindowTitle => IsNew ? NewTitle : "Edit attribute set";

        /// <summary>The set to pick for the attribute: the one just made, else the one edited.</summary>
        public int SavedSetId { get; private set; }
        /// <summary>
        /// Set by DeleteSetAsync once the service accepts the delete; EditAsync passes it on to its
        /// caller.
        /// </summary>
        public bool Deleted { get; private set; }

        /// <summary>One row of the member list.</summary>
        /// <param name="Att">The attribute, so the rows can be sent back as they are.</param>
        /// <param name="Name">The attribute's name, where it can be sorted.</param>
        /// <param name="KindText">The attribute's kind, by its name, so kind sorts as text.</param>
        public sealed record MemberRowItem(DataAtt Att, string Name, string KindText);

        /// <summary>One object the set is used on, as its group header shows it.</summary>
        /// <param name="TemplateId">The Template the set is placed on.</param>
        /// <param name="TypeName">The Template's name, which a heading reads.</param>
        /// <param name="Tip">The labels the type uses, one to a line.</param>
        public sealed record TypeRowItem(int TemplateId, string TypeName, string Tip);

        /// <summary>
        /// Private, so the window is reached through NewAsync and EditAsync, which run LoadAsync
        /// before showing it.
        /// </summary>
        private AttributeSetsWindow(SetChoice set, int folderId, AttributeFolderTree tree)
        {
            InitializeComponent();

            // Owned by the main window, so WPF keeps it above that window.
            Owner = Application.Current.MainWindow;
            _set = set;
            _folderId = folderId;
            _tree = tree;
            // The saved name comes from the passed-in set and is not re-read; IsDirty and
            // WriteChangesAsync compare against it.
            _savedName = set?.Name ?? "";
            Title = IsNew ? NewTitle : set!.Name;

            btnDeleteSet.Visibility = IsNew ? Visibility.Collapsed : Visibility.Visible;
            lstMembers.ItemsSource = _memberRows;
            lstTypes.ItemsSource = _usedOn;
            // The window handles drops on the member list through its own IDropTarget methods,
            // which only accept reordering within that list.
            DragDrop.SetDropHandler(lstMembers, this);
            // Without a name there is nothing to save, and the fields say it is needed.
            lblSaveNeeds.Text = "Save needs a name and at least one attribute.";

            lstMembers.PreviewKeyDown += OnMembersKeyDown;
            // Each async button goes through Guard, so a click while another call runs is ignored
            // and any exception becomes an error dialog.
            btnDeleteSet.Click += async (_, _) => await Guard(DeleteSetAsync);
            btnAddMember.Click += async (_, _) => await Guard(AddMembersAsync);
            // The button on the empty panel runs the same add flow as the main add button.
            btnAddEmpty.Click += async (_, _) => await Guard(AddMembersAsync);
            btnUsage.Click += (_, _) => ShowTypes(!_usageOpen);
            btnSave.Click += async (_, _) => await Guard(SaveAsync);
            btnCancel.Click += (_, _) => Close();

            // UpdateButtons runs on every keystroke because Save's state depends on IsDirty, which
            // compares the current text.
            txtName.TextChanged += (_, _) =>
            {
                lblNameHint.Visibility = string.IsNullOrEmpty(txtName.Text) ? Visibility.Visible : Visibility.Collapsed;
                UpdateButtons();
            };
            txtDescription.TextChanged += (_, _) =>
            {
                lblDescriptionHint.Visibility = string.IsNullOrEmpty(txtDescription.Text) ? Visibility.Visible : Visibility.Collapsed;
                UpdateButtons();
            };

            // Escape closes only when idle, and Close still passes through the Closing handler and
            // its discard prompt.
            PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape && _busy == 0) { e.Handled = true; Close(); }
            };
            // The order matters: SaveAsync and DeleteSetAsync call Close while still inside Guard,
            // so _done has to be checked before the busy test, or their own close would be
            // cancelled.
            Closing += (_, e) =>
            {
                if (_done) return;
                if (_busy > 0) { e.Cancel = true; return; }
                if (IsDirty && !AttributeSetMessageWindow.Confirm(
                        WindowTitle,
                        AttributeSetText.DiscardConfirm(IsNew),
                        "Discard")) e.Cancel = true;
            };
            Loaded += (_, _) =>
            {
                txtName.Focus();
                // Puts the caret after any loaded name so typing extends it.
                txtName.CaretIndex = txtName.Text?.Length ?? 0;
            };
        }

        /// <summary>Make a set. Returns the new set, or 0 when nothing was made.</summary>
        public static async Task<int> NewAsync(int folderId, AttributeFolderTree tree)
        {
            // A new set has nothing to read, so LoadAsync only draws the empty state and returns
            // true.
            var w = new AttributeSetsWindow(null, folderId, tree);
            if (!await w.LoadAsync()) return 0;
            ModalDialog.Show(w);
            // Stays 0 when the window closed without a save; SaveNewAsync sets it as soon as the
            // set is created, so a save with reported problems still returns the new id.
            return w.SavedSetId;
        }

        /// <summary>Edit a set. Returns true when it was saved or deleted.</summary>
        public static async Task<bool> EditAsync(int setId)
        {
            SetChoice set;
            try
            {
                // The list names the set, which the edit needs, so look it up.
                set = (await AttributeSets.ListAsync(GeneralContext.projAE?.id ?? 0))
                    .FirstOrDefault(s => s.Id == setId);
            }
            catch (Exception ex)
            {
                Display2.ErrorDialog("Edit attribute set", ex.Message);
                return false;
            }
            if (set == null)
            {
                Display2.MessageDialog("Edit attribute set", "The set could not be found. It may have been deleted.");
                return false;
            }

            // No folder and no tree, since only SaveNewAsync uses them.
            var w = new AttributeSetsWindow(set, 0, null);
            if (!await w.LoadAsync()) return false;
            ModalDialog.Show(w);
            // WriteChangesAsync sets SavedSetId once it starts writing, so a save that only partly
            // succeeded still reports true.
            return w.SavedSetId > 0 || w.Deleted;
        }

        /// <summary>
        /// Returns false when the members or the description cannot be read, and the callers then
        /// do not show the window. A failure reading usage does not stop the load: the usage area
        /// is reset and says it could not be read.
        /// </summary>
        private async Task<bool> LoadAsync()
        {
            if (_set == null)
            {
                RenderMembers();
                ShowUsage(null);
                UpdateButtons();
                return true;
            }

            try
            {
                // The baseline is read first and then copied into _members, so both start with the
                // same ids in the same order and IsDirty starts false.
                _savedMembers.AddRange(await AttributeSets.MembersAsync(_set.Id, _set.Name));
                _savedDescription = await AttributeSets.GetDescriptionAsync(_set.Id);
            }
            catch (Exception ex)
            {
                Display2.ErrorDialog("Edit attribute set", ex.Message);
                return false;
            }

            _members.AddRange(_savedMembers);
            // Setting the text fires the TextChanged handlers, which update the hints and the Save
            // button.
            txtName.Text = _savedName;
            txtDescription.Text = _savedDescription;
            RenderMembers();
            try { ShowUsage(await AttributeSets.UsageAsync(_set.Id)); }
            catch (Exception) { ShowUsage(null); lblUsage.Text = "Could not read where the set is used."; }
            UpdateButtons();
            return true;
        }

        private static string KindText(DataAtt da) => AttributeKindRules.Name(da.C);

        // ---------------------------------------------------------------- rendering

        private void RenderMembers()
        {
            // A full rebuild: the rows are cleared and one row is made per member, then the
            // empty-state panels are updated.
            _memberRows.Clear();
            foreach (var da in _members)
                _memberRows.Add(new MemberRowItem(da, da.D ?? "", KindText(da)));
            ShowEmpty();
        }

        private void ShowEmpty()
        {
            // With no members, the list is hidden and the empty panel and its add button are shown
            // instead.
            var empty = _members.Count == 0;
            svMembers.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
            pnlEmpty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
            btnAddEmpty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        }

        // ---------------------------------------------------------------- usage

        private void ShowUsage(AttributeSetUsage usage)
        {
            _usedOn.Clear();

            // A null usage counts as none: both counts become 0.
            var types = usage?.Types ?? 0;
            var placements = usage?.Placements ?? 0;
            // The set counts as used only when both counts are positive.
            var used = placements > 0 && types > 0;

            // When used, the plain line is hidden and the same text moves onto the usage button
            // with a note that Save asks first; when not used, the line shows and the button is
            // hidden.
            lblUsage.Text = used ? "" : AttributeSetText.UsageLine(types, placements);
            lblUsage.Visibility = used ? Visibility.Collapsed : Visibility.Visible;
            lblUsageLink.Text = AttributeSetText.UsageLine(types, placements);
            lblUsageAsks.Text = "· Save asks before it changes them.";
            btnUsage.Visibility = lblUsageAsks.Visibility = used ? Visibility.Visible : Visibility.Collapsed;
            // Gives the usage button the usage text as its accessible name.
            AutomationPropertiesName(btnUsage, lblUsageLink.Text);

            // A set still placed on something can not be deleted, so the button is shut off
            // here, where the user can see why, rather than letting them reach a button that can not work.
            btnDeleteSet.IsEnabled = !used;
            btnDeleteSet.ToolTip = used ? AttributeSetText.DeleteSetOffTip(types) : null;

            if (usage != null)
            {
                // Placements are grouped by AttributeSetText.GroupUsedOn, and each group becomes
                // one row whose labels are joined into its tooltip.
                foreach (var g in AttributeSetText.GroupUsedOn(
                             usage.Rows.Select(p => new AttributeSetText.UsedOnPlacement(
                                 p.TemplateId, p.TypeName, p.Label, p.Comments, p.CommentCount, p.Section))))
                    _usedOn.Add(new TypeRowItem(g.TemplateId, g.TypeName, AttributeSetText.TypeLabelsTip(g.Labels)));
            }
            // After a refresh the panel stays open only if it was open and the set is still used.
            ShowTypes(_usageOpen && used);
        }

        private static void AutomationPropertiesName(DependencyObject d, string name)
            => AutomationProperties.SetName(d, name);

        private void ShowTypes(bool open)
        {
            // The panel can only be open when it has rows, so the chevron never points down at an
            // empty panel.
            _usageOpen = open && _usedOn.Count > 0;
            svTypes.Visibility = _usageOpen ? Visibility.Visible : Visibility.Collapsed;
            icoUsage.Kind = _usageOpen ? MaterialIconKind.ChevronDown : MaterialIconKind.ChevronRight;
        }

        // ---------------------------------------------------------------- saving

        /// <summary>True when anything would be lost by closing.</summary>
        private bool IsDirty =>
            (txtName.Text ?? "").Trim() != _savedName
            || (txtDescription.Text ?? "") != _savedDescription
            || !_members.Select(m => m.id).SequenceEqual(_savedMembers.Select(m => m.id));

        private async Task Guard(Func<Task> action)
        {
            // A second action while one runs is dropped, not queued.
            if (_busy > 0) return;
            SetBusy(true);
            // Busy is switched off in finally, so a failed call leaves the window usable again.
            try { await action(); }
            catch (Exception ex) { Display2.ErrorDialog(WindowTitle, ex.Message); }
            finally { SetBusy(false); }
        }

        private void SetBusy(bool on)
        {
            // Clamped at zero, so an extra "off" call cannot leave the counter negative.
            _busy = Math.Max(0, _busy + (on ? 1 : -1));
            busyOverlay.Visibility = _busy > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Only the member list is disabled; the buttons stay enabled, but Guard ignores their
            // clicks while busy.
            lstMembers.IsEnabled = _busy == 0;
        }

        private void UpdateButtons()
        {
            var hasName = (txtName.Text ?? "").Trim().Length > 0;
            var hasMembers = _members.Count > 0;
            // IsDirty compares the trimmed name, the untrimmed description and the member ids in
            // order, so for an existing set a reorder alone enables Save; a new set needs only a
            // name and members.
            btnSave.IsEnabled = hasName && hasMembers && (IsNew || IsDirty);
            // The hint shows whenever the name or the members are missing, whatever IsDirty says.
            lblSaveNeeds.Visibility = hasName && hasMembers ? Visibility.Collapsed : Visibility.Visible;
        }

        // ---------------------------------------------------------------- members

        private async Task AddMembersAsync()
        {
            // Tuples whose Item1 is filtered down to DataAtt entries and whose Item3 becomes the
            // chooser's sequence value.
            var Db = await Tools.AE.GetAttributes2Async();

            // Ids already in the window are never offered again.
            var inWindow = _members.Select(m => m.id).ToHashSet();

            // Attributes removed from the set just now still carry it until Save runs;
            // they are offered again all the same.
            var leaving = _savedMembers.Select(m => m.id).Where(id => !inWindow.Contains(id)).ToHashSet();

            // An attribute is offered when it is not in the window, has no SetId or is being
            // removed from this set, is not a shadow and is a plain kind. When one id appears more
            // than once, only its first tuple is kept.
            var loose = Db
                .Where(t => t.Item1 is DataAtt a
                            && !inWindow.Contains(a.id)
                            && ((a.SetId ?? 0) == 0 || leaving.Contains(a.id))
                            && !a.IsShadow()
                            && IsPlainAttribute(a))
                .GroupBy(t => t.Item1.id).Select(g => g.First())
                .Select(t => (a: (DataAtt)t.Item1, seq: t.Item3))
                .ToList();

            // Attributes that are a shadow's children are not offered.
            var shadowIds = (await AttributeSets.ShadowChildIdsAsync(loose.Select(a => a.a.id))).ToHashSet();
            // Shadow children are filtered only after the list is built, because the service is
            // asked about the candidate ids.
            loose = loose.Where(a => !shadowIds.Contains(a.a.id)).ToList();

            // With nothing to offer, say why.
            if (loose.Count == 0)
            {
                // Shown when the filters leave nothing to offer.
                Display2.MessageDialog(
                    "Add attributes",
                    "Every attribute is already in a set.");
                return;
            }

            var newName = (txtName.Text ?? "").Trim();
            // The chooser's heading uses the trimmed name, or a generic heading while the name is
            // empty.
            var pick = new AttributeChooser(loose, newName.Length > 0
                ? $"Add to '{newName}':"
                : "Add to the new set:");
            // Anything but true, such as cancel, leaves the members unchanged.
            if (ModalDialog.Show(pick) != true) return;

            // D values are compared case-insensitively against the current members and against
            // earlier picks. With "Width" already in the set, a chosen "width" is skipped and
            // listed, and of two picks sharing a D only the first is added.
            var taken = new HashSet<string>(_members.Select(m => m.D ?? ""), StringComparer.OrdinalIgnoreCase);
            var duplicates = new List<string>();
            // The index where new rows start, used to select and scroll to the first added row.
            var firstAdded = _members.Count;
            foreach (var chosen in pick.Chosen)
            {
                if (!taken.Add(chosen.D ?? ""))
                {
                    duplicates.Add(chosen.D ?? "");
                    continue;
                }
                _members.Add(chosen);
            }

            RenderMembers();
            UpdateButtons();
            // Skipped when every pick was a duplicate.
            if (firstAdded < _members.Count)
            {
                lstMembers.SelectedIndex = firstAdded;
                lstMembers.ScrollIntoView(_memberRows[firstAdded]);
            }
            if (duplicates.Count > 0)
                Display2.MessageDialog("Add attributes",
                    "A set cannot hold two attributes with the same name. Not added: "
                    + string.Join(", ", duplicates) + ".");
        }

        /// <summary>
        /// Template blocks and section headers are never offered as members.
        /// </summary>
        private static bool IsPlainAttribute(DataAtt a) => a.C switch
        {
            DataAtt.DataTypes.TextBlock or
            DataAtt.DataTypes.ImageBlock or
            DataAtt.DataTypes.AttachmentBlock or
            DataAtt.DataTypes.HyperlinkBlock or
            DataAtt.DataTypes.SectionHeader => false,
            _ => true
        };

        private void RemoveRow_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf gives -1 for an unknown row, which RemoveAt ignores.
            if ((sender as FrameworkElement)?.DataContext is MemberRowItem row)
                RemoveAt(_memberRows.IndexOf(row));
        }

        private void OnMembersKeyDown(object sender, KeyEventArgs e)
        {
            if (_busy > 0) return;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+Up
            // and Alt+Down need this unwrapping.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var alt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            var index = lstMembers.SelectedIndex;

            // Delete without Alt removes the selected row.
            if (key == Key.Delete && !alt && index >= 0)
            {
                RemoveAt(index);
                e.Handled = true;
                return;
            }
            if (alt && (key == Key.Up || key == Key.Down) && index >= 0)
            {
                // MoveTo ignores a target outside the list, so Alt+Up on the first row does
                // nothing, but the key is still marked handled.
                MoveTo(index, key == Key.Up ? index - 1 : index + 1);
                e.Handled = true;
            }
        }

        private void RemoveAt(int i)
        {
            // Out-of-range indexes, including -1 from a missing row, are ignored.
            if (i < 0 || i >= _members.Count) return;
            _members.RemoveAt(i);
            _memberRows.RemoveAt(i);
            ShowEmpty();
            UpdateButtons();
            // When the list empties, focus goes to the empty panel's add button; otherwise to the
            // row now at that index, or to the new last row. With 3 members, removing index 2
            // selects Math.Min(2, 1) = 1.
            if (_members.Count == 0) { btnAddEmpty.Focus(); return; }
            var next = Math.Min(i, _members.Count - 1);
            lstMembers.SelectedIndex = next;
            FocusRow(next);
        }

        private void MoveTo(int from, int to)
        {
            // Out-of-range or same-position moves do nothing, so the list and the rows never
            // diverge.
            if (from < 0 || from >= _members.Count || to < 0 || to >= _members.Count || from == to) return;
            var da = _members[from];
            _members.RemoveAt(from);
            _members.Insert(to, da);
            // ObservableCollection.Move keeps the same row object and raises a single move
            // notification.
            _memberRows.Move(from, to);
            lstMembers.SelectedIndex = to;
            FocusRow(to);
            // Order counts in IsDirty, so a move can enable Save.
            UpdateButtons();
        }

        /// <summary>Put the focus, and the selection, on the row that moved.</summary>
        private void FocusRow(int index)
        {
            // Forces layout so the moved row has a container; otherwise ContainerFromIndex may
            // return null and the focus would not move.
            lstMembers.UpdateLayout();
            if (lstMembers.ItemContainerGenerator.ContainerFromIndex(index) is ListViewItem item)
            {
                item.Focus();
                item.BringIntoView();
            }
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Starts refused; only member rows dragged from this same list are accepted, and only
            // while idle.
            dropInfo.Effects = DragDropEffects.None;
            if (_busy > 0 || dropInfo.Data is not MemberRowItem) return;
            if (!ReferenceEquals(dropInfo.DragInfo?.VisualSource, lstMembers)) return;
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (_busy > 0 || dropInfo.Data is not MemberRowItem row) return;
            var from = _memberRows.IndexOf(row);
            // InsertIndex counts gaps in the list before the row leaves it; when dragging down,
            // removing the row first shifts the gap back by one. From 1 to insert index 4 gives to
            // = 3, then the result is clamped to the last index.
            var to = dropInfo.InsertIndex;
            if (from < 0) return;
            if (to > from) to--;
            MoveTo(from, Math.Clamp(to, 0, _members.Count - 1));
        }

        // ---------------------------------------------------------------- save / delete

        private async Task SaveAsync()
        {
            // Trimmed here, as in IsDirty and UpdateButtons.
            var name = (txtName.Text ?? "").Trim();
            if (name.Length == 0)
            {
                Display2.MessageDialog(WindowTitle, "Give the set a name.");
                return;
            }

            // Check the name against the project's other sets.
            var existing = await AttributeSets.ListAsync(ProjectId);
            // The list is read fresh at save time, and the check gets this set's id, or 0 for a
            // new set.
            if (AttributeSets.NameTaken(existing, name, _set?.Id ?? 0))
            {
                Display2.MessageDialog(WindowTitle, $"There is already a set called '{name}'.");
                return;
            }

            // The description is saved as typed, untrimmed, matching IsDirty.
            var description = txtDescription.Text ?? "";

            bool saved;
            if (IsNew) saved = await SaveNewAsync(name, description);
            else saved = await SaveChangesAsync(_set!, name, description);
            // False when the user declined a confirmation or a dry run was refused; the window
            // then stays open with the edits intact.
            if (!saved) return;

            // _done is set before Close so the Closing handler lets the window go.
            _done = true;
            Close();
        }

        private async Task<bool> SaveNewAsync(string name, string description)
        {
            // Only the creation can fail the whole save: a non-positive id throws, Guard shows it,
            // and the window stays open.
            var id = await AttributeSets.CreateAsync(ProjectId, name);
            if (id <= 0) throw new InvalidOperationException("The set could not be made.");
            // Set straight after creation so the caller learns of the new set even when later
            // steps only report problems.
            SavedSetId = id;

            var problems = new List<string>();

            // The description and the folder are best-effort: the set exists, so a failure
            // here is reported rather than thrown.
            try { if (description.Length > 0) await AttributeSets.SetDescriptionAsync(id, description); }
            catch (Exception ex) { problems.Add("The description could not be saved. " + ex.Message); }

            // A folder id of 0 means the set is not filed.
            if (_folderId > 0)
            {
                try
                {
                    var tree = _tree ?? await AttributeFolders.ReadAsync(ProjectId);
                    await AttributeFolders.FileAsync(tree, _folderId, id);
                }
                catch (Exception ex)
                {
                    problems.Add("The set could not be put in the folder. " + ex.Message);
                }
            }

            // All members go in one Add call in window order; a refusal or an exception becomes a
            // reported problem, since the set already exists.
            if (_members.Count > 0)
            {
                try
                {
                    var result = await AttributeSets.ChangeAsync(new AttributeSetChangeInput(
                        id, AttributeSetChangeModes.Add, _members.Select(m => m.id).ToList(), 0, null, false));
                    if (result.Refusal != null)
                    {
                        problems.Add(result.Refusal);
                    }
                    else
                    {
                        // The members are shown under the set now, so they leave the folders
                        // they were filed in.
                        foreach (var m in _members)
                            await AttributeFolders.UnfileAsync(m.id);
                        if (result.Warning != null) problems.Add(result.Warning);
                    }
                }
                catch (Exception ex) { problems.Add("The attributes could not be added to the set. " + ex.Message); }
            }

            // Every problem is shown in one notice after the set is made; true is returned either
            // way, so the window closes.
            if (problems.Count > 0)
                AttributeSetMessageWindow.Notice(NewTitle, "The set '" + name + "' was made.\n\n"
                    + string.Join("\n\n", problems));
            return true;
        }

        private async Task<bool> SaveChangesAsync(SetChoice set, string name, string description)
        {
            // Removed keeps the baseline order and added keeps the window order. Saved {1, 2, 3}
            // with the window showing [3, 4] gives removed [1, 2] and added [4].
            var inWindow = _members.Select(m => m.id).ToHashSet();
            var saved = _savedMembers.Select(m => m.id).ToHashSet();
            var removed = _savedMembers.Where(m => !inWindow.Contains(m.id)).ToList();
            var added = _members.Where(m => !saved.Contains(m.id)).ToList();

            // Each removal is checked in a dry run first; the result drives the
            // confirmation's wording. A refused removal stops the whole save.
            var removals = new List<(DataAtt Att, AttributeSetChangeInput Input)>();
            // Every removal is dry-run one at a time, and nothing is written until every check has
            // passed.
            foreach (var da in removed)
            {
                var req = new AttributeSetChangeInput(set.Id, AttributeSetChangeModes.Remove, new List<int> { da.id }, 0, null, false);
                // The with expression copies the request and sets only DryRun, so the real request
                // stays unchanged for later.
                var check = await AttributeSets.ChangeAsync(req with { DryRun = true });
                if (check.Refusal != null)
                {
                    AttributeSetMessageWindow.Notice("Remove from set", check.Refusal);
                    return false;
                }
                // A confirmation is shown only when the dry run reports placements; declining
                // cancels the whole save before anything is written.
                if (check.Placements > 0 && !AttributeSetMessageWindow.Confirm(
                        "Remove from set",
                        AttributeSetText.RemoveConfirm(name, da.D ?? "", check.Types, check.Placements, check.RowsRemoved, check.ValuesToArchive),
                        "Remove"))
                    return false;
                // The real request is kept so WriteChangesAsync can apply it unchanged.
                removals.Add((da, req));
            }

            AttributeSetChangeInput addition = null;
            if (added.Count > 0)
            {
                // One member can be removed and another added in a single edit: the removal
                // is applied first, so the count that counts for the add is the members as
                // the database will see them.
                addition = new AttributeSetChangeInput(
                    set.Id, AttributeSetChangeModes.Add, added.Select(a => a.id).ToList(),
                    _savedMembers.Count - removed.Count, null, false);
                // Dry-run of the addition, after every removal has been checked.
                var check = await AttributeSets.ChangeAsync(addition with { DryRun = true });
                if (check.Refusal != null)
                {
                    AttributeSetMessageWindow.Notice("Add attributes", check.Refusal);
                    return false;
                }
                if (check.Placements > 0 && !AttributeSetMessageWindow.Confirm(
                        "Add attributes",
                        AttributeSetText.AddConfirm(name, added.Select(a => a.D ?? "").ToList(),
                            check.Types, check.Placements, check.RowsAdded, check.CopiesToMake, check.LooseTypes),
                        "Add"))
                    return false;
            }

            var problems = new List<string>();
            try { await WriteChangesAsync(set, name, description, removals, addition, added, inWindow, problems); }
            catch (Exception ex)
            {
                // Once something has been written, throwing would hide it; report the
                // failure instead.
                if (SavedSetId == 0) throw;
                problems.Add("Not everything was saved. " + ex.Message);
            }

            if (problems.Count > 0)
                AttributeSetMessageWindow.Notice("Edit attribute set", string.Join("\n\n", problems));
            // True even when problems were reported, so the window closes over what was saved.
            return true;
        }

        private async Task WriteChangesAsync(SetChoice set, string name, string description,
            List<(DataAtt Att, AttributeSetChangeInput Input)> removals, AttributeSetChangeInput addition,
            List<DataAtt> added, HashSet<int> inWindow, List<string> problems)
        {
            // The name and description are written first, each only when it changed; the rename is
            // given both the old and the new name.
            if (name != _savedName)
            {
                await AttributeSets.RenameAsync(set.Id, _savedName, name);
                SavedSetId = set.Id;
            }
            if (description != _savedDescription)
            {
                await AttributeSets.SetDescriptionAsync(set.Id, description);
                SavedSetId = set.Id;
            }
            // From here on something may have been written, so the caller must be told the
            // set changed.
            SavedSetId = set.Id;

            // Removals are applied one by one; a refusal at this point is recorded and the rest
            // still run.
            foreach (var (da, input) in removals)
            {
                var result = await AttributeSets.ChangeAsync(input);
                if (result.Refusal != null) { problems.Add(result.Refusal); continue; }
                // Out of the set, the attribute is filed in the folder the set is in.
                await FileWhereTheSetIsAsync(set.Id, da.id);
                // Warnings are reported only for removals that went through.
                if (result.Warning != null) problems.Add(result.Warning);
            }

            if (addition != null)
            {
                // The addition runs after every removal, matching the member count it was built
                // with.
                var result = await AttributeSets.ChangeAsync(addition);
                if (result.Refusal != null) { problems.Add(result.Refusal); }
                else
                {
                    // In a set now, so it is the set's to show, rather than sitting where it
                    // was taken from.
                    foreach (var a in added)
                        await AttributeFolders.UnfileAsync(a.id);
                    // A warning is reported alongside an add that went through.
                    if (result.Warning != null) problems.Add(result.Warning);
                }
            }

            // Put the members in the order the window shows; members the window did not
            // know of go last.
            var left = (await AttributeSets.MembersAsync(set.Id, name)).Select(m => m.id).ToList();
            // Members are read back after the writes. The window's ids that survive come first,
            // then ids never shown in the window: window [4, 3] with read-back [3, 4, 7] gives [4,
            // 3, 7].
            var leftSet = left.ToHashSet();
            var order = _members.Select(m => m.id).Where(leftSet.Contains)
                .Concat(left.Where(id => !inWindow.Contains(id))).ToList();
            // No resequence call when the order already matches.
            if (!order.SequenceEqual(left))
            {
                var result = await AttributeSets.ResequenceAsync(set.Id, order);
                // A refused resequence is reported, but the rest of the save stands.
                if (result.Refusal != null) problems.Add(result.Refusal);
            }
        }

        // An attribute taken out of a set is filed in the folder the set is filed in.
        // A failure here costs nothing, so it is not reported.
        private async Task FileWhereTheSetIsAsync(int setId, int attributeId)
        {
            // Any exception in the lookup or the refiling is swallowed.
            try
            {
                var rel = await Tools.AE.GetRelMatchesAsync(
                    (int)Telbevex.Base.Rel.RelTypes.AttributeViewFolders, 0, 0, setId);
                // The first match's idP is taken as the folder, and 0 when nothing matches.
                var folderId = rel?.FirstOrDefault()?.idP ?? 0;

                // Nothing to do when the set is in no folder, or sits at the project root.
                if (folderId <= 0 || folderId == ProjectId) return;

                // The attribute is unfiled first and then linked to the folder at that folder's
                // next sequence, so it lands at the end.
                await AttributeFolders.UnfileAsync(attributeId);
                await Tools.AE.CreateRelAsync(
                    folderId, attributeId, Telbevex.Base.Rel.RelTypes.AttributeViewFolders,
                    0, 0, await Tools.AE.GetRelNextSequenceAsync((int)Telbevex.Base.Rel.RelTypes.AttributeViewFolders, folderId));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// One line per placement, shaped "type · label", with "(no label)" when the label is
        /// blank.
        /// </summary>
        private static List<string> PlacementRows(IEnumerable<AttributeSetPlacementInfo> rows)
            => rows.Select(r => $"{r.TypeName} · {(string.IsNullOrWhiteSpace(r.Label) ? "(no label)" : r.Label)}")
                   .ToList();

        private async Task DeleteSetAsync()
        {
            // A new set has nothing to delete, and its delete button is hidden anyway.
            if (_set == null) return;

            // The set may have been put on an object since it was opened, so check again;
            // the service checks again too, and is what actually enforces it.
            var usage = await AttributeSets.UsageAsync(_set.Id);
            // The fresh usage also refreshes the panel and the delete button's state.
            ShowUsage(usage);
            if (usage.Placements > 0)
            {
                AttributeSetMessageWindow.Notice(
                    "Delete attribute set", AttributeSetText.DeleteRefusal(usage.Types, PlacementRows(usage.Rows)));
                return;
            }

            // The confirmation counts the saved members, not the working list.
            if (!AttributeSetMessageWindow.Confirm(
                    "Delete attribute set",
                    AttributeSetText.DeleteConfirm(_savedName, _savedMembers.Count),
                    "Delete")) return;

            AttributeSetChangeResult result;
            try
            {
                // An InvalidOperationException becomes a notice; any other exception goes on to
                // Guard's error dialog.
                result = await AttributeSets.DeleteAsync(_set.Id);
            }
            catch (InvalidOperationException ex)
            {
                AttributeSetMessageWindow.Notice(
                    "Delete attribute set", AttributeSetText.RefusalSentence(ex.Message, "The set could not be deleted."));
                return;
            }
            if (result.Refusal != null)
            {
                // A refusal shows the placements the service returned with it.
                AttributeSetMessageWindow.Notice(
                    "Delete attribute set", AttributeSetText.DeleteRefusal(result.Types, PlacementRows(result.Placed)));
                return;
            }
            // Deleted and _done are set before Close, so the window closes without the discard
            // prompt and EditAsync reports a change.
            Deleted = true;
            _done = true;
            Close();
        }
    }
}
