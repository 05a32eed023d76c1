/*
 * Wraps an attachment attribute as a grid cell that finds its blob file once in Init and opens it
 * on click. Init tries three routes in turn: a long value is taken as a blob id and looked up by
 * cached filename; otherwise a relation lookup finds the attribute's blob-file child; or a
 * BlobFile already held in the value is used as is. Init's finally block sets the file size text
 * and the _Initialised flag whichever route ran. Clicked checks that flag, and all service calls
 * go through CellServices.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.UI.Core.Cells
{
    public class AttachmentCell_VM : DataRec_VM
    {

		/// <summary>
		/// The blob file Init resolved, or null if no route found one. It is protected so
		/// ImageCell_VM can load the contents after the base Init.
		/// </summary>
		protected BlobFile _bf;

		private string _FileSizeDescription;
		public string FileSizeDescription
		{
			get => _FileSizeDescription;
			set
			{
				_FileSizeDescription = value;
				OnPropertyChanged(nameof(FileSizeDescription));
			}
		}

		private ICommand _clickCommand;
		/// <summary>
		/// The command is built on first read and cached; it can always execute.
		/// </summary>
		public ICommand ClickCommand => _clickCommand ?? (_clickCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(Clicked, () => ClickCanExecute));

		public bool ClickCanExecute => true;

		/// <summary>
		/// Exceptions from the load are caught and shown as notifications. The finally block turns
		/// IsEnabled back on, including after the early return when _bf is null.
		/// </summary>
		public async void Clicked()
		{
			if (!_Initialised)
			{
				CellServices.Notifications?.Notify("Unavailable", "File has not been initialised yet.", Abstractions.NotificationCategory.Info);
				return;
			}

			try
			{
				IsEnabled = false;

				if(_bf == null)
				{
					CellServices.Notifications?.Notify("Unavailable", "File could not be loaded.", Abstractions.NotificationCategory.Error);
                    return;
                }

				// Hands the blob to the host file cache with true, where ImageCell_VM passes
				// false.
				await CellServices.Files.LoadAEBlobAsync(_bf, true);
			}
			catch (Exception ex)
			{
				CellServices.Notifications?.Notify("Error", ex.Message, Abstractions.NotificationCategory.Error);
			}
			finally
			{
				IsEnabled = true;
			}
		}

		/// <summary>
		/// Set only at the end of Init's finally block, so it turns true even when Init threw or
		/// found no file.
		/// </summary>
		private bool _Initialised = false;
		public AttachmentCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
            ProgressHeader = "Loading";
            Update_Busy_Status(true, "Initialising attachment...");
        }

		public async override Task Init()
        {
			try
			{
                // An empty record is created so the reads and writes of v below have an object to
                // use.
                if (da.DataRec == null)
				{
					da.DataRec = new DataRec();
                }

                if (da.DataRec.v is long)
                {
                    var bid = (long)da.DataRec.v;
                    // If no cached filename is found, control falls through to the relation
                    // lookup, because a long value is not a BlobFile.
                    var fn = await CellServices.Files.GetCachedFilenameByBlobIdAsync((int)bid);
                    if (fn != null)
                    {
                        _bf = await CellServices.Files.GetBlobFileFromFilenameAsync(fn);
						// This return still runs the finally block, which sets the size text and
						// marks the cell initialised.
						Update_Busy_Status(false, "");
                        return;
                    }
                }

                if (!(da.DataRec.v is BlobFile))
                {
                    // Reverse-lookup: find the BlobFile child of this attribute
                    var children = await CellServices.ToolsAE.GetRelChildMatchesAsTier1Async(da.id, new List<int> { (int)RelTypes.Attribute_BlobFile });
                    if (children != null && children.Count > 0)
                    {
                        // Only the first matching child is used. Storing it back into the value
                        // means a later Init takes the direct BlobFile route.
                        _bf = (BlobFile)children[0].o1;
                        _bf.SystemAtts = await CellServices.ToolsAE.GetSystemDataRecsAsync(_bf);
                        da.DataRec.v = _bf;
                        return;
                    }
                }
                else
                {
                    _bf = (BlobFile)da.DataRec.v;
                }
            }
            finally
            {
				if (_bf != null)
				{
                    // Size text is set only when a file was resolved.
                    FileSizeDescription = Helpers.GetBytesReadable(_bf.GetBlobSize());
                }
                Update_Busy_Status(false, "");
				_Initialised = true;
            }
        }
    }
}
