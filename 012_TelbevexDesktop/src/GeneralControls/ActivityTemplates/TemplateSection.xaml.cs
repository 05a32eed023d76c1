/*
 * Runs one section of an activity template designer: it holds the section's view model, keeps the
 * ListView selection mirrored into fields, and routes mouse and keyboard input on the header and
 * the rows to context menus, rename, move, remove and paste actions. Init has to run before the
 * handlers, since it creates the menu and the view model they read. Each edit changes the view
 * model's rows and then calls RaiseDesignChanged, which looks up the enclosing TemplateDesigner
 * and tells it the sections changed. GetFinalSortedAtts turns the section back into a flat list
 * with the header entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions;
using Telbevex.Desktop.ProjectControl;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using Telbevex.WpfInterop;
using Menu = Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions.Menu;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
    /// <summary>
    /// Interaction logic for TemplateSection.xaml
    /// </summary>
    public partial class TemplateSection : UserControl
    {
        private List<DataAtt> _atts { get; set; }

        private FrameworkElement _parentElement;
        /// <summary>
        /// Set together by UpdateButtonVisibilities; RemoveSection reads _isOnlySection to refuse
        /// removing the sole remaining section.
        /// </summary>
        public bool _isFirstSection;
        public bool _isOnlySection;
        public bool _isLastSection;

        private bool _isTemplateEdit;

        private Menu _menu;

        /// <summary>
        /// Mirrors of the ListView selection kept by OnLvw_SelectionChanged; both are null whenever
        /// nothing is selected.
        /// </summary>
        private Obj                _selected;
        public List<Obj>           _selecteds { get; private set; }
        public TemplateSection_VM  _vm;
        /// <summary>
        /// Header entry handed to Init, or created on the first GetFinalSortedAtts call; it carries
        /// the section's header text, PDF exclusion and column count when the section is flattened.
        /// </summary>
        private DataAtt            _headerAtt;

        public event EventHandler RemoveThisSection;

        /// <summary>
        /// Only wires event handlers; the data arrives later through Init.
        /// </summary>
        public TemplateSection()
        {
            InitializeComponent();
            btnMenu.Click          += (s, e) => OpenSectionMenu(btnMenu, false);
            lvw.MouseRightButtonUp += OnLvw_MouseRightButtonUp;
            lvw.SelectionChanged   += OnLvw_SelectionChanged;
            lvw.PreviewKeyDown     += OnLvw_PreviewKeyDown;
            bdHeader.KeyDown       += OnHeader_KeyDown;
            // Gives the header keyboard focus on click so that OnHeader_KeyDown receives the keys
            // that follow.
            bdHeader.MouseLeftButtonDown += (s, e) => bdHeader.Focus();
            txtRename.PreviewKeyDown     += OnTxtRename_PreviewKeyDown;
        }

        /// <summary>
        /// May be called again: the menu is kept by the ??= below, but a fresh view model replaces
        /// the old one on each call. With no headerAtt, the section starts included in the PDF with
        /// 0 columns.
        /// </summary>
        public void Init(FrameworkElement parentElement, List<DataAtt> atts, string sectionName, bool isTemplateEdit, int template_id, DataAtt headerAtt = null,
            IReadOnlyDictionary<int, Telbevex.Desktop.ProjectControl.Attributes.AttributeSetDef> setDefs = null)
        {
            _atts           = atts;
            _headerAtt      = headerAtt;
            _isTemplateEdit = isTemplateEdit;
            _parentElement  = parentElement;
            _menu           ??= new Menu(this);
            _vm             = new TemplateSection_VM(sectionName, template_id, atts,
                excludeFromPdf: headerAtt?.IsExcludedFromPdf() ?? false,
                columns: headerAtt?.SectionColumns() ?? 0,
                setDefs: setDefs);
            // Only Columns and ExcludeFromPdf changes are forwarded to the designer here; a header
            // rename reports itself in OnTxtRename_PreviewKeyDown.
            _vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName is nameof(TemplateSection_VM.Columns)
                                    or nameof(TemplateSection_VM.ExcludeFromPdf))
                    RaiseDesignChanged();
            };
            DataContext         = _vm;
        }

        /// <summary>
        /// Builds the list that represents this section: the header entry first, then the view
        /// model's rows flattened. The header object is updated in place on every call, so repeated
        /// calls return the same header instance with current values; for example header "Intake"
        /// with 2 columns yields [header(D="Intake", columns 2), ...FlatRows()].
        /// </summary>
        public List<DataAtt> GetFinalSortedAtts()
        {
            var atts = new List<DataAtt>();

            // Header always first
            _headerAtt ??= new DataAtt { C = DataAtt.DataTypes.SectionHeader, E = DataAtt.Category.ActivityTemplate };
            // Written on every call so the saved header reflects edits made since Init, not the
            // values it was created with.
            _headerAtt.D = _vm.Header;
            _headerAtt.SetExcludedFromPdf(_vm.ExcludeFromPdf);
            _headerAtt.SetSectionColumns(_vm.Columns);
            atts.Add(_headerAtt);

            // Flatten the tree: meta -> its shadows -> next meta. A placement is just
            // its meta with more entries, so re-placing a section writes a section shape.
            atts.AddRange(_vm.FlatRows());

            return atts;
        }
        /// <summary>
        /// Passes null as the event arguments, so subscribers get only the sender.
        /// </summary>
        public void RaiseRemoveThisSectionEvent() => RemoveThisSection?.Invoke(this, null);
        /// <summary>
        /// Does nothing for the only section; otherwise it just raises RemoveThisSection and leaves
        /// the actual removal to whoever subscribed.
        /// </summary>
        public void RemoveSection()
        {
            if (_isOnlySection)
                return;

            RaiseRemoveThisSectionEvent();
        }
        public void FocusHeader()
        {
            // Queued at Input priority so it runs after pending layout and render work, when the
            // header has its final position to scroll to.
            bdHeader.Dispatcher.BeginInvoke(() => { bdHeader.BringIntoView(); bdHeader.Focus(); }, System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// Only stores the three flags; nothing here changes any visibility directly.
        /// </summary>
        public void UpdateButtonVisibilities(bool isFirstSection, bool isOnlySection, bool isLastSection)
        {
            _isFirstSection     = isFirstSection;
            _isOnlySection      = isOnlySection;
            _isLastSection      = isLastSection;
        }
        /// <summary>
        /// Resolved through the visual tree on every access; when it yields null,
        /// RaiseDesignChanged does nothing and MoveSection, PlaceAgain and PasteSteps return early.
        /// </summary>
        private TemplateDesigner Designer => (TemplateDesigner)VisualTreeHelpers.GetDependencyObjectFromVisualTree(this, typeof(TemplateDesigner));
        public void RaiseDesignChanged() => Designer?.RaiseSectionsChanged();

        #region Section ListView
        /// <summary>
        /// The primary SelectedItem becomes _selected, while _selecteds gets every selected row's
        /// da in SelectedItems order, so a multi-selection of three rows gives a list of three.
        /// </summary>
        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvw.SelectedItem == null)
            {
                _selected = null;
                _selecteds = null;
                return;
            }

            _selected = ((AttributeListItem_VM)lvw.SelectedItem).da;
            _selecteds = [];

            foreach (AttributeListItem_VM item in lvw.SelectedItems)
                _selecteds.Add(item.da);
        }
        /// <summary>
        /// Collects the selected rows and their da objects (both lists empty when nothing is
        /// selected) and lets the menu decide through PrepForPopupAsync whether it has anything to
        /// show. A keyboard call anchors the menu below the target; a mouse call opens it at the
        /// pointer.
        /// </summary>
        public async void OpenSectionMenu(FrameworkElement target, bool fromKeyboard)
        {
            var items = new List<AttributeListItem_VM>();
            var objs  = new List<Obj>();

            if (lvw.SelectedItems != null)
            {
                foreach (AttributeListItem_VM a in lvw.SelectedItems)
                {
                    items.Add(a);
                    objs.Add(a.da);
                }
            }

            if (await _menu.PrepForPopupAsync(objs, items))
            {
                _menu.PlacementTarget = target;
                _menu.Placement       = fromKeyboard ? System.Windows.Controls.Primitives.PlacementMode.Bottom
                                                     : System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                _menu.IsOpen          = true;
            }
        }
        #endregion

        #region Section header key handling (WCAG 2.1.1, 2.4.3, 2.5.1)
        /// <summary>
        /// Shows the rename box prefilled with the current header and disables and dims the section
        /// until OnTxtRename_PreviewKeyDown closes it again; the text ends up fully selected so
        /// typing replaces it.
        /// </summary>
        public void BeginRenameSection()
        {
            txtRename.Text = _vm.Header;
            spRename.Visibility = Visibility.Visible;
            grpSection.IsEnabled = false;
            grpSection.Opacity = 0.5;
            if (txtRename.Text.Length > 0) txtRename.CaretIndex = txtRename.Text.Length - 1;
            txtRename.Focus();
            txtRename.SelectAll();
        }

        /// <summary>
        /// A negative direction moves up; any other value, zero included, moves down. The header is
        /// refocused afterwards, deferred until the reordered layout has settled.
        /// </summary>
        public void MoveSection(int direction)
        {
            var td = Designer;
            if (td == null) return;
            if (direction < 0) td.MoveSectionUp(this); else td.MoveSectionDown(this);

            bdHeader.Dispatcher.BeginInvoke(() =>
            {
                bdHeader.BringIntoView();
                bdHeader.Focus();
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnHeader_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so without
            // this Alt+Up and Alt+Down would never match below.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var hasAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;
            var hasShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            // Apps, Enter or Shift+F10 open the section menu below the header. Delete acts only
            // with no modifier at all, while the Alt checks accept Alt combined with other
            // modifiers.
            if (key == Key.Apps || key == Key.Enter || (key == Key.F10 && hasShift))
                OpenSectionMenu(bdHeader, fromKeyboard: true);
            else if (key == Key.F2)
                BeginRenameSection();
            else if (hasAlt && key == Key.Up)
                MoveSection(-1);
            else if (hasAlt && key == Key.Down)
                MoveSection(+1);
            else if (key == Key.Delete && Keyboard.Modifiers == ModifierKeys.None)
                RemoveSection();
            else return;

            // Reached only for recognised keys; every other key returns above unhandled so it
            // keeps routing to parent elements.
            e.Handled = true;
        }
        #endregion

        #region Placement list (format D)
        /// <summary>
        /// Returns the placement behind a row element, or null when the sender is not an element or
        /// its DataContext is some other row type.
        /// </summary>
        private static Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM PlacementOf(object sender) =>
            (sender as FrameworkElement)?.DataContext as Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM;

        private void OnLvw_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Finds the ListViewItem under the pointer: a placement row gets its own menu, while
            // any other row or empty list space falls through to the section menu.
            var container = ItemsControl.ContainerFromElement(lvw, e.OriginalSource as DependencyObject) as ListViewItem;
            if (container?.DataContext is Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM p) { OpenPlacementMenu(p, container, false); e.Handled = true; return; }
            OpenSectionMenu(lvw, false);
        }
        private void OnPlacementMenu_Click(object sender, RoutedEventArgs e)
        {
            var p = PlacementOf(sender);
            // Selects the row first so that keyboard actions taken after the menu closes apply to
            // the same placement.
            if (p != null) { lvw.SelectedItem = p; OpenPlacementMenu(p, (FrameworkElement)sender, fromKeyboard: true); }
        }
        private void OnPlacementRename_Click(object sender, RoutedEventArgs e) { var p = PlacementOf(sender); if (p != null) p.IsEditing = true; }

        /// <summary>
        /// Builds a new ContextMenu on every call, so the move entries reflect the placement's
        /// position at the moment of opening. IndexOf gives -1 for a placement not in this section,
        /// which disables both moves; with 3 rows and index 2, Move up is enabled and Move down is
        /// not.
        /// </summary>
        private void OpenPlacementMenu(Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM p, FrameworkElement target, bool fromKeyboard)
        {
            var index = _vm.Children.IndexOf(p);
            var menu = new ContextMenu { PlacementTarget = target };
            menu.Placement = fromKeyboard ? System.Windows.Controls.Primitives.PlacementMode.Bottom
                                          : System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            menu.Items.Add(MenuEntry("Rename", "F2", "SetPlacement.Menu.Rename", "Rename this placement", () => p.IsEditing = true));
            menu.Items.Add(MenuEntry("Place again", "Ctrl+D", "SetPlacement.PlaceAgain", "Place this set again",
                () => PlaceAgain(p), tip: "Add this set again below. The new copy has its own answers."));

            // IsChecked is set in the initializer before the Checked and Unchecked handlers are
            // attached, so building the menu raises no SetComments call.
            var comments = new MenuItem { Header = "Comments", IsCheckable = true, IsChecked = p.HasComments,
                ToolTip = "Show a Comments box under this set on every activity of the type. The comment is stored once per activity for this copy." };
            AutomationProperties.SetAutomationId(comments, "SetPlacement.Comments");
            AutomationProperties.SetName(comments, "Comments");
            comments.Checked   += (s, e) => SetComments(p, true);
            comments.Unchecked += (s, e) => SetComments(p, false);
            menu.Items.Add(comments);

            menu.Items.Add(new Separator());
            var up = MenuEntry("Move up", "Alt+Up", "SetPlacement.MoveUp", "Move this set up", () => MoveItem(p, -1));
            up.IsEnabled = index > 0;
            menu.Items.Add(up);
            var down = MenuEntry("Move down", "Alt+Down", "SetPlacement.MoveDown", "Move this set down", () => MoveItem(p, +1));
            down.IsEnabled = index >= 0 && index < _vm.Children.Count - 1;
            menu.Items.Add(down);
            menu.Items.Add(new Separator());
            menu.Items.Add(MenuEntry("Remove", "Delete", "SetPlacement.Remove", "Remove this set", () => RemoveItem(p),
                tip: "Take this copy off the form. If it holds captured answers, the loss is listed before you save."));

            menu.IsOpen = true;
        }

        /// <summary>
        /// Builds one menu entry with its shortcut text, automation id and automation name for UI
        /// Automation clients; a tooltip is set only when one is passed.
        /// </summary>
        private static MenuItem MenuEntry(string header, string gesture, string automationId, string name, Action go, string tip = null)
        {
            var item = new MenuItem { Header = header, InputGestureText = gesture };
            if (tip != null) item.ToolTip = tip;
            AutomationProperties.SetAutomationId(item, automationId);
            AutomationProperties.SetName(item, name);
            item.Click += (s, e) => go();
            return item;
        }

        /// <summary>
        /// Returns early when the state is unchanged, so the designer is flagged only for a real
        /// toggle.
        /// </summary>
        private void SetComments(Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM p, bool on)
        {
            if (p.HasComments == on) return;
            p.HasComments = on;
            RaiseDesignChanged();
        }
        /// <summary>
        /// Inserts the new placement just below p; when p is not in this section IndexOf returns
        /// -1, so the index becomes 0 and the copy goes to the top.
        /// </summary>
        private void PlaceAgain(Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM p)
        {
            var td = Designer;
            if (td == null) return;
            var i = _vm.Children.IndexOf(p) + 1;
            TemplateSection_VM.InsertRepeatAsync(td.spSections, p.SetId, p.SetName, p.Masters, _vm, i);
        }

        /// <summary>
        /// Paste steps (B.10). Opens the planner (B.17), then places what it plans.
        /// A step that names an existing set becomes one more placement of that set: the
        /// answers are the same set's and it appears next to the others. A step that names no
        /// set becomes a new single-member set. Steps measured as the same work become copies of
        /// one set, and further copies of that set are placed with it, whatever was clipboarded.
        /// Nothing is written until Save.
        /// </summary>
        public async void PasteSteps()
        {
            // Gathers every placement on the whole form, not just this section, builds the
            // candidate sets and names for the PasteStepsWindow, and places its plan only when the
            // dialog is confirmed with at least one good row. Being async void, it reports any
            // exception through Display.Notify, because none could reach a caller.
            var td = Designer;
            if (td == null || GeneralContext.projAE == null) return;
            try
            {
                (var choices, List<(SetChoice set, DataAtt att)> checks) = await Telbevex.Desktop.ProjectControl.Attributes.AttributeSets.StepSetsAsync(GeneralContext.projAE.id);

                var placed     = td.spSections.Children.OfType<TemplateSection>().SelectMany(s => s._vm.Placements).ToList();
                // Counts placements per set id across all sections; a set placed twice maps to 2,
                // and sets never placed are looked up as 0 below.
                var onType     = placed.GroupBy(p => p.SetId).ToDictionary(g => g.Key, g => g.Count());
                // Keeps the checks that IsCheckSet accepts and passes the third system attribute's
                // string, or "" when there are fewer than three system attributes or no value.
                var candidates = checks.Where(x => Base.Business.PasteStepsRules.IsCheckSet(x.set.Name, 1, x.att.D))
                    .Select(x => new Base.Business.PasteStepsRules.StepSet(x.set.Id, x.set.Name, x.att.C,
                        x.att.SystemAtts.Count > 2 ? x.att.SystemAtts[2].DataRec?.vString() ?? "" : "",
                        onType.GetValueOrDefault(x.set.Id))).ToList();
                // New sets not yet saved carry negative ids; each is offered once as a candidate
                // together with how many times it is already placed.
                foreach (var g in placed.Where(p => p.SetId < 0 && p.PendingNewSet != null).GroupBy(p => p.SetId))
                {
                    var ns = g.First().PendingNewSet;
                    candidates.Add(new Base.Business.PasteStepsRules.StepSet(g.Key, ns.Name, ns.Kind, ns.Choices, g.Count()));
                }
                // Joins names from both sources without case-sensitive duplicates, so "Steps" and
                // "steps" appear once.
                var existing   = choices.Select(s => s.Name)
                                    .Concat(candidates.Select(s => s.Name)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                // Sets already placed on this form, so dropping one in again places another.
                var onForm     = placed.Where(p => p.IsCompact).Select(p => p.Label).ToList();

                string returnTitle = null;
                try
                {
                    // Clipboard text counts only when it still holds a line break after trimming,
                    // i.e. spans several lines; "A\r\nB\r\n" yields "A\r\nB", while a single line
                    // yields null.
                    var host = System.Windows.Clipboard.ContainsText() ? System.Windows.Clipboard.GetText() : null;
                    if (!string.IsNullOrWhiteSpace(host) && host.Trim().IndexOfAny(new[] { '\r', '\n' }) >= 0)
                        returnTitle = host.TrimEnd('\r', '\n');
                }
                catch (Exception) { /* no access to the clipboard: paste as before */ }

                var window = new PasteStepsWindow { Owner = Window.GetWindow(this) };
                window.Init(_vm.Header, candidates, onForm, existing, returnTitle);
                // Stops when the dialog is not confirmed (ModalDialog.Show returns false or null)
                // or the plan has no good rows.
                if (CustomChromeLibrary.ModalDialog.Show(window) != true || window.Plan.Good == 0) return;
                await PlaceStepsAsync(td, window.Plan, window.CommentsOn);
            }
            catch (Exception x) { Display.Notify("Paste steps", $"The steps could not be placed. {x.Message}", Display2.Category.Error); }
        }

        /// <summary>
        /// Puts each valid step on the form as a placement: an existing step set becomes one
        /// more placement of that set, a new one becomes a new set in this section's space as a
        /// single-member set. Nothing is written until Save.
        /// </summary>
        private async System.Threading.Tasks.Task PlaceStepsAsync(TemplateDesigner designer, Base.Business.PasteStepsRules.Plan plan, bool comments)
        {
            var host = designer.spSections;
            var ci   = new CachedImages();
            // Works on its own dictionary so definitions loaded below are added without touching
            // the designer's; it starts empty when there is no template view model.
            var defs = new Dictionary<int, Telbevex.Desktop.ProjectControl.Attributes.AttributeSetDef>(designer.vm_template?.SetDefs ?? new());

            // A step that picks a set by name: load that set so the placement is a placement
            // of it. The catalogue knows its measures; the row in hand does not.
            var existing = plan.Rows.Where(r => r.IsValid && r.SetId > 0 && !defs.ContainsKey(r.SetId)).Select(r => r.SetId).Distinct().ToList();
            if (existing.Count > 0)
                foreach (var (setId, def) in await Telbevex.Desktop.ProjectControl.Attributes.AttributeSets.LoadDefsAsync(GeneralContext.projAE.id, existing))
                    defs[setId] = def;

            // A step with no named set becomes a new single-member set; a further copy of one
            // is a copy of that same set, whatever its name field said.
            var newById = new Dictionary<int, (int id, Telbevex.Base.Business.PasteStepsRules.NewSet set, DataAtt master)>();
            var already = host.Children.OfType<TemplateSection>().SelectMany(s => s._vm.Placements).ToList();
            // Temporary ids for new sets count down from one below the smallest id on the form and
            // never start above -1: placed ids 5, -1 and -3 give -4, while only positive ids or
            // none give -1.
            var next    = Math.Min(0, already.Select(p => p.SetId).DefaultIfEmpty(0).Min()) - 1;
            // Pending new sets already on the form are registered under their own ids, so a row
            // naming one adds another copy of that same set instead of a second new set.
            foreach (var masterOfPendingSet in already.Where(p => p.SetId < 0 && p.PendingNewSet != null).GroupBy(p => p.SetId))
                newById[masterOfPendingSet.Key] = (masterOfPendingSet.Key, masterOfPendingSet.First().PendingNewSet, masterOfPendingSet.First().Masters[0]);
            foreach (var ns in plan.NewSets)
            {
                var id = next--;
                // Master row of a new set, unsaved (id 0) and tagged with the temporary id in
                // SetId.
                var master = new DataAtt
                {
                    id = 0, B = GeneralContext.projAE.id, C = ns.Kind, D = "Result",
                    E = DataAtt.Category.ActivityTemplate, SetId = id, SetName = ns.Name
                };
                // A checkbox set carries its choice list.
                if (ns.Kind == Telbevex.Base.Objects.DataAtt.DataTypes.PickList)
                    master.SystemAtts[2].DataRec = new DataRec { dt = Telbevex.Base.Objects.DataAtt.DataTypes.PickList, v = ns.Choices };
                // Keyed by the plan's TempId, which is what the plan rows carry in SetId, while
                // the stored record is a copy whose TempId is replaced by the assigned negative
                // id.
                newById[ns.TempId] = (id, ns with { TempId = id }, master);
            }

            var selected  = lvw.SelectedItem as AttributeListItem_VM;
            // New rows go right after the selected row when it belongs to this section, otherwise
            // at the end.
            var insertAt  = selected != null && _vm.Children.Contains(selected) ? _vm.Children.IndexOf(selected) + 1 : _vm.Children.Count;
            AttributeListItem_VM firstInserted = null;
            foreach (var r in plan.Rows.Where(r => r.IsValid))
            {
                Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM item;
                // Needs a loaded definition with at least one member; any other row tries the
                // new-set table and is skipped with continue when no entry matches it either.
                if (r.SetId > 0 && defs.TryGetValue(r.SetId, out var def) && def.Members.Count > 0)
                {
                    // A set already on this activity: another placement of it, not a copy.
                    var slot = TemplateSection_VM.NextFreeSlot(host, def.Id);
                    // Slot 1 or lower uses the set's own members; a slot with recorded shadows
                    // reuses them; otherwise each member gets a fresh StandInCopy, so slot 3 with
                    // no ShadowsBySlot entry yields members tagged Slot 3.
                    IEnumerable<DataAtt> answer = slot <= 1 ? def.Members
                               : def.ShadowsBySlot.TryGetValue(slot, out var prior) ? prior
                               : def.Members.Select(m => StandInCopy(m, slot));
                    item = Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM.NewPlacement(def.Id, def.Name, def.Members, answer, slot, ci);
                }
                else
                {
                    // A new set: its first placement becomes a placement of it.
                    if (!newById.TryGetValue(r.SetId, out var card)) continue;
                    var slot = TemplateSection_VM.NextFreeSlot(host, card.id);
                    var answer = slot <= 1 ? new[] { card.master } : new[] { StandInCopy(card.master, slot) };
                    item = Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM.NewPlacement(
                        card.id, card.set.Name, new[] { card.master }, answer, slot, ci);
                    item.PendingNewSet = card.set;
                }
                item.Label    = r.Label;
                item.HasComments = comments;
                // Keeps the index inside the list before inserting; each insert then advances it
                // so the pasted rows stay in plan order.
                if (insertAt > _vm.Children.Count) insertAt = _vm.Children.Count;
                _vm.Children.Insert(insertAt++, item);
                firstInserted ??= item;
            }
            _vm.UpdateIfEmpty();
            RaiseDesignChanged();
            if (firstInserted != null) FocusItem(firstInserted);
        }

        /// <summary>
        /// One more copy of a set: a placement of it, not a new set.
        /// </summary>
        private static DataAtt StandInCopy(DataAtt master, int slot) =>
            new()
            {
                id = 0, B = master.B, C = master.C, D = master.D,
                E = Telbevex.Base.Objects.DataAtt.Category.ActivityTemplate,
                SetId = master.SetId, SetName = master.SetName,
                ShadowOfId = master.id > 0 ? master.id : null, Slot = slot
            };

        /// <summary>
        /// Removes the row, flags the design, then moves focus to the row now at the old index,
        /// clamped into range: removing index 4 of 5 rows focuses index 3, and a row not found (-1)
        /// focuses index 0.
        /// </summary>
        private void RemoveItem(Telbevex.Desktop.ProjectControl.Attributes.AttributeListItem_VM item)
        {
            var index = _vm.Children.IndexOf(item);
            _vm.RemoveAttribute(Designer, item.da, item.UniqueRandomId);
            _vm.UpdateIfEmpty();
            RaiseDesignChanged();
            if (_vm.Children.Count > 0)
                FocusItem(_vm.Children[Math.Clamp(index, 0, _vm.Children.Count - 1)]);
        }

        private void MoveItem(Telbevex.Desktop.ProjectControl.Attributes.AttributeListItem_VM item, int direction)
        {
            // The view model returns false when the move is not possible, for example at either
            // end, and nothing is flagged or refocused then.
            if (!_vm.MoveItem(item, direction)) return;
            RaiseDesignChanged();
            FocusItem(item);
        }

        /// <summary>
        /// Selects at once, but scrolling and focusing wait until Input priority because the row's
        /// container may not exist before layout runs; if it still does not exist, only the scroll
        /// happens.
        /// </summary>
        private void FocusItem(Telbevex.Desktop.ProjectControl.Attributes.AttributeListItem_VM item)
        {
            lvw.SelectedItem = item;
            lvw.Dispatcher.BeginInvoke(() =>
            {
                lvw.ScrollIntoView(item);
                (lvw.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem)?.Focus();
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        private void OnLvw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a TextBox, such as the inline label editor, are left alone so that
            // Delete or F2 do not act on the row being edited.
            if (e.OriginalSource is TextBox)
                return;
            if (lvw.SelectedItem is not AttributeListItem_VM item)
                return;

            // Same Alt normalisation as in OnHeader_KeyDown; here the move keys need exactly Alt
            // with no other modifier.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var mods = Keyboard.Modifiers;
            // Falls back to the ListView itself when the row has no realised container, so the
            // menu still has an anchor.
            var container = lvw.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement ?? lvw;
            var row = item as Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM;

            // Placement rows open their own menu and other rows the section menu; F2 and Ctrl+D
            // are honoured only for placement rows.
            if (key == Key.Apps || key == Key.Enter || (key == Key.F10 && mods.HasFlag(ModifierKeys.Shift)))
                (row != null ? (Action)(() => OpenPlacementMenu(row, container, true))
                             : () => OpenSectionMenu(container, true))();
            else if (key == Key.F2 && row != null) row.IsEditing = true;
            else if (key == Key.Up && mods == ModifierKeys.Alt) MoveItem(item, -1);
            else if (key == Key.Down && mods == ModifierKeys.Alt) MoveItem(item, +1);
            else if (key == Key.Delete && mods == ModifierKeys.None) RemoveItem(item);
            else if (key == Key.D && mods == ModifierKeys.Control && row != null) PlaceAgain(row);
            else return;

            e.Handled = true;
        }

        private void OnPlacementEdit_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus and select-all are deferred because the editor has only just become visible
            // and cannot take focus before layout.
            if (sender is TextBox tb && tb.IsVisible) tb.Dispatcher.BeginInvoke(() => { tb.Focus(); tb.SelectAll(); }, System.Windows.Threading.DispatcherPriority.Input);
        }
        private void OnPlacementEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox tb || PlacementOf(sender) is not { } p) return;
            // Enter commits the label and Escape discards it; both hand focus back to the row.
            if (e.Key == Key.Enter) { CommitPlacementLabel(p, tb.Text); FocusItem(p); e.Handled = true; }
            else if (e.Key == Key.Escape) { p.IsEditing = false; FocusItem(p); e.Handled = true; }
        }
        private void OnPlacementEdit_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Commits only while editing is still on, so the focus loss after Enter or Escape
            // neither commits twice nor overwrites a cancelled edit.
            if (sender is TextBox tb && PlacementOf(sender) is { } p && p.IsEditing) CommitPlacementLabel(p, tb.Text);
        }
        private void CommitPlacementLabel(Telbevex.Desktop.ProjectControl.Attributes.SetPlacement_VM p, string text)
        {
            var old = p.Label;
            p.Label = text; p.IsEditing = false;
            // The design is flagged only when the label actually changed.
            if (p.Label != old) RaiseDesignChanged();
        }
        #endregion

        #region Section rename (TextBox, matching the attribute rename style)
        /// <summary>
        /// Escape closes the rename box and restores the section. Tab or Enter first reject an
        /// empty trimmed name or one the designer reports as taken, leaving the box open with a
        /// notification; uniqueness is not checked when no designer is found.
        /// </summary>
        private void OnTxtRename_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    spRename.Visibility  = Visibility.Collapsed;
                    grpSection.IsEnabled = true;
                    grpSection.Opacity   = 1;
                    e.Handled            = true;
                    bdHeader.Focus();
                    break;

                case Key.Tab:
                case Key.Enter:
                    var name = txtRename.Text?.Trim() ?? "";
                    if (string.IsNullOrEmpty(name))
                    {
                        Display.Notify("Rename Section", "Section name cannot be empty.", Display2.Category.Error);
                        break;
                    }

                    var designer = Designer;
                    if (designer != null && !designer.IsSectionNameAvailable(name, this))
                    {
                        Display.Notify("Rename Section", $"A section named '{name}' already exists. Section names must be unique.", Display2.Category.Error);
                        break;
                    }

                    _vm.Header           = name;
                    // Reported directly because the view model's PropertyChanged handler forwards
                    // only Columns and ExcludeFromPdf, not Header.
                    designer?.RaiseSectionsChanged();
                    // After a successful rename, reuses the Escape branch to close the box,
                    // re-enable the section and refocus the header.
                    goto case Key.Escape;
            }
        }
        #endregion
    }
}
