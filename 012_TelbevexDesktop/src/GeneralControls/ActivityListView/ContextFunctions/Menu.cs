/*
 * Builds the right-click menu for activity lists and the actions it offers: open details, generate
 * a PDF report, copy a link and refresh, plus the change-status items the base menu adds. Each
 * action checks the selection held by the base menu in IsValidAsync and acts on it in GoAsync.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ContextFunctions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ActivityListView.ContextFunctions
{
    /// <summary>
    /// Context menu for activity lists. Whichever constructor is used decides what
    /// RefreshParentWindow refreshes: the list view or a callback.
    /// </summary>
    public class Menu : BaseMenu
    {
        private Action _onRefresh;

        public ActivityListView2Control alvw2 { get; private set; }

        public Menu(ActivityListView2Control alvw)
        {
            alvw2 = alvw;
            AddItems();
        }

        public Menu(Action onRefresh)
        {
            _onRefresh = onRefresh;
            AddItems();
        }

        /// <summary>
        /// Items appear in the order they are added: open, export, copy link, a separator, refresh,
        /// then the status items.
        /// </summary>
        private void AddItems()
        {
            Items.Add(new BaseMenuItem(new OpenActivities(this), ci));
            Items.Add(new BaseMenuItem(new Export(this), ci));
            Items.Add(new BaseMenuItem(new CopyActivityLinkToClipboard(this), ci));
            Items.Add(new Separator());
            Items.Add(new BaseMenuItem(new Refresh(this), ci));
            AddChangeStatusItems(ci);
        }

        public void RefreshParentWindow()
        {
            // Each constructor sets only one of the two targets, so at most one refresh happens.
            if (alvw2 != null)
            {
                alvw2.Refresh();
            }
            _onRefresh?.Invoke();
        }
    }

    public class OpenActivities : BaseFunction
    {
        private Menu menu
        {
            // The cast holds for functions created by Menu.AddItems, because it passes the Menu
            // itself.
            get { return (Menu)cm; }
        }

        public OpenActivities(BaseMenu cm) : base(cm)
        {
            caption = "Open Activity Details";
            Icon = AppIcon.View;
        }

        public override async Task<bool> IsValidAsync()
        {
            return menu.Selected_Activities_And_TeamRelations != null && menu.Selected_Activities_And_TeamRelations.Count > 0;
        }

        public override async Task GoAsync()
        {
            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count == 0)
                return;

            // Only the first selected activity is opened, even when several are selected.
            AppWorkflows.OpenActivityDetails.Go(menu.Selected_Activity_ids()[0]);
        }
    }

    public class Refresh : BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Refresh(BaseMenu cm) : base(cm)
        {
            caption = "Refresh";
            Icon = AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            menu.RefreshParentWindow();
        }
    }

    public class Export : BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Export(BaseMenu cm) : base(cm)
        {
            caption = "Generate PDF Report";
            Icon = AppIcon.ExportPdf;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.Selected_Activities_And_TeamRelations == null || menu.Selected_Activities_And_TeamRelations.Count == 0)
                return false;

            return true;
        }

        public override async Task GoAsync()
        {
            List<ActivityInstance> activities = menu.Selected_Activities();
            // The second argument is true only when exactly one activity is selected.
            ExportGateway.ExportActivities(activities, activities.Count == 1);
        }
    }
}
