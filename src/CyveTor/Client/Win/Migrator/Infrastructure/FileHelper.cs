/*
 * Copies a file through a 1 MiB buffer and reports the running byte total after each write.
 * CopyAsync checks cancellation before and between opening both files, then hands the streams to
 * CopyToAsync, which passes the token to each read and write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Infrastructure;

public static class FileHelper {
	public static async Task CopyAsync(string sourceFileName, string destinationFileName, bool overwrite,
	                                   Action<long> progress, CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		// The source is only read, and may be open elsewhere.
		using (var source = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
			cancellationToken.ThrowIfCancellationRequested();
			// With overwrite set, an existing destination is truncated; otherwise CreateNew throws
			// IOException if the destination already exists.
			using (var destination = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew)) {
				cancellationToken.ThrowIfCancellationRequested();
				await source.CopyToAsync(destination, progress, cancellationToken);
			}
		}
	}

	public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress,
	                                     CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();

		var buffer = new byte[1024 * 1024];

		long totalBytes = 0;

		var numberOfBytes = 0;

		while ((numberOfBytes = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0) {
			await destination.WriteAsync(buffer, 0, numberOfBytes, cancellationToken).ConfigureAwait(false);

			totalBytes += numberOfBytes;

			// The total is cumulative, not per chunk: a 2.5 MiB source reports 1048576, then
			// 2097152, then 2621440.
			progress?.Invoke(totalBytes);
		}
	}
}
