/*
 * Shows, uploads, draws and clears the current user's signature image. The image is stored as a
 * BlobFile linked to the user by a Rel_User_BlobFile relation with subtype SUB_Sig. Init stores
 * the profile view model and calls RefreshUIAsync, which loads the first matching blob and either
 * shows it or hides the image. SetImage checks the chosen file, removes the existing signature
 * blobs through DeleteImage, writes the new blob and creates the relation. The draw path reuses
 * SetImage with a temporary file and deletes that file afterwards.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Base.Business;
using System.Drawing;
using Telbevex.Desktop.GeneralControls.Attachments;
using UserControl = System.Windows.Controls.UserControl;
using System.IO;
using Telbevex.WpfInterop;
using Button = System.Windows.Controls.Button;
using Telbevex.Api.ActivityExchange.Session;

namespace Telbevex.Desktop.MainInterface.Settings
{
    public partial class MySignatureControl : UserControl
    {
        /// <summary>
        /// Written into the relation's rtB to mark a user blob as the signature.
        /// </summary>
        const int SUB_Sig = 1;
        private UserProfile_VM _vm;

        public MySignatureControl()
        {
            this.InitializeComponent();

            btnSetSignature.Click += OnBtnSetSig_Click;
            btnDrawSignature.Click += OnBtnDrawSig_Click;
            btnClearSignature.Click += OnBtnClearSig_Click;
        }

        public async Task Init(UserProfile_VM vm)
        {
            _vm = vm;
            await RefreshUIAsync();
        }

        /// <summary>
        /// Every blob related to the current user with this subtype is prepared for deletion;
        /// relations whose idC is 0 or less are skipped.
        /// </summary>
        private async Task DeleteImage(int user_bf_subtype)
        {
            var relFilter = new Rel_User_BlobFile { idP = GeneralContext.userTelbevex.id, rtB = user_bf_subtype };
            var matches = await Tools.Telbevex.GetMatchesAsync(relFilter.rtA, relFilter.rtB, relFilter.idP, relFilter.idC);

            if (matches == null || matches.Count == 0)
                return;

            foreach (var rel in matches.Cast<Rel_User_BlobFile>())
            {
                if (rel.idC > 0)
                    await Tools.Telbevex.PrepareForDeleteAsync(rel.idC);
            }
        }

        /// <summary>
        /// Returns null when there is no signed-in user or no matching relation; with several
        /// matches only the first is used. The cast throws if the loaded object is not a BlobFile,
        /// and contents are loaded, possibly from cache, before returning.
        /// </summary>
        private async Task<BlobFile> GetImage(int user_bf_subtype)
        {
            if (GeneralContext.userTelbevex == null)
                return null;

            var relFilter = new Rel_User_BlobFile { idP = GeneralContext.userTelbevex.id, rtB = user_bf_subtype };
            var matches = await Tools.Telbevex.GetMatchesAsync(relFilter.rtA, relFilter.rtB, relFilter.idP, relFilter.idC);

            if (matches == null || matches.Count == 0)
                return null;

            var rel = (Rel_User_BlobFile)matches[0];
            var loadedObj = await Tools.Telbevex.LoadObjAsync(rel.idC);
            var bf = (BlobFile)loadedObj;

            if (bf != null)
                await FileOperations.LoadFileContents_Telbevex_TryCache(bf, false);

            return bf;
        }

        private async Task SetImage(int user_bf_subtype, string filename)
        {
            _vm.Update_Busy_Status(true, "Setting image...");

            try
            {
                string filenameFixed;
                string filenameOrginal;
                FileInfo fi ;

                filenameOrginal = filename;
                fi = new FileInfo(filenameOrginal);
                var attExistingFile = new AttachmentFileObject_FromFileSystem(fi.FullName, fi.Name);
                filenameFixed = attExistingFile.filenameLong;

                // The image is opened only to read its size; using disposes it when the method
                // ends, which releases the file that Image.FromFile keeps open.
                using var image = System.Drawing.Image.FromFile(fi.FullName);

                var newbf = new BlobFile();
                newbf.Contents = File.ReadAllBytes(filenameFixed);

                FileAddition addition = new FileAddition();
                addition.Length = newbf.Contents.Length;
                addition.Filename = fi.Name;
                addition.FileExtension = fi.Extension;
                addition.BinaryData = newbf.Contents;

                // A 320 by 180 image is rejected because its width is over 300. Returning here
                // still runs the finally block, so the UI is refreshed and busy status is cleared.
                if (image.Width > 300 || image.Height > 200)
                {
                    Display.Notify("Error", "Maximum signature dimensions must are Width: 300px and Height: 200px", Telbevex.WpfInterop.Display2.Category.Error);
                    return;
                }
                // The limit is 250,000 bytes of file content, checked after the dimension check.
                if (newbf.Contents.Length > 250000)
                {
                    Display.Notify("Not allowed", "File size too large(max 250 KB).", Telbevex.WpfInterop.Display2.Category.Error);
                    return;
                }
                // The old signature is removed and the upload happens only after both checks pass.
                await DeleteImage(user_bf_subtype);
                newbf.id = await Tools.Telbevex.WriteBlobAsync(addition);

                // then relationship
                var ownerId = GeneralContext.userTelbevex.id;
                var newRel = new Rel_User_BlobFile
                {
                    rtB = user_bf_subtype,
                    idC = newbf.id,
                    idP = ownerId
                };

                await Tools.Telbevex.Create_Or_UpdateAsync(newRel);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                // The image is refreshed after success, rejection or error alike, before busy
                // status is cleared.
                await RefreshUIAsync();
                _vm.Update_Busy_Status(false,"");
            }
        }


        private async void OnBtnSetSig_Click(object sender, RoutedEventArgs e)
        {
            // No file filter is set, so any file can be chosen; Image.FromFile throws for a file
            // that is not an image, and SetImage shows that error.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            if (dlg.ShowDialog() == true)
            {
                // The old signature is removed only after the new file passes its checks.
                await SetImage(SUB_Sig, dlg.FileName);
            }
        }

        private async void OnBtnDrawSig_Click(object sender, RoutedEventArgs e)
        {
            // The drawing dialog is owned by the window that hosts this control.
            var drawWindow = new DrawSignatureWindow();
            drawWindow.Owner = Window.GetWindow(this);
            
            if (drawWindow.ShowDialog() == true && !string.IsNullOrEmpty(drawWindow.SignatureFilePath))
            {
                try
                {
                    await SetImage(SUB_Sig, drawWindow.SignatureFilePath);
                }
                finally
                {
                    // The temporary drawn file is deleted even if SetImage throws, and any error
                    // while deleting it is ignored.
                    try
                    {
                        if (File.Exists(drawWindow.SignatureFilePath))
                        {
                            File.Delete(drawWindow.SignatureFilePath);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Busy status is cleared even if the delete or refresh throws; errors are shown to the
        /// user.
        /// </summary>
        private async void OnBtnClearSig_Click(object sender, RoutedEventArgs e)
        {
            _vm.Update_Busy_Status(true, "Clearing signature...");
            try
            {
                await DeleteImage(SUB_Sig);
                await RefreshUIAsync();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                _vm.Update_Busy_Status(false, "");
            }
        }

        private async Task RefreshUIAsync()
        {
            var bf = await GetImage(SUB_Sig);

            // A blob with no contents is treated the same as no signature, and the image is
            // collapsed.
            if (bf != null && bf.Contents != null && bf.Contents.Length > 0)
            {
                signatureImg.Visibility = Visibility.Visible;
                signatureImg.Source = bf.GetBitmapImage();
            }
            else
            {
                signatureImg.Visibility = Visibility.Collapsed;
            }
        }
    }
}
