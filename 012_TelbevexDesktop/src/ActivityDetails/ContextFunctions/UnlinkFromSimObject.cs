/*
 * Adds a context menu action that removes an ad hoc activity's link to its external object.
 * IsValidAsync offers it only to Admin, PMSuper and PMStd, and only when the project has the
 * external link feature on, the activity is ad hoc and a match exists. GoAsync deletes the link,
 * renames the activity to its verb plus the stored ad hoc description, records an audit event and
 * refreshes the window.
 */
using Telbevex.Desktop.ContextFunctions;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.Base.Rel;
using static Telbevex.Base.TelbevexConstants;

namespace Telbevex.Desktop.ActivityDetails.ContextFunctions
{
    public class UnlinkFromSimObject : BaseFunction
    {
        /// <summary>
        /// Casts the base menu on each access, so this action only works under a Menu.
        /// </summary>
        private Menu menu { get { return ((Menu)cm); } }

        public UnlinkFromSimObject(BaseMenu cm) : base(cm)
        {
            caption = "Unlink From dad Object";
            icon_string = "ic_denied_red.png";
        }

        public override async Task<bool> IsValidAsync()
        {
            var role = App.CurrentRole;

            switch (role)
            {
                case TelbevexRoles.Admin:
                case TelbevexRoles.PMSuper:
                case TelbevexRoles.PMStd:
                    {
                        if (GeneralContext.proj.IsDADSIMEnabled() == false)
                        {
                            return false;
                        }

                        ActivityInstance ai = menu.adw.Activity;
                        ActivityRuleset ar = menu.adw.afl.ActivityRuleset;

                        // Checks the activity's own B value rather than the ruleset's category.
                        if (ai.B != ActivityRuleset.Category.Ad_Hoc)
                        {
                            return false;
                        }

                        if (menu.adw.afl.ExternalMatch == null)
                        {
                            return false;
                        }

                        return true;
                    }
                default: return false;
            }
        }

        /// <summary>
        /// Steps run in order with no rollback: if the rename fails after the delete, the link is
        /// gone but the old name remains. Errors are shown, and the window refreshes either way.
        /// </summary>
        public override async Task GoAsync()
        {
            var msg = Display2.QuestionDialog("Are you sure?", "Are you sure you wish to remove the link from this activity to its dad object?");
            if (msg != MessageBoxResult.Yes) { return; }

            try
            {
                ActivityInstance ai = menu.adw.Activity;
                ActivityRuleset ruleset = menu.adw.afl.ActivityRuleset;
                Rel_ActivityInstance_ExternalObj rel = (Rel_ActivityInstance_ExternalObj)menu.adw.afl.ExternalMatch;

                await RelCalls.Delete(GeneralContext.pipeAE, GeneralContext.pipeAE.currentUser.id, rel.id);

                string oldname = ai.SystemAtts[ActivityInstance.ATPos_AdhocActivityDescription].DataRec.vString();
                // For example, verb "Inspect" and a stored description "Pump 3" give "Inspect: "
                // followed by the description as returned by ReturnSQLString.
                string new_name = ruleset.Verb + ": " + Telbevex.Ext.ADO.Module1.ReturnSQLString(oldname);
                await ObjCalls.UpdateD(GeneralContext.pipeAE, ai.id, "", new_name);
                // Updates the in-memory copy so the new name is shown without reloading the
                // object.
                ai.D = new_name;

                UserDrivenEvent evt = await UnsortedCalls.CreateUserDrivenEventInstance(GeneralContext.pipeAE, AuditHistoryEvent_ActivityUnlinkedFromDad, 0, ai.C, ai.C, "Activity unlinked from dad object and renamed to '" + new_name + "'.");
                Rel_ActivityInstance_UserDrivenEvent rel_e = new Rel_ActivityInstance_UserDrivenEvent() { idP = ai.id, idC = evt.id };
                await RelCalls.Create(GeneralContext.pipeAE, rel_e);
            }
            catch (Exception ex)
            {
                Globals.Display.Notify_Error("Error during 'Unlink From dad Object'. " + ex.Message, ex);
            }

            menu.adw.Refresh();
        }
    }
}
