/*
 * Row view model for one attribute in the list and tree. It wraps a DataAtt and exposes its short
 * and long descriptions, icon, usage count, required marker and set line, plus a tri-state tick
 * that reports changes through TickChanged. Rows are built either from a list tuple, which also
 * sets usage and external visibility, or directly from a DataAtt. Several visibility properties
 * are plain auto-properties that raise no change notice unless one is raised by hand next to them.
 * GetDragItems flattens dragged folders, sets and attributes into a de-duplicated list of rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Material.Icons;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Telbevex.WpfInterop.List;
using CommunityToolkit.Mvvm.Messaging;
using GongSolutions.Wpf.DragDrop;
using ColorPicker.Models;
using Tuple5 = Telbevex.Base.CompositeObjects.Tuples.Tuple5_ObjObjIntIntInt;
using System.Windows.Media;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    public class AttributeListItem_VM : GenericListItem_VM, IAttributeTreeRow
    {
        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get => _IsChecked;
            set
            {
                // Equal values return early, so TickChanged fires only on a real change, and after
                // the change notice.
                if (_IsChecked == value) return;
                _IsChecked = value;
                RaisePropertyChanged();
                TickChanged?.Invoke();
            }
        }

        public Action TickChanged { get; set; }

        public AttributeTreeNode Node { get; set; }

        /// <summary>
        /// Rows without a tree node count as not being set members.
        /// </summary>
        public bool IsTreeSetMember => Node?.IsSetMember ?? false;

        public string GripTip { get; set; } = "Drag to reorder";

        private Visibility _gripVisibility;
        public Visibility GripVisibility
        {
            get { return _gripVisibility; }
            set
            {
                if (_gripVisibility == value) return;
                _gripVisibility = value;
                RaisePropertyChanged();
            }
        }

        private bool _IsCheckboxVisible;
        public bool IsCheckboxVisible
        {
            get { return _IsCheckboxVisible; }
            set
            {
                _IsCheckboxVisible = value;
                RaisePropertyChanged();
            }
        }

        public bool CanAcceptChildren => false;

        private string _ShortDescription;
        private string _LongDescription;

        public string ShortDescription
        {
            get { return _ShortDescription; }
            set
            {
                _ShortDescription = value;
                RaisePropertyChanged();
            }
        }

        public string LongDescription
        {
            get { return _LongDescription; }
            set
            {
                _LongDescription = value;
                RaisePropertyChanged();
                // Null or empty text collapses the long description. Notices for visibility and
                // the tooltip are raised here because those properties do not raise their own.
                if (value != null && value.Length > 0)
                    LongDescriptionVisibility = Visibility.Visible;
                else
                    LongDescriptionVisibility = Visibility.Collapsed;
                RaisePropertyChanged(nameof(LongDescriptionVisibility));
                RaisePropertyChanged(nameof(LongDescriptionTip));
            }
        }

        /// <summary>
        /// Whitespace-only text gives no tooltip, yet the visibility check above still counts it as
        /// visible.
        /// </summary>
        public string LongDescriptionTip => string.IsNullOrWhiteSpace(_LongDescription) ? null : _LongDescription;

        public Visibility ExternalVisibility { get; set; }

        private string _ExternalCaption = "Filled from a dad attribute";

        public string ExternalCaption
        {
            get { return _ExternalCaption; }
            set
            {
                _ExternalCaption = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The link exists exactly when a tooltip is stored, so SetDadLink(null) removes it.
        /// </summary>
        public bool IsDadLinked => _dadLinkedToolTip != null;

        public string DadLinkedToolTip => _dadLinkedToolTip;

        public void SetDadLink(string toolTip)
        {
            if (_dadLinkedToolTip == toolTip) return;
            _dadLinkedToolTip = toolTip;
            RaisePropertyChanged(nameof(IsDadLinked));
            RaisePropertyChanged(nameof(DadLinkedToolTip));
        }

        private string _dadLinkedToolTip;

        public Visibility LongDescriptionVisibility { get; set; }
        public Visibility ShortDescriptionVisibility { get; set; }
        public MaterialIconKind IconKind { get; private set; }
        public Brush IconBrush { get; private set; }

        public Visibility CategoryVisibility { get; set; }

        public string Sequence { get; set; }
        public Visibility SequenceCountVisibility { get; set; }

        private string _usageCount;
        public string UsageCount
        {
            get { return _usageCount; }
            set
            {
                _usageCount = value;
                RaisePropertyChanged();
            }
        }
        public Visibility UsageCountVisibility { get; set; }

        public Visibility RequiredVisibility { get; set; } = Visibility.Collapsed;

        private string _libraryUsage;

        public void SetOnThisForm(int copies)
        {
            // The first call saves the current usage text; if UsageCount is still null, the save
            // is tried again on the next call.
            if (_libraryUsage == null)
                _libraryUsage = UsageCount;

            string text = AttributeSetText.OnThisForm(copies);
            // An empty result restores the saved text; otherwise the text is shown with its first
            // letter upper-cased, so "abc" shows as "Abc".
            UsageCount = text.Length == 0 ? _libraryUsage : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// Item1 must be a DataAtt or the cast throws. Item3 feeds the usage text, and a positive
        /// Item4 shows the external marker.
        /// </summary>
        public AttributeListItem_VM(Tuple5_ObjObjIntIntInt t, Telbevex.WpfInterop.CachedImages ci)
            : this((DataAtt)t.Item1, ci)
        {
            UsageCount = AttributeTreeRules.UsageText(t.Item3);
            UsageCountVisibility = Visibility.Visible;

            if (t.Item4 > 0)
                ExternalVisibility = Visibility.Visible;

            SequenceCountVisibility = Visibility.Collapsed;
        }

        public int UniqueRandomId { get; private set; }
        
        public AttributeListItem_VM(DataAtt da, Telbevex.WpfInterop.CachedImages ci)
        {
            // Assigned before the null check, so a row without a DataAtt still gets one.
            UniqueRandomId = Telbevex.Base.Helpers.GetRandomNumber();

            this.da = da;
            CategoryVisibility = Visibility.Collapsed;
            ExternalVisibility = Visibility.Collapsed;
            LongDescriptionVisibility = Visibility.Collapsed;
            ShortDescriptionVisibility = Visibility.Visible;
            UsageCountVisibility = Visibility.Collapsed;

            // A null DataAtt leaves the icon, descriptions and required marker unset, and such a
            // row never meets a filter.
            if (da == null)
                return;

            var s = ci.GetIconStyleFromObj(da.A, da.B, (int)da.C);
            IconKind  = s.Kind;
            IconBrush = IconBrushKeys.ResolveBrush(s);

            Update(da);
            SequenceCountVisibility = Visibility.Collapsed;
        }

        public override string ToString()
        {
            // Falls back from the short description to D to the default type name.
            return ShortDescription ?? da?.D ?? base.ToString();
        }

        public DataAtt da;

        public bool IsInSet => da?.SetId > 0;

        /// <summary>
        /// "In set: " plus the set name, or an empty string when SetId is not positive.
        /// </summary>
        public string SetLine => IsInSet ? "In set: " + da.SetName : "";

        /// <summary>
        /// Shown only for rows outside the tree; tree rows hide it.
        /// </summary>
        public Visibility SetLineVisibility
            => IsInSet && Node == null ? Visibility.Visible : Visibility.Collapsed;

        public virtual bool IsPlacement => false;

        public static List<AttributeListItem_VM> GetDragItems(IDropInfo dropInfo)
        {
            var items = new List<AttributeListItem_VM>();
            // Stops a folder, set or attribute from being added twice, such as when a folder and
            // one of its own attributes are both dragged.
            var seen  = new HashSet<object>();

            void Add(object o)
            {
                switch (o)
                {
                    // Folders expand recursively into their children's rows, and the folder itself
                    // is never added.
                    case AttributeFolderListItem_VM f:
                        if (f.Node != null && seen.Add(f))
                            foreach (var c in f.Node.Kids) Add(c.Row);
                        break;
                    // A set contributes one placement row from CreatePlacement rather than itself.
                    case AttributeSetListItem_VM s:
                        if (seen.Add(s))
                            items.Add(s.CreatePlacement());
                        break;
                    // Attributes that are set members in the tree are skipped; only loose
                    // attributes are added.
                    case AttributeListItem_VM a:
                        if (!a.IsTreeSetMember && seen.Add(a))
                            items.Add(a);
                        break;
                }
            }

            object data = dropInfo.Data;
            // A collection payload is walked item by item, while a string or a single row is
            // handled as one item.
            if (data is System.Collections.IEnumerable e && !(data is string) && !(data is AttributeListItem_VM))
                foreach (object o in e) Add(o);
            else
                Add(data);

            return items;
        }

        public override bool MeetsFilter (string filter)
        {
            if (da == null)
                return false;

            // Only the text is lower-cased, so the filter must already be lower case for matching
            // to ignore case.
            if ((da.D ?? "").ToLower().Contains(filter)
                || (LongDescriptionText() ?? "").ToLower().Contains(filter))
                return true;

            if (IsInSet)
                if ((da.SetName ?? "").ToLower().Contains(filter))
                    return true;

            return false;
        }

        internal string LongDescriptionText()
        {
            var recs = da?.SystemAtts;
            // Null when there are no system records or record 0 has no data.
            return recs != null && recs.Count > 0 ? recs[0]?.DataRec?.vString() : null;
        }

        public void Update(DataAtt da)
        {
            ShortDescription = da.D;

            // Requires SystemAtts to hold at least one entry.
            var longDescription = da.SystemAtts[0].DataRec;

            // A missing value leaves the previous long description in place rather than clearing
            // it.
            if (longDescription != null && longDescription.v != null)
                LongDescription = (string)longDescription.v;

            if (da.C == DataAtt.DataTypes.TextBlock)      // no short description for text blocks
                ShortDescriptionVisibility = Visibility.Collapsed;
            else
                ShortDescriptionVisibility = Visibility.Visible;

            RequiredVisibility = RequiredFieldRules.IsRequired(da) ? Visibility.Visible : Visibility.Collapsed;
            // Raised by hand because RequiredVisibility is an auto-property.
            RaisePropertyChanged(nameof(RequiredVisibility));
        }
    }
}
