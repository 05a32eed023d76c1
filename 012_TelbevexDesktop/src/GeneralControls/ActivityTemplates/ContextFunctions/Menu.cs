/*
 * Context menu for one template section: the constructor fills it once with block commands, a
 * paste-steps item, edit, remove and rename commands, then section settings and status items. Each
 * command holds this menu and reaches the section through ts. Before each popup, PrepForPopupAsync
 * stores the list items, runs the base preparation on the selection, then refreshes the settings
 * items from the section's view model, so ticks and enabled states match the section at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Automation;


using Telbevex.Desktop.GeneralControls.ActivityTemplates;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
{
    public class Menu : BaseMenu
    {
        /// <summary>
        /// The section this menu serves; every command and settings item acts on it or its _vm.
        /// </summary>
        public TemplateSection ts { get; private set; }
        /// <summary>
        /// Set on each popup by PrepForPopupAsync and null until the first one.
        /// </summary>
        public List<AttributeListItem_VM> ListItems { get; private set; }


        public Menu(TemplateSection ts)
        {
            this.ts = ts;

            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddTextBlock(this), this.ci));
            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddHyperlinkBlock(this), this.ci));
            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddImage(this), this.ci));
            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new AddAttachment(this), this.ci));

            // Paste steps turns a block of text, one line per step, into check steps in this
            // section, saved with the rest of the template on Finish.
            var mnuPasteSteps = new MenuItem()
            {
                Header = "Paste steps…",
                ToolTip = "Paste a list of step texts, one per line. Each line becomes a check step in this section, saved with Finish."
            };
            // Automation id and name let UI automation find the item regardless of its header
            // text.
            AutomationProperties.SetAutomationId(mnuPasteSteps, "TemplateSection.PasteSteps");
            AutomationProperties.SetName(mnuPasteSteps, "Paste steps");
            mnuPasteSteps.Click += (s, e) => { ts.PasteSteps(); };
            Items.Add(mnuPasteSteps);

            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new EditTextBlock(this), this.ci));
            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new EditHyperlinkBlock(this), this.ci));

            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new RemoveBlock(this), this.ci));
            Items.Add(new System.Windows.Controls.Separator());
            Items.Add(new Telbevex.Desktop.ContextFunctions.BaseMenuItem(new RenameSection(this), this.ci));

            // Must run here: RefreshSectionSettings dereferences the fields this creates.
            AddSectionSettings();

            AddChangeStatusItems(ci);
        }

        /// <summary>
        /// Declared new, not override: only a call through a Menu reference stores the list items
        /// and refreshes the settings, while a call through a BaseMenu reference runs the base
        /// version alone.
        /// </summary>
        public new async Task<bool> PrepForPopupAsync(List<Obj> selection, List<AttributeListItem_VM> listItems)
        {
            ListItems = listItems;
            // The base result is returned unchanged; the settings refresh does not affect it.
            var r = await base.PrepForPopupAsync(selection);
            RefreshSectionSettings();
            return r;
        }

        // ----------------------------------------------------------------------
        // Per-section settings on the section header's context menu: how many
        // columns its body uses, whether it appears on the Activity PDF,
        // whether every set it holds gets a comments grid, and moving or
        // removing the section.
        // ----------------------------------------------------------------------
        MenuItem _columns, _exclude, _commentsAll, _moveUp, _moveDown, _remove;

        private void AddSectionSettings()
        {
            _columns = new MenuItem { Header = "Columns" };
            AutomationProperties.SetAutomationId(_columns, "TemplateSection.Columns");
            AutomationProperties.SetName(_columns, "Columns");
            // Auto is stored as 0, and each item's Tag keeps its number so RefreshSectionSettings
            // can tick the matching choice.
            foreach (var (label, value) in new (string, int)[] { ("Auto", 0), ("1", 1), ("2", 2), ("3", 3) })
            {
                var mi = new MenuItem { Header = label, Tag = value };
                AutomationProperties.SetAutomationId(mi, "TemplateSection.Columns." + label);
                AutomationProperties.SetName(mi, "Columns " + label);
                // The Columns setter normalises the value and ignores a repeat, so clicking the
                // ticked choice changes nothing.
                mi.Click += (s, e) => { ts._vm.Columns = value; };
                _columns.Items.Add(mi);
            }
            Items.Add(_columns);

            _exclude = new MenuItem { Header = "Exclude from PDF", IsCheckable = true,
                ToolTip = "When ticked, this section and its attributes are left out of the Activity PDF. It still shows on screen." };
            AutomationProperties.SetAutomationId(_exclude, "chkExcludeFromPdf");
            AutomationProperties.SetName(_exclude, "Exclude from PDF");
            // RefreshSectionSettings sets IsChecked, which fires these handlers too; the
            // ExcludeFromPdf setter returns early on an unchanged value, so that write-back does
            // nothing.
            _exclude.Checked += (s, e) => { ts._vm.ExcludeFromPdf = true; };
            _exclude.Unchecked += (s, e) => { ts._vm.ExcludeFromPdf = false; };
            Items.Add(_exclude);

            _commentsAll = new MenuItem { Header = "Comments on for every set here",
                ToolTip = "Turn Comments on for every set in this section in one go." };
            AutomationProperties.SetAutomationId(_commentsAll, "TemplateSection.CommentsOnForEverySet");
            // A design change is raised only when at least one set was actually switched on.
            _commentsAll.Click += (s, e) => { if (ts._vm.CommentsOnForEverySet() > 0) ts.RaiseDesignChanged(); };
            Items.Add(_commentsAll);

            _moveUp = new MenuItem { Header = "Move section up", InputGestureText = "Alt+Up" };
            AutomationProperties.SetAutomationId(_moveUp, "TemplateSection.MoveUp");
            // -1 moves up and 1 moves down; the ends are guarded by disabling these items in
            // RefreshSectionSettings.
            _moveUp.Click += (s, e) => { ts.MoveSection(-1); };
            Items.Add(_moveUp);

            _moveDown = new MenuItem { Header = "Move section down", InputGestureText = "Alt+Down" };
            AutomationProperties.SetAutomationId(_moveDown, "TemplateSection.MoveDown");
            _moveDown.Click += (s, e) => { ts.MoveSection(1); };
            Items.Add(_moveDown);

            // 2.0.7: a section can be taken off the form from its menu.
            _remove = new MenuItem { Header = "Remove section", InputGestureText = "Delete",
                ToolTip = "Take this section and its attributes off the form. If they hold captured answers, the loss is listed before you save." };
            AutomationProperties.SetAutomationId(_remove, "TemplateSection.Remove");
            AutomationProperties.SetName(_remove, "Remove this section");
            // From this menu, RemoveSection is reached only while the item is enabled, which
            // RefreshSectionSettings denies for the only section.
            _remove.Click += (s, e) => { ts.RemoveSection(); };
            Items.Add(_remove);
        }

        /// <summary>
        /// Brings ticks, visibility, enabled states and tooltips in line with the section before
        /// each popup.
        /// </summary>
        private void RefreshSectionSettings()
        {
            var vm = ts._vm;
            // Without a view model the items keep whatever state the last popup left.
            if (vm == null) return;
            _exclude!.IsChecked = vm.ExcludeFromPdf;
            foreach (var mi in _columns!.Items.OfType<MenuItem>())
                mi.IsChecked = (int)mi.Tag! == vm.Columns;
            _columns.ToolTip = vm.ColumnsTip;
            // "Comments on" only means anything on a section that holds sets.
            bool hasSets = vm.Placements.Any();
            _commentsAll!.Visibility = hasSets ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // With every set already showing comments, the item stays visible but disabled.
            _commentsAll.IsEnabled = vm.Placements.Any(p => !p.HasComments);
            _moveUp!.IsEnabled = !ts._isFirstSection;
            _moveDown!.IsEnabled = !ts._isLastSection;
            _remove!.IsEnabled = !ts._isOnlySection;
            // The tooltip explains why removal is blocked when this is the last section left.
            _remove.ToolTip = ts._isOnlySection
                ? "A type needs at least one section. Add another section first."
                : "Take this section and its attributes off the form. If they hold captured answers, the loss is listed before you save.";
        }

    }
}
