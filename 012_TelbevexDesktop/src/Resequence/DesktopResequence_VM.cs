/*
 * Supplies the desktop view model for a resequence dialog. The constructor stores the parent, the
 * children and the relation type in the base class, and GetItemFromObj turns each child into a
 * displayed item with an icon. UpdateDatabase walks the arranged controls and writes each child's
 * new position. Children whose relation cannot be resolved are collected and reported once,
 * through ErrorEncountered, after the loop.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Telbevex.WpfInterop.ResequenceItems;

namespace Telbevex.Desktop.Resequence
{
    public class DesktopResequence_VM : BaseResequence_VM
    {
        /// <summary>
        /// One instance is made per view model and reused for every GetItemFromObj call.
        /// </summary>
        CachedImages _cachedImages;

        public DesktopResequence_VM(Obj parent, List<Obj> children, RelTypes rtA)
        {
            _cachedImages = new CachedImages();
            base.ParentObj_set(parent);
            // Children go to the base as a list of object, and GetItemFromObj later casts each one
            // back to Obj.
            base.ChildObjs_set(children.ToList<object>());
            // The enum is stored as an int; UpdateDatabase casts it back and treats zero or below
            // as not set.
            base.RelType_set((int)rtA);
        }
        public override void ErrorEncountered(string message)
        {
            Display.Notify("Uh-Oh", message, Display2.Category.Error);
        }

        public override ResequenceItem GetItemFromObj(object obj)
        {
            var _objAsActivity = (Obj)obj;
            var _iconSpec = _cachedImages.GetIconStyleFromObj(_objAsActivity.A, _objAsActivity.B, _objAsActivity.C);
            return new ResequenceItem { desc = _objAsActivity.D, IconKind = _iconSpec.Kind, IconBrush = IconBrushKeys.ResolveBrush(_iconSpec), tag = _objAsActivity };
        }
        public override async Task UpdateDatabase(ArrangePanel arrangePanel)
        {
            Telbevex.Base.Rel.Rel rel = null;
            var _order = 0;
            var errors = new List<Obj>();
            foreach (ResequenceItemControl _resequenceItemControl in arrangePanel.Children)
            {
                var _resequenceItem = (ResequenceItem)_resequenceItemControl.DataContext;
                var _childObj = (Obj)_resequenceItem.tag;
                var _parentObj = (Obj)base.ParentObj_get();
                var _relType = (RelTypes)base.RelType_get();
                // Adds one to the panel's order value, so an order of 0 is stored as 1.
                _order = ArrangePanel.GetOrder(_resequenceItemControl) + 1;

                // A positive stored relation type wins. Otherwise the relation is inferred from
                // the A values of the parent and the child, and if both give null the child is
                // skipped and counted as an error.
                rel = _relType > 0 ? Rel.RelFromType(_relType) : null;
                if (rel == null) rel = Rel.RelFromParentChildTypes(_parentObj.A, ((Obj)_resequenceItem.tag).A);
                if (rel == null) { errors.Add(_childObj); continue; }

                // Each update is awaited in turn, so writes follow panel order and an exception
                // stops the remaining children.
                await Tools.AE.UpdateRelSeqAsync((int)rel.rtA, _parentObj.id, _childObj.id, _order);
            }

            if (errors.Count > 0)
            {
                ErrorEncountered($"Resequence failed for {errors.Count} items. Unable to determine what to resequence.");
            }
        }
    }
}
