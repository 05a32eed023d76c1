using System;

namespace Telbevex.Base.Business
{
    /// <summary>
    /// The "what state is this activity in" half of the due-date reading — days
    /// overdue, its wording, and which theme entry colours it. Derived from the date;
    /// the sentence putting the state and the date together is <see cref="Sentence"/>.
    /// </summary>
    public sealed record DueDateStatus(int DaysOverdue, string Text, string PaletteKey)
    {
        // Keys into the theme palette.
        public const string KeyDueToday   = "Status.AwaitingSignOff";
        public const string KeyDueIn      = "Success";
        public const string KeyOverdue    = "Error";

        public bool IsDueToday => DaysOverdue == 0;
        public bool IsOverdue  => DaysOverdue > 0;

        /// <param name="dueDate">The date that counts.</param>
        /// <param name="today">The date to measure against.</param>
        public static DueDateStatus Derive(DateTime dueDate, DateTime today)
        {
            // Both sides are truncated to the date, so the time of day never shifts the count; a
            // due date of 30 April read on 2 May gives 2, on 28 April gives -2.
            int days = (int)(today.Date - dueDate.Date).TotalDays;

            if (days == 0)
                return new(days, "Due Today", KeyDueToday);

            // A negative count means the date is still ahead, so it is negated for display.
            if (days < 0)
                return new(days, $"Due in {-days} days", KeyDueIn);

            return new(days, $"Overdue by {days} days", KeyOverdue);
        }

        // ── The "Sentence" contract ─────────────────────────────────────
        //
        // The date is always spelled out and placed after the state.

        /// <summary>Thursday, 30 April 2026 — long form, for the rendered sentence.</summary>
        public static string DateText(DateTime dueDate) => dueDate.Date.ToLongDateString();

        /// <param name="dueDate">The date that counts.</param>
        /// <param name="finished">True once the activity is finished; a finished
        /// activity is no longer late, so it reads as a fact.</param>
        /// <param name="finishedOn">When it was approved — the basis for reporting
        /// days late after the event.</param>
        public static string Sentence(DateTime dueDate, DateTime today,
                                      bool finished, DateTime? finishedOn = null)
        {
            string date = DateText(dueDate);

            // An unfinished activity is measured against today; a finished one is measured against
            // its approval date instead, so it stops growing later.
            if (!finished)
            {
                DueDateStatus status = Derive(dueDate, today);
                string state =
                    status.IsDueToday ? "Due today"
                  : status.IsOverdue  ? $"Overdue by {Days(status.DaysOverdue)}"
                  :                     $"Due in {Days(-status.DaysOverdue)}";
                return $"{state} · {date}";
            }

            // Without an approval date there is nothing to measure lateness against, so only the
            // due date is reported.
            if (finishedOn is null)
                return $"Was due {date}";

            // Positive means approved after the due date, negative before; approved 3 May against
            // a due date of 30 April gives 3, read as "3 days late".
            int late = (int)(finishedOn.Value.Date - dueDate.Date).TotalDays;
            // The approval date drops the weekday and year, unlike the long due date before it.
            string approved = finishedOn.Value.Date.ToString("d MMMM");
            string verdict =
                late == 0 ? "on the day"
              : late > 0  ? $"{Days(late)} late"
              :             $"{Days(-late)} early";

            return $"Was due {date} · approved {approved}, {verdict}";
        }

        /// <summary>
        /// Only exactly 1 takes the singular; 0 reads as "0 days", though callers route zero to
        /// their own wording.
        /// </summary>
        private static string Days(int n) => n == 1 ? "1 day" : $"{n} days";
    }
}
