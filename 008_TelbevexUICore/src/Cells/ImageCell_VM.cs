/*
 * Image attachment cell. After the base Init resolves the blob file, it loads the contents if they
 * are missing and publishes the file as ImageBlob for the view.
 */
using System.Threading.Tasks;

using Telbevex.Base;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Cells
{
	public class ImageCell_VM : AttachmentCell_VM
	{
		private BlobFile _ImageBlob;

		public double MaxHeight { get; set; } = double.PositiveInfinity;
		public double MaxWidth { get; set; } = double.PositiveInfinity;

		public BlobFile ImageBlob
		{
			get { return _ImageBlob; }
			set
			{
				_ImageBlob = value;
				OnPropertyChanged(nameof(ImageBlob));
			}
		}

		public ImageCell_VM(DataAtt da, DataRec dr, bool isEditable, int col) : base(da, dr, isEditable, col)
		{
            ProgressHeader = "Loading";
            Update_Busy_Status(true, "Initialising image...");
        }

		public override async Task Init()
        {
			await base.Init();
			//Get the actual streamblob for the view to bind to.
			if ((_bf != null) && (_bf.Contents == null))
			{
				// Passes false here, where an attachment click passes true.
				await CellServices.Files.LoadAEBlobAsync(_bf, false);
			}

			// Assigned even when no file was found, so the view gets a null blob and a change
			// notice.
			ImageBlob = _bf;
		}
	}
}
