/*
 * Backs the dialog that saves or edits a saved scope or a spreadsheet report format. The
 * constructor used sets the mode: editing an existing SavedReport or SavedScope, saving the
 * current dashboard scope as a new one, or saving a spreadsheet as a new report format. DoTheSave
 * checks the name, checks scope names against the target folder, then runs SaveTheReportFormat or
 * SaveTheScope. These write each field with its own server call through WriteStringAsync and
 * WriteNameAsync, and throw on the first failure. DoTheSave turns every exception into a
 * notification and a false result, and clears the busy state either way.
 */
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.Dashboard;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.AE.Tools.Reports;
using Telbevex.L4.Toolbox.AE.Tools.Scopes;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Telbevex.Desktop.ScopesAndReports.SaveAndEdit
{
    internal class SaveAndEdit_VM : Base_VM
    {
        private string _Name;
        private string _NameError;
        public BaseExportOptions_VM ExportOptions { get; private set; }

        /// <summary>
        /// Another name for ExportOptions: the page size, margin and scale writes in
        /// SaveTheReportFormat read it through this name.
        /// </summary>
        public BaseExportOptions_VM PageOptions => ExportOptions;

        public SpreadsheetExportOptions_VM SpreadsheetExportOptions
        {
            get
            {
                // Null whenever the export options are not spreadsheet options, which skips the
                // title and integer-option writes.
                if (ExportOptions != null && ExportOptions is SpreadsheetExportOptions_VM evm) return evm;
                return null;
            }    
        }

        public MaterialIconKind ContextFontIcon { get; set; }
        public enum Contexts { Report = 1, Scope = 2 }

        public string ContextString { get; set; }

        private Contexts Context { get; set; }


        public string Name
        {
            get { return _Name;}
            // Setting a new name clears any earlier name error, so the message disappears as soon
            // as the user edits the text.
            set { _Name = value; RaisePropertyChanged(nameof(Name)); NameError = null; }
        }

        public string NameError
        {
            get { return _NameError; }
            private set
            {
                _NameError = value;
                // NameErrorVisible is computed from NameError, so it needs its own change
                // notification.
                RaisePropertyChanged(nameof(NameError));
                RaisePropertyChanged(nameof(NameErrorVisible));
            }
        }

        public bool NameErrorVisible => !string.IsNullOrEmpty(NameError);

        /// <summary>
        /// Every context other than Scope reads as "report format" in messages.
        /// </summary>
        private string ThingWord => Context == Contexts.Scope ? "scope" : "report format";

        public string DetailedDescription { get; set; }

        private Obj ReportFolder { get; set; }

        /// <summary>
        /// Display text only; the folder actually used on save is ReportFolder, and a null
        /// ReportFolder falls back to the project or team object.
        /// </summary>
        public string ReportFolderString { get; set; } = "(default)";

        public bool SelectFolderVisible { get; set; }

        public bool ScopeDetailsVisible { get; set; } 

        public ScopePreview_VM vm_Scope { get; set; }

        public bool ReportOptionsVisible => (ExportOptions != null);


        SpreadsheetControl ss_control { get; set; }

        Spreadsheet_VM ss_vm { get; set; }


        Obj Existing { get; set; }

/// <summary>
/// Edit mode for an object that already exists. The icon expression has a Settings fallback, but
/// any type other than SavedReport or SavedScope throws further down, so that fallback is never
/// kept.
/// </summary>
public SaveAndEdit_VM(Obj existing)
        {

            Existing = existing;

            Name = existing.D;

            ContextFontIcon = existing is SavedReport existingReport
                ? Telbevex.WpfInterop.Icons.IconCatalog.KindFor(existingReport.GetWindowIcon())
                : existing is SavedScope existingScope
                    ? Telbevex.WpfInterop.Icons.IconCatalog.KindFor(existingScope.GetIcon())
                    : MaterialIconKind.Settings;


            if (existing is SavedReport) {

                Context = Contexts.Report;

                ContextString = "Edit Existing Report";

                // The description shown comes from the LongDescription system attribute, and a
                // save writes it back to the same attribute.
                DetailedDescription = (existing as SavedReport).SystemAtts[(int)SavedReport.SysAttIdx.LongDescription].DataRec.vString();
               
            } else if(existing is SavedScope) {

                Context = Contexts.Scope;

                ContextString = "Edit Existing Scope";

                DetailedDescription = (existing as SavedScope).SystemAtts[(int)SavedScope.SysAttIdx.Description].DataRec.vString();

                var cachedImages = new CachedImages();

                // The preview is built from a fresh SavedScope_VM with its own image cache and
                // then copied, so the dialog does not share the live scope view model.
                vm_Scope = ScopePreview_VM.CopyOf(new SavedScope_VM((SavedScope)existing, cachedImages));

                ScopeDetailsVisible = true;

            } else {
                throw new ArgumentException("Invalid object type");
            }

        }


        /// <summary>
        /// Saving the current dashboard scope as a new one. The captions and icon are the scope
        /// ones whatever context is passed. Existing stays null, so the save creates a new object.
        /// </summary>
        public SaveAndEdit_VM(Contexts context, Obj selected_folder)
        {

            Context = context;

            ReportFolder = selected_folder;

            ContextString = $"Save Current Scope";

            Name = "New Unnamed Scope";

            ContextFontIcon = Telbevex.WpfInterop.Icons.IconCatalog.KindFor(new SavedScope().GetIcon());


            // The preview is a snapshot of the scope context shown on the pivot dashboard when the
            // dialog opens.
            AllDashboards_VM avm = (AllDashboards_VM)App.CurrentScopeContainer.gcw.pivotDash.DataContext;

            vm_Scope = ScopePreview_VM.CopyOf(avm.vm_Context);


            ScopeDetailsVisible = true;

        }

        /// <summary>
        /// Saving a spreadsheet as a new report format. ReportFolder is not set here, so the save
        /// puts the report under the project or team object. The control and its view model are
        /// kept because the selected attributes and column widths are read from them only at save
        /// time.
        /// </summary>
        public SaveAndEdit_VM(Contexts context, SpreadsheetControl ss_control, Spreadsheet_VM ss_vm, SpreadsheetExportOptions_VM exportOptions)
        {

            Context = context;

            ContextString = $"Save As Spreadsheet Report";

            SelectFolderVisible = false;

            Name = "New Unnamed Report";

            this.ss_control = ss_control;

            this.ss_vm = ss_vm;


            ContextFontIcon = Telbevex.WpfInterop.Icons.IconCatalog.KindFor(new SavedReport().GetWindowIcon());


            ExportOptions = exportOptions;
        }

        // ------------------------------------------------------------------------
        // Persist the detailed description and page options onto a saved report.
        // ------------------------------------------------------------------------

        /// <summary>The server rejected or failed a save. Message leads back to the user.</summary>
        private sealed class SaveFailedException : Exception
        {
            /// <summary>
            /// A null server message becomes a fixed sentence, so the user never sees an empty
            /// reason.
            /// </summary>
            public SaveFailedException(string message) : base(message ?? "The server did not accept the change.") { }
        }

        /// <summary>
        /// Writes a string into an existing row of Data, in place.
        /// </summary>
        private async Task WriteStringAsync(int recId, string value)
        {
            // Overwrites the value of an existing data row by its id. A null value is stored as an
            // empty string. The call passes no busy target and runs silently, so DoTheSave's busy
            // state and its single notification are what the user sees.
            var result = await GeneralContext.Tools.Execute<SetDataByRowIdInput, bool>(
                new SetDataByRowIdTool(), new SetDataByRowIdInput(recId, DataAtt.DataTypes.String, value ?? string.Empty),
                busy: null, silent: true);
            if (!result.Success)
                throw new SaveFailedException(result.UserMessage);
        }

        /// <summary>
        /// Renames the object by updating its "d" field. The same silent, throw-on-failure pattern
        /// applies as in WriteStringAsync.
        /// </summary>
        private async Task WriteNameAsync(int objId, string name)
        {
            var result = await GeneralContext.Tools.Execute<UpdateObjFieldInput, bool>(
                new UpdateObjFieldTool(), new UpdateObjFieldInput(objId, new[] { new FieldUpdate("d", name) }),
                busy: null, silent: true);
            if (!result.Success)
                throw new SaveFailedException(result.UserMessage);
        }

        // ------------------------------------------------------------------------
        // Save. A failure raises and is caught below; DoTheSave never lets one escape.
        // ------------------------------------------------------------------------

        private async Task<SavedReport> SaveTheReportFormat()
        {
            SavedReport existingReport;

            // Create path: a new report format is made, filled and placed in a folder. An existing
            // report only gets its name and description updated.
            if (Existing is null)
            {
                string json_attribs = ss_control._qq.GetSelectedAttribs().SerialiseForReport();
                // Column widths are taken from the grid column definitions in display order. For
                // example, widths 80 and 120.5 are stored as "80", then TelbevexConstants.Delim1,
                // then "120.5".
                List<double> dbl_widths = ((EditorGrid_VM)ss_control.ediGrid.DataContext).ColDefs.Select(x => x.Size.Value).ToList();

                existingReport = new SavedReport
                {
                    B = SavedReport.OutputDestination.Spreadsheet,
                    D = Name
                };

                var created = await Tools.AE.CreateObjAndGetSystemAttsAsync(
                    (int)existingReport.A, (int)existingReport.B, (int)existingReport.C, existingReport.D, existingReport.E);

                // An id of zero or below counts as a failed create, as does a null result.
                if (created is null || created.id <= 0)
                    throw new SaveFailedException("The report format could not be created.");

                existingReport.id = created.id;
                // The returned system attributes supply the data-row ids that every write below
                // targets.
                existingReport.SystemAtts = created.SystemAtts;

                DataAtt att;

                att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.SSAttribs];
                await WriteStringAsync(att.DataRec.idD, json_attribs);

                att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.SSWidths];
                await WriteStringAsync(att.DataRec.idD, string.Join(TelbevexConstants.Delim1, dbl_widths));

                // Each page option is written only if its attribute has a data row. An attribute
                // without one is skipped silently rather than failing the save.
                if (PageOptions != null)
                {
                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.PageHeightMM];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, PageOptions.PageHeight_in_mm.ToString());

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.PageMarginsMM];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, PageOptions.Margins_in_mm.ToString());

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.PageWidthMM];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, PageOptions.PageWidth_in_mm.ToString());

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.PageScale];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, PageOptions.Scale_of_dip_to_mm.ToString());
                }

                if (SpreadsheetExportOptions != null)
                {
                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.Title1];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, SpreadsheetExportOptions.Title1);

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.Title2];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, SpreadsheetExportOptions.Title2);

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.Title3];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, SpreadsheetExportOptions.Title3);

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.Title4];
                    if (att.DataRec != null) await WriteStringAsync(att.DataRec.idD, SpreadsheetExportOptions.Title4);

                    att = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.IntegerOptions];
                    if (att.DataRec != null)
                        await WriteStringAsync(att.DataRec.idD, SpreadsheetExportOptions.SerialiseOptions().ToString());
                }

                // The new report goes in the chosen folder, or in the current project or team
                // object when no folder was chosen.
                int folder_a = ReportFolder?.id ?? App.CurrentScopeContainer.GetProj_or_teamAE().id;

                var rel = await Tools.AE.CreateRelAsync(new Rel_ReportsViewFolders
                {
                    idP = folder_a,
                    idC = existingReport.id
                });

                if (rel is null)
                    throw new SaveFailedException("The report format could not be put in its folder.");
            }
            else
            {
                existingReport = (SavedReport)Existing;
                await WriteNameAsync(existingReport.id, Name);
            }

            // Reached on both paths. Each write is its own call, so a failure here follows writes
            // already made above.
            DataAtt attDescription = existingReport.SystemAtts[(int)SavedReport.SysAttIdx.LongDescription];
            await WriteStringAsync(attDescription.DataRec.idD, DetailedDescription);

            return existingReport;
        }

        private async Task<SavedScope> SaveTheScope()
        {
            SavedScope ss;

            if (Existing is null)
            {
                // The server creates the scope in the chosen folder, or under the project or team
                // object when none was chosen.
                var created = await GeneralContext.Tools.Execute<CreateSavedScopeInput, SavedScope>(
                    new CreateSavedScopeTool(),
                    new CreateSavedScopeInput(ReportFolder?.id ?? App.CurrentScopeContainer.GetProj_or_teamAE().id, WriteToDatabase: true),
                    busy: null, silent: true
                );

                if (!created.Success || created.Value is null)
                    throw new SaveFailedException(created.UserMessage);

                ss = created.Value;
                // Storing the new scope in Existing means a later save takes the update branch. It
                // also lets NameIsTakenInFolderAsync exclude this scope by id.
                Existing = ss;
            }
            else
            {
                ss = (SavedScope)Existing;
            }

            // Both paths write the name, because a newly created scope is not given one at
            // creation.
            await WriteNameAsync(ss.id, Name);

            DataAtt attDescription = ss.SystemAtts[(int)SavedScope.SysAttIdx.Description];
            await WriteStringAsync(attDescription.DataRec.idD, DetailedDescription);

            SavedScopeLastUsed.Touch(ss.id);

            return ss;
        }

        public async Task<bool> DoTheSave()
        {
            // A name of only spaces trims to empty and is rejected before any busy state or server
            // call.
            string name = (Name ?? "").Trim();
            if (name.Length == 0)
            {
                NameError = $"Type a name for the {ThingWord}.";
                return false;
            }

            Update_Busy_Status(true, "Saving...");

            try
            {
                // The duplicate check runs only for scopes with an explicit folder. Reports, and
                // scopes saved with a null ReportFolder, skip it.
                if (Context == Contexts.Scope && ReportFolder is not null && await NameIsTakenInFolderAsync(name, ReportFolder.id))
                {
                    NameError = $"There is already a scope called '{name}' in this folder. Choose another name.";
                    return false;
                }

                // The trimmed name is stored through the field, not the setter, so it raises no
                // change notification and leaves NameError as it is.
                _Name = name;

                switch (Context)
                {
                    case Contexts.Report:
                        await SaveTheReportFormat();
                        break;

                    case Contexts.Scope:
                        await SaveTheScope();
                        break;
                }
            }
            catch (Exception ex)
            {
                // A SaveFailedException already holds a user-facing message. Any other exception
                // gets a generic prefix before its own message.
                string message = ex is SaveFailedException s ? s.Message : "Something went wrong while saving: " + ex.Message;
                Display.Notify("Not saved", $"The {ThingWord} was not saved. " + FirstLine(message), Display2.Category.Error);
                return false;
            }
            finally
            {
                // This runs on every path inside the try, including the duplicate-name return, so
                // the busy state never stays on.
                Update_Busy_Status(false, "");
            }

            Display.Notify("Saved", "Save success.", Display2.Category.Success);
            return true;
        }

        /// <summary>A name may not repeat within a folder: the folder's scopes are loaded and their
        /// names compared, ignoring case and the scope being saved.</summary>
        private async Task<bool> NameIsTakenInFolderAsync(string name, int folderId)
        {
            var children = await Tools.AE.GetRelChildMatchesAsTier1Async(
                folderId,
                rtAs: new[] { (int)RelTypes.ScopesViewFolders },
                childAs: new[] { (int)ObjTypes.PivotTreeSavedScope });

            // A new object uses 0, which no loaded scope is expected to match.
            int selfId = Existing?.id ?? 0;

            // Entries without an object are skipped, and a null stored name never matches. For
            // example, a stored "Plan A " counts as taken when the user types "plan a".
            return children.Any(t => t.o1 != null
                && t.o1.id != selfId
                && string.Equals(t.o1.D?.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The first line only: some server messages run to a page.</summary>
        private static string FirstLine(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            // Only the text before the first line feed is kept. A first line of 250 characters
            // becomes its first 200 characters plus "...", 203 in all.
            string first = s.Split('\n')[0].Trim();
            return first.Length <= 200 ? first : first[..200] + "...";
        }


        ICommand _SelectFolderClickCommand;

        public ICommand SelectFolderClickCommand
        {
            get
            {
                // The command is created on first access and then reused. CanExecute is fixed at
                // true, so it is always enabled.
                return _SelectFolderClickCommand ??
                    (_SelectFolderClickCommand = new CommandHandler(() => SelectFolderClicked(), () => CanExecute));
            }
        }

        public bool CanExecute { get => true; }


        public async void SelectFolderClicked()
        {
        }

    }
}
