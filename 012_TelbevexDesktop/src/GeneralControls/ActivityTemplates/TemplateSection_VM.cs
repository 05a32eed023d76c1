using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;


using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions;
using Telbevex.Desktop.ProjectControl;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Data;

using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad;
using Telbevex.L4.Toolbox.Shims;


namespace Telbevex.Desktop.GeneralControls.ActivityTemplates
{
    /// <summary>
    /// View model for one template section: its ordered items, layout settings and the drop
    /// handling that moves attributes and set placements between sections.
    /// </summary>
    public class TemplateSection_VM : DataAttSection_VM, GongSolutions.Wpf.DragDrop.IDropTarget, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // ObservableCollection so attributes can be dragged/dropped live, with the section re-rendering as the set changes.
        public ObservableCollection<AttributeListItem_VM> Children { get; private set; }

        /// <summary>
        /// Hides the base Header so a rename raises change notification and pushes the new title to
        /// every set placement here.
        /// </summary>
        public new string Header
        {
            get => base.Header;
            set
            {
                base.Header = value;
                OnPropertyChanged("Header");
                SyncSectionTitles();
            }
        }

        // 2.0.0: a section can be left out of the Activity PDF.
        public new bool ExcludeFromPdf
        {
            get => base.ExcludeFromPdf;
            set
            {
                // The equality guard keeps a repeated tick from raising notifications; the chip
                // visibility is derived, so it is raised alongside.
                if (base.ExcludeFromPdf == value) return;
                base.ExcludeFromPdf = value;
                OnPropertyChanged("ExcludeFromPdf");
                OnPropertyChanged("ExcludedChipVisibility");
            }
        }
        public string ExcludedChipText => "Excluded from PDF";
        public System.Windows.Visibility ExcludedChipVisibility
            => ExcludeFromPdf ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        // Chip showing the section's column setting; hidden when it has no text.
        public string ColumnsChipText => TypeDesignerText.ColumnsChip(Columns);
        /// <summary>
        /// Derived from ColumnsChipText, so an empty text collapses the chip rather than showing a
        /// blank one.
        /// </summary>
        public System.Windows.Visibility ColumnsChipVisibility
            => ColumnsChipText.Length > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        // Column count: Auto follows the page width, 1-3 forces that width.
        public new int Columns
        {
            get => base.Columns;
            set
            {
                // Normalised before the comparison, so two inputs that normalise to the same value
                // raise no notifications.
                value = SectionLayoutRules.Normalise(value);
                if (base.Columns == value) return;
                // Tip and chip values are all computed from Columns, so each has to be raised here
                // or the bindings show the old value.
                base.Columns = value;
                OnPropertyChanged("Columns");
                OnPropertyChanged("ColumnsTip");
                OnPropertyChanged("ColumnsChipText");
                OnPropertyChanged("ColumnsChipVisibility");
            }
        }
        public string ColumnsTip => SectionLayoutRules.PickerTip(Columns, false);

