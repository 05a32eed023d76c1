/*
 * Wraps three server calls for background save jobs: submit a save, read one job's state, and list
 * the unfinished ones. Each runs its tool through GeneralContext.Tools.Execute with no busy host
 * and silent set, so nothing is shown to the user from here. A failed call becomes an
 * InvalidOperationException, so callers must catch. ChangeSetJobMonitor does this when polling and
 * restoring jobs, and only traces a warning.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.AE.Tools.Changesets;
using Telbevex.L4.Toolbox.Shims;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class ChangeSetJobs
    {
        /// <summary>
        /// Hand a spreadsheet save to the server and return as soon as it has the work.
        /// </summary>
        public static async Task<int> SubmitAsync(
            string systemComment,
            List<ChangeSet> changes,
            string emailSubject,
            string userComment,
            List<Telbevex.Base.Business.FileAddition> fileAdditions,
            ChangeSetPayload.enSpecialCircumstances special,
            int targetParentAeId,
            List<int> targetUserAeIds,
            List<string> emails,
            string jobName)
        {
            // The call is silent and there is no busy host, so the caller decides
            // what the user sees.
            var result = await GeneralContext.Tools.Execute(
                new SubmitChangesetJobTool(),
                new SubmitChangesetJobInput(emailSubject, changes, systemComment, userComment, fileAdditions, special,
                                            targetParentAeId, targetUserAeIds, Emails: emails, JobName: jobName),
                busy: null, silent: true);

            // A non-positive job id counts as a failure even when the tool reports success, so any
            // id this method returns is always above zero.
            if (!result.Success || result.Value <= 0)
            {
                // The message is the tool's user message when there is one; otherwise it is the
                // error detail built from the call info messages, which may be null.
                throw new InvalidOperationException(
                    result.UserMessage ?? SpreadsheetSaveBatchRules.ErrorDetail(result.Callinfo?.msgs));
            }
            return result.Value;
        }

        /// <summary>One job's state from the server.</summary>
        public static async Task<ChangeSetJobInfo> GetAsync(int jobId)
        {
            var result = await GeneralContext.Tools.Execute(
                new GetChangesetJobTool(),
                new GetChangesetJobInput(jobId),
                busy: null, silent: true);

            // A successful call with no job info is also treated as a failure, so callers never
            // get null back.
            if (!result.Success || result.Value == null)
            {
                throw new InvalidOperationException(
                    result.UserMessage ?? SpreadsheetSaveBatchRules.ErrorDetail(result.Callinfo?.msgs));
            }
            return result.Value;
        }

        /// <summary>Every one of our jobs that has not finished yet - for a newly opened project.</summary>
        public static async Task<List<ChangeSetJobInfo>> ListUnfinishedAsync()
        {
            var result = await GeneralContext.Tools.Execute(
                new ListChangesetJobsTool(),
                new ListChangesetJobsInput(),
                busy: null, silent: true);

            if (!result.Success)
            {
                throw new InvalidOperationException(
                    result.UserMessage ?? SpreadsheetSaveBatchRules.ErrorDetail(result.Callinfo?.msgs));
            }
            // A successful call with no list gives an empty list, so this method returns null only
            // if it throws.
            return result.Value ?? new List<ChangeSetJobInfo>();
        }
    }
}
