/*
 * Context menu actions for the attribute list and the attribute set list. Each action casts its
 * BaseMenu to Menu to reach the list control, the list's view model and the current selection.
 * IsValidAsync reports whether the action applies, and GoAsync runs it. Add and Edit show an
 * AddAttributes panel in the parent window's overlay grid, and their OK and Cancel handlers hide
 * and empty that grid again. The other actions delete, refresh, export, requery picklists, open a
 * spreadsheet or manage attribute sets, and report errors or success through Display.Notify.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Material.Icons;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools;
using Telbevex.L4.Toolbox.AE.Tools.Attributes;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.GeneralControls.ActivityTemplates;
using Telbevex.Desktop.GeneralControls.Deletions;
using System;
using System.Collections.Generic;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectControl.Attributes.AttributeListContextFunctions
{
    public class Add : Desktop.ContextFunctions.BaseFunction
    {
        /// <summary>
        /// The cast throws InvalidCastException if this function was built with a BaseMenu of
        /// another type.
        /// </summary>
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public Add(BaseMenu cm) : base(cm)
        {
            caption = "Add attribute...";
            Icon = AppIcon.FieldAttribute;
        }

        async public override Task<bool> IsValidAsync()
        {
            return true;
        }

        /// <summary>
        /// Holds the folder chosen in GoAsync for the OK handler, which runs later, after the user
        /// closes the panel.
        /// </summary>
        private int _folderId = 0;
        async public override Task GoAsync()
        {
            // The view model's target folder is used only when the view model exists and
            // CanEditTree is true; otherwise the folder is 0.
            int folder = (menu.vm?.CanEditTree ?? false) ? menu.vm.TargetFolderId() : 0;
            _folderId = folder;
            var win = new AddAttributes
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            win.Margin = new Thickness(30d);
            win.CancelClicked += OnAa_CancelClicked;
            win.OkClicked += OnAa_OkClicked;
            // The new attribute's position follows the current items; with 4 items it gets
            // position 5.
            await win.Init_AddAsync(menu.attList._vm._parent,
                                DataAtt.Category.ActivityTemplate,
                                menu.attList._vm.AllItems.Count + 1);
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Visible;
            // Clearing first makes the new panel the overlay's only child.
            grdChild.Children.Clear();
            grdChild.Children.Add(win);
        }

        async void OnAa_OkClicked(object sender, EventArgs e)
        {
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Hidden;
            grdChild.Children.Clear();

            // Null results become an empty list, and null entries are dropped next, so only ids of
            // attributes that exist are filed.
            var results = ((AddAttributes)sender)._results ?? new List<DataAtt>();
            try
            {
                await menu.vm.FileNewAsync(_folderId,
                    results.Where(r => r != null).Select(r => r.id));
            }
            catch (Exception ex)
            {
                // The attributes already exist at this point; only filing them into the folder
                // failed, so the message says so.
                Display.Notify("Add attribute",
                    "The attributes were made but could not be put in the folder. " + ex.Message,
                    Display2.Category.Error);
            }
            // Refresh runs whether filing worked or not, so newly made attributes appear in the
            // list either way.
            menu.attList.Refresh(false);
        }

        private void OnAa_CancelClicked(object sender, EventArgs e)
        {
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Hidden;
            grdChild.Children.Clear();
        }
    }

    public class Edit : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public Edit(BaseMenu cm) : base(cm)
        {
            caption = "Edit attribute...";
            Icon = AppIcon.Edit;
        }

        async public override Task<bool> IsValidAsync()
        {
            if (menu.Selected_Objs != null)
            {
                // The action applies only when the selection is made up of attributes.
                if (menu.Selected_Objs.AllOfA() == (int)ObjTypes.DataAtt)
                    return true;
                else
                    return false;
            }
            return false;
        }

        async public override Task GoAsync()
        {
            List<DataAtt> dataAtts = new List<DataAtt>();
            // The foreach casts each selected object to DataAtt, which relies on IsValidAsync
            // having passed.
            foreach (DataAtt dataAtt in menu.Selected_Objs)
                dataAtts.Add(dataAtt);
            var win = new AddAttributes
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            win.Margin = new Thickness(30d);
            win.CancelClicked += OnAa_CancelClicked;
            win.OkClicked += OnAa_OkClicked;
            await win.Init_EditAsync(menu.attList._vm._parent,
                                DataAtt.Category.ActivityTemplate,
                                dataAtts);
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Visible;
            grdChild.Children.Clear();
            grdChild.Children.Add(win);
        }

        private void OnAa_OkClicked(object sender, EventArgs e)
        {
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Hidden;
            grdChild.Children.Clear();
            // No filing step is needed on OK, so the handler only closes the overlay and
            // refreshes.
            menu.attList.Refresh(false);
        }

        private void OnAa_CancelClicked(object sender, EventArgs e)
        {
            var grdChild = menu.ParentWindows_GridOverlay();
            grdChild.Visibility = Visibility.Hidden;
            grdChild.Children.Clear();
        }

    }

    public class Refresh : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public Refresh(BaseMenu cm) : base(cm)
        {
            caption = "Refresh";
            Icon = AppIcon.View;
        }

        async public override Task<bool> IsValidAsync()
        {
            return true;
        }

        async public override Task GoAsync()
        {
            // Passes true, where the other actions pass false after their changes.
            menu.attList.Refresh(true);
        }
    }

    public class Delete : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public Delete(BaseMenu cm) : base(cm)
        {
            caption = "Delete attribute...";
            Icon = AppIcon.Delete;
        }

        async public override Task<bool> IsValidAsync()
        {
            // A null selection, or one that isn't all attributes, disables deletion.
            if (menu.Selected_Objs == null || menu.Selected_Objs.AllOfA() != (int)ObjTypes.DataAtt)
            {
                return false;
            }

            return true;
        }

        async public override Task GoAsync()
        {
            // An attribute that belongs to a set is refused.
            var restricted = menu.Selected_Objs.
                OfType<DataAtt>()
                .FirstOrDefault(da => da.SetId is > 0);
            if (restricted != null)
                AttributeSetMessageWindow.Notice("Delete attribute",
                    AttributeSetText.FieldInSetRefusal(restricted.D ?? "",
                        restricted.SetName ?? ""));
            else
            {
            List<CascadeDeletePreview.Target> targets = new List<CascadeDeletePreview.Target>();
            foreach (DataAtt dat in menu.Selected_Objs)
                targets.Add(new CascadeDeletePreview.Target(dat.id, (int)App.CurrentRole, dat.A.ToString(), dat.D));

            if (await CascadeDeletePreview.ConfirmAndDeleteAsync(targets))
                Display.Notify("Success", "Attribute(s) deleted successfully.", Display2.Category.Success);
            // The list is refreshed even when the user declines the confirmation.
            menu.attList.Refresh(false);
            }
        }
    }

    public class ConsolidateAttributes : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public ConsolidateAttributes(BaseMenu cm) : base(cm)
        {
            caption = "Consolidate attributes";
            Icon = AppIcon.Search;
        }

        async public override Task<bool> IsValidAsync()
        {
            return false;
        }

        async public override Task GoAsync()
        {
            menu.attList.ConsolidateAttributes();
        }
    }

    public class ExportToExcel : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public ExportToExcel(BaseMenu cm) : base(cm)
        {
            caption = "Export to Excel";
            Icon = AppIcon.Search;
        }

        async public override Task<bool> IsValidAsync()
        {
            return true;
        }

        async public override Task GoAsync()
        {
            menu.attList.ExportToExcel();
        }
    }

    public class RequeryPicklistAttributes : Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public RequeryPicklistAttributes(BaseMenu cm) : base(cm)
        {
            caption = "Requery picklist attributes";
            Icon = AppIcon.CheckboxChecked;
        }

        async public override Task<bool> IsValidAsync()
        {
            return true;
        }

        async public override Task GoAsync()
        {
            // The view model is captured once, so the same instance is both set busy here and
            // cleared in the finally block.
            AttributeList_VM vm = menu.attList._vm;
            try
            {
                vm.Update_Busy_Status(true, "Requerying picklist attributes...");
                // A null result skips the loop, and the busy state is still cleared below.
                var picklists = await Tools.AE.GetLinkedPicklistAttributesAsync();
                if (picklists != null)
                {
                    foreach (var item in picklists)
                    {
                        // Each item pairs a relation, whose idE feeds the lookup, with the
                        // picklist attribute to update.
                        Rel_Attribute_WorldObject rel = (Rel_Attribute_WorldObject)item.rel0;
                        DataAtt o2 = (DataAtt)item.o1;
                        var queryResult = await GeneralContext.Tools.Execute<GetSelfSourceLookupInput, List<string>>(
                            new GetSelfSourceLookupTool(), new GetSelfSourceLookupInput(rel.idE),
                            null, false, true, false);
                        if (!queryResult.Success)
                            throw new Exception(queryResult.UserMessage ?? queryResult.Callinfo?.ToString() ?? "dad self-source lookup failed.");

                        // Update the pick list value with the lookup results.
                        var results = queryResult.Value ?? new List<string>();
                        // Indexing needs at least three system attributes; fewer throws
                        // ArgumentOutOfRangeException, which the catch below reports.
                        var pickLV = o2.SystemAtts[2].DataRec; // Find the pickLV
                        var value = PickListFormat.Join(results);
                        // The joined value is saved by row id first, then mirrored into the
                        // in-memory record so the open list matches the store.
                        await Tools.AE.UpdateStringByRowIdAsync(pickLV.idD, value);
                        pickLV.v = value;

                        // Refresh any lists set on this attribute.
                        await AttributeSets.SyncShadowsAsync(o2);
                    }
                }
            }
            catch (Exception ex)
            {
                Display.Notify("Error",
                    "Unexpected error requerying picklist attributes. " + ex.Message,
                    Display2.Category.Error);
            }
            finally
            {
                // Runs on success and on error alike, so the list never stays marked busy.
                vm.Update_Busy_Status(false, "");
            }
        }
    }

    /// <summary>Opens the spreadsheet of activities that use the selected attribute.</summary>
    public class ShowActivitiesUsing : Desktop.ContextFunctions.BaseFunction
    {
        public const string Caption = "Show activities using this attribute";

        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public ShowActivitiesUsing(BaseMenu cm) : base(cm)
        {
            caption = Caption;
            Icon = AppIcon.View;
        }

        async public override Task<bool> IsValidAsync()
        {
            // One attribute at a time, and only inside the attribute list window.
            var objs = menu.Selected_Objs;
            // The checks short-circuit in order, so the parent window lookup runs only for a
            // single selected attribute.
            return objs != null
                   && objs.Count == 1
                   && menu.Selected_Objs.AllOfA() == (int)ObjTypes.DataAtt
                   && Telbevex.WpfInterop.Extensions.GetParentWindow(menu.attList) is AttributeListWindow;
        }

        async public override Task GoAsync()
        {
            var selected = menu.Selected_Objs;
            var attribute = selected?.OfType<DataAtt>().FirstOrDefault();
            if (attribute == null)
                return;

            // The trimmed name is the search text for the spreadsheet, so a blank name ends the
            // action here.
            var name = (attribute.D ?? "").Trim();
            if (name.Length == 0)
                return;

            try
            {
                // Usage is asked for with 0 as its first argument and the attribute id as its
                // second.
                var usage = await AttributeSets.UsageAsync(0, attribute.id);

                // No activity uses it, so the spreadsheet is bound to show nothing.
                // Say so rather than navigating.
                if (usage.Types == 0 && usage.LooseTypes == 0)
                {
                    AttributeSetMessageWindow.Notice(Caption,
                        $"No activity type uses '{name}'.\n\nSo no activity has it yet.");
                    return;
                }
            }
            catch (Exception)
            {
            }

            // The list's window closes before the spreadsheet opens.
            var parent = Telbevex.WpfInterop.Extensions.GetParentWindow(menu.attList);
            // The parent may be null, in which case nothing is closed.
            parent?.Close();

            // Completed activities are shown as well.
            var states = App.CurrentScopeContainer.GetDefaultVisibleStates_ExcludingDeleted();
            if (!states.Contains(7))
                states.Add(7);

            // The spreadsheet opens from a search on the attribute's name, with the adjusted state
            // list.
            await Desktop.AppWorkflows.OpenSpreadsheet.Go_FromSearchResults(name, states, null);
        }
    }

    // Menu items for the attribute sets list.
    public class AddAttributeSet : Desktop.ContextFunctions.BaseFunction
    {
        protected Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public AddAttributeSet(BaseMenu cm) : base(cm)
        {
            caption = "Add attribute set...";
            Icon = AppIcon.FieldAttribute;
        }

        async public override Task<bool> IsValidAsync()
        {
            // Adding a set needs a view model that allows tree editing; a missing view model
            // counts as not allowed.
            return menu.vm?.CanEditTree ?? false;
        }

        async public override Task GoAsync()
        {
            await menu.vm.AddSetAsync();
        }
    }

    public class EditAttributeSet : Desktop.ContextFunctions.BaseFunction
    {
        protected Menu menu
        {
            get
            {
                return (Menu)cm;
            }
        }

        public EditAttributeSet(BaseMenu cm) : base(cm)
        {
            caption = "Edit attribute set...";
            Icon = AppIcon.Edit;
        }

        async public override Task<bool> IsValidAsync()
        {
            // Editing also needs a selected set, since GoAsync passes that set's id.
            return (menu.vm?.CanEditTree ?? false) && menu.SelectedSet != null;
        }

        async public override Task GoAsync()
        {
            var set = menu.SelectedSet;
            // The selection is read again here because it can change between the validity check
            // and this call.
            if (set != null)
                await menu.vm.EditSetAsync(set.Id);
        }
    }
}
