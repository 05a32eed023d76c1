using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.DataResults;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.DADInterop;
using System.Linq;

namespace Telbevex.Ext.ADO.Extensions
{
    /// <summary>
    /// EActivityFullyLoaded
    /// 
    /// Helper methods that load an ActivityFullyLoaded composite.   It requires a db connectivity.
    ///                 
    /// Inventory
    ///     public static async Task[ActivityFullyLoaded] GetAFL_backendOnly(DbConn dbAE, DbConn dbDAD,
    /// </summary>
    public static class EActivityFullyLoaded
    {

        /// <summary>
        /// This method loads every detail needed to view and render an entire activity page - the
        /// activity itself, its assignments, events, ruleset, template, template and instance data,
        /// the data signoffs, the record history and the assigned users, all at once.
        /// The role passed in decides whether data entry is enabled for the caller.
        /// </summary>
        public static async Task<ActivityFullyLoaded> GetAFL_backendOnly(
            DbConn dbAE, DbConn dbDAD, 
            int proj_id, 
            int teamAE_id, 
            TelbevexConstants.TelbevexRoles role,
            int ai_id,
            bool includeSimWrapperAlso,
            TrafficRouterCallInfo callinfo = null)
        {

            ActivityFullyLoaded afl = new ActivityFullyLoaded();

            // Prepare all the external values we will need to load this activity with all its gumbo
            Rel_ActivityInstance_WorldObj relSearch = new Rel_ActivityInstance_WorldObj() { idP = ai_id };

            // T I M E :  First, grab the primary activity itself.    Hard grab from DB.   We need this data
            //            early because we need to know if the activity is hooked to a project or not.
            ActivityInstance ai = EActivityInstance.GetNewObj(dbAE, ai_id);
            // Every timestamp is skipped when no callinfo is given, so the load also works without
            // timing.
            callinfo?.AddTimestamp("Activity obj loaded.");

            // Our 8/22/2022's revison to the code, this call must go out of DbAE and not out of DbDAD.
            List<Rel> ExternalRel = ERel.GetMatches_backendOnly(relSearch, dbAE);
            // Only the first match is kept later; with no match the activity is treated as not
            // hooked to a simulation.
            callinfo?.AddTimestamp("External rel loaded.");

            // T I M E : Load the remaining pieces one after another, timestamping each.
            List<ActivityAssignmentAndPlan> Assignments = EActivityAssignments.GetAssignmentsForActivity(dbAE, ai_id);
            callinfo?.AddTimestamp("GetAssignmentsForActivity");
            List<UserDrivenEvent> Events = EUserDrivenEvent.GetUserEventsForActivity2(dbAE, ai_id, teamAE_id, false);
            callinfo?.AddTimestamp("Events");
            var rsAndRel = EActivityInstance.GetMyLoadedRulesetAndRel(dbAE, ai_id);
            callinfo?.AddTimestamp("Ruleset");
            ActivityTemplate at = EActivityInstance.GetMyTemplate(dbAE, ai_id);
            callinfo?.AddTimestamp("Template");
            // Step 1 only starts reading the stored data records; Step 2 needs the template and
            // must run after it is known.
            var existingTemplateDataRnT_Task = EActivityInstance.LoadExistingTemplateDataRecs_Step1(dbAE, ai_id);
            callinfo?.AddTimestamp("Template Data");
            var assigTeamMembers = EActivityInstance.GetAssignedTeamMembers(dbAE, ai_id, teamAE_id);
            callinfo?.AddTimestamp("Assigned Users");
            var assigTeamMemberCat = EActivityInstance.GetAssignedUserCategory(dbAE, ai_id);
            callinfo?.AddTimestamp("Assigned User Category");

            // When all the above are complete, grab the remaining pieces that are needed to
            // render the page completely.
            {
                // Assemble the loaded pieces into the result.
                afl.Activity = ai;
                // With several external matches, only the first in returned order is used.
                afl.WorldMatch = ExternalRel?.Count > 0 ? ExternalRel[0] : null;

                afl.Activity.Assignments = Assignments;
                afl.Activity.UserDrivenEvents = Events;
                afl.ActivityRuleset = rsAndRel.Item1 as ActivityRuleset;
                afl.rs_ai = rsAndRel.Item2 as Rel_ActivityRuleset_ActivityInstance;
                afl.ActivityTemplate = at;
                afl.AssignedTeamMembers = assigTeamMembers;
                afl.AssignedUserCategory = assigTeamMemberCat;

                // Load the attributes of this activity template as well.
                // The above tasks need to have ended before we tackle this step.
                if (afl.ActivityTemplate != null)
                {
                    // The attributes are read from dbAE with the template id as the data owner and
                    // the fixed arguments 26 and 3.
                    afl.ActivityTemplate.TemplateAtts = EObj.GetDataAtts(dbAE, afl.ActivityTemplate.id, // data owner
                        26,
                        3);
                    callinfo?.AddTimestamp("Load Template Atts");                  
                    if (afl.ActivityTemplate != null && afl.ActivityTemplate.TemplateAtts != null)
                    {
                         // File and image attributes get their stored file id put into DataRec, so
                         // this must run after TemplateAtts is loaded.
                         await AppendBlobIds(dbAE, afl.ActivityTemplate.TemplateAtts);
                        callinfo?.AddTimestamp("Append Template Blob ids");
                    }
                }

                // Load the template's data values....     The above task need to end
                // first though because we need to know what the template is to continue.
                afl.Activity.InstanceAtts = EActivityInstance.LoadExistingTemplateDataRecs_Step2(existingTemplateDataRnT_Task, afl.ActivityTemplate);
                callinfo?.AddTimestamp("Load Instance Atts");
                if (afl.Activity.InstanceAtts != null)
                {
                     // This sets the stored file id on file and image instance attributes, so it must
                     // follow Step 2.
                     await AppendBlobIds(dbAE, afl.Activity.InstanceAtts);
                    callinfo?.AddTimestamp("Append Instance Blob ids");
                }

                // If the activity is a tracked activity, find every data signoff, who, when in a list and return it back to the caller
                if ( afl.ActivityRuleset != null &&      // if ruleset missing, ignore this piece
                    afl.ActivityRuleset.SystemAtts[2].DataRec?.vBoolean() == true &&
                    afl.Activity.Assignments != null && afl.Activity.Assignments.Count > 0)
                {
                    // Signoffs count as enabled even when no data ids are found, in which case
                    // DataSignoffs stays unset.
                    afl.isDataSignoffsEnabled = true;
                    if (afl.Activity.InstanceAtts != null)
                    {
                        List<int> idDs_from_all_atts = new List<int>();
                        foreach(DataAtt att in afl.Activity.InstanceAtts)
                            if (att.DataRec != null && att.DataRec.idD > 0)
                                idDs_from_all_atts.Add(att.DataRec.idD);

                        if(idDs_from_all_atts.Count > 0)
                            afl.DataSignoffs = EActivityInstance.GetDataSignOffs(dbAE, idDs_from_all_atts);
                    }
                    callinfo?.AddTimestamp("Data signoffs");
                }

                // Get a list of who changed data last for each data item on this form.  This list explains
                // why one sees the red dots in the activity UI, plus DataSignoffs.
                var databack = await EActivityInstance.GetWhoLastModifiedMyDataAsync(dbAE, ai_id);
                if (databack != null && databack.Count > 0)
                {
                    // Each modification row is copied into the page's own history type; with no
                    // rows DataRecHistory stays unset.
                    afl.DataRecHistory = (from r in databack
                                          select new ActivityDataRecHistory()
                                          {
                                              IdD = r.IdD,
                                              LastModified_Date = r.LastModified,
                                              LastModified_UserId = r.UserTelbevexId,
                                              LastModified_User = r.UserName
                                          }).ToList();
                    callinfo?.AddTimestamp("Data rec history");
                }

                // Used to determine what role sets the user has (critical to interpret the SIP and general UI in the case
                // of multi-role/multi-team/user)
                switch (role)
                {
                    case TelbevexConstants.TelbevexRoles.TM:
                    case TelbevexConstants.TelbevexRoles.TL:
                    case TelbevexConstants.TelbevexRoles.TLA:
                        // Regardless of checking status, post to other teams and any other situation, this user
                        // is posted to activity and can edit/add/remove data.
                        afl.isActivityDataEntryEnabled = true;
                        break;
                    case TelbevexConstants.TelbevexRoles.PE:
                    case TelbevexConstants.TelbevexRoles.PC:
                    case TelbevexConstants.TelbevexRoles.PCA:
                        // in Review, we have to determine if the current user's team is actively assigned
                        // to the activity.   If it is, then they can edit, but not approve data.  If it
                        // is not, then they are viewing only.
                        afl.Activity.UpdateStateToAccomodateCheckingStatus(teamAE_id);
                        // Reviewers may enter data only when their team executes the activity;
                        // otherwise the page is read-only.
                        afl.isActivityDataEntryEnabled = afl.Activity.IsThisMyExecutionTeam(teamAE_id);
                        break;
                }
            }

            // Finally, if the caller wants the simulation's object loaded along with all its
            // components, that call is made here and the object wrapper is returned inside
            // the activity paging structure.    This is only needed to render the interface, or
            // for the caller to do analytical manipulation on the simulation.
            if (includeSimWrapperAlso && afl.WorldMatch != null)
            {
                afl.DadWrapper = DADInterop.Obj.PopulateSimObjectWrapper(dbDAD, 
                    afl.WorldMatch.rtB,
                    proj_id,
                    null);
                callinfo?.AddTimestamp("SimWrapper");
                // An empty wrapper is turned into null, so callers need to check only SimWrapper
                // and not its Obj.
                if (afl.DadWrapper.Obj == null)
                    afl.DadWrapper = null;
            }

            return afl;  // Return this big chunk back to the caller.
        }
        /// <summary>
        /// Puts the stored file id into DataRec for each object or image attribute, looking up all
        /// needed ids in one query.
        /// </summary>
        static async Task AppendBlobIds(DbConn dbAE, List<DataAtt> atts)
        {
            List<int> dataAttIdsToQueryFilestorage = new List<int>();
            foreach (DataAtt att in atts)
            {
                if (att.C == DataAtt.DataTypes.AttachmentBlock || att.C == DataAtt.DataTypes.ImageBlock)
                {
                    // Repeated attribute ids are queried once, keeping the id list free of
                    // duplicates.
                    if (!dataAttIdsToQueryFilestorage.Contains(att.id))
                        dataAttIdsToQueryFilestorage.Add(att.id);
                }
            }
            if (dataAttIdsToQueryFilestorage.Count > 0)
            {
                List<Rel> sideLoadedFileRels = ERel.GetChildMatches(dbAE, RelTypes.Attribute_BlobFile,
                    dataAttIdsToQueryFilestorage);
                foreach (Rel rel in sideLoadedFileRels)
                {
                    foreach (DataAtt att in atts)
                    {
                        // Every attribute sharing the parent id gets the value; if several file
                        // rels share a parent, the last one in returned order wins.
                        if (att.id == rel.idP)
                        {
                            // The file id is stored as a Numeric value on the loaded record, which keeps
                            // its record id; the attribute's own type C stays as it was.
                            att.DataRec ??= new DataRec();
                            att.DataRec.dt = DataAtt.DataTypes.Numeric;
                            att.DataRec.v = rel.idC;
                        }
                    }
                }
            }
        }
    }
}
