/*
 * Copies one stream into another in chunks of the given buffer size, reporting the running byte
 * total to progress after every reportIterations-th read.
 */
#region using
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
#endregion

namespace PelroLor.Downloader.Service.Extensions
{
	/// <summary>
	/// Add CopyToAsync with progress to Stream
	/// </summary>
	public static class StreamExtensions
	{

		public static async Task CopyToAsync(this Stream source, Stream destination,
										int bufferSize, IProgress<long> progress = null, int reportIterations = 1, CancellationToken cancellationToken = default)
		{
			if (source is null)
				throw new ArgumentNullException(nameof(source));
			if (!source.CanRead)
				throw new ArgumentException("Has to be readable", nameof(source));
			if (destination is null)
				throw new ArgumentNullException(nameof(destination));
			if (!destination.CanWrite)
				throw new ArgumentException("Has to be writable", nameof(destination));
			if (bufferSize < 0)
				throw new ArgumentOutOfRangeException(nameof(bufferSize));

			var buffer = new byte[bufferSize];
			long totalBytesRead = 0;
			int bytesRead;
			int stepCount = 0;
			// The loop ends when ReadAsync returns 0, which marks the end of the source stream.
			while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
			{
				await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
				totalBytesRead += bytesRead;

				// With reportIterations 3, reports follow reads 3, 6 and 9; reads after the last
				// multiple are not reported here, so callers report completion themselves.
				if (++stepCount == reportIterations)
				{
					stepCount = 0;
					progress?.Report(totalBytesRead);
				}
			}
		}
	}
}
