namespace Telbevex.Base.CompositeObjects;

/// <summary>
/// The status of a change-set job: <c>Queued</c> -> <c>Running</c> -> one of
/// the terminal statuses, plus <see cref="NotAJob"/> for a definition that is
/// not a job and <see cref="Abandoned"/>.
///
/// The numbers are persisted, so they must stay stable. New statuses append
/// with the next free number.
/// </summary>
public enum ChangeSetJobStatus {

   /// <summary>
   /// A plain change-set definition, not a queued job.
   /// </summary>
   NotAJob = 0,

   /// <summary>Queued.</summary>
   Queued = 1,

   /// <summary>Running.</summary>
   Running = 2,

   /// <summary>Every item ran with no failures.</summary>
   Done = 3,

   /// <summary>Ran with at least one item failure.</summary>
   DoneWithFailures = 4,

   /// <summary>Every item failed, or the job could not start at all.</summary>
   Failed = 5,

   /// <summary>The job was abandoned.</summary>
   Abandoned = 6,
}
