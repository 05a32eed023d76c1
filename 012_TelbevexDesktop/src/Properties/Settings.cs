using System.Configuration;

namespace Telbevex.Desktop.Properties
{
    /// <summary>
    /// The desktop's user settings, kept per user between runs: the settings the program reads and writes.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>Sign-in method, as (int)PipelineBase.AuthMethods: 0 Microsoft, 1 Windows directory, 2 database login.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AppConfig
        {
            get => (int)this[nameof(AppConfig)];
            set => this[nameof(AppConfig)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ApiHost
        {
            get => (string)this[nameof(ApiHost)];
            set => this[nameof(ApiHost)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TelbevexHost
        {
            get => (string)this[nameof(TelbevexHost)];
            set => this[nameof(TelbevexHost)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Username
        {
            get => (string)this[nameof(Username)];
            set => this[nameof(Username)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsAdditionalLoggingEnabled
        {
            get => (bool)this[nameof(IsAdditionalLoggingEnabled)];
            set => this[nameof(IsAdditionalLoggingEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsDirectConnectionEnabled
        {
            get => (bool)this[nameof(IsDirectConnectionEnabled)];
            set => this[nameof(IsDirectConnectionEnabled)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomWorkingDir
        {
            get => (string)this[nameof(CustomWorkingDir)];
            set => this[nameof(CustomWorkingDir)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomOutputDir
        {
            get => (string)this[nameof(CustomOutputDir)];
            set => this[nameof(CustomOutputDir)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DebugApiEnvironment
        {
            get => (string)this[nameof(DebugApiEnvironment)];
            set => this[nameof(DebugApiEnvironment)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string AppTheme
        {
            get => (string)this[nameof(AppTheme)];
            set => this[nameof(AppTheme)] = value;
        }

        /// <summary>Feature switches, "Name=1;Name=0".</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EnabledFeatures
        {
            get => (string)this[nameof(EnabledFeatures)];
            set => this[nameof(EnabledFeatures)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowLastEditInfo
        {
            get => (bool)this[nameof(ShowLastEditInfo)];
            set => this[nameof(ShowLastEditInfo)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int SpreadsheetZoomPercent
        {
            get => (int)this[nameof(SpreadsheetZoomPercent)];
            set => this[nameof(SpreadsheetZoomPercent)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SpreadsheetGeneralFoldersOpen
        {
            get => (string)this[nameof(SpreadsheetGeneralFoldersOpen)];
            set => this[nameof(SpreadsheetGeneralFoldersOpen)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentRaiseTemplates
        {
            get => (string)this[nameof(RecentRaiseTemplates)];
            set => this[nameof(RecentRaiseTemplates)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IncludePageNumbers
        {
            get => (bool)this[nameof(IncludePageNumbers)];
            set => this[nameof(IncludePageNumbers)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsActivityDataChecked
        {
            get => (bool)this[nameof(ActivityPdfIsActivityDataChecked)];
            set => this[nameof(ActivityPdfIsActivityDataChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsActivityHistoryChecked
        {
            get => (bool)this[nameof(ActivityPdfIsActivityHistoryChecked)];
            set => this[nameof(ActivityPdfIsActivityHistoryChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsActivityImagesChecked
        {
            get => (bool)this[nameof(ActivityPdfIsActivityImagesChecked)];
            set => this[nameof(ActivityPdfIsActivityImagesChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsActivityStatusChecked
        {
            get => (bool)this[nameof(ActivityPdfIsActivityStatusChecked)];
            set => this[nameof(ActivityPdfIsActivityStatusChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsEmbeddedPDFAttachmentsChecked
        {
            get => (bool)this[nameof(ActivityPdfIsEmbeddedPDFAttachmentsChecked)];
            set => this[nameof(ActivityPdfIsEmbeddedPDFAttachmentsChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsPDFAttachmentsChecked
        {
            get => (bool)this[nameof(ActivityPdfIsPDFAttachmentsChecked)];
            set => this[nameof(ActivityPdfIsPDFAttachmentsChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsSimDataChecked
        {
            get => (bool)this[nameof(ActivityPdfIsSimDataChecked)];
            set => this[nameof(ActivityPdfIsSimDataChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsSimRelsChecked
        {
            get => (bool)this[nameof(ActivityPdfIsSimRelsChecked)];
            set => this[nameof(ActivityPdfIsSimRelsChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsDadConnectionsChecked
        {
            get => (bool)this[nameof(ActivityPdfIsDadConnectionsChecked)];
            set => this[nameof(ActivityPdfIsDadConnectionsChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsSimImageChecked
        {
            get => (bool)this[nameof(ActivityPdfIsSimImageChecked)];
            set => this[nameof(ActivityPdfIsSimImageChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIsSimRefPdfsChecked
        {
            get => (bool)this[nameof(ActivityPdfIsSimRefPdfsChecked)];
            set => this[nameof(ActivityPdfIsSimRefPdfsChecked)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIncludePageNumbers
        {
            get => (bool)this[nameof(ActivityPdfIncludePageNumbers)];
            set => this[nameof(ActivityPdfIncludePageNumbers)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ActivityPdfIncludeSignOffStrip
        {
            get => (bool)this[nameof(ActivityPdfIncludeSignOffStrip)];
            set => this[nameof(ActivityPdfIncludeSignOffStrip)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ActivityPdfIncludeActivityLink
        {
            get => (bool)this[nameof(ActivityPdfIncludeActivityLink)];
            set => this[nameof(ActivityPdfIncludeActivityLink)] = value;
        }

        /// <summary>"True", "False" or empty (follow ShowLastEditInfo).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActivityPdfIncludeLastEditInfo
        {
            get => (string)this[nameof(ActivityPdfIncludeLastEditInfo)];
            set => this[nameof(ActivityPdfIncludeLastEditInfo)] = value;
        }
    }
}
