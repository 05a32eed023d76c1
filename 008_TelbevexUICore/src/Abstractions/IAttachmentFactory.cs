using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Builds attachment objects from a server blob or an external file.
    /// </summary>
    public interface IAttachmentFactory
    {
        /// <summary>
        /// Builds an attachment from a server blob.
        /// </summary>
        AttachmentFileObject FromBlobFile(BlobFile blobFile);

        /// <summary>
        /// Builds an attachment from an external file object.
        /// </summary>
        AttachmentFileObject FromExternalFile(XObj refFile);
    }
}
