using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;

using Silhouette.Shared;

namespace Silhouette.Api.CustomFile
{
	/// <summary>
	/// File access for custom files through IFileSystem. Bare filenames are resolved in the custom
	/// file directory, while GetFileContent and ReadAllFileAsync take full paths.
	/// </summary>
	public class CustomFileSource : ICustomFileSource
	{
		private readonly IFileSystem fileSystem;
		private readonly IDirectoryManager directoryManager;

		public CustomFileSource(IFileSystem fileSystem, IDirectoryManager directoryManager)
		{
			this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
		}

		public bool CustomFileExists(string filename)
		{
			return this.fileSystem.File.Exists(this.directoryManager.GetCustomFilePath(filename));
		}

		public async Task<byte[]> GetFileContent(string filePath)
		{
			// Only FileNotFoundException becomes null; any other I/O error reaches the caller.
			try
			{
				return await this.ReadAllFileAsync(filePath);
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		public async Task Update(string filename, Stream imageStream)
		{
			if (filename == null)
			{
				throw new ArgumentNullException(nameof(filename));
			}

			if (imageStream == null)
			{
				throw new ArgumentNullException(nameof(imageStream));
			}

			var filePath = this.directoryManager.GetCustomFilePath(filename);

			// FileMode.Create truncates an existing file, so a shorter new image leaves no
			// trailing bytes from the old one.
			using (var fileStream = this.fileSystem.FileStream.New(filePath, FileMode.Create))
			{
				await imageStream.CopyToAsync(fileStream);
			}
		}

		public void Delete(string filename)
		{
			if (filename == null)
			{
				throw new ArgumentNullException(nameof(filename));
			}

			var filePath = this.directoryManager.GetCustomFilePath(filename);
			this.fileSystem.File.Delete(filePath);
		}

		public async Task<byte[]> ReadAllFileAsync(string filePath)
		{
			const int bufferSize = 4096;

			using (var file = this.fileSystem.FileStream.New(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, FileOptions.Asynchronous))
			{
				// The whole file is read into a single buffer sized from the stream length, so
				// files must fit in memory and stay under 2 GB for the int cast.
				var buffer = new byte[file.Length];

				var numBytesRead = await file.ReadAsync(buffer, 0, (int)file.Length);

				// We know we should be able to consume the whole file for hte sizes we're expecting today.
				// NOTE: this is a simplicatly in that file.ReadAsync doesn't guarantee it will return the maximimum number of bytes per read. If it becomes a problem, we could either use the "while (position < length)" or make this static/independent of CustomFileSource.
				if (numBytesRead != buffer.Length)
				{
					throw new ApplicationException("Failed to read all the file bytes");
				}

				return buffer;
			}
		}
	}
}
