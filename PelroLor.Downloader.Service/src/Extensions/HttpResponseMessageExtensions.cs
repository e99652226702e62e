using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.Service.Extensions
{
	/// <summary>
	/// Add DownloadAsync to HttpResponseMessage
	/// </summary>
	public static class HttpResponseMessageExtensions
	{
		/// <summary>
		/// 80 KB buffer, e.g. a 400 MB body gives 400*1024/80 = 5120 reads.
		/// </summary>
		public const int BUFFER_SIZE = 80 * 1024;

		public static async Task DownloadAsync(this HttpResponseMessage response, Stream destination, IProgress<int> progress = null, CancellationToken cancellationToken = default)
		{
			var contentLength = response.Content.Headers.ContentLength;

			using (var download = await response.Content.ReadAsStreamAsync())
			{

				// no progress... no contentLength... very low hanging fruit
				if (progress is null || !contentLength.HasValue || contentLength.Value == 0)
				{

					await download.CopyToAsync(destination, BUFFER_SIZE, cancellationToken);
					progress?.Report(100);

					return;
				}

				// Such progress and contentLength much reporting Wow!
				var progressWrapper = new Progress<long>(totalBytes => progress.Report((int)(100L * totalBytes / contentLength.Value)));
				// Aims at about 50 progress reports per download, e.g. 400 MB / 50 / 80 KB = 102
				// reads between reports; bodies under 4000 KB report after every read.
				int reportIterations = Math.Max(1, (int)(contentLength.Value / 50 / BUFFER_SIZE));

				await download.CopyToAsync(destination, BUFFER_SIZE, progressWrapper, reportIterations, cancellationToken);
				progress.Report(100);

			}
		}
	}
}
