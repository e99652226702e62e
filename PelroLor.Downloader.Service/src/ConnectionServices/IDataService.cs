using System.Threading.Tasks;
using PelroLor.Downloader.Data.Data;
using PelroLor.Downloader.Data.Models;

namespace PelroLor.Downloader.Service.ConnectionServices
{
	/// <summary>
	/// The repository with subscriber updates: saving a connection or download tells the
	/// subscribers.
	/// </summary>
	public interface IDataService : IDownloadRepository
	{
		/// <summary>
		/// Removes the download reference from its connection; a file on disk stays.
		/// </summary>
		Task<bool> RemoveDownload(string connectionId, int downloadId);

		/// <summary>
		/// Replaces the log of the connection's id and key, and sends the connection to subscribers.
		/// </summary>
		Task<bool> ReplaceConnectionLogByIdAndKeyAsync(DownloadLog log, DownloadConnection connection);

		Task<bool> AddConnectionWithoutMessageAsync(DownloadConnection connection);

		Task<bool> UpdateConnectionWithoutMessageAsync(DownloadConnection connection);
	}
}
