/*
 * Sends a changeset upload by running an UploadChangesetTool through GeneralContext.Tools. The
 * UploadChangesetInput is built from the caller's changes, comments, file additions, special
 * circumstances and recipients. The three entry points differ only in how the target is given: a
 * parent id plus user ids, user ids or a category with parent 0, or a category alone. Each returns
 * the tool's Value when it is present and its Callinfo otherwise.
 */
namespace Telbevex.Desktop.AppWorkflows
{
    using System.Collections.Generic;
    using Telbevex.Base;
    using Telbevex.L4.Toolbox.Core;
    using Telbevex.L4.Toolbox.AE.Tools.Changesets;
    using Telbevex.Base.CompositeObjects;
    using Telbevex.Base.Business;
    using System.Threading.Tasks;

    /// <summary>
    /// The changeset upload payload: sends changes with comments and attachments through the
    /// upload tool, to a parent, to users, or to a user category.
    /// </summary>
    public static class UploadChangesetPayload {
        /// <summary>
        /// TargetUserCategory is always null here, so only the parent id and the user ids name the
        /// recipients.
        /// </summary>
        public static async Task<TrafficRouterCallInfo> Go(string emailSubject, List<ChangeSet> changes, string ude_systemComments, string ude_userComments, List<FileAddition> ude_fileAdditions, ChangeSetPayload.enSpecialCircumstances SpecialCircumstances, int targetParentAE, List<int> targetUserAeIds, List<string> emails) {
            var result = await GeneralContext.Tools.Execute(new UploadChangesetTool(), new UploadChangesetInput(emailSubject, changes, ude_systemComments, ude_userComments, ude_fileAdditions, SpecialCircumstances, targetParentAE, targetUserAeIds, TargetUserCategory: null, Emails: emails));
            // When result.Value is null the call info is returned instead, so callers always
            // receive one TrafficRouterCallInfo.
            return result.Value ?? result.Callinfo;
        }

        public static async Task<TrafficRouterCallInfo> GoWithUsersOrCategory(string emailSubject, List<ChangeSet> changes, string ude_systemComments, string ude_userComments, List<FileAddition> ude_fileAdditions, ChangeSetPayload.enSpecialCircumstances SpecialCircumstances, List<int> targetUserAeIds, string targetUserCategory, List<string> emails) {
            // Passes 0 as the parent id, so only the user ids and the category are supplied as
            // targets.
            var result = await GeneralContext.Tools.Execute(new UploadChangesetTool(), new UploadChangesetInput(emailSubject, changes, ude_systemComments, ude_userComments, ude_fileAdditions, SpecialCircumstances, 0, targetUserAeIds, targetUserCategory, Emails: emails));
            return result.Value ?? result.Callinfo;
        }

        /// <summary>
        /// Passes null user ids, so only the category names recipients. The method returns the
        /// inner task directly rather than awaiting it.
        /// </summary>
        public static Task<TrafficRouterCallInfo> GoWithUserCategory(string emailSubject, List<ChangeSet> changes, string ude_systemComments, string ude_userComments, List<FileAddition> ude_fileAdditions, ChangeSetPayload.enSpecialCircumstances SpecialCircumstances, string targetUserCategory, List<string> emails)
            => GoWithUsersOrCategory(emailSubject, changes, ude_systemComments, ude_userComments, ude_fileAdditions, SpecialCircumstances, null, targetUserCategory, emails);
    }
}
