/*
 * Opens an attachment in the program the shell picks for it. If the file's contents are not in
 * memory yet, it loads them first. It then writes them to the temp folder and launches that file.
 */
using System;
using System.IO;
using System.Windows;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;
using System.Threading.Tasks;

namespace Telbevex.Desktop.MainInterface.Settings.UserQualificationContextFunctions
{
    public class OpenAttachment : BaseFunction
    {
        AttachmentMenu menu { get { return ((AttachmentMenu)cm); } }
        
        public OpenAttachment(BaseMenu cm) : base(cm)
        {
            caption = "Open";
            Icon = AppIcon.FieldAttach;
        }

        public override async Task<bool> IsValidAsync()
        {
            return menu.SelectedAttachment?.BlobFile != null;
        }

        public override async Task GoAsync()
        {
            if (menu.SelectedAttachment?.BlobFile == null)
                return;

            try
            {
                // If the contents are still null after loading, nothing is opened and no message
                // is shown.
                if (menu.SelectedAttachment.BlobFile.Contents == null)
                {
                    await FileOperations.LoadFileContents_Telbevex_TryCache(menu.SelectedAttachment.BlobFile, false);
                }

                if (menu.SelectedAttachment.BlobFile.Contents != null)
                {
                    // GetFileName removes any directory parts from DisplayName, so "..\x.pdf"
                    // becomes "x.pdf". The comparison then makes sure the full path sits directly
                    // in the temp folder, ignoring case. Any other result throws, and the catch
                    // below shows the message.
                    var tempDir  = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath()));
                    var tempPath = Path.GetFullPath(Path.Combine(tempDir, Path.GetFileName(menu.SelectedAttachment.DisplayName)));
                    if (!string.Equals(Path.GetDirectoryName(tempPath), tempDir, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidOperationException("The attachment file name is not valid.");
                    // WriteAllBytes replaces any earlier temp file that has the same name.
                    File.WriteAllBytes(tempPath, menu.SelectedAttachment.BlobFile.Contents);

                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempPath) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // Errors from loading, the name check, writing or launching are all reported here
                // as notifications.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }
}
