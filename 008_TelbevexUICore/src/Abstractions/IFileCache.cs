using System.Threading.Tasks;
using Telbevex.Base.External;
using Telbevex.Base.Objects;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Loads a server blob or an external file into the platform file cache.
    /// </summary>
    public interface IFileCache
    {
        /// <summary>Loads the AE blob to the platform cache and returns the local path.</summary>
        Task<string> LoadAEBlobAsync(BlobFile blobFile, bool openAfterLoad);

        /// <summary>Loads the Telbevex blob into the file cache, optionally opening it afterwards.</summary>
        Task LoadTelbevexBlobAsync(BlobFile blobFile, bool openAfterLoad);

        /// <summary>Loads an <see cref="XObj"/> external file, optionally opening it afterwards.</summary>
        Task LoadExternalFileAsync(XObj externalFile, bool openAfterLoad);

        /// <summary>Resolves a cached filename for a server blob by id.</summary>
        Task<string> GetCachedFilenameByBlobIdAsync(int blobId);

        /// <summary>Resolves the blob file for a filename.</summary>
        Task<BlobFile> GetBlobFileFromFilenameAsync(string filename);

        /// <summary>Opens a path on the platform.</summary>
        void OpenPathOnPlatform(string path);
    }
}
