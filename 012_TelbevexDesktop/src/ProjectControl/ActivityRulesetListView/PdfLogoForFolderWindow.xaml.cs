/*
 * Dialog that shows a folder's PDF logo choices as a checkable list and saves the one picked. Init
 * must run before the dialog is shown. It records the folder's current pick and builds one option
 * for the project default, followed by one per project logo, checking the option that matches that
 * pick. On OK, the checked option's BlobFileId (null for the default) is compared with the current
 * pick. Only a difference is saved through ProjectLogoSet.SetFolderPickAsync, after which
 * GeneralContext.ClearProjectLogo runs and Changed tells the caller to refresh.
 */
using Telbevex.Base.Exporting;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Exporting.Logos;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
    /// <summary>
    /// A folder's PDF logo: pick the project default or one of the project's logos.
    /// </summary>
    public partial class PdfLogoForFolderWindow : CustomChromeLibrary.CustomChromeWindow
    {
        #region Properties
        /// <summary>
        /// Becomes true only after a successful save. It stays false on Cancel, on an unchanged
        /// pick, and on any failed save.
        /// </summary>
        public bool Changed { get; private set; }

        #endregion

        #region Fields
        private Obj _folder;
        /// <summary>
        /// Null means the folder has no pick of its own and follows the project default; the option
        /// with the same BlobFileId starts checked.
        /// </summary>
        private int? _currentPick;
        private List<Option> _options = new List<Option>();

        #endregion

        #region Constructors
        public PdfLogoForFolderWindow()
        {
            InitializeComponent();

            // Making the main window the owner keeps the dialog in front of it.
            this.Owner = Application.Current.MainWindow;

            // Cancel sets DialogResult to false, so the PdfLogo command sees a non-true result and
            // does nothing.
            btnCancel.Click += (_, _) => { DialogResult = false; Close(); };
            btnOk.Click += OnBtnOk_Click;
        }

        #endregion

        #region Methods
        public void Init(Obj folder, ProjectLogoSet set)
        {
            _folder = folder;
            // Sets _folder and the current pick, which the OK handler later reads.
            _currentPick = set.PickOf(folder.id);

            txtHeader.Text = $"PDF logo for folder \"{folder.D}\"";
            var inherited = set.Inherited(folder.id);
            txtInherited.Text = ProjectLogoRules.InheritedLine(inherited.LogoName, inherited.SourceFolderName);

            // First option: no folder pick, so the folder falls back to the project default.
            ProjectLogo defaultLogo = set.Default;
            _options = new List<Option>
            {
                new Option
                {
                    // The default option's detail names the logo the folder would inherit. When
                    // that logo comes from an ancestor folder, the folder is named too, e.g.
                    // inherited "Blue" from folder "Plans" gives "Blue, from folder Plans".
                    BlobFileId = null,
                    Label = "Project default",
                    Detail = inherited.LogoName == null
                        ? "No logo"
                        : (inherited.SourceFolderName == null ? inherited.LogoName : $"{inherited.LogoName}, from folder {inherited.SourceFolderName}"),
                    Thumbnail = LogoImages.TryGet(set.Blob(set.InheritedBlobId(folder.id))),
                    IsChecked = _currentPick == null,
                },
            };

            foreach (ProjectLogo logo in set.Logos)
            {
                _options.Add(new Option
                {
                    BlobFileId = logo.BlobFileId,
                    Label = logo.Name,
                    Detail = logo.BlobFileId == defaultLogo?.BlobFileId ? "The project default today" : "",
                    Thumbnail = LogoImages.TryGet(set.Blob(logo.BlobFileId)),
                    IsChecked = _currentPick == logo.BlobFileId,
                });
            }

            lstOptions.ItemsSource = _options;
        }

        private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The first checked option wins. If none is checked, picked is null, which is treated
            // the same as choosing the project default.
            int? picked = _options.FirstOrDefault(o => o.IsChecked)?.BlobFileId;
            // An unchanged pick closes with DialogResult true but leaves Changed false, so nothing
            // is saved and the caller does not refresh.
            if (picked == _currentPick)
            {
                DialogResult = true;
                Close();
                return;
            }

            // Disabling the window blocks a second OK while the save is awaited. Each failure path
            // re-enables it and keeps the dialog open.
            IsEnabled = false;
            try
            {
                bool saved = await ProjectLogoSet.SetFolderPickAsync(_folder.id, picked);
                // ClearProjectLogo runs whether or not the save succeeded, and the exception path
                // calls it too.
                await GeneralContext.ClearProjectLogo();

                // A false result shows an error, keeps the dialog open and leaves Changed false.
                if (!saved)
                {
                    Display2.ErrorDialog("PDF logo not saved",
                        "The server did not save the folder's logo. It may need updating before folders can pick a logo. The folder uses the project default.");
                    IsEnabled = true;
                    return;
                }
                Changed = true;
            }
            catch (Exception ex)
            {
                await GeneralContext.ClearProjectLogo();
                Display2.ErrorDialog("PDF logo not saved", "The folder's logo could not be saved. " + ex.Message);
                IsEnabled = true;
                return;
            }

            DialogResult = true;
            Close();
        }

        #endregion

        #region Types
        /// <summary>
        /// Row model for lstOptions. Only IsChecked raises PropertyChanged, since it is the only
        /// property with a setter; the others are init-only.
        /// </summary>
        public sealed class Option : INotifyPropertyChanged
        {
            public int? BlobFileId { get; init; }
            public string Label { get; init; } = "";
            public string Detail { get; init; } = "";
            public ImageSource Thumbnail { get; init; }
            /// <summary>
            /// Hides the detail line for options whose Detail is empty or whitespace, such as logos
            /// that are not the current default.
            /// </summary>
            public Visibility DetailVisibility => string.IsNullOrWhiteSpace(Detail) ? Visibility.Collapsed : Visibility.Visible;

            private bool _isChecked;
            public bool IsChecked
            {
                get => _isChecked;
                set { _isChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked))); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Returns Label, so the option shows as its label wherever it is rendered as plain
            /// text.
            /// </summary>
            public override string ToString() => Label;
        }

        #endregion
    }
}