        // IsEmpty tracks whether the section contains attributes / steps
        private System.Windows.Visibility _IsEmpty;
        public System.Windows.Visibility IsEmpty
        {
            get { return _IsEmpty; }
            set
            {
                _IsEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }

        // Build the items from the raw attribute rows, folding each repeated-attribute set into one
        // editable placement.
        public TemplateSection_VM(string header, int parent_id, List<DataAtt> atts, bool excludeFromPdf = false, int columns = 0, IReadOnlyDictionary<int, AttributeSetDef> setDefs = null)
            : base(header, parent_id)
        {
            // Set through the property, so this runs the same guard and notifications as a later
            // change.
            ExcludeFromPdf = excludeFromPdf;
            // 0 is Auto; anything else is 1-3.
            Columns = SectionLayoutRules.Normalise(columns);
            Children = new ObservableCollection<AttributeListItem_VM>();
            if (atts != null)
            {
                // Members of a repeated set come back as one SetPlacement_VM rather than separate
                // rows.
                foreach (AttributeListItem_VM item in SetPlacement_VM.BuildItems(atts, setDefs, new CachedImages()))
                    Children.Add(item);
            }

            // Keep each set placement's section title in step as items move in and out.
            Children.CollectionChanged += (s, e) =>
            {
                SyncSectionTitles();
            };

            // Run once here because the handler above only fires on later changes.
            SyncSectionTitles();

            // Children exists by now, so an empty or null atts list shows the empty notice.
            UpdateEmptyFlag();
            // handles the logic of whether or not the 'Empty message' at the top of the section should be displayed or not
        }

        // 2.0.7: a set placement exposes which section it lies in, so the dialogs take boundaries by name.
        private void SyncSectionTitles()
        {
            foreach (SetPlacement_VM placement in Placements)
                placement.SectionTitle = Header;
        }

        // Flat rows for PDF rendering. The section itself has no children - the editor holds the
        // items - so without this the operator PDF rendered every template without its attributes.
        public IEnumerable<DataAtt> FlatRows()
        {
            foreach (AttributeListItem_VM c in Children)
            {
                // A placement yields its member rows in place, so the PDF keeps the section's item
                // order with each set's rows kept together.
                if (c is SetPlacement_VM sp) foreach (DataAtt a in sp.FlatRows()) yield return a;
                else yield return c.da;
            }
        }

        // ---------------------------------------------------------------------
        // GongSolutions drag/drop target - drops a palette attribute into this

        // section. Plus the bookkeeping that keeps the section list correct
        // when attributes move around.
        // ---------------------------------------------------------------------
        void GongSolutions.Wpf.DragDrop.IDropTarget.DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Any non-empty drag payload is accepted; the drop position is taken from the insert
            // adorner.
            var sourceItems = AttributeListItem_VM.GetDragItems(dropInfo);
            var targetItem = dropInfo.TargetItem;

            if (sourceItems != null && sourceItems.Count > 0)
            {
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
            }
        }

        // Drop one attribute. A set placement is moved as a single item, so its members are never split apart.
        void GongSolutions.Wpf.DragDrop.IDropTarget.Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // The section list lives on the enclosing designer; without one there are no sections
            // to clear, so the drop is ignored.
            var designer = (Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner)Telbevex.WpfInterop.VisualTreeHelpers.GetDependencyObjectFromVisualTree(dropInfo.VisualTarget, typeof(Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner));
            if (designer == null) return;
            var sectionHost = designer.spSections;

