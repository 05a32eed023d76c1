using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;

namespace Telbevex.Desktop.Exporting.Preview
{
    /// <summary>
    /// Export settings for the on-screen preview of an activity document.
    /// </summary>
    public class PreviewExportOptions_VM : BaseExportOptions_VM
    {
        /// <summary>
        /// The preview always uses activity-details settings in PDF format.
        /// </summary>
        public PreviewExportOptions_VM() : base(Contexts.ActivityDetails)
        {
            fileFormat = FileFormats.PDF;
        }

        public override void LoadSettings()
        {
            // Preview output goes to a temporary folder, and no settings are saved.
            OutputDirectory = App.MyDocumentsTemp();
        }

        public override void SaveSettings()
        {
        }
    }
}
