using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.Support;
using Telbevex.WpfInterop;
using System;
using System.Reflection;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Builds the diagnostic report for a changeset job (logged-in user / client / project / team,
    /// desktop version, environment) and shows the modal. The wording/report/subject logic lives
    /// in <see cref="ChangeSetJobRules"/>.
    /// </summary>
    public static class ReportToSupport
    {
        /// <summary>
        /// A null job info shows nothing. Build and window errors end up as a notification.
        /// </summary>
        public static void Show(ChangeSetJobInfo? info)
        {
            if (info == null) return;
            try
            {
                var window = new ReportToSupportWindow(Build(info));
                CustomChromeLibrary.ModalDialog.Show(window);
            }
            catch (Exception e)
            {
                Display.Notify("Error", e.Message, Display2.Category.Error);
            }
        }

        private static ReportToSupport_VM Build(ChangeSetJobInfo info)
        {
            var ctx = App.CurrentScopeContainer;
            // The Telbevex team name is used first and the AE team name only when it is null.
            var teamLabel = ctx?.teamTelbevex?.D ?? ctx?.teamAE?.D;
            var report = ChangeSetJobRules.SupportReport(
                info,
                GeneralContext.userTelbevex?.D,
                GeneralContext.client?.D,
                GeneralContext.proj?.D,
                teamLabel,
                DesktopVersion(),
                ApiEnvironment.Caption,
                DateTime.UtcNow);

            // Save the report as a .txt in the temp documents folder. Best-effort: a write
            // failure isn't worth blocking the modal over.
            string? savedPath = null;
            try
            {
                var dir = App.MyDocumentsTemp();
                System.IO.Directory.CreateDirectory(dir);
                savedPath = System.IO.Path.Combine(dir, ChangeSetJobRules.SupportReportFileName(info.JobId));
                System.IO.File.WriteAllText(savedPath, report);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceWarning($"Support report for job {info.JobId} not saved: {e.Message}");
                // A null path tells the view model there is no saved file.
                savedPath = null;
            }

            return new ReportToSupport_VM(report, savedPath, ChangeSetJobRules.SupportMailSubject(info));
        }

        private static string DesktopVersion()
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            return v == null ? "" : $"Build {v.Build} ({v})";
        }
    }
}
