/*
 * Backs the confirm dialog for a configuration change. The constructor picks a title and status
 * text from the event category. UseSummary can replace them with a save summary that may need an
 * acknowledgement before saving. Submit runs the caller-supplied save delegate while showing busy
 * status and disabling the view, and it reports and rethrows any exception. On a true result it
 * may log a user-driven event: it creates the event, links it to the pivot tree or activity
 * ruleset by ObjectId, writes each attached file as a blob and links it, and swallows any failure
 * along the way.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ChangeConfig
{
    /// <summary>
    /// Summary and confirm step for a configuration change.
    /// </summary>
    public class ConfigConfirm_VM : Base_VM
    {
        public string StatusText { get; set; } = null!;
        public int ObjectId { get; set; }
        public Base.Objects.UserDrivenEvent.Category EventCategory { get; set; }
        public string? ChangeDescription { get; set; }

        /// <summary>
        /// Supplied by the caller, it takes the comments and file additions and returns true when
        /// the save succeeded; only a true result allows event logging.
        /// </summary>
        private Func<string, List<FileAddition>, Task<bool>> _submitAction = null!;
        /// <summary>
        /// When false, Submit never logs a user-driven event, whatever the result.
        /// </summary>
        private readonly bool _logEventOnSave;

        // summary read-out, filled by UseSummary
        public IReadOnlyList<SaveLine> Lines { get; private set; } = Array.Empty<SaveLine>();
        public string LossHeading { get; private set; } = "";
        public string AckText { get; private set; } = "";
        public string OkLabel { get; private set; } = "Ok";

        public ConfigConfirm_VM(Base.Objects.UserDrivenEvent.Category category, int objectId, string? changeDescription, Func<string, List<FileAddition>, Task<bool>> submitAction, bool logEventOnSave = false)
        {
            _logEventOnSave = logEventOnSave;
            EventCategory = category;
            ObjectId = objectId;
            ChangeDescription = changeDescription;
            _submitAction = submitAction;

            // Create and Edit categories put changeDescription after a fixed heading, Delete
            // categories ignore it, and any other category uses changeDescription alone as the
            // status text.
            switch (category)
            {
                case Base.Objects.UserDrivenEvent.Category.PivotTreeCreated:
                    Title = "Create Pivot Tree";
                    StatusText = $"Creating new Pivot Tree with the following configuration:\n\n{changeDescription}";
                    break;
                case Base.Objects.UserDrivenEvent.Category.PivotTreeEdited:
                    Title = "Edit Pivot Tree";
                    StatusText = $"The following changes will be made to this Pivot Tree:\n\n{changeDescription}";
                    break;
                case Base.Objects.UserDrivenEvent.Category.PivotTreeDeleted:
                    Title = "Delete Pivot Tree";
                    StatusText = "This Pivot Tree will be deleted.";
                    break;
                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetCreated:
                    Title = "Create Activity Type";
                    StatusText = $"Creating new Activity Type with the following configuration:\n\n{changeDescription}";
                    break;
                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetEdited:
                    Title = "Edit Activity Type";
                    StatusText = $"The following changes will be made to this Activity Type:\n\n{changeDescription}";
                    break;
                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetDeleted:
                    Title = "Delete Activity Type";
                    StatusText = "This Activity Type will be deleted.";
                    break;
                default:
                    Title = "Configuration Change";
                    StatusText = changeDescription!;
                    break;
            }
        }

        /// <summary>
        /// True once UseSummary has supplied at least one line; the default is an empty list.
        /// </summary>
        public bool HasLines => Lines.Count > 0;

        public bool HasLoss { get; private set; }

        public string LossNote => "A copy of each value goes to the archive, but it no longer shows on the form, the PDF or the Spreadsheet.";

        bool _isAcked;
        public bool IsAcked
        {
            get => _isAcked;
            // CanSave depends on the acknowledgement, so it is raised too and bindings to it
            // re-evaluate.
            set { _isAcked = value; this.RaisePropertyChanged(nameof(IsAcked)); this.RaisePropertyChanged(nameof(CanSave)); }
        }

        /// <summary>
        /// Example: with HasLoss true and IsAcked false, CanSave is false and ChangeConfigControl's
        /// OK click returns early; with HasLoss false, saving is allowed either way.
        /// </summary>
        public bool CanSave => !HasLoss || _isAcked;

        // Fill the window from a save summary.
        public void UseSummary(SaveSummary summary, string? typeName = null)
        {
            Title = ConfigChangeText.BeforeYouSaveTitle(typeName); 
            Lines = summary.Lines;
            HasLoss = summary.NeedsAck;
            LossHeading = summary.Heading;
            AckText = summary.Ack;
            OkLabel = "Save";
            // The intro text is chosen by the number of summary lines.
            StatusText = TypeDesignerText.Intro(summary.Lines.Count);
            // Clears any earlier acknowledgement for the new summary by setting the backing field
            // directly, so no change notification is raised for IsAcked or CanSave here.
            _isAcked = false;
        }

        public async Task Submit(string? comments, List<FileAddition>? fileAdditions)
        {
            this.Update_Busy_Status(true, "Saving configuration...");
            this.IsEnabled = false;
            try
            {
                // The null-forgiving operators pass nulls to the delegate unchanged.
                var result = await _submitAction(comments!, fileAdditions!);

                // Log the submitted config change; skipped for Create cases.
                var skipLogging = EventCategory == Base.Objects.UserDrivenEvent.Category.PivotTreeCreated
                               || EventCategory == Base.Objects.UserDrivenEvent.Category.ActivityRulesetCreated;
                // Example: with logging on, a PivotTreeEdited save returning true is logged, while
                // a PivotTreeCreated save is not, and neither is a false result.
                if (_logEventOnSave && result && !skipLogging)
                    await LogConfigurationChange(comments, fileAdditions);
            }
            catch (Exception ex)
            {
                // The error is shown here and rethrown so ChangeConfigControl re-enables its OK
                // button and keeps the dialog open.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the busy indicator and enabled state are
                // restored either way.
                this.Update_Busy_Status(false, "");
                this.IsEnabled = true;
            }
        }

        private async Task LogConfigurationChange(string? userComments, List<FileAddition>? fileAdditions)
        {
            // Any exception from creating, linking or writing blobs is caught below, so a logging
            // failure never fails Submit after the save itself succeeded.
            try
            {
                // The category is cast to int, and the three zero arguments are passed as they
                // stand; the change description and the user's comments go with the event.
                var ude = await Tools.AE.CreateUserDrivenEventInstanceAsync(
                    (int)EventCategory, 0, 0, 0, ChangeDescription, userComments);

                // The event is linked to its object before any file blob is written.
                await LinkUserDrivenEvent(ude.id);

                // Link attached blob files
                if (fileAdditions != null)
                {
                    foreach (var fa in fileAdditions)
                    {
                        var blobId = await Tools.AE.WriteBlobAsync(fa);
                        // A blob id of zero or less gets no link, and the loop goes on to the next
                        // file.
                        if (blobId > 0)
                        {
                            var rel = new Base.Rel.Rel_UserDrivenEvent_BlobFile
                            {
                                idP = ude.id,
                                idC = blobId
                            };
                            await Tools.AE.CreateOrUpdateRelAsync(rel);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // User-driven event logging is non-critical
            }
        }

        private async Task LinkUserDrivenEvent(int udeId)
        {
            Base.Rel.Rel? rel = null;

            switch (EventCategory)
            {
                case Base.Objects.UserDrivenEvent.Category.PivotTreeCreated:
                case Base.Objects.UserDrivenEvent.Category.PivotTreeEdited:
                case Base.Objects.UserDrivenEvent.Category.PivotTreeDeleted:
                    // In each link ObjectId is the parent and the event is the child.
                    rel = new Base.Rel.Rel_PivotTree_UserDrivenEvent
                    {
                        idP = ObjectId,
                        idC = udeId
                    };
                    break;

                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetCreated:
                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetEdited:
                case Base.Objects.UserDrivenEvent.Category.ActivityRulesetDeleted:
                    rel = new Base.Rel.Rel_ActivityRuleset_UserDrivenEvent
                    {
                        idP = ObjectId,
                        idC = udeId
                    };
                    break;
            }

            // Any category other than the six pivot tree and activity ruleset ones leaves rel
            // null, so no link is created.
            if (rel != null)
                await Tools.AE.CreateRelAsync(rel);
        }
    }
}
