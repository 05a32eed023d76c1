/*
 * View model for one logo row: it copies the logo's blob id and name, records whether it is the
 * default, and loads a thumbnail from the blob file, which may be null.
 */
using Telbevex.Base.Exporting;
using Telbevex.Base.Objects;
using Material.Icons;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.ProjectControl.Configure
{
    public sealed class LogoRow_VM
    {
        public LogoRow_VM(ProjectLogo logo, bool isDefault, BlobFile? blob)
        {
            BlobFileId = logo.BlobFileId;
            Name = logo.Name;
            IsDefault = isDefault;
            Thumbnail = Exporting.Logos.LogoImages.TryGet(blob);
        }

        public int BlobFileId { get; }
        public string Name { get; }
        public bool IsDefault { get; }
        public ImageSource? Thumbnail { get; }

        /// <summary>
        /// These two visibilities are opposites, so a row shows either its default marker or its
        /// make-default button, never both.
        /// </summary>
        public Visibility DefaultVisibility => IsDefault ? Visibility.Visible : Visibility.Collapsed;
        public Visibility MakeDefaultVisibility => IsDefault ? Visibility.Collapsed : Visibility.Visible;

        public string MakeDefaultAutomationName => $"Make default {Name}";
        public string RemoveAutomationName => $"Remove {Name}";

        public override string ToString() =>
            IsDefault ? $"{Name} (Default)" : Name;
    }
}
