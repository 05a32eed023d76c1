using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Supplies every RequestLite() argument except runtime state (project/team/user/role).
/// </summary>
/// <param name="EmailSubject">Email subject for notifications.</param>
/// <param name="Changes">ChangeSet records to submit.</param>
/// <param name="UdeSystemComments">System comments string (null if none).</param>
/// <param name="UdeUserComments">User comments string (null if none).</param>
/// <param name="UdeFileAdditions">FileAddition records (null if none).</param>
/// <param name="SpecialCircumstances">Special circumstances flag.</param>
/// <param name="TargetParentAE">Parent AE reference written as SpecialCircumstances_ids[0].</param>
/// <param name="TargetUserAeIds">User AE list written to SpecialCircumstances_ids directly.</param>
/// <param name="TargetUserCategory">When non-null, sets SpecialCircumstances_UserCategory.</param>
/// <param name="Emails">Optional email recipient list.</param>
/// <param name="IdempotencyActionId">Stable idempotency key; a random id is used when null or empty.</param>
/// <param name="SubmittedTicks">Client-side submit timestamp (UTC) written to LocalClientSubmittedTicks; the current UTC time is used when null.</param>
public sealed record UploadChangesetInput(
    string EmailSubject,
    List<ChangeSet> Changes,
    string? UdeSystemComments,
    string? UdeUserComments,
    List<FileAddition>? UdeFileAdditions,
    ChangeSetPayload.enSpecialCircumstances SpecialCircumstances,
    int TargetParentAE = 0,
    List<int>? TargetUserAeIds = null,
    string? TargetUserCategory = null,
    List<string>? Emails = null,
    string? IdempotencyActionId = null,
    long? SubmittedTicks = null);
