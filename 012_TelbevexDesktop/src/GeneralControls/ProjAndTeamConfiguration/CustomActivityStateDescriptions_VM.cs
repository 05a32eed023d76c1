/*
 * Builds one row view model per grouped activity state of the current scope, passing the project
 * node for project access and the team node for team access. Roles with neither leave Items null,
 * which the control's Copy and Paste handlers check for.
 */
using Telbevex.Base.Objects;
using Telbevex.Base;
using System.Collections.ObjectModel;


namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration
{
    public class CustomActivityStateDescriptions_VM   
    {
        public ObservableCollection<CustomActivityStateDescriptionsItem_VM> Items { get; set; }
        
        public CustomActivityStateDescriptions_VM()
        {
            CachedImages _ci = new CachedImages();

            var grouped_activity_states = App.CurrentScopeContainer.GroupedActivityStates;

            Obj? ae_parent = null;
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                ae_parent = App.CurrentScopeContainer.projAE;
            } 
            else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                ae_parent = App.CurrentScopeContainer.teamAE;
            }
            else { return; }

            this.Items = new ObservableCollection<CustomActivityStateDescriptionsItem_VM>();

            // Row numbers start at 1 and follow the order of GroupedActivityStates.
            var index = 1;
            foreach (var item in grouped_activity_states)
            {
                this.Items.Add(new CustomActivityStateDescriptionsItem_VM(ae_parent, index, item, _ci));
                index++;
            }
        }
    }
}
