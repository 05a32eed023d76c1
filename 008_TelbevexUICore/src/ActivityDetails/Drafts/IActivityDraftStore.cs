/*
 * Loads, saves and deletes activity drafts by ActivityDraftKey, with every call cancellable.
 * DeleteExpiredAsync takes the current UTC time and returns an int.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;

namespace Telbevex.UI.Core.ActivityDetails.Drafts
{
    /// <summary>
    /// Persists activity drafts by key.
    /// </summary>
    public interface IActivityDraftStore
    {
        Task<ActivityDraft> LoadAsync(ActivityDraftKey key, CancellationToken ct = default);

        Task SaveAsync(ActivityDraft draft, CancellationToken ct = default);

        Task DeleteAsync(ActivityDraftKey key, CancellationToken ct = default);

        Task<int> DeleteExpiredAsync(DateTime nowUtc, CancellationToken ct = default);
    }
}