            int targetIndex = dropInfo.InsertIndex;
            foreach (var sourceItem in AttributeListItem_VM.GetDragItems(dropInfo))
            {
                // A placement not yet in any section has come from the palette rather than being
                // moved between sections.
                if (sourceItem is SetPlacement_VM sp && !sectionHost.Children.OfType<TemplateSection>().Any(s => s._vm.Children.Contains(sourceItem)))
                {
                    // A set already placed at least once gets a fresh copy numbered by the next
                    // slot, added asynchronously, while the existing placements stay where they
                    // are.
                    if (NextFreeSlot(sectionHost, sp.SetId) > 1)
                    {
                        _ = InsertRepeatAsync(sectionHost, sp.SetId, sp.SetName, sp.Masters, this, targetIndex);
                        // Advanced now so later items in the same drop land after the pending
                        // copy.
                        targetIndex++;
                        continue; // keep the placement
                    }

                    // Take the set's member rows out of every section before placing the set.
                    foreach (var m in sp.Members)
                        foreach (TemplateSection s in sectionHost.Children)
                            s._vm.RemoveAttribute(sectionHost, m.da, m.UniqueRandomId);
                }

                // Take the attribute out of every section, then put it where it was dropped.
                int oldIndex = Children.IndexOf(sourceItem);
                if (oldIndex >= 0 && oldIndex < targetIndex) targetIndex--;
                foreach (TemplateSection s in sectionHost.Children)
                    s._vm.RemoveAttribute(sectionHost, sourceItem.da, sourceItem.UniqueRandomId);
                if (targetIndex > Children.Count) targetIndex = Children.Count;
                Children.Insert(targetIndex, sourceItem);
                targetIndex++;
            }
            UpdateIfEmpty();
            designer.UpdatePaletteOnThisForm();
        }

        // Next unused copy number of a set, counting every placement of it already on this form.
        public static int NextFreeSlot(System.Windows.Controls.Panel sectionHost, int setId)
        {
            // Slots already taken by this set across all sections, e.g. slots {1, 2, 4} give 3.
            var used = sectionHost.Children.OfType<TemplateSection>().SelectMany(s => s._vm.Children.OfType<SetPlacement_VM>())
                .Where(p => p.SetId == setId).Select(p => p.Slot).ToHashSet();
            int n = 1;
            while (used.Contains(n)) n++;
            return n;
        }

        // The instance rows are derived per drop. The free slot is read again after they load and,
        // if it has changed meanwhile, the rows are derived once more. The drop still lands where
        // it was aimed: only success inserts it.
        public static async Task InsertRepeatAsync(System.Windows.Controls.Panel sectionHost, int setId, string setName, IReadOnlyList<DataAtt> masters, TemplateSection_VM target, int index)
        {
            try
            {
                int slot = NextFreeSlot(sectionHost, setId);
                var instance = await AttributeSets.ShadowsAsync(masters, slot);
                // Another placement may have taken the slot during the await; the rows are derived
                // again once only, not in a loop.
                if (NextFreeSlot(sectionHost, setId) != slot)
                {
                    slot = NextFreeSlot(sectionHost, setId);
                    instance = await AttributeSets.ShadowsAsync(masters, slot);
                }
                // Slot 1 uses the master rows themselves, so only later copies use the derived
                // instance rows.
                var placement = slot <= 1
                    ? SetPlacement_VM.NewPlacement(setId, setName, masters, masters, 1, new CachedImages())
                    : SetPlacement_VM.NewPlacement(setId, setName, masters, instance, slot, new CachedImages());

                // The section may have lost items while the rows loaded, so the aimed index is
                // clamped to the end.
                if (index > target.Children.Count) index = target.Children.Count;
                target.Children.Insert(index, placement);
                target.UpdateIfEmpty();
                ((Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner)Telbevex.WpfInterop.VisualTreeHelpers.GetDependencyObjectFromVisualTree(sectionHost, typeof(Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner)))?.RaiseSectionsChanged();
            }
            catch (Exception ex)
            {
                // On failure nothing is inserted and the error is shown instead of being rethrown
                // from the fire-and-forget call.
                Display.Notify("Attribute set", $"The set '{setName}' could not be placed again. {ex.Message}", Telbevex.WpfInterop.Display2.Category.Error);
            }
        }

        /// <summary>Move an item up (-1) or down (+1) within this section's list.</summary>
        public bool MoveItem(AttributeListItem_VM item, int direction)
        {
            int i = Children.IndexOf(item);
            int target = i + direction;
            // Returns false for an item not in this section or a move past either end, leaving the
            // order unchanged.
            if (i < 0 || target < 0 || target >= Children.Count) return false;
            Children.Move(i, target);
            return true;
        }

        /// <summary>Attribute sets placed in this section, one entry per row.</summary>
        public IEnumerable<SetPlacement_VM> Placements => Children.OfType<SetPlacement_VM>();

        /// <summary>Turn Comments on for every set placed in this section. Returns how many were switched on.</summary>
        public int CommentsOnForEverySet()
        {
            int done = 0;
            // Sets that already have comments are skipped, so the count is only the ones actually
            // changed.
            foreach (SetPlacement_VM p in Placements.Where(p => !p.HasComments))
            {
                p.HasComments = true;
                done++;
            }
            return done;
        }

        public void RemoveAttribute(System.Windows.FrameworkElement parent, DataAtt da, int uniqueRandomId)
        {
            // Find the attribute by identity, not by position. UniqueRandomId is stable
            // for new (id == 0) attributes; existing attributes are matched by their database id + D.
            foreach (AttributeListItem_VM item in Children)
            {
                // New attributes have no database id, so UniqueRandomId is the only key that
                // identifies them.
                if (da.id == 0 && item.UniqueRandomId == uniqueRandomId) { Children.Remove(item); break; }
                // Existing rows must match on both id and D; only the first match is removed, and
                // the loop stops before the modified collection is enumerated again.
                if (da.id > 0 && da.id == item.da.id && da.D == item.da.D) { Children.Remove(item); break; }
            }
            UpdateIfEmpty();
        }

        /// <summary>
        /// The if-the-section-is-empty state has to track the children, so the "Drop Attributes Here"
        /// notice shows on an empty section.
        /// </summary>
        public void UpdateIfEmpty()
        {
            // Hidden keeps the notice's layout space, unlike UpdateEmptyFlag, which collapses it.
            IsEmpty = (Children == null || Children.Count == 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public void UpdateEmptyFlag()
        {
            IsEmpty = (Children == null || Children.Count == 0)
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

    }
}
