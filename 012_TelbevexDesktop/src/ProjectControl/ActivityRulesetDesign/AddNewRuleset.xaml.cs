/*
 * Drives a dialog that creates a new activity ruleset. The window hosts a workflow picker and a
 * properties panel. Finish stays disabled until a category other than None is chosen and the
 * properties are valid. On Finish it creates the ruleset with its relations, writes the typed
 * properties onto it, and records a creation event. Both child controls raise the same change
 * event, and the window handles both with one handler that re-checks the Finish button; until
 * InitAddAsync completes, that handler ignores events.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using CustomChromeLibrary;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public partial class AddNewRuleset: CustomChromeWindow
    {
        /// <summary>
        /// Project or team and parent folder given to InitAddAsync; on Finish their ids become the
        /// parents of the two placement relations.
        /// </summary>
        Obj _proj_or_team, _parent;
        AddNewRuleset_VM _prog_vm = new AddNewRuleset_VM();
        /// <summary>
        /// Guards EnableDisableShowHideTabs against change events fired before _workFlowVM exists;
        /// set only once both child controls are initialised.
        /// </summary>
        bool _initialised = false;

        Workflow_VM _workFlowVM;

        public AddNewRuleset()
        {

            InitializeComponent();
            DataContext = _prog_vm;

            // Both controls feed the same handler, so any change in either re-evaluates the Finish
            // button.
            workFlow.EnableDisableShowHideTabs += EnableDisableShowHideTabs;
            properties.EnableDisableShowHideTabs += EnableDisableShowHideTabs;

            btnCancel.Click += OnBtnCancel_Click;
            btnFinish.Click += OnBtnFinish_Click;
        }

        public ActivityRuleset result
        {
            get; private set;
        }

        public async Task InitAddAsync ( Obj proj_or_team, Obj parent )
        {
            // Finish starts disabled and stays so until the first change event shows a chosen
            // category and valid properties.
            btnFinish.IsEnabled = false;

            _proj_or_team = proj_or_team;
            _parent = parent;
            _workFlowVM = new Workflow_VM();
            _workFlowVM.Init( ActivityRuleset.Category.None );
            workFlow.Init( _workFlowVM );

            // Null tells the properties panel not to load an existing ruleset, so its boxes keep
            // their defaults.
            await properties.InitAsync( null );

            _initialised = true;
        }

        private void EnableDisableShowHideTabs ( object sender, System.EventArgs e )
        {
            EnableDisableShowHideTabs();
        }

        private void EnableDisableShowHideTabs ()
        {
            if ( !_initialised ) return;

            // Example: with category Planned and an empty verb box, the panel shows Planned
            // examples and Finish stays disabled.
            var workflow = _workFlowVM.SelectedCategory;
            properties.RefreshUI( workflow );

            if ( workflow == ActivityRuleset.Category.None )
            {
                btnFinish.IsEnabled = false;
                return;
            }
            else if ( !properties.IsValid )
            {
                btnFinish.IsEnabled = false;
                return;
            }
            else
            {
                btnFinish.IsEnabled = true;
            }

        }

        private void OnBtnCancel_Click ( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }

        /// <summary>
        /// Creates the ruleset, then saves the typed properties onto it; UpdateRulesetAsync depends
        /// on the SystemAtts that CreateNewRuleset fills in. Any exception is shown as an error
        /// notification, and the dialog stays open. The busy status is cleared in every case.
        /// </summary>
        private async void OnBtnFinish_Click ( object sender, RoutedEventArgs e )
        {
            try
            {
                _prog_vm.Update_Busy_Status( true, "Creating new Activity Type..." );
                _prog_vm.ProgressHeader = "Saving";

                // Only the ruleset from the returned tuple is kept; the template is created and
                // linked but not used here.
                result = ( await CreateNewRuleset( _workFlowVM.SelectedCategory, _proj_or_team.id, _parent.id ) ).Item1;

                await properties.UpdateRulesetAsync( result );

                // Failures inside this call are swallowed, so they cannot stop DialogResult from
                // being set.
                await RecordActivityRulesetCreatedEvent( result );

                Display.Notify( "Added", "Activity ruleset added successfully.", Display2.Category.Info );
                DialogResult = true;
            }
            catch ( System.Exception ex )
            {
                Display.Notify( "Error", ex.Message, Display2.Category.Error );
            }
            finally
            {
                _prog_vm.Update_Busy_Status( false, "" );
            }
        }

        /// <summary>
        /// Records a UserDrivenEvent linked to the newly-created ActivityRuleset (Activity Type).
        /// </summary>
        private async Task RecordActivityRulesetCreatedEvent ( ActivityRuleset ruleset )
        {
            try
            {
                // By this point UpdateRulesetAsync has set D to the typed name, so the message
                // shows that name rather than "New".
                UserDrivenEvent proposal = await Tools.AE.CreateUserDrivenEventInstanceAsync(
                    1101,
                    0, 0, 0,
                    $"Activity Type '{ruleset.D}' was created.",
                    "" );

                Rel_ActivityRuleset_UserDrivenEvent rel =
                    new Rel_ActivityRuleset_UserDrivenEvent()
                    {
                        idP = ruleset.id,          // the ActivityRuleset (parent)
                        idC = proposal.id          // the UserDrivenEvent  (child)
                    };

                await Tools.AE.CreateRelAsync( rel );
            }
            catch ( System.Exception )
            {
                // Event recording is best-effort: the ruleset creation is already committed.
            }
        }

        /// <summary>
        /// Creates the ruleset with category cat and D set to "New". It then links the ruleset
        /// under the project or team and under the view folder, giving each link the sequence
        /// GetRelNextSequenceAsync returns for that relation type and parent. Last, it creates an
        /// ActivityTemplate and links it as the ruleset's child. Each step awaits the one before
        /// it.
        /// </summary>
        public static async Task<System.Tuple<ActivityRuleset, ActivityTemplate>> CreateNewRuleset ( ActivityRuleset.Category cat, int proj_or_team, int parentFolder_id )
        {
            int seq;

            ActivityRuleset rs = new ActivityRuleset
            {
                B = cat,
                D = "New",
            };

            Obj tmp;

            // add the new ruleset
            tmp = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                (int)rs.A,
                (int)rs.B,
                rs.C,
                rs.D,
                rs.E );
            // The id and SystemAtts from the server are stored on rs because the relations below,
            // and UpdateRulesetAsync's indexed SystemAtts reads, need them.
            rs.id = tmp.id;
            rs.SystemAtts = tmp.SystemAtts;

            // add the new proj - ruleset
            Rel_Project_ActivityRuleset proj_ruleset =
                new Rel_Project_ActivityRuleset()
                {
                    idP = proj_or_team,
                    idC = rs.id
                };

            seq = await Tools.AE.GetRelNextSequenceAsync( (int)proj_ruleset.rtA, proj_ruleset.idP );
            proj_ruleset.Seq = seq;
            await Tools.AE.CreateRelAsync( proj_ruleset );

            // add the new ruleset - viewFolder
            Rel_RulesetViewFolders view_ruleset =
                new Rel_RulesetViewFolders()
                {
                    idP = parentFolder_id,
                    idC = rs.id
                };

            seq = await Tools.AE.GetRelNextSequenceAsync( (int)view_ruleset.rtA, view_ruleset.idP );
            view_ruleset.Seq = seq;
            await Tools.AE.CreateRelAsync( view_ruleset );

            // add the template
            var template = new ActivityTemplate();
            tmp = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                (int)template.A,
                template.B,
                template.C,
                template.D,
                template.E );
            template.id = tmp.id;
            template.SystemAtts = tmp.SystemAtts;

            // add the new ruleset - template
            Rel_ActivityRuleset_ActivityTemplate template_ruleset =
                new Rel_ActivityRuleset_ActivityTemplate()
                {
                    idP = rs.id,
                    idC = template.id
                };

            // Unlike the two relations above, this one is created without a Seq value.
            await Tools.AE.CreateRelAsync( template_ruleset );

            return new System.Tuple<ActivityRuleset, ActivityTemplate>( rs, template );
        }

    }


    /// <summary>
    /// Bound as the window's DataContext; the window only sets its busy status and progress header,
    /// during Finish.
    /// </summary>
    public class AddNewRuleset_VM: Base_VM
    {
        public AddNewRuleset_VM()
        {
        }
    }
}
