using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Service.ConnectionProviders
{
    /// <summary>
    /// A source of downloads: lists the files a connection offers and downloads one of them.
    /// </summary>
    public interface IConnectionProvider
    {
        /// <summary>
        /// Updates connection.Files from the source and returns the number of new downloads.
        /// </summary>
        Task<int> RefreshAvailableFilesAsync(DownloadConnection connection, CancellationToken cancellationToken);

        /// <summary>
        /// Writes the file of the download into fileStream, reporting progress in percent.
        /// </summary>
        Task DownloadFileAsync(DownloadFile download, FileStream fileStream, IProgress<int> progress, CancellationToken cancellationToken);
    }
}
