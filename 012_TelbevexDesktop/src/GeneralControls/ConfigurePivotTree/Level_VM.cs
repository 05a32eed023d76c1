/*
 * Backs the editor for one level of a pivot tree: it picks the level's grouping category, edits
 * the level's scopes and the comma-separated depth tokens that refine the grouping, and then
 * writes all of this back to the server. The level object is edited in place. Combo, checkbox and
 * dialog handlers change Level.B, the first system attribute's data record and the ScopeItems
 * list, then raise change notifications so that captions, the collapsed summary and validation
 * recompute. When Kedge operations are supported, the hierarchy and attribute categories go
 * through Kedge dialogs instead of the dad selection windows. Save must run after editing: it
 * creates or updates the level, its relation to the parent tree, its depth string and its scopes,
 * and then deletes scopes the user removed.
 */
using Telbevex.Base;
using Telbevex.UI.Core.Toolsets;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using Telbevex.Desktop.ProjectControl.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
    public partial class Level_VM : Base_VM
    {
        /// <summary>
        /// The category the level had when this view model was built. Save compares it with the
        /// chosen category and sends a category update only when the two differ.
        /// </summary>
        private readonly Telbevex.Base.Objects.PivotTree.PivotTreeLevel.Category _originalCategory;
        #region Presentation state
        private bool _isExpanded;
        private int _displayNumber;
        #endregion

        #region Attributes
        /// <summary>
        /// The pivot tree level being edited. Edits write straight into it and its system
        /// attributes; nothing is copied.
        /// </summary>
        public PivotTreeLevel Level { get; private set; }

        /// <summary>
        /// What the external source of truth is called in UI text: "dad" normally, "Kedge" where
        /// Kedge operations are supported.
        /// </summary>
        public static string ExternalSourceProperName => GeneralContext.SupportsKedgeOperations ? "Kedge" : "dad";

        /// <summary>
        /// The level builds its caption and subcaption from the external source name, so they read
        /// "Kedge" or "dad" to match the current context.
        /// </summary>
        public string LevelCaption_get => Level.LevelCaption(ExternalSourceProperName);

        public string SubCaption0 => Level.LevelSubCaption(ExternalSourceProperName);

        /// <summary>Prompt above the dad-attribute field; switches with the source on the fly.</summary>
        public string WorldAttributesPrompt => "Select one or more " + ExternalSourceProperName + " attributes:";

        //these will get wrapped in templates or compiled as a decentish string in the format template, so far it's easier to keep the variables
        //separate so we can colour them separately by our subcaption
        public string SubCaption1
        {
            get
            {
                // Depth tokens are read as a comma-separated string. A null string gives an empty
                // caption before any split is tried.
                var d = Level.HierarchyDepths;
                if (d == null) return "";
                switch (Level.B)
                {
                    // Date levels use one negative token for the date type. The first match in the
                    // order -1 to -5 wins, and a string with none of them reads "Unknown".
                    case PivotTreeLevel.Category.AE_Date:
                        var d_ad = new List<string>(d.Split(',')); //1,2,3 is strictly speaking wrong because ad depths contains dates in the form of -1,-2,-3 but at this point we do not have actual date rec available
                        if (d_ad == null) return "";
                        if (d_ad.Contains("-1")) return "Created";
                        if (d_ad.Contains("-2")) return "Due";
                        if (d_ad.Contains("-3")) return "Completed (by Team Member)";
                        if (d_ad.Contains("-4")) return "Approved (by Team Leader)";
                        if (d_ad.Contains("-5")) return "Accepted (by Project Controller)";
                        return "Unknown";
                    // Activity type levels report the name option (-3) or the pivot tag (-4)
                    // first. Otherwise they list the ticked folder depths 1 to 6, so "2,4" gives
                    // "Folder depths 2, 4".
                    case PivotTreeLevel.Category.AE_Ruleset:
                        //acts are strictly speaking nested into their types so we cannot depth-check them but I'm lazy
                        if (DepthsHasValue("-3")) return "Activity Type name";
                        if (DepthsHasValue("-4")) return "Pivot Tag";
                        var d_aat = new List<string>();
                        for (int i = 1; i <= 6; i++)
                            if (DepthsHasValue(i.ToString())) d_aat.Add(i.ToString());
                        if (d_aat.Count <= 0) return "";
                        return "Folder depths " + string.Join(", ", d_aat);
                    case PivotTreeLevel.Category.World_ViewHierarchy:
                        // With Kedge operations the Kedge depth is described instead.
                        if (GeneralContext.SupportsKedgeOperations)
                            return KedgeDepthText;
                        // dad hierarchy options are checked in the order layer, view, object,
                        // top-level component. With no option token the level groups by folder
                        // name, and any numbered depths are appended, e.g. "1,3" gives "Folder
                        // name · depths 1, 3".
                        if (DepthsHasValue("-1"))
                            return "Layer name";
                        if (DepthsHasValue("-2"))
                            return "View name";
                        if (DepthsHasValue("-3"))
                            return "Object name";
                        if (DepthsHasValue("-5"))
                            return "Top-level parent component name";
                        var d_dad = new List<string>();
                        for (int i = 1; i <= 6; i++)
                            if (DepthsHasValue(i.ToString())) d_dad.Add(i.ToString());
                        if (d_dad.Count <= 0) return "Folder name";
                        return $"Folder name · depths {string.Join(", ", d_dad)}";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Lists the date parts for a date level in a fixed order, whatever order the tokens are
        /// stored in. For example "3,1,-2" yields "Year, Month (number)". The -2 token is the date
        /// type and is not shown here.
        /// </summary>
        public string SubCaption2
        {
            get
            {
                switch (Level.B)
                {
                    case PivotTreeLevel.Category.AE_Date:
                        var d_adsub = new List<string>(Level.HierarchyDepths.Split(','));
                        if (d_adsub == null) return "";
                        var d_adlist = new List<string>();
                        if (d_adsub.Contains("1")) d_adlist.Add("Year");
                        if (d_adsub.Contains("2")) d_adlist.Add("Quarter");
                        if (d_adsub.Contains("3")) d_adlist.Add("Month (number)");
                        if (d_adsub.Contains("4")) d_adlist.Add("Week");
                        if (d_adsub.Contains("5")) d_adlist.Add("Day (number)");
                        if (d_adsub.Contains("6")) d_adlist.Add("Month (name)");
                        if (d_adsub.Contains("7")) d_adlist.Add("Day (name)");
                        return string.Join(", ", d_adlist);
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Adds scopes for the current category through the matching picker. A cancelled dialog
        /// returns without changes. Each new Scope_VM is initialised before it joins ScopeItems,
        /// and adding to ScopeItems triggers a validation refresh.
        /// </summary>
        [RelayCommand]
        public async Task AddScopeClick(object param)
        {
            PivotTreeLevelScope scope = null;
            switch (Level.B)
            {
                case PivotTreeLevel.Category.World_AttributeValue:
                    if (GeneralContext.SupportsKedgeOperations)
                    {
                        // On a Kedge database pick one or more Kedge attributes and file them by their layer.
                        var katWin = new SelectKedgeAttributes();
                        katWin.Init();
                        if (CustomChromeLibrary.ModalDialog.Show(katWin) != true)
                            return;
                        // Kedge attributes are grouped by layer, so each layer gets one scope with
                        // its distinct attribute ids. For example, picks (layer 5, att 10), (5,
                        // 11) and (7, 10) give two scopes: layer 5 with [10, 11] and layer 7 with
                        // [10].
                        foreach (var grp in katWin.Selected.GroupBy(r => r.LayerId))
                        {
                            var s = new PivotTreeLevelScope
                            {
                                ScopeLayerId = grp.Key,
                                Params = grp.Select(r => r.AttId).Distinct().ToList(),
                            };
                            var new_scope_vm = new Scope_VM(Level, s);
                            await new_scope_vm.Init();
                            ScopeItems.Add(new_scope_vm);
                        }
                        return;
                    }
                    var win = new Telbevex.Desktop.WorldUiInterop.SelectScope_v3();
                    win.Init(Telbevex.Desktop.WorldUiInterop.AE_selection_context.PivotTree_Attributes);
                    if (CustomChromeLibrary.ModalDialog.Show(win) != true)
                        return;
                    // The dad attribute dialog yields one scope: the selected layer and the ids of
                    // all attribute results.
                    scope = new PivotTreeLevelScope()
                    {
                        ScopeLayerId = win.SelectedLayer.id,
                        Params = WpfInterop.Extensions.Obj_ids(win.Results),
                    };
                    break;
                case PivotTreeLevel.Category.World_ViewHierarchy:
                    if (GeneralContext.SupportsKedgeOperations)
                    {
                        // Kedge hierarchy selection replaces the scope list itself, so it returns
                        // instead of falling through to the shared add below.
                        await SelectKedgeHierarchyAsync();
                        return;
                    }
                    var win_v = new Telbevex.Desktop.WorldUiInterop.SelectScope_v3();
                    win_v.Init(Telbevex.Desktop.WorldUiInterop.AE_selection_context.PivotTree_View);
                    if (CustomChromeLibrary.ModalDialog.Show(win_v) != true)
                        return;
                    var vm = win_v.DataContext as Telbevex.Desktop.WorldUiInterop.SelectForScope_VM;
                    // A dad view hierarchy scope holds the selected layer and exactly one
                    // parameter, the id of the selected view.
                    scope = new PivotTreeLevelScope()
                    {
                        ScopeLayerId = win_v.SelectedLayer.id,
                        Params = new List<int>(),
                    };
                    scope.Params.Add(vm.selectedLayerView.Item2.id);
                    break;
                case PivotTreeLevel.Category.AE_AttributeValue:
                    // Tick any number of attributes; ticking a folder or a set ticks everything
                    // inside it. Picking one that is already on the level does nothing.
                    var picked = AttributeChooser.Pick("Tick the attributes to add. Ticking a folder or a set ticks everything inside it.");
                    if (picked != null)
                        foreach (var att in picked)
                        {
                            // An attribute already held as a parameter by any existing scope is
                            // skipped, so picking it twice adds nothing. Each new attribute gets
                            // its own scope with layer id 0.
                            if (ScopeItems.Any(q => q._scope.Params != null && q._scope.Params.Contains(att.id)))
                                continue;
                            scope = new PivotTreeLevelScope { ScopeLayerId = 0, Params = new List<int> { att.id } };
                            var av = new Scope_VM(Level, scope);
                            await av.Init();
                            ScopeItems.Add(av);
                        }
                    return;
                default:
                    break;
            }

            // Shared tail for the dad attribute and dad view cases. For any other category, scope
            // is still null when it reaches here.
            var vm1 = new Scope_VM(this.Level, scope);
            await vm1.Init();
            ScopeItems.Add(vm1);
        }
        #endregion
        #region Kedge specialization
        /// <summary>
        /// Kedge hierarchy levels edit the pivot-tree level scopes in memory, exactly like dad page mode, and save only the standard
        /// scope params.
        /// </summary>
        public bool IsKedgeHierarchyLevel
            => GeneralContext.SupportsKedgeOperations && Level.B == PivotTreeLevel.Category.World_ViewHierarchy;

        /// <summary>
        /// Joins the parameter texts of all scopes with " · ". Blank texts and "(none)" are left
        /// out, and a null ScopeItems gives an empty string.
        /// </summary>
        public string KedgeHierarchyName
            => string.Join(" · ", ScopeItems?.SelectMany(s => s.ParamItems ?? new ObservableCollection<ScopeParam_VM>()).Select(p => p.ParamText).Where(t => !string.IsNullOrWhiteSpace(t) && t != "(none)") ?? Enumerable.Empty<string>());

        /// <summary>
        /// Returns the first token that parses as an integer of 1 or more. For example, "-1,3"
        /// gives 3, and "", null or "abc" gives 0. The hierarchy dialog uses this value as its
        /// initial depth.
        /// </summary>
        public int KedgeHierarchyDepth
        {
            get
            {
                foreach (var token in (Level.HierarchyDepths ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    if (int.TryParse(token, out var depth) && depth >= 1)
                        return depth;
                return 0;
            }
        }

        /// <summary>
        /// Describes the depth string for Kedge hierarchies. "2" becomes "depth 2", "-1" becomes
        /// "hierarchy name", "-3" becomes "object name", another single value such as "-2" becomes
        /// "depths -2", and a list such as "1,2" does not parse and becomes "depths 1,2".
        /// </summary>
        public string KedgeDepthText
        {
            get
            {
                var raw = (Level.HierarchyDepths ?? "").Trim();
                if (int.TryParse(raw, out var value))
                    return value >= 1 ? $"depth {value}" : value == -1 ? "hierarchy name" : value == -3 ? "object name" : $"depths {raw}";
                return raw.Length > 0 ? $"depths {raw}" : "";
            }
        }

        /// <summary>
        /// Falls back to "No hierarchy selected" when no parameter text exists. The depth part is
        /// left off when the depth string is empty.
        /// </summary>
        public string KedgeHierarchySummary
        {
            get
            {
                var name = KedgeHierarchyName;
                if (string.IsNullOrEmpty(name)) return "No hierarchy selected";
                var depth = KedgeDepthText;
                return string.IsNullOrEmpty(depth) ? name : $"{name} · {depth}";
            }
        }

        [RelayCommand]
        public async Task SelectKedgeHierarchyClick(object param)
        {
            await SelectKedgeHierarchyAsync();
        }

        /// <summary>
        /// Opens the Kedge hierarchy dialog preselected with the first scope's first parameter and
        /// the current depth. Cancelling, or confirming without a folder id above 0, leaves
        /// everything unchanged.
        /// </summary>
        private async Task SelectKedgeHierarchyAsync()
        {
            var current = ScopeItems.FirstOrDefault()?._scope?.Params;
            var selectedId = current != null && current.Count > 0 ? current[0] : 0;
            var win = new SelectKedgeHierarchy();
            win.Init(selectedId, KedgeHierarchyDepth);
            if (CustomChromeLibrary.ModalDialog.Show(win) != true) return;
            if (win.SelectedFolderId <= 0) return;

            // The chosen depth is always written. The scope list is rebuilt only when the folder
            // changed or there isn't exactly one scope. The rebuilt scope has layer id -1 and the
            // folder id as its single parameter.
            SetHierarchyDepths(win.SelectedDepth.ToString());
            if (selectedId != win.SelectedFolderId || ScopeItems.Count != 1)
            {
                ScopeItems.Clear();
                var scope = new PivotTreeLevelScope { ScopeLayerId = -1, Params = new List<int> { win.SelectedFolderId } };
                var vm = new Scope_VM(Level, scope);
                await vm.Init();
                ScopeItems.Add(vm);
            }
            RaiseKedgeHierarchyChanged();
        }

        /// <summary>
        /// Writes the depth string into the first system attribute, creating its data record when
        /// none exists yet. This lets a new level take a depth before it has been saved.
        /// </summary>
        private void SetHierarchyDepths(string value)
        {
            var att = Level.SystemAtts[0];
            if (att.DataRec == null)
                att.DataRec = new DataRec(att.id, Level.id, DataAtt.DataTypes.String, value);
            else
                att.DataRec.v = value;
        }

        /// <summary>
        /// Refreshes every property derived from the hierarchy selection and depth, including the
        /// generic SubCaption1 and the validation state.
        /// </summary>
        private void RaiseKedgeHierarchyChanged()
        {
            RaisePropertyChanged(nameof(KedgeHierarchyName));
            RaisePropertyChanged(nameof(KedgeHierarchyDepth));
            RaisePropertyChanged(nameof(KedgeDepthText));
            RaisePropertyChanged(nameof(KedgeHierarchySummary));
            RaisePropertyChanged(nameof(SubCaption1));
            RaiseValidationChanged();
        }
        #endregion
        /// <summary>
        /// The scope editors shown for this level. Save persists them in list order, and on saving,
        /// scopes missing from this list but present in Level.Scopes are deleted.
        /// </summary>
        public ObservableCollection<Scope_VM> ScopeItems { get; }
        /// <summary>
        /// Written as the relation sequence to the parent tree on every save. It stays -1 unless a
        /// caller sets it.
        /// </summary>
        public int Seq { get; set; } = -1;


        /// <summary>
        /// The value -2 means "not yet computed from Level.B"; the getter resolves it to a combo
        /// index, or to -1 when the category is not in the list.
        /// </summary>
        int _GroupBySelectedIndex = -2;
        /// <summary>
        /// The value -1 means "derive from the depth tokens on next read". Changing the category
        /// resets it to this value.
        /// </summary>
        int _DateTypeSelectedIndex = -1;

        /// <summary>
        /// Wraps the level's existing scopes without initialising them; Init must be awaited to
        /// load them. Any change to ScopeItems refreshes validation. A level with id 0 or below has
        /// not been saved, and it starts expanded.
        /// </summary>
        public Level_VM(PivotTreeLevel level)
        {
            Level = level;
            _originalCategory = level.B;
            ScopeItems = new ObservableCollection<Scope_VM>();
            ScopeItems.CollectionChanged += (s, e) => RaiseValidationChanged();
            if (level.Scopes != null)
                foreach (var scope in level.Scopes)
                    ScopeItems.Add(new Scope_VM(level, scope));

            // The template binding starts pointed at this instance, so RefreshContentTemplate can
            // later swap it out and back.
            _templateContent = this;
            _isExpanded = level.id <= 0;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Raises the change notification only on a real change, so re-applying the same
                // value does nothing.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public int DisplayNumber
        {
            get => _displayNumber;
            set
            {
                if (_displayNumber != value)
                {
                    _displayNumber = value;
                    RaisePropertyChanged(nameof(DisplayNumber));
                }
            }
        }

        /// <summary>
        /// Shows the combo label for the current category, or the enum name when the category is
        /// not in the list.
        /// </summary>
        public string KindText
            => GroupByItems?.FirstOrDefault(q => q.Item2 == Level.B)?.Item1 ?? Level.B.ToString();

        /// <summary>
        /// Kedge hierarchy levels use their own summary. Other levels join scope texts, SubCaption1
        /// and SubCaption2 with wide separators. For example, params "A", "B", "Created" and "Year"
        /// give "A · B   ·   Created   ·   Year". When all are empty, SubCaption0 is used, or "Not
        /// configured yet".
        /// </summary>
        public string CollapsedSummary
        {
            get
            {
                if (IsKedgeHierarchyLevel)
                    return KedgeHierarchySummary;

                var parts = new List<string>();

                if (ScopeItems != null && ScopeItems.Count > 0)
                {
                    var scopePieces = ScopeItems.SelectMany(s => s.ParamItems)
                        .Select(p => p.ParamText)
                        .Where(t => !string.IsNullOrWhiteSpace(t) && t != "(none)")
                        .ToList();
                    if (scopePieces.Count > 0)
                        parts.Add(string.Join(" · ", scopePieces));
                }

                var sc1 = this.SubCaption1;
                if (!string.IsNullOrWhiteSpace(sc1))
                    parts.Add(sc1);

                var sc2 = this.SubCaption2;
                if (!string.IsNullOrWhiteSpace(sc2))
                    parts.Add(sc2);

                if (parts.Count == 0)
                {
                    var sc0 = this.SubCaption0;
                    return !string.IsNullOrWhiteSpace(sc0) ? sc0 : "Not configured yet";
                }

                return string.Join("   ·   ", parts);
            }
        }

        public string StateText => this.IsValid ? "Valid" : "Needs attention";

        private Level_VM _templateContent;

        /// <summary>
        /// Exposes this instance to a ContentControl that selects its template from the bound
        /// content. Raising a change here makes the template be chosen again.
        /// </summary>
        public Level_VM CircularReferenceForTemplateBinding
        {
            get => _templateContent;
            private set
            {
                _templateContent = value;
                RaisePropertyChanged(nameof(CircularReferenceForTemplateBinding));
            }
        }

        /// <summary>
        /// Setting the binding to null and then back to this makes the ContentControl unload its
        /// template and pick one for the new category. Assigning this alone would not raise a
        /// change the control acts on.
        /// </summary>
        private void RefreshContentTemplate()
        {
            //set circular reference to null to force ContentControl to unload the current template
            this.CircularReferenceForTemplateBinding = null;
            this.CircularReferenceForTemplateBinding = this;
        }

        private List<Tuple<string,PivotTreeLevel.Category>> _GroupByItems;

        //The item index in the combobox control the user has selected
        public int GroupBySelectedIndex
        {
            get
            {
                // Resolved lazily because GroupByItems depends on the current role. If the
                // category is not in the list, the index is -1.
                if (_GroupBySelectedIndex == -2 && this.GroupByItems != null)
                {
                    var curr = this.GroupByItems.FirstOrDefault(q => q.Item2 == this.Level.B);
                    if (curr != null)
                        _GroupBySelectedIndex = this.GroupByItems.IndexOf(curr);
                    else _GroupBySelectedIndex = -1;
                }
                return _GroupBySelectedIndex;
            }
            set
            {
                if (_GroupBySelectedIndex != value)
                {
                    // A change of category happens only for an index inside the list whose
                    // category differs from the current one. An index of -1, or re-selecting the
                    // current category, only stores the index.
                    var isChange = value >= 0 && this.GroupByItems != null
                        //we need to create a new object and remove the old "stuff" from nullable value types
                        //because otherwise you could switch from say if user had ticket Layer and Folder
                        //here, he wouldn't switch from folder to layer immediately but only after taking out the folder too
                        && (value < GroupByItems.Count && Level.B != this.GroupByItems[value].Item2);

                    _GroupBySelectedIndex = value;
                    if (isChange)
                        SetNewLevelObject(value);
                    RaisePropertyChanged(nameof(GroupBySelectedIndex));
                }
            }
        }

        /// <summary>
        /// Resets the level to the new category, clears its scopes and depth-derived caches, then
        /// swaps the template and refreshes captions. The level is expanded so the user can
        /// configure it at once.
        /// </summary>
        private void SetNewLevelObject(int groupBySelectedIndex)
        {
            Level.ResetB(GroupByItems[groupBySelectedIndex].Item2);

            // Kedge hierarchy levels start at depth "1". This line expects the first system
            // attribute to already have a data record.
            if (GeneralContext.SupportsKedgeOperations && Level.B == PivotTreeLevel.Category.World_ViewHierarchy)
                Level.SystemAtts[0].DataRec.v = "1";

            ScopeItems.Clear();
            _DateTypeSelectedIndex = -1;

            RefreshContentTemplate();
            RaisePropertyChanged(nameof(this.LevelCaption_get));
            RaisePropertyChanged(nameof(this.SubCaption0));
            RaisePropertyChanged(nameof(this.SubCaption1));
            RaisePropertyChanged(nameof(this.SubCaption2));
            RaisePropertyChanged(nameof(this.KindText));
            IsExpanded = true;
            RaiseValidationChanged();
        }

        /// <summary>
        /// Built once per instance, in display order, and used both for the combo and for mapping
        /// an index back to a category.
        /// </summary>
        public List<Tuple<string,PivotTreeLevel.Category>> GroupByItems
        {
            get
            {
                if (_GroupByItems == null)
                {
                    _GroupByItems = new List<Tuple<string, PivotTreeLevel.Category>>();

                    //first show activity properties
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Activity Date", PivotTreeLevel.Category.AE_Date));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Activity Type", PivotTreeLevel.Category.AE_Ruleset));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Activity Attribute Value", PivotTreeLevel.Category.AE_AttributeValue));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Activity ID", PivotTreeLevel.Category.AE_ActivityIds));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Activity Status", PivotTreeLevel.Category.AE_ActivityStatus));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Assigned Execution Team", PivotTreeLevel.Category.AE_AssignedTeam));

                    //then team properties
                    //Note1: the rule is for team leaders and admin team to see names of the team members, otherwise just show team names
                    var role = App.CurrentRole;
                    // Team member names are offered only to the TL and TLA roles. _GroupByItems is
                    // already set at this point, so the property returns the same list being
                    // filled.
                    if (role == TelbevexConstants.TelbevexRoles.TL || role == TelbevexConstants.TelbevexRoles.TLA)
                        GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Assigned Team Members", PivotTreeLevel.Category.AE_AssignedTeamMembers));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Currently Sitting With Team", PivotTreeLevel.Category.AE_CurrentlySittingWith));
                    _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Work Package", PivotTreeLevel.Category.AE_WorkPackage));

                    //then offer ways to group by attributes from the external source
                    if (GeneralContext.SupportsKedgeOperations)
                    {
                        _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Kedge Attribute Value", PivotTreeLevel.Category.World_AttributeValue));
                        _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("Kedge Hierarchy", PivotTreeLevel.Category.World_ViewHierarchy));
                    }
                    else
                    {
                        _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("dad Attribute Value", PivotTreeLevel.Category.World_AttributeValue));
                        _GroupByItems.Add(new Tuple<string, PivotTreeLevel.Category>("dad Hierarchy", PivotTreeLevel.Category.World_ViewHierarchy));
                    }
                }
                return _GroupByItems;
            }
        }

        public int ScopeCount => Level.Scopes == null ? 0 : Level.Scopes.Count;

        #region Specific controls - parameters

        //dad hierarchy specialization

        //these settings cover layer, view, hierarchy, toplevel etc
        public enum DAD_Hierarchy_Combo_Indexes { NotSet = -1, FolderName = 0, LayerName = 1, ViewName = 2, ObjectName = 3, TopLevelComponentName = 4 }

        /// <summary>
        /// The numbered depth checkboxes matter only for a hierarchy level whose option is folder
        /// name, because the other options ignore depths.
        /// </summary>
        public bool IsHierarchyDepthsVisible
        {
            get
            {
                if (Level.B != PivotTreeLevel.Category.World_ViewHierarchy)
                    return false;

                if (HierarchySelectedIndex == (int)DAD_Hierarchy_Combo_Indexes.FolderName)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The negative tokens stored in the depth string for each hierarchy option. PivotTag is
        /// not touched by HierarchySelectedIndex.
        /// </summary>
        public enum DAD_Hierarchy_Depth_Strings { Layer = -1, View = -2, Object = -3, PivotTag = -4, TopLevel = -5 }

        /// <summary>
        /// The getter returns the first option whose token is present, checking layer, view, object
        /// and then top-level. With none present it returns folder name.
        /// </summary>
        public int HierarchySelectedIndex
        {
            get
            {
                if (this.DepthsHasValue(((int)DAD_Hierarchy_Depth_Strings.Layer).ToString())) return (int)DAD_Hierarchy_Combo_Indexes.LayerName;
                if (this.DepthsHasValue(((int)DAD_Hierarchy_Depth_Strings.View).ToString())) return (int)DAD_Hierarchy_Combo_Indexes.ViewName;
                if (this.DepthsHasValue(((int)DAD_Hierarchy_Depth_Strings.Object).ToString())) return (int)DAD_Hierarchy_Combo_Indexes.ObjectName;
                if (this.DepthsHasValue(((int)DAD_Hierarchy_Depth_Strings.TopLevel).ToString())) return (int)DAD_Hierarchy_Combo_Indexes.TopLevelComponentName;
                return (int)DAD_Hierarchy_Combo_Indexes.FolderName; //0
            }
            set
            {
                // All four option tokens are cleared first, so at most one remains. Selecting
                // folder name, or any index not listed, leaves none, which the getter reads back
                // as folder name.
                DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.Layer).ToString(), false);
                DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.View).ToString(), false);
                DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.Object).ToString(), false);
                DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.TopLevel).ToString(), false);
                switch (value)
                {
                    case (int)DAD_Hierarchy_Combo_Indexes.LayerName:
                        DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.Layer).ToString(), true);
                        break;
                    case (int)DAD_Hierarchy_Combo_Indexes.ViewName:
                        DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.View).ToString(), true);
                        break;
                    case (int)DAD_Hierarchy_Combo_Indexes.ObjectName:
                        DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.Object).ToString(), true);
                        break;
                    case (int)DAD_Hierarchy_Combo_Indexes.TopLevelComponentName:
                        DepthsSetValue(((int)DAD_Hierarchy_Depth_Strings.TopLevel).ToString(), true);
                        break;
                    default:
                        break;
                }

                RaisePropertyChanged(nameof(IsHierarchyDepthsVisible));
                RaiseValidationChanged();
            }
        }

        /// <summary>
        /// True whenever neither the object token nor the tag token is set. Setting it to false
        /// does nothing.
        /// </summary>
        public bool Depths_ActivityTypeSpecial
        {
            get
            {
                if (Depths_Tag || Depths_Object)
                    return false;
                return true;
            }
            set
            {
                // Turning the object and tag tokens off also clears every numbered depth, because
                // their setters always do that. The check that follows then finds none, so depth 1
                // is ticked. For example, "-3,2,5" becomes "1".
                if (value)
                {
                    //make sure tag or object buttons are off
                    Depths_Object = false;
                    Depths_Tag = false;
                    if (DepthsGetIfAnyNumbersChecked()) return;
                    //cannot have neither tag or numbered depths checked so default to 1
                    Depths_1 = true;
                }
            }
        }

        public bool Depths_Layer
        {
            get => DepthsHasValue("-1");
            set => DepthsSetValue("-1", value);
        }

        public bool Depths_View
        {
            get => DepthsHasValue("-2");
            set => DepthsSetValue("-2", value);
        }

        public bool Depths_Object
        {
            get => DepthsHasValue("-3");
            // Setting this either way clears numbered depths 1 to 7. This keeps the object option
            // and folder depths from being combined.
            set { DepthsSetValue("-3", value); DepthsSetNumbersValue(false); }
        }
        public bool Depths_Tag
        {
            get => DepthsHasValue("-4");
            set { DepthsSetValue("-4", value); DepthsSetNumbersValue(false); }
        }

        public bool Depths_TopLevel
        {
            get => DepthsHasValue("-5");
            set => DepthsSetValue("-5", value);
        }

        /// <summary>
        /// Numbered depth tokens 1 to 7. Date levels read them as Year to Day (name), and folder
        /// levels read them as depths.
        /// </summary>
        public bool Depths_1 { get { return DepthsHasValue("1"); } set { DepthsSetValue("1", value); } }
        public bool Depths_2 { get { return DepthsHasValue("2"); } set { DepthsSetValue("2", value); } }
        public bool Depths_3 { get { return DepthsHasValue("3"); } set { DepthsSetValue("3", value); } }
        public bool Depths_4 { get { return DepthsHasValue("4"); } set { DepthsSetValue("4", value); } }
        public bool Depths_5 { get { return DepthsHasValue("5"); } set { DepthsSetValue("5", value); } }
        public bool Depths_6 { get { return DepthsHasValue("6"); } set { DepthsSetValue("6", value); } }
        public bool Depths_7 { get { return DepthsHasValue("7"); } set { DepthsSetValue("7", value); } }

        /// <summary>
        /// Checks the tokens "0" to "6".
        /// </summary>
        public bool DepthsGetIfAnyNumbersChecked()
        {
            for (int i = 0; i < 7; i++)
                if (DepthsHasValue(i.ToString()))
                    return true;
            return false;
        }

        /// <summary>
        /// Sets or clears all numbered tokens 1 to 7. Each call raises its own round of
        /// notifications.
        /// </summary>
        public void DepthsSetNumbersValue(bool newValue)
        {
            for (int i = 1; i <= 7; i++)
                DepthsSetValue(i.ToString(), newValue);
        }

        /// <summary>
        /// Compares whole tokens, so "1" does not match "-1". Split is called directly, so
        /// HierarchyDepths must not be null.
        /// </summary>
        public bool DepthsHasValue(string index)
        {
            var list = new List<string>(this.Level.HierarchyDepths.Split(','));
            return list.Contains(index);
        }
        public void DepthsSetValue(string index, bool newValue)
        {
            // An empty depth string splits to one empty token. That token is dropped so the join
            // does not leave a stray comma.
            var list = new List<string>(this.Level.HierarchyDepths.Split(','));

            if (list.Contains("")) list.Remove("");

            // Returns early when the token is already in the requested state, so nothing is
            // written or raised. Otherwise the list is joined back, e.g. "1,2" plus "3" gives
            // "1,2,3", and "" plus "3" gives "3".
            if (list.Contains(index) && !newValue)
                list.Remove(index);
            else if (!list.Contains(index) && newValue != false)
                list.Add(index);
            else
                return;

            // Writes into the first system attribute's data record, which must already exist.
            // Afterwards every depth-bound property and the validation state are refreshed.
            this.Level.SystemAtts[0].DataRec.v = string.Join<string>(',', list);
            base.RaisePropertyChanged(nameof(Depths_Layer));
            base.RaisePropertyChanged(nameof(Depths_View));
            base.RaisePropertyChanged(nameof(Depths_Object));
            base.RaisePropertyChanged(nameof(Depths_Tag));
            base.RaisePropertyChanged(nameof(Depths_TopLevel));
            base.RaisePropertyChanged(nameof(Depths_GroupByUserCategory));
            base.RaisePropertyChanged(nameof(Depths_1));
            base.RaisePropertyChanged(nameof(Depths_2));
            base.RaisePropertyChanged(nameof(Depths_3));
            base.RaisePropertyChanged(nameof(Depths_4));
            base.RaisePropertyChanged(nameof(Depths_5));
            base.RaisePropertyChanged(nameof(Depths_6));
            base.RaisePropertyChanged(nameof(Depths_7));
            base.RaisePropertyChanged(nameof(HierarchySelectedIndex));
            RaiseValidationChanged();
        }

        /// <summary>
        /// Uses the same -1 token as Depths_Layer, so ticking one ticks the other.
        /// </summary>
        public bool Depths_GroupByUserCategory
        {
            get => DepthsHasValue("-1");
            set => DepthsSetValue("-1", value);
        }

        public int DateTypeSelectedIndex
        {
            get
            {
                // The date type comes from the first of -2 to -5 that is present. Otherwise it is
                // index 0, which matches the -1 "Created" token.
                if (_DateTypeSelectedIndex < 0)
                {
                    if (DepthsHasValue("-2"))
                        _DateTypeSelectedIndex = 1;
                    else if (DepthsHasValue("-3"))
                        _DateTypeSelectedIndex = 2;
                    else if (DepthsHasValue("-4"))
                        _DateTypeSelectedIndex = 3;
                    else if (DepthsHasValue("-5"))
                        _DateTypeSelectedIndex = 4;
                    else
                        _DateTypeSelectedIndex = 0;
                }
                return _DateTypeSelectedIndex;
            }
            set
            {
                // The depth string is rewritten with the new date type only when a data record
                // exists. The cached index is updated either way.
                var att = this.Level.SystemAtts[0];
                if (att.DataRec != null)
                    att.DataRec.v = PivotTreeLevel.WithDateType(Level.HierarchyDepths, DepthFromDateIndex(value));
                _DateTypeSelectedIndex = value;
                RaisePropertyChanged(nameof(DateTypeSelectedIndex));
                RaisePropertyChanged(nameof(HierarchySelectedIndex));
                RaiseValidationChanged();
            }
        }

        /// <summary>
        /// Maps combo index 1 to 4 onto tokens -2 to -5. Index 0 and any other value map to -1.
        /// </summary>
        private string DepthFromDateIndex(int index)
        {
            string result = "";
            switch (index)
            {
                case 1: result = "-2"; break;
                case 2: result = "-3"; break;
                case 3: result = "-4"; break;
                case 4: result = "-5"; break;
                default: result = "-1"; break;
            }
            return result;
        }
        #endregion

        #region Saving

        /// <summary>
        /// Levels with category None have nothing to load. Otherwise each scope is initialised in
        /// turn, not in parallel.
        /// </summary>
        public async Task Init()
        {
            if (Level.B == PivotTreeLevel.Category.None)
                return;

            foreach (var scope in ScopeItems)
                await scope.Init();
        }

        public async Task Save(int parent_pt_id)
        {
            // The category is taken from the selected combo entry, not from Level.B; when no
            // entry is selected (index -1), the level's own category is kept.
            var cat = this.GroupBySelectedIndex >= 0 ? this.GroupByItems[this.GroupBySelectedIndex].Item2 : this.Level.B;
            // The depth string is read once, before any server call, and that value is what gets
            // written below.
            var depths = this.Level.HierarchyDepths;
            // A level with id 0 or below is created on the server. The returned id and system
            // attributes replace the local ones before the relation to the parent tree is made
            // with Seq.
            if (Level.id <= 0) // new
            {
                var new_level = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)Level.A, (int)cat, Level.C, Level.D, Level.E);
                Level.id = new_level.id;
                Level.SystemAtts = new_level.SystemAtts;
                var rel = new Rel_PivotTree_PivotTreeLevel { idP = parent_pt_id, idC = Level.id, Seq = this.Seq };
                rel = (Rel_PivotTree_PivotTreeLevel)await Tools.AE.CreateOrUpdateRelAsync(rel);
            }
            else
            {
                //let's just always update these regardless if seq has changed or not - we're adding scopes and stuff on the same dialog operation anyway
                await Tools.AE.UpdateRelSeqAsync((int)RelTypes.PivotTree_PivotTreeLevel, parent_pt_id, Level.id, this.Seq);
                // Only a category that differs from the one at construction is sent. Choosing a
                // different category and then back again sends nothing.
                if (this._originalCategory != cat)
                    await Tools.AE.UpdateObjXAsync(nameof(Level.B), Level.id, (int)cat);
            }
            // Only the first system attribute is used here.
            var attTimeline = Level.SystemAtts[0]; //timeline is the only "extra" attribute level has at the moment
            // When a stored data record exists, its row is updated; otherwise (no record, or one
            // made locally with no row id) the value is set through the level and attribute ids
            // only when there are depths to save, so an empty depths string writes nothing.
            if (attTimeline.DataRec != null && attTimeline.DataRec.idD > 0) //update old
                await Tools.AE.UpdateStringByRowIdAsync(attTimeline.DataRec.idD, depths);
            else if (!string.IsNullOrEmpty(depths))
            {//create new
                attTimeline.DataRec = new DataRec() { dt = DataAtt.DataTypes.String, v = depths };
                await Tools.AE.SetSystemAttStringAsync(Level.id, attTimeline.id, depths);
            }

            // Scopes are saved only when the level reports that it has scopes. For any other
            // level, ScopeItems is not written or cleaned up.
            if (Level.HasScopes())
                await SaveScopes();
        }

        /// <summary>
        /// Saves scopes in list order with a 1-based sequence. Each scope gets a generated
        /// description, e.g. "AE_Date - Scope 2 of Level 'Sales'". New scopes are created and
        /// linked, existing ones only get their sequence updated, and then parameters are written.
        /// </summary>
        private async Task SaveScopes()
        {
            int scopeIndex = 1;
            foreach (var scopeVM in this.ScopeItems)
            {
                var scope = scopeVM._scope;
                scope.D = $"{Level.B.ToString()} - Scope {scopeIndex} of Level '{Level.D}'";

                if (scope.id <= 0) // new scope
                {
                    var new_scope = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)scope.A, scope.B, scope.C, scope.D, scope.E);
                    scope.id = new_scope.id;
                    scope.SystemAtts = new_scope.SystemAtts;
                    var rel = new Rel_PivotTreeLevel_PivotTreeLevelScope { idP = Level.id, idC = scope.id, Seq = scopeIndex };
                    await Tools.AE.CreateOrUpdateRelAsync(rel);
                }
                else // existing scope - just update seq
                    await Tools.AE.UpdateRelSeqAsync((int)RelTypes.PivotTreeLevel_PivotTreeLevelScope, this.Level.id, scope.id, scopeIndex);

                //save scope parameters (activity types, pivot tag files, layer+views etc)
                await SaveScopeParameters(scope);

                scopeIndex++;
            }

            // delete scopes that were removed from the list
            if (this.Level.Scopes != null)
            {
                // New scopes already have ids from the loop above, so they are in this set. Only
                // scopes loaded into Level.Scopes that are no longer listed get prepared for
                // delete, using the current role.
                var currentScopeIds = new HashSet<int>(
                    ScopeItems.Select(s => s._scope.id).Where(id => id > 0));

                foreach (var scope in this.Level.Scopes
                    .Where(s => s.id > 0 && !currentScopeIds.Contains(s.id)))
                {
                    await Tools.AE.PrepareObjForDeleteAsync(scope.id, (int)App.CurrentRole);
                }
            }
        }

        /// <summary>
        /// A scope with no parameters writes no relations. The relation layout depends on the
        /// category.
        /// </summary>
        private async Task SaveScopeParameters(PivotTreeLevelScope scope)
        {
            if (scope.Params == null || scope.Params.Count == 0) return;

            switch (this.Level.B)
            {
                case PivotTreeLevel.Category.None:
                    break;
                // Each attribute id goes into rtB with the child id 0, one relation per parameter.
                case PivotTreeLevel.Category.World_AttributeValue:
                    foreach (var id in scope.Params)
                    {
                        var rel = new Rel_PivotTreeLevelScope_WorldObj() { idP = scope.id, idC = 0, rtB = id };
                        await Tools.AE.CreateOrUpdateRelAsync(rel);
                    }
                    break;
                // The Kedge layer -1 scopes and the dad view scopes both save here, so only the
                // folder or view id is kept.
                case PivotTreeLevel.Category.World_ViewHierarchy:
                    // only the first parameter is stored, in the rtB slot with the child left blank
                    if (scope.Params.Count > 0)
                    {
                        var rel = new Rel_PivotTreeLevelScope_WorldObj() { idP = scope.id, idC = 0, rtB = scope.Params[0] };
                        await Tools.AE.CreateOrUpdateRelAsync(rel);
                    }
                    break;
                // Activity attribute ids are stored as the relation's child id, and rtB is left
                // unset.
                case PivotTreeLevel.Category.AE_AttributeValue:
                    foreach (var pid in scope.Params)
                    {
                        var rel = new Rel_PivotTreeLevelScope_WorldObj() { idP = scope.id, idC = pid };
                        await Tools.AE.CreateOrUpdateRelAsync(rel);
                    }
                    break;
                default:
                    // other group types are currently allowed to contain just a scope with no group parameters
                    break;
            }

        }

        #endregion

        #region Validation
        /// <summary>
        /// Validation always looks at this instance.
        /// </summary>
        private Level_VM EffectiveValidationTarget => this;

        /// <summary>
        /// A dad hierarchy level needs a scope and either a non-folder option or a depth from 1 to
        /// 7. Kedge hierarchy and attribute levels need only a scope. Date levels need a depth from
        /// 1 to 7. Activity type levels need object, tag or a depth from 1 to 6. Other categories
        /// are always valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var target = EffectiveValidationTarget;
                switch (target.Level.B)
                {
                    case PivotTreeLevel.Category.World_ViewHierarchy:
                        if (GeneralContext.SupportsKedgeOperations)
                            return target.ScopeItems.Count > 0;
                        if (target.ScopeItems.Count == 0)
                            return false;
                        return target.HierarchySelectedIndex != (int)DAD_Hierarchy_Combo_Indexes.FolderName ||
                            target.Depths_1 || target.Depths_2 || target.Depths_3 || target.Depths_4 ||
                            target.Depths_5 || target.Depths_6 || target.Depths_7;
                    case PivotTreeLevel.Category.World_AttributeValue:
                        return target.ScopeItems.Count > 0;
                    case PivotTreeLevel.Category.AE_Date:
                        return target.Depths_1 || target.Depths_2 || target.Depths_3 || target.Depths_4 || target.Depths_5 || target.Depths_6 || target.Depths_7;
                    case PivotTreeLevel.Category.AE_Ruleset:
                        if (target.Depths_Object || target.Depths_Tag)
                            return true;
                        return target.Depths_1 || target.Depths_2 || target.Depths_3 || target.Depths_4 || target.Depths_5 || target.Depths_6;
                    case PivotTreeLevel.Category.AE_AttributeValue:
                        // needs at least one activity attribute picked
                        return target.ScopeItems.Count > 0;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Empty when valid. Otherwise it explains the failing rule for the category and mirrors
        /// the branches of IsValid.
        /// </summary>
        public string ValidationMessage
        {
            get
            {
                if (this.IsValid) return string.Empty;
                var target = EffectiveValidationTarget;
                switch (target.Level.B)
                {
                    case PivotTreeLevel.Category.World_ViewHierarchy:
                        if (target.ScopeItems.Count == 0)
                            return GeneralContext.SupportsKedgeOperations
                                ? "Please select a hierarchy and a depth."
                                : "Please add at least one dad View hierarchy.";
                        if (target.HierarchySelectedIndex == (int)DAD_Hierarchy_Combo_Indexes.FolderName)
                            return "Please select at least one folder depth level.";
                        return string.Empty;
                    case PivotTreeLevel.Category.World_AttributeValue:
                        return "Please add at least one " + ExternalSourceProperName + " attribute.";
                    case PivotTreeLevel.Category.AE_Date:
                        return "Please select at least one date grouping option (Year, Quarter, Month, Week, or Day).";
                    case PivotTreeLevel.Category.AE_Ruleset:
                        return "Please select a grouping option: folder depths, activity type name, or pivot tag.";
                    case PivotTreeLevel.Category.AE_AttributeValue:
                        return "Please add at least one activity attribute.";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Called after any edit that can change validity. It also refreshes StateText and
        /// CollapsedSummary, which derive from the same state.
        /// </summary>
        public void RaiseValidationChanged()
        {
            RaisePropertyChanged(nameof(IsValid));
            RaisePropertyChanged(nameof(ValidationMessage));
            RaisePropertyChanged(nameof(StateText));
            RaisePropertyChanged(nameof(CollapsedSummary));
        }
        #endregion
    }
}
