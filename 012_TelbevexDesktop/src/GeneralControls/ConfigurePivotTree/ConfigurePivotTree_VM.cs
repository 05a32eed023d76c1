/*
 * Backs the pivot tree editor. It loads an existing tree or builds a new one with a single default
 * level, wraps each level in a Level_VM shown as a GroupBox in the control's arrangePanel, and
 * tracks level validation, order and the activity-type filter. Init snapshots the loaded levels,
 * scopes and params, and BuildChangeDescription later compares the current state against that
 * snapshot to write an audit comment, reading level order from the panel. Save shows a
 * confirmation window whose callback runs PerformSave, which writes the root object, description,
 * levels and type filter in that order, records a user-driven event and then takes a fresh
 * snapshot. Init sets the control reference, _pt and the snapshot that the save path relies on.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.ResequenceItems;
using CommunityToolkit.Mvvm.Input;
using Telbevex.Desktop.ChangeConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    public partial class ConfigurePivotTree_VM : Base_VM
    {
        private string _Name;
        /// <summary>
        /// Tree name edited in the UI. It is copied into the tree's D field when a new tree is
        /// created, or sent as a rename on save when it differs from D. A change notification is
        /// raised only when the value really changes.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        string _Description;
        /// <summary>
        /// Description edited in the UI, loaded from system data record 1 and written back on save
        /// only when it differs from that record.
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Tree id as text for binding, or an empty string before a tree has been set up by Init.
        /// </summary>
        public string id { get { if (_pt != null) return _pt.id.ToString(); return ""; } }

        /// <summary>
        /// The tree being edited. Init replaces it either with a new in-memory tree or with the
        /// fully loaded one, and a create on save fills in its id and system attributes.
        /// </summary>
        PivotTree _pt;
        public PivotTree pt { get { return _pt; } }

        /// <summary>
        /// One view model per level. The same Level_VM instances are the DataContext of the
        /// GroupBoxes in arrangePanel, and that link is how removal and sequencing find them.
        /// </summary>
        public ObservableCollection<Level_VM> Levels { get; private set; } = new ObservableCollection<Level_VM>();

        // snapshot of loaded state, for change detection on save
        List<LevelSnapshot> _originalLevels = new List<LevelSnapshot>();

        // "Only analyse activities of: ..." filter.
        // The resolved choice (modes/ids).  It starts as the last choice that was saved for this tree, and save
        // decides it by comparing it with where it started, so nothing is remembered from one tree to the next.
        // An empty tree means "every type", which is how a brand new tree starts.
        PivotTreeTypeFilter _typeFilter = PivotTreeTypeFilter.None;
        /// <summary>
        /// The filter as it stood when editing began or at the last successful filter save.
        /// SaveTypeFilterAsync and TypeFilterChangeDescription compare against it with SameAs.
        /// </summary>
        PivotTreeTypeFilter _originalTypeFilter = PivotTreeTypeFilter.None;
        /// <summary>
        /// Per-pick detail used only for display (summary, tooltip, change text). It is replaced
        /// together with _typeFilter whenever the filter changes.
        /// </summary>
        List<PivotTreeTypeFilter.Pick> _typeFilterPicks = new List<PivotTreeTypeFilter.Pick>();

        public bool IsTypeFilterActive => _typeFilter.IsActive;
        public string TypeFilterBadge => _typeFilter.IsActive ? PivotTreeTypeFilter.ModeLabel(_typeFilter.Mode) : string.Empty;

        /// <summary>
        /// The summary also receives the total of TypeCount across all picks, for example 3 + 5 = 8
        /// for two picks.
        /// </summary>
        public string TypeFilterSummary => _typeFilter.CardSummary(_typeFilterPicks, _typeFilterPicks.Sum(p => p.TypeCount));

        /// <summary>
        /// When active, the tooltip is capped at one more line than there are chosen ids, so two
        /// ids give at most three lines.
        /// </summary>
        public string TypeFilterToolTip => _typeFilter.IsActive
                                            ? string.Join(Environment.NewLine, _typeFilter.TooltipLines(_typeFilterPicks).Take(_typeFilter.Ids.Count + 1))
                                            : "Every activity type in the project is in this pivot tree. Choose activity types to narrow it.";

        public string TypeFilterButtonText => _typeFilter.IsActive ? "Change..." : "Choose activity types...";

        /// <summary>
        /// Sets both the current and the original filter from the same tree, so a freshly opened
        /// tree compares as unchanged. A null tree (a new one) leaves an empty pick list.
        /// </summary>
        private void InitTypeFilter(PivotTree loaded)
        {
            _typeFilter = PivotTreeTypeFilter.FromTree(loaded);
            _originalTypeFilter = _typeFilter;
            _typeFilterPicks = loaded?.TypeFilterPicks?.ToList() ?? new List<PivotTreeTypeFilter.Pick>();
            RaiseTypeFilterChanged();
        }

        /// <summary>
        /// Opens the type chooser seeded with the current filter. The filter and picks are replaced
        /// only when the dialog returns true, so cancelling or closing keeps the previous choice.
        /// </summary>
        public async Task ChooseTypeFilterAsync(Window owner)
        {
            var dlg = new SelectActivityTypes();
            if (owner != null)
                dlg.Owner = owner;

            await dlg.VM.InitAsync(_typeFilter);

            if (CustomChromeLibrary.ModalDialog.Show(dlg) != true)
                return;

            _typeFilter = dlg.VM.Result;
            _typeFilterPicks = dlg.VM.ResultPicks;
            RaiseTypeFilterChanged();
        }

        /// <summary>
        /// Resets to the no-filter state in memory only. Nothing is written until a save finds it
        /// differs from the original.
        /// </summary>
        public void ClearTypeFilter()
        {
            _typeFilter = PivotTreeTypeFilter.None;
            _typeFilterPicks = new List<PivotTreeTypeFilter.Pick>();
            RaiseTypeFilterChanged();
        }

        /// <summary>
        /// Returns an empty string when the filter is unchanged, which BuildChangeDescription uses
        /// to leave it out of the change list.
        /// </summary>
        private string TypeFilterChangeDescription()
        {
            // compare with where this save started, not with the last save, so opening a tree doesn't count as a change
            if (!_typeFilter.SameAs(_originalTypeFilter))
                return PivotTreeTypeFilter.ChangeDescription(_originalTypeFilter, _typeFilter, _typeFilterPicks);
            return string.Empty;
        }

        private async Task SaveTypeFilterAsync()
        {
            // Skips when there is no tree, when the tree has no positive id yet, or when nothing
            // changed. PerformSave calls this after the root object exists, so a new tree already
            // has its id here.
            if (_pt == null || _pt.id <= 0 || _typeFilter.SameAs(_originalTypeFilter))
                return;
            // Mode and ids go to two separate system attributes on the tree object. The picks are
            // then stored on _pt, and the original is moved forward so a second save with no edits
            // writes nothing.
            await Tools.AE.SetSystemAttNumericAsync(_pt.id, 1423, _typeFilter.ModeValue);
            await Tools.AE.SetSystemAttStringAsync(_pt.id, 1424, _typeFilter.IdsValue);
            _pt.TypeFilterPicks = _typeFilterPicks.ToList();
            _originalTypeFilter = _typeFilter;
        }

        /// <summary>
        /// Every filter-derived property is refreshed together, because all of them read the same
        /// two fields.
        /// </summary>
        private void RaiseTypeFilterChanged()
        {
            RaisePropertyChanged("IsTypeFilterActive");
            RaisePropertyChanged("TypeFilterBadge");
            RaisePropertyChanged("TypeFilterSummary");
            RaisePropertyChanged("TypeFilterToolTip");
            RaisePropertyChanged("TypeFilterButtonText");
        }

        /// <summary>
        /// All returns true on an empty collection, so this is true, and adding is allowed, when
        /// there are no levels at all.
        /// </summary>
        public bool AllLevelsValid => Levels.All(l => l.IsValid);

        public bool CanAddLevel => AllLevelsValid;
        /// <summary>
        /// Saving needs at least one level as well as every level being valid, unlike CanAddLevel.
        /// </summary>
        public bool CanSave => Levels.Count > 0 && AllLevelsValid;
        public string SaveValidationMessage
        {
            get
            {
                if (Levels.Count == 0) return "Please add at least one level.";
                if (!AllLevelsValid) return "Please complete the configuration for all levels.";
                return string.Empty;
            }
        }

        public string AddLevelValidationMessage
        {
            get
            {
                if (!CanAddLevel) return "Please complete the configuration for all existing levels before adding a new one.";
                return string.Empty;
            }
        }

        /// <summary>
        /// Refreshes every property derived from Levels or from level validity. It is called after
        /// each add or remove and whenever any level's IsValid changes.
        /// </summary>
        public void RaiseAllValidationChanged()
        {
            RaisePropertyChanged(nameof(AllLevelsValid));
            RaisePropertyChanged(nameof(CanAddLevel));
            RaisePropertyChanged(nameof(CanSave));
            RaisePropertyChanged(nameof(SaveValidationMessage));
            RaisePropertyChanged(nameof(AddLevelValidationMessage));
            RaisePropertyChanged(nameof(LevelCount));
            RaisePropertyChanged(nameof(LevelCountText));
            RaisePropertyChanged(nameof(ValidLevelCount));
            RaisePropertyChanged(nameof(InvalidLevelCount));
        }

        public int LevelCount => Levels?.Count ?? 0;
        public string LevelCountText => LevelCount == 1 ? "level" : "levels";

        public int ValidLevelCount => Levels?.Count(l => l.IsValid) ?? 0;
        public int InvalidLevelCount => Levels?.Count(l => !l.IsValid) ?? 0;
        /// <summary>
        /// Each level added gets one handler that forwards IsValid changes, so editing a single
        /// level updates the save and add flags and the counts.
        /// </summary>
        private void SubscribeToLevelValidation(Level_VM level)
        {
            level.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Level_VM.IsValid))
                {
                    RaiseAllValidationChanged();
                }
            };
        }

        // WeakReference: the VM doesn't need a strong ref to the control (which would pin
        // the whole control until the VM finally dies).
        System.WeakReference<ConfigurePivotTreeControl> _controlRef;

        /// <summary>
        /// Command bound to each level's remove button. It does nothing when the parameter is not a
        /// Level_VM or when the control has already been collected.
        /// </summary>
        [RelayCommand]
        public async Task RemoveLevelClick(object param)
        {
            var level_to_remove = param as Level_VM;
            if (level_to_remove != null)
            {
                if (_controlRef is not null && _controlRef.TryGetTarget(out var control))
                {
                    await RemoveLevel(control, level_to_remove);
                }
            }
        }

        /// <summary>
        /// Loads or creates the tree, rebuilds the level list and panel, and snapshots the result.
        /// The assignment inside the call sets Title and passes the same text as the busy message.
        /// </summary>
        public async Task Init(ConfigurePivotTreeControl configurePivotTreeControl, PivotTree pt_notLoaded)
        {
            _controlRef = new System.WeakReference<ConfigurePivotTreeControl>(configurePivotTreeControl);

            Update_Busy_Status(true, Title = "Loading Pivot Tree...");

            PivotTree.Category requiredTreeCategory;
            // The user's role decides whether a new tree is a Project or a Team tree. With neither
            // kind of access the method throws before any tree is loaded.
            if (Base.TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                requiredTreeCategory = PivotTree.Category.Project;
            }
            else if (Base.TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                requiredTreeCategory = PivotTree.Category.Team;
            }
            else
            {
                throw new Exception("You do not have access to edit Pivot Trees. Please contact your system administrator.");
            }

            // A new tree gets a Date record with value "0" on its first system attribute and one
            // AE_Ruleset level whose first system attribute holds numeric "-3" and whose scope
            // list starts empty, so the editor opens with one level to configure.
            if (pt_notLoaded == null) // new PivotTree
            {
                _pt = new PivotTree() { B = requiredTreeCategory, D = "New" };
                _pt.SystemAtts[0].DataRec = new DataRec() { dt = DataAtt.DataTypes.Date, v = "0" };

                _pt.Levels = [];
                var defaultLevel = new PivotTreeLevel() { B = PivotTreeLevel.Category.AE_Ruleset };
                defaultLevel.SystemAtts[0].DataRec = new DataRec() { dt = DataAtt.DataTypes.Numeric, v = "-3" };
                _pt.Levels.Add(defaultLevel);
                _pt.Levels[0].Scopes = [];

                Title = "Create New Pivot Tree";
                Name = "New";
                Description = "";
                InitTypeFilter(null);
            }
            else // edit existing PivotTree
            {
                // Editing loads the whole tree (levels, scopes and so on) by id, because the tree
                // passed in is not loaded. When data record 1 is missing, Description keeps its
                // previous value.
                _pt = await Tools.AE.GetEntireLoadedPivotTreeAsync(pt_notLoaded.id);
                Title = "Edit '" + _pt.D + "'";
                Name = _pt.D;
                var descriptionRec = _pt.GetSystemDataRec(1); // DESCRIPTION
                if (descriptionRec != null)
                    Description = descriptionRec.vString();
                InitTypeFilter(_pt);
            }

            // _pt has just been replaced, so bindings on pt and id are told explicitly.
            RaisePropertyChanged(nameof(pt));
            RaisePropertyChanged(nameof(id));

            Levels.Clear();
            if (_pt != null && _pt.Levels != null)
            {
                // Levels are added one at a time in the tree's own order, each awaited, so the
                // panel and DisplayNumbers follow the stored sequence.
                foreach (var lvl in _pt.Levels)
                {
                    await AddLevel(configurePivotTreeControl, new Level_VM(lvl));
                }
            }

            // The snapshot is taken only after every level has been initialised, so captions and
            // scopes are the loaded values and opening a tree does not count as a change.
            CaptureOriginalState();

            Update_Busy_Status(false, "");
        }

        /// <summary>
        /// Initialises the level before it is subscribed and shown, then collapses the existing
        /// levels so only the new one can stay open.
        /// </summary>
        public async Task AddLevel(ConfigurePivotTreeControl configurePivotTreeControl, Level_VM level_to_add)
        {
            await level_to_add.Init();
            SubscribeToLevelValidation(level_to_add);

            // Collapse all other levels
            foreach (var level in Levels)
            {
                level.IsExpanded = false;
            }

            Levels.Add(level_to_add);
            RaiseAllValidationChanged();

            // The GroupBox shares the Level_VM as DataContext. RemoveLevel and
            // ApplySequenceFromArrangePanel rely on that to map panel children back to levels.
            var groupbox = new GroupBox()
            {
                DataContext = level_to_add,
                Header = level_to_add.LevelCaption_get,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Style = (Style)configurePivotTreeControl.FindResource("GroupBox_PivotTreeLevel")
            };

            // Bind MaxWidth to the ScrollViewer's viewport width so levels match the visible area
            groupbox.SetBinding(FrameworkElement.MaxWidthProperty, new System.Windows.Data.Binding("ViewportWidth") { Source = configurePivotTreeControl.lvlScroll, });

            // Renumbering right after the add gives the new GroupBox an Order and DisplayNumber
            // that follow on from the others.
            configurePivotTreeControl.arrangePanel.Children.Add(groupbox);
            RenumberDisplay(configurePivotTreeControl);
        }

        /// <summary>
        /// Removes the level from the collection and its GroupBox from the panel, then closes the
        /// numbering gap. The stored level is deleted only later, by Save_GroupBy.
        /// </summary>
        public async Task RemoveLevel(ConfigurePivotTreeControl configurePivotTreeControl, Level_VM level_to_remove)
        {
            Levels.Remove(level_to_remove);
            RaiseAllValidationChanged();

            // Find the GroupBox associated with this level and remove it
            foreach (var child in configurePivotTreeControl.arrangePanel.Children)
            {
                // The GroupBox is matched by reference on DataContext. The loop stops right after
                // the removal so enumeration does not go on over a changed collection.
                if (child is GroupBox gb && gb.DataContext == level_to_remove)
                {
                    configurePivotTreeControl.arrangePanel.Children.Remove(gb);
                    break;
                }
            }

            RenumberDisplay(configurePivotTreeControl);
        }

        /// <summary>
        /// Renumbers all levels sequentially (1, 2, 3...) based on current arrangement order.
        /// </summary>
        public void RenumberDisplay(ConfigurePivotTreeControl configurePivotTreeControl)
        {
            var children = configurePivotTreeControl.arrangePanel.Children.OfType<GroupBox>().ToList();
            // A negative Order sorts as int.MaxValue and so lands after the rest. For example
            // Orders 2, -1, 0 sort as 0, 2, -1, become 0, 1, 2, and show DisplayNumbers 1, 2, 3.
            var sorted = children.OrderBy(x => ArrangePanel.GetOrder(x) < 0 ? int.MaxValue : ArrangePanel.GetOrder(x)).ToList();

            // Renumber sequentially starting from 1 (corresponds to the Order of each GroupBox should be 0, 1, 2, ...)
            int newNumber = 1;
            foreach (var groupbox in sorted)
            {
                ArrangePanel.SetOrder(groupbox, newNumber - 1); // update Order attached property


                // Update the DisplayNumber so VM shows new sequence
                if (groupbox.DataContext is Level_VM vm)
                {
                    vm.DisplayNumber = newNumber;
                }

                newNumber++;
            }
        }

        /// <summary>
        /// Copies panel order into each level's Seq as Order + 1, so Orders 0, 1, 2 give Seq 1, 2,
        /// 3. Every panel child must be a GroupBox whose DataContext is a Level_VM, or the cast
        /// throws.
        /// </summary>
        public void ApplySequenceFromArrangePanel(ConfigurePivotTreeControl configurePivotTreeControl)
        {
            foreach (GroupBox child in configurePivotTreeControl.arrangePanel.Children)
            {
                var vm = (Level_VM)child.DataContext;
                vm.Seq = ArrangePanel.GetOrder(child) + 1;
            }
        }

        /// <summary>
        /// Records the baseline for change detection: per level its id, category, 1-based position
        /// in Levels, caption and depths, plus each scope's id, text and params. Null texts are
        /// stored as empty strings so later comparisons are not tripped up by null.
        /// </summary>
        private void CaptureOriginalState()
        {
            _originalLevels.Clear();
            int seq = 1;
            foreach (var level in Levels)
            {
                var snapshot = new LevelSnapshot
                {
                    Id = level.Level.id,
                    Category = level.Level.B,
                    OriginalSequence = seq++,
                    LevelCaption = level.LevelCaption_get,
                    ScopeCount = level.ScopeItems?.Count ?? 0,
                    HierarchyDepths = level.Level.HierarchyDepths ?? ""
                };

                // Capture scope details
                if (level.ScopeItems != null)
                {
                    foreach (var scope in level.ScopeItems)
                    {
                        var scopeSnapshot = new ScopeSnapshot
                        {
                            ScopeId = scope._scope?.id ?? 0,
                            ScopeText = scope.ScopeText ?? ""
                        };

                        if (scope.ParamItems != null)
                        {
                            foreach (var param in scope.ParamItems)
                            {
                                scopeSnapshot.Params.Add(new ParamSnapshot
                                {
                                    LayerText = param.LayerText ?? "",
                                    ViewText = param.ViewText ?? "",
                                    ParamText = param.ParamText ?? ""
                                });
                            }
                        }

                        snapshot.Scopes.Add(scopeSnapshot);
                    }
                }

                _originalLevels.Add(snapshot);
            }
        }


        /// <summary>
        /// Turns a comma-separated depth list into readable names for the three mapped categories.
        /// For example AE_Date "1, 3" becomes "Year, Month (number)". Tokens without a mapping are
        /// dropped, and if none map, or the category is not mapped at all, the raw string is
        /// returned. Null or empty becomes "None".
        /// </summary>
        private string GetHierarchyDepthsDescription(string hierarchyDepths, PivotTreeLevel.Category category)
        {
            if (string.IsNullOrEmpty(hierarchyDepths))
                return "None";

            var depthValues = hierarchyDepths.Split(',').Select(s => s.Trim()).ToList();
            var descriptions = new List<string>();

            switch (category)
            {
                case PivotTreeLevel.Category.AE_Date:
                    foreach (var depth in depthValues)
                    {
                        switch (depth)
                        {
                            case "-1": descriptions.Add("Created Date"); break;
                            case "-2": descriptions.Add("Due Date"); break;
                            case "-3": descriptions.Add("Completed Date"); break;
                            case "-4": descriptions.Add("Approved Date"); break;
                            case "-5": descriptions.Add("Accepted Date"); break;
                            case "1": descriptions.Add("Year"); break;
                            case "2": descriptions.Add("Quarter"); break;
                            case "3": descriptions.Add("Month (number)"); break;
                            case "4": descriptions.Add("Week"); break;
                            case "5": descriptions.Add("Day (number)"); break;
                            case "6": descriptions.Add("Month (name)"); break;
                            case "7": descriptions.Add("Day (name)"); break;
                        }
                    }
                    break;

                case PivotTreeLevel.Category.AE_Ruleset:
                    foreach (var depth in depthValues)
                    {
                        switch (depth)
                        {
                            case "-3": descriptions.Add("Activity Type"); break;
                            case "-4": descriptions.Add("Pivot Tag"); break;
                            case "1": descriptions.Add("Depth 1"); break;
                            case "2": descriptions.Add("Depth 2"); break;
                            case "3": descriptions.Add("Depth 3"); break;
                            case "4": descriptions.Add("Depth 4"); break;
                            case "5": descriptions.Add("Depth 5"); break;
                            case "6": descriptions.Add("Depth 6"); break;
                        }
                    }
                    break;

                case PivotTreeLevel.Category.World_ViewHierarchy:
                    foreach (var depth in depthValues)
                    {
                        switch (depth)
                        {
                            case "-1": descriptions.Add("Layer Name"); break;
                            case "-2": descriptions.Add("View Name"); break;
                            case "-3": descriptions.Add("Object Name"); break;
                            case "-4": descriptions.Add("Pivot Tag"); break;
                            case "-5": descriptions.Add("Top Level Component"); break;
                            case "1": descriptions.Add("Depth 1"); break;
                            case "2": descriptions.Add("Depth 2"); break;
                            case "3": descriptions.Add("Depth 3"); break;
                            case "4": descriptions.Add("Depth 4"); break;
                            case "5": descriptions.Add("Depth 5"); break;
                            case "6": descriptions.Add("Depth 6"); break;
                        }
                    }
                    break;

                default:
                    return hierarchyDepths; // Return raw value if not a type with mappings
            }

            return descriptions.Any() ? string.Join(", ", descriptions) : hierarchyDepths;
        }

        /// <summary>
        /// Builds the audit text from sections: added, removed, resequenced, type changes, depth
        /// changes, scope and param changes, and the type filter. Each section appears only when it
        /// has entries.
        /// </summary>
        private string BuildChangeDescription(ConfigurePivotTreeControl configurePivotTreeControl)
        {
            var changes = new List<string>();

            // Apply positions first
            ApplySequenceFromArrangePanel(configurePivotTreeControl);

            // Get current state - all levels are already initialized when saving
            var currentLevels = Levels.OrderBy(x => x.Seq).ToList();

            // Check for added levels (those with id == 0 that weren't in original)
            var addedLevels = new List<string>();
            foreach (var currentLevel in currentLevels)
            {
                // All levels are already initialized, so we can safely access LevelCaption_get
                if (currentLevel.Level.id == 0 || !_originalLevels.Any(o => o.Id == currentLevel.Level.id))
                {
                    addedLevels.Add(currentLevel.LevelCaption_get ?? "");
                }
            }
            if (addedLevels.Any())
            {
                changes.Add($"Added {addedLevels.Count} level(s): {string.Join(", ", addedLevels)}");
            }

            // Check for removed levels (in original but not in current)
            var removedLevels = new List<string>();
            foreach (var originalLevel in _originalLevels)
            {
                // Only snapshots with a positive Id can match a current level, so any other
                // snapshot is listed as removed.
                if (!currentLevels.Any(c => c.Level.id == originalLevel.Id && originalLevel.Id > 0))
                {
                    // Get caption from snapshot (we now capture this at load time)
                    removedLevels.Add(originalLevel.LevelCaption ?? "");
                }
            }
            if (removedLevels.Any())
            {
                changes.Add($"Removed {removedLevels.Count} level(s): {string.Join(", ", removedLevels)}");
            }

            // Check for resequenced levels
            var resequencedLevels = new List<string>();
            // Positions are counted over all current levels, new ones included, so inserting a new
            // level shifts the others. With A at 1 and B at 2, putting a new level first reports A
            // from 1 to 2 and B from 2 to 3.
            int currentSeq = 1;
            foreach (var currentLevel in currentLevels)
            {
                if (currentLevel.Level.id > 0) // Skip new levels
                {
                    var original = _originalLevels.FirstOrDefault(o => o.Id == currentLevel.Level.id);
                    if (original != null && original.OriginalSequence != currentSeq)
                    {
                        resequencedLevels.Add($"{currentLevel.LevelCaption_get} (from position {original.OriginalSequence} to {currentSeq})");
                    }
                }
                currentSeq++;
            }
            if (resequencedLevels.Any())
            {
                changes.Add($"Resequenced {resequencedLevels.Count} level(s): {string.Join(", ", resequencedLevels)}");
            }

            // Check for type changes (by comparing Category enum)
            var typeChanged = new List<string>();
            foreach (var currentLevel in currentLevels)
            {
                if (currentLevel.Level.id > 0) // Existing levels only
                {
                    var original = _originalLevels.FirstOrDefault(o => o.Id == currentLevel.Level.id);
                    // Category is compared directly against the snapshot. The captions are only
                    // the text of the entry.
                    if (original != null && original.Category != currentLevel.Level.B)
                    {
                        typeChanged.Add($"Changed '{original.LevelCaption}' to '{currentLevel.LevelCaption_get}'");
                    }
                }
            }
            if (typeChanged.Any())
            {
                changes.Add($"Modified {typeChanged.Count} level type(s): {string.Join(", ", typeChanged)}");
            }

            // Check for hierarchy depths changes (for PivotTreeAnalysis types that have hierarchy depths)
            var hierarchyDepthsChanges = new List<string>();
            foreach (var currentLevel in currentLevels)
            {
                // Depth changes are reported only for existing levels of a kind that has depths.
                // Each side is described under its own category, old and new.
                if (currentLevel.Level.id > 0 && currentLevel.Level.HasHierarchyDepths()) // Existing levels only with hierarchy depths
                {
                    var original = _originalLevels.FirstOrDefault(o => o.Id == currentLevel.Level.id);
                    if (original != null)
                    {
                        string currentDepths = currentLevel.Level.HierarchyDepths ?? "";
                        string originalDepths = original.HierarchyDepths ?? "";

                        if (currentDepths != originalDepths)
                        {
                            string fromDescription = GetHierarchyDepthsDescription(originalDepths, original.Category);
                            string toDescription = GetHierarchyDepthsDescription(currentDepths, currentLevel.Level.B);
                            hierarchyDepthsChanges.Add($"'{currentLevel.LevelCaption_get}': changed from [{fromDescription}] to [{toDescription}]");
                        }
                    }
                }
            }
            if (hierarchyDepthsChanges.Any())
            {
                changes.Add($"Configuration changes: {string.Join("; ", hierarchyDepthsChanges)}");
            }

            // Check for scope/param changes (for PivotTreeAnalysis types that have scopes)
            var scopeParamChanges = new List<string>();
            foreach (var currentLevel in currentLevels)
            {
                // A level whose id matches a snapshot has its scopes compared. A level with no
                // matching snapshot has each of its scopes listed as added.
                if (currentLevel.Level.HasScopes()) // Works for both new and existing levels
                {
                    var original = _originalLevels.FirstOrDefault(o => o.Id == currentLevel.Level.id);
                    if (original != null)
                    {
                        // Existing level - compare scopes
                        var currentScopes = currentLevel.ScopeItems?.ToList() ?? new List<Scope_VM>();

                        // Find added scopes
                        foreach (var currentScope in currentScopes)
                        {
                            // Scopes without a positive id, or with an id missing from the
                            // snapshot, are reported as added, with their param texts built the
                            // same way as in the snapshot.
                            if (currentScope._scope.id <= 0 || !original.Scopes.Any(s => s.ScopeId == currentScope._scope.id))
                            {
                                string desc = $"Added scope in '{currentLevel.LevelCaption_get}'";
                                if (!string.IsNullOrEmpty(currentScope.ScopeText))
                                    desc += $": {currentScope.ScopeText}";
                                if (currentScope.ParamItems != null && currentScope.ParamItems.Any())
                                {
                                    var paramDescs = currentScope.ParamItems.Select(p => new ParamSnapshot
                                    {
                                        LayerText = p.LayerText,
                                        ViewText = p.ViewText,
                                        ParamText = p.ParamText
                                    }.GetDisplayText()).ToList();
                                    desc += $" [{string.Join(", ", paramDescs)}]";
                                }
                                scopeParamChanges.Add(desc);
                            }
                        }

                        // Find removed scopes
                        foreach (var originalScope in original.Scopes)
                        {
                            // Any snapshot scope with no current scope of the same positive id is
                            // reported as removed, using the text captured at load time.
                            if (!currentScopes.Any(s => s._scope.id > 0 && s._scope.id == originalScope.ScopeId))
                            {
                                string desc = $"Removed scope from '{currentLevel.LevelCaption_get}'";
                                if (!string.IsNullOrEmpty(originalScope.ScopeText))
                                    desc += $": {originalScope.ScopeText}";
                                if (originalScope.Params.Any())
                                {
                                    var paramDescs = originalScope.Params.Select(p => p.GetDisplayText()).ToList();
                                    desc += $" [{string.Join(", ", paramDescs)}]";
                                }
                                scopeParamChanges.Add(desc);
                            }
                        }

                        // Find modified scopes (same ID but different params)
                        foreach (var currentScope in currentScopes)
                        {
                            if (currentScope._scope.id > 0)
                            {
                                var originalScope = original.Scopes.FirstOrDefault(s => s.ScopeId == currentScope._scope.id);
                                if (originalScope != null)
                                {
                                    // Build param descriptions, handling null ParamItems
                                    var originalParamDescs = (currentScope.ParamItems?.Select(p => new ParamSnapshot
                                    {
                                        LayerText = p.LayerText,
                                        ViewText = p.ViewText,
                                        ParamText = p.ParamText
                                    }.GetDisplayText()).ToList() ?? new List<string>()).OrderBy(x => x).ToList();

                                    var currentParamDescs = originalScope.Params.Select(p => p.GetDisplayText()).OrderBy(x => x).ToList();

                                    if (!originalParamDescs.SequenceEqual(currentParamDescs))
                                    {
                                        string desc = $"Modified scope in '{currentLevel.LevelCaption_get}'";
                                        if (!string.IsNullOrEmpty(currentScope.ScopeText))
                                            desc += $": {currentScope.ScopeText}";

                                        // Show what changed
                                        var addedParams = originalParamDescs.Except(currentParamDescs).ToList();
                                        var removedParams = currentParamDescs.Except(originalParamDescs).ToList();

                                        var changeDesc = new List<string>();
                                        if (addedParams.Any())
                                            changeDesc.Add($"added: {string.Join(", ", addedParams)}");
                                        if (removedParams.Any())
                                            changeDesc.Add($"removed: {string.Join(", ", removedParams)}");

                                        if (changeDesc.Any())
                                            desc += $" ({string.Join("; ", changeDesc)})";

                                        scopeParamChanges.Add(desc);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // New level - describe all scopes being added
                        if (currentLevel.ScopeItems != null && currentLevel.ScopeItems.Any())
                        {
                            foreach (var scope in currentLevel.ScopeItems)
                            {
                                string desc = $"Added scope in '{currentLevel.LevelCaption_get}'";
                                if (!string.IsNullOrEmpty(scope.ScopeText))
                                    desc += $": {scope.ScopeText}";
                                if (scope.ParamItems != null && scope.ParamItems.Any())
                                {
                                    var paramDescs = scope.ParamItems.Select(p => new ParamSnapshot
                                    {
                                        LayerText = p.LayerText,
                                        ViewText = p.ViewText,
                                        ParamText = p.ParamText
                                    }.GetDisplayText()).ToList();
                                    desc += $" [{string.Join(", ", paramDescs)}]";
                                }
                                scopeParamChanges.Add(desc);
                            }
                        }
                    }
                }
            }
            if (scopeParamChanges.Any())
            {
                changes.Add($"Scope/Parameter changes: {string.Join("; ", scopeParamChanges)}");
            }

            // The filter change, if any, is appended as its own section after the level sections.
            var typeFilterChanged = TypeFilterChangeDescription();
            if (typeFilterChanged.Length > 0)
                changes.Add(typeFilterChanged);

            // Build summary
            if (!changes.Any())
            {
                // Returned when no section found anything, including the type filter.
                return "No level changes";
            }

            return string.Join(Environment.NewLine + Environment.NewLine, changes);
        }

        /// <summary>
        /// Builds the change text for the confirmation window, then shows it. The callback runs the
        /// real save with the user's comments and files. The result is true only when the window
        /// closes with DialogResult true, set by the OK event.
        /// </summary>
        public async Task<bool> Save(ConfigurePivotTreeControl configurePivotTreeControl)
        {
            // Build a detailed description of changes for the system comment
            string systemComment = BuildChangeDescription(configurePivotTreeControl);

            // Determine the event category based on whether this is a new or existing pivot tree
            bool isNewTree = (_pt.id == 0);
            UserDrivenEvent.Category eventCategory = isNewTree
                ? UserDrivenEvent.Category.PivotTreeCreated
                : UserDrivenEvent.Category.PivotTreeEdited;

            var ccw = new ChangeConfigWindow();
            ccw.Init();

            var ctxt = new ConfigConfirm_VM(
                eventCategory,
                _pt.id,
                systemComment,
                async (comments, fileAdditions) =>
                {
                    await PerformSave(configurePivotTreeControl, eventCategory, comments, fileAdditions);
                    return true;
                },
                false);
            ccw.csc.DataContext = ctxt;

            ccw.csc.OkEvent += (s, e) => { ccw.DialogResult = true; };
            ccw.csc.CancelledEvent += (s, e) => { ccw.Close(); };
            return CustomChromeLibrary.ModalDialog.Show(ccw) ?? false;
        }

        /// <summary>
        /// The order matters: the root object must exist and have an id before the levels, the type
        /// filter and the event can refer to it. The change text is rebuilt here, so it reflects
        /// the state at confirm time.
        /// </summary>
        private async Task PerformSave(ConfigurePivotTreeControl configurePivotTreeControl, UserDrivenEvent.Category eventCategory, string userComments, List<FileAddition> fileAdditions)
        {
            try
            {
                Update_Busy_Status(true, "Saving changes...");

                string systemComment = BuildChangeDescription(configurePivotTreeControl);

                // Save / update root
                if (_pt.id == 0)
                {
                    await Save_CreateNewPivotTreeObject();
                }
                else
                {
                    if (_pt.D != Name)
                    {
                        await Tools.AE.UpdateObjDAsync(_pt.id, _pt.D, Name);
                        _pt.D = Name;
                    }
                }

                // Save / update description in system attribute 1 (DESCRIPTION)
                var descriptionRec = _pt.GetSystemDataRec(1);
                // The description is written by the record's row id and only when it changed.
                // Without that record nothing is written.
                if (descriptionRec != null && descriptionRec.vString() != Description)
                {
                    await Tools.AE.UpdateStringByRowIdAsync(descriptionRec.idD, Description);
                }

                // Save Levels
                await Save_GroupBy(configurePivotTreeControl);

                // Save the "activities of" filter - after the tree is saved, since it needs a tree id to attach to.
                await SaveTypeFilterAsync();

                // Create the user-driven event - always create event + notice relation
                await CreatePivotTreeUserDrivenEvent(eventCategory, systemComment, userComments, fileAdditions);

                // Capture state after successful save
                CaptureOriginalState();
            }
            finally
            {
                // The busy state is cleared even when a step throws, and the exception still
                // reaches the confirmation callback.
                Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// Shows this tree's part of the event notice in a dialog. Nothing is shown when there is
        /// none.
        /// </summary>
        private async Task CreatePivotTreeUserDrivenEvent(UserDrivenEvent.Category eventCategory, string systemComment, string userComments, List<FileAddition> fileAdditions)
        {
            var notice = await CreatePivotTreeUserDrivenEventAsync(_pt, eventCategory, systemComment, userComments, fileAdditions);

            if (!string.IsNullOrEmpty(notice))
                Display2.MessageDialog("Pivot tree saved", notice);
        }

        /// <summary>
        /// Creates the audit event for one pivot tree save, with the tree and any attached files linked to it.
        /// Returns this tree's part of the event's notice text, or null when there is none.
        /// </summary>
        public static async Task<string> CreatePivotTreeUserDrivenEventAsync(PivotTree pivotTree, UserDrivenEvent.Category eventCategory, string systemComment, string userComments, List<FileAddition> fileAdditions = null)
        {
            // Determine teamAE (idO1) based on pivot tree category
            int teamAE = -1;
            if (pivotTree.B == PivotTree.Category.Team)
            {
                teamAE = GeneralContext.teamAE_id;
            }

            var result = await Tools.AE.CreateUserDrivenEventInstanceWithNoticeAsync(
                (int)eventCategory,
                teamAE,
                0, // project_id not applicable for pivot trees
                0, // not a retest
                systemComment,
                userComments);

            var ude = result.Event;
            string notice = result.Notice;

            // The tree and file links are made only when the event came back with a positive id.
            // The notice is filtered and returned either way.
            if (ude != null && ude.id > 0)
            {
                // Relate the event to the pivot tree it audits
                var rel_PivotTree_UserDrivenEvent = new Rel_PivotTree_UserDrivenEvent()
                {
                    idP = pivotTree.id,
                    idC = ude.id
                };
                await Tools.AE.CreateOrUpdateRelAsync(rel_PivotTree_UserDrivenEvent);

                // Create file attachments and link to event
                if (fileAdditions != null && fileAdditions.Count > 0)
                {
                    foreach (var fileAddition in fileAdditions)
                    {
                        // Each file is written as a blob and linked to the event only when the
                        // write returns a positive id, so a failed write is skipped without
                        // stopping the rest.
                        var blobFileId = await Tools.AE.WriteBlobAsync(fileAddition);
                        if (blobFileId > 0)
                        {
                            var rel_UserDrivenEvent_BlobFile = new Rel_UserDrivenEvent_BlobFile()
                            {
                                idP = ude.id,
                                idC = blobFileId
                            };
                            await Tools.AE.CreateOrUpdateRelAsync(rel_UserDrivenEvent_BlobFile);
                        }
                    }
                }
            }

            return OwnTreeNotice(notice, pivotTree.id);
        }

        /// <summary>
        /// A user-driven-event notice holds entries prefixed "tree:treeId|", separated by blank lines.
        /// Keeps only this tree's entries, without the prefix.
        /// </summary>
        internal static string OwnTreeNotice(string notice, int pivotTreeId)
        {
            if (string.IsNullOrEmpty(notice))
                return null;

            var prefix = $"tree:{pivotTreeId}|";
            var ownLines = notice.Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.None)
                                 .Where(n => n.StartsWith(prefix, StringComparison.Ordinal))
                                 .Select(n => n.Substring(prefix.Length))
                                 .ToList();

            return ownLines.Count == 0 ? null : string.Join(Environment.NewLine + Environment.NewLine, ownLines);
        }

        /// <summary>
        /// Creates the tree object from its current fields, then adopts the returned id and system
        /// attributes, so later steps can write records and relations against them.
        /// </summary>
        private async Task Save_CreateNewPivotTreeObject()
        {
            _pt.D = Name; // Ensure the object description is updated with the latest name from UI

            var objAndAtts = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)_pt.A, (int)_pt.B, _pt.C, _pt.D, _pt.E);

            // Update the pivot tree object
            _pt.id = objAndAtts.id;
            _pt.SystemAtts = objAndAtts.SystemAtts;

            // So that we can show it in the obj hierarchy, relate to project or team
            switch (_pt.B)
            {
                case PivotTree.Category.Project:
                    var rel_Project_PivotTree = new Rel_Project_PivotTree()
                    {
                        idP = App.CurrentScopeContainer.GetProj_or_teamAE().id,
                        idC = _pt.id,
                        Seq = 9999 // wrong value - it doesn't matter.
                    };
                    await Tools.AE.CreateOrUpdateRelAsync(rel_Project_PivotTree);
                    break;
                case PivotTree.Category.Team:
                    var rel_Team_PivotTree = new Rel_Team_PivotTree()
                    {
                        idP = App.CurrentScopeContainer.GetProj_or_teamAE().id,
                        idC = _pt.id,
                        Seq = 9999 // wrong value - it doesn't matter.
                    };
                    await Tools.AE.CreateOrUpdateRelAsync(rel_Team_PivotTree);
                    break;
            }
        }

        /// <summary>
        /// Saves every level in panel order with the tree id. Stored levels whose positive id no
        /// longer belongs to any level view model are then prepared for delete with the current
        /// role. The copy made by ToList keeps the loop independent of _pt.Levels.
        /// </summary>
        private async Task Save_GroupBy(ConfigurePivotTreeControl configurePivotTreeControl)
        {
            ApplySequenceFromArrangePanel(configurePivotTreeControl);

            var ordered_levels = Levels.OrderBy(x => x.Seq).ToList();
            foreach (Level_VM level in ordered_levels)
            {
                await level.Save(_pt.id);
            }

            // Delete any levels removed from the VM
            foreach (var level in _pt.Levels.ToList())
            {
                if (level.id > 0 && !ordered_levels.Any(x => x.Level.id == level.id))
                {
                    await Tools.AE.PrepareObjForDeleteAsync(level.id, (int)App.CurrentRole);
                }
            }
        }

        /// <summary>
        /// Snapshot of a level for change detection
        /// </summary>
        private class LevelSnapshot
        {
            public int Id { get; set; }
            public PivotTreeLevel.Category Category { get; set; }
            public int OriginalSequence { get; set; }
            public string LevelCaption { get; set; }
            public int ScopeCount { get; set; }
            public List<ScopeSnapshot> Scopes { get; set; } = new List<ScopeSnapshot>();
            public string HierarchyDepths { get; set; }
        }

        /// <summary>
        /// Snapshot of a scope for change detection
        /// </summary>
        private class ScopeSnapshot
        {
            public int ScopeId { get; set; }
            public string ScopeText { get; set; }
            public List<ParamSnapshot> Params { get; set; } = new List<ParamSnapshot>();
        }

        /// <summary>
        /// Snapshot of a param for change detection
        /// </summary>
        private class ParamSnapshot
        {
            public string LayerText { get; set; }
            public string ViewText { get; set; }
            public string ParamText { get; set; }

            /// <summary>
            /// Joins the non-empty layer and view texts with ParamText using " &gt; ". Layer "L1",
            /// empty view and param "P" give "L1 &gt; P", and a null ParamText is joined as empty
            /// text.
            /// </summary>
            public string GetDisplayText()
            {
                var parts = new List<string>();
                if (!string.IsNullOrEmpty(LayerText))
                    parts.Add(LayerText);
                if (!string.IsNullOrEmpty(ViewText))
                    parts.Add(ViewText);
                parts.Add(ParamText);
                return string.Join(" > ", parts);
            }
        }
    }
}
