using System.Collections.ObjectModel;

namespace Telbevex.Api.ActivityExchange.Session
{
    public class TempTableDescriptors : ObservableCollection<TempTableDescriptor>
    {
        /// <summary>
        /// Optional: routes Add/Remove through a UI dispatcher so a bound view never observes a
        /// background-thread Reset/Add/Remove. Library users that don't set this get direct mutation.
        /// </summary>
        public static Action<Action>? UiThreadInvoker { get; set; }
        /// <summary>
        /// Snapshots the invoker so a concurrent change to the static can't null it between check
        /// and call.
        /// </summary>
        private void RunOnUi(Action a) { var inv = UiThreadInvoker; if (inv != null) inv(a); else a(); }

        /// <summary>
        /// The inner Add resolves to the base descriptor overload, not back to this method.
        /// </summary>
        public void Add(string TableName, string ReasonTableWasCreated, string WhenShouldTableBeCleanedUp)
            => RunOnUi(() => Add(new TempTableDescriptor(TableName, ReasonTableWasCreated, WhenShouldTableBeCleanedUp)));


        public bool ContainsTable(string tempTableName)
        {
            // Exact, case-sensitive name match; duplicates are allowed, so only the first counts.
            var row = this.FirstOrDefault(x => x.TableName == tempTableName);
            if (row != null)
                return true;
            return false;
        }

        /// <summary>
        /// Instead of relying on the temp table name alone, we scan all current rows of the collection
        /// to see which matches the temp table the user is looking for, then delete that row specifically.
        /// </summary>
        /// <param name="tempTableName"></param>
        /// <param name="debugSource"></param>
        /// <returns></returns>
        public bool Remove(string tempTableName, string debugSource)
        {
            // The lookup runs on the caller thread; only the removal is dispatched to the UI. Only
            // the first duplicate is removed, and debugSource is unused.
            var row = this.FirstOrDefault(x => x.TableName == tempTableName);
            if (row != null)
            {
                // Calls the base Remove(item); true is returned once dispatched, even if the
                // invoker runs it later.
                RunOnUi(() => Remove(row));
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// DEBUG UTILITIES
        /// </summary>
        public void DebugDump()
        {
        }
    }


    /// <summary>
    /// A temp table descriptor
    /// </summary>
    public class TempTableDescriptor
    {
        public string CreationTime { get; private set; }
        public string ReasonTableWasCreated { get; private set; }
        public string TableName { get; private set; }
        public string WhenShouldTableBeCleanedUp { get; private set; }

        public TempTableDescriptor( string TableName, string ReasonTableWasCreated, string WhenShouldTableBeCleanedUp)
        {
            // Local short time only, so tables from different days cannot be ordered by this.
            CreationTime = DateTime.Now.ToShortTimeString();
            this.TableName = TableName;
            this.ReasonTableWasCreated = ReasonTableWasCreated;
            this.WhenShouldTableBeCleanedUp = WhenShouldTableBeCleanedUp;
        }

        public override string ToString()
        {
            return $"[ Temp table '{TableName}' which was created {CreationTime} for the reason {ReasonTableWasCreated} and should be cleaned up when {WhenShouldTableBeCleanedUp} ]";
        }
    }
}
