/*
 * Abstract base for an attachment entry that holds display and blob fields and leaves filename
 * lookup and opening to subclasses as async tasks.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Telbevex.Base.Objects;

namespace Telbevex.Base
{
	#region Attachment FileObject helper class
	public abstract class AttachmentFileObject : INotifyPropertyChanged
	{
		public string DisplayName { get; set; }
		public string FailMessage { get; set; }
		public bool FileDeleteVisible { get; set; }
		public bool IsPresentation { get; set; }
		public string FileSizeDescription { get; set; }
		public string DisplayCaption { get; set; }
		public string ImageSource { get; set; }
		public bool IsImage { get; set; }
		public BlobFile Blob { get; set; }
		public object source_ude { get; set; }


		public abstract Task<string> GetFilename();
		public abstract Task<bool> Open();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The auto-properties above don't raise PropertyChanged themselves, so a binding sees a
		/// change only when code calls this with the property's name.
		/// </summary>
		public void RaisePropertyChanged(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}
	}

	#endregion
}
