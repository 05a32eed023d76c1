/*
 * Raises new activities in two ways: from a template, by uploading one changeset and opening each
 * activity the server returns, or from a list of objects, by opening the raise wizard over them.
 * The template path builds a ChangeSet whose new state depends on the current role, sends it
 * through UploadChangesetPayload.Go and reads the created ids from result_ints. The object path
 * first reloads the objects through the GetXObjs tool when the first one's B is 0, then hands them
 * to the wizard window. Both paths report any exception as an error notification instead of
 * throwing.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView;
using Telbevex.Desktop.RaiseActivityWizard;
using Telbevex.Desktop.Resequence;
using Telbevex.Desktop.Support;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Rel;
using static Telbevex.Base.Extensions;
using Telbevex.L4.Toolbox.AE.Tools.Activities;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class RaiseNewActivity
    {

        /// <summary>
        /// Returns nothing, so the caller learns the outcome only through the notifications and the
        /// detail windows opened here.
        /// </summary>
        public static async Task Go(ActivityTemplate t)
        {
            try
            {
                //How the uploadChangeset needs to be called
                List<ChangeSet> changeSets = new List<ChangeSet>();
                // These defaults are what the upload gets unless the team branch below adds the
                // current user to the notify list.
                ChangeSetPayload.enSpecialCircumstances enSpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.None;

                List<int> notifyAEIds = new List<int>();

                //lets create the change set for the raise of new activities
                ChangeSet cs = new ChangeSet();
                cs.DataChanges = new List<Tuple2_IntString>();
                cs.Raising_Ruleset_id = t.E;
                cs.Raising_Template_id = t.id;
                cs.Project_id = GeneralContext.proj.id;

                // Project access is checked first, so a role with both project and team access
                // gets PC_Created and notifies nobody. A team-only role raises the activity as
                // escalated to PC and notifies the raising user.
                if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
                {
                    cs.NewState = ActivityInstance.State.PC_Created;
                }
                else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
                {
                    cs.NewState = ActivityInstance.State.TL_EscalatedTo_PC;

                    enSpecialCircumstances = enSpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.None;
                    notifyAEIds = new List<int>();
                    notifyAEIds.Add(GeneralContext.userAE.id);
                }
                cs.Raising_Desc = "";

                changeSets.Add(cs);
                string comments = GeneralContext.userTelbevex.D + " has raised a new activity";
                // The returned result's result_ints carry the ids of the activities the server
                // created.
                var r = await UploadChangesetPayload.Go(comments, changeSets,
                    "Raised", "", null, enSpecialCircumstances, 0, notifyAEIds, null);

                //we are getting back into this changeset the new object ids
                var newActivityIds = r.result_ints;
                // A null list opens no windows and, through the checks below, shows no success
                // message either.
                if (newActivityIds != null)
                {
                    foreach (var id in newActivityIds)
                    {
                        OpenActivityDetails.Go(id);
                    }
                }

                // The message depends on the count: one id gives the singular text, three ids give
                // "3 activities have been raised successfully.", and an empty list gives no
                // notification at all.
                if (newActivityIds != null && newActivityIds.Count == 1)
                {
                    Display.Notify("Success", "Activity has been raised successfully.", Display2.Category.Success);
                }
                else if (newActivityIds != null && newActivityIds.Count > 1)
                {
                    Display.Notify("Success", $"{newActivityIds.Count} activities have been raised successfully.",
                        Display2.Category.Success);
                }
            }
            catch (Exception e)
            {
                Display.Notify("Error", e.Message, Display2.Category.Error);
            }
        }

        public static async Task Go(List<XObj> xos)
        {
            try
            {
                // Returns before any window is created.
                if (xos == null || xos.Count == 0) return;

                // Hydrate dad-owned XObjs (Id>0) by Id.
                if (xos[0].B == 0) // dad
                {
                    // Collects only positive ids, each once; for example ids 5, 5 and 0 give [5].
                    var dadIds = new List<int>();
                    foreach (var x in xos)
                        if (x.id > 0 && !dadIds.Contains(x.id))
                            dadIds.Add(x.id);

                    var hydrated = await GeneralContext.Tools.Execute<Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjsInput, List<XObj>>(
                        new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjsTool(),
                        new Telbevex.L4.Toolbox.Dad.Tools.Objects.GetXObjsInput(dadIds),
                        busy: null);

                    // The error text falls back from the user message to the call info, then to a
                    // fixed string.
                    if (!hydrated.Success)
                        throw new Exception(hydrated.UserMessage ?? hydrated.Callinfo?.ToString() ?? "dad object load failed.");

                    // The hydrated list replaces xos, so the wizard sees only what the tool
                    // returned, or an empty list when Value is null.
                    xos = hydrated.Value ?? new List<XObj>();
                }

                RaiseActivityWizardWindow w = new RaiseActivityWizardWindow();
                w.Owner = Application.Current.MainWindow;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The objects are copied into a List<Obj> before being handed to the wizard's
                // Init.
                List<Obj> tw = new List<Obj>();
                tw.AddRange(xos);
                //create the VM

                var vm = new RaiseActivityWizard_VM();
                vm.Init(null); //no pre-selected template row in the context
                w.Init(vm, tw);
                // Show is non-modal, so Go returns as soon as the window opens, and errors raised
                // later inside the wizard are not caught here.
                w.Show();
            }
            catch (Exception e)
            {
                Display.Notify("Error", e.Message, Display2.Category.Error);
            }
        }
    }
}
