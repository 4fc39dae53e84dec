/*
 * Stores and serves custom files. The bytes live in ICustomFileSource under paths from
 * IDirectoryManager, while ICustomFileRepository keeps each key's filename, MIME type and etag, a
 * SHA-256 hex digest of the bytes. Update and Delete act only on the customer logo key and change
 * the file before the record, so a failed file operation leaves the record as it was. Import
 * registers a PNG or JPEG under a key derived from its name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using log4net;

using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Silhouette.Api.CustomFile
{
	using Image = System.Drawing.Image;

	public class CustomFileService : ICustomFileService
	{
		/// <summary>
		/// The logo key is the logo file name without its dash and extension, which is what GetKey
		/// produces for a file named customer-logo.
		/// </summary>
		private const string CustomerLogoKey = "customerlogo";
		private const string CustomerLogoFilename = "customer-logo.png";

		private readonly ICustomFileRepository customFileRepository;
		private readonly ICustomFileSource customFileSource;
		private readonly IDirectoryManager directoryManager;
		private static readonly ILog Log = LogManager.GetLogger(typeof(CustomFileService));

		public CustomFileService(IDirectoryManager directoryManager, ICustomFileRepository customFileRepository, ICustomFileSource customFileSource)
		{
			this.customFileRepository = customFileRepository ?? throw new ArgumentNullException(nameof(customFileRepository));
			this.customFileSource = customFileSource ?? throw new ArgumentNullException(nameof(customFileSource));
			this.directoryManager = directoryManager ?? throw new ArgumentNullException(nameof(directoryManager));
		}

		public async Task<IOperationResult<CustomFileData>> Get(string key, bool includeFileContent = true)
		{
			// When the logo key is requested and no logo file exists, a transparent GIF from the
			// image folder is served instead; its content is always read and its etag is hashed
			// from its bytes, not taken from the repository.
			if (string.Equals(key, CustomerLogoKey, StringComparison.OrdinalIgnoreCase) &&
				!this.customFileSource.CustomFileExists(CustomerLogoFilename))
			{
				var filePath = this.directoryManager.GetImagePath("transparent.gif");
				var fileData = await this.customFileSource.GetFileContent(filePath);

				var data = new CustomFileData("image/gif", fileData, GetEtag(fileData));
				return OperationResult<CustomFileData>.Ok(data);
			}
			else
			{
				var fileRecord = this.customFileRepository.Get(key);
				if (fileRecord == null)
				{
					return OperationResult<CustomFileData>.Error(OperationStatus.NotFound);
				}

				byte[] fileData = null;
				// With includeFileContent false, only the record's metadata is returned and the
				// data bytes stay null; a record whose file is missing reads as NotFound.
				if (includeFileContent)
				{
					fileData = await this.customFileSource.GetFileContent(this.directoryManager.GetCustomFilePath(fileRecord.Filename));

					if (fileData == null)
					{
						return OperationResult<CustomFileData>.Error(OperationStatus.NotFound);
					}
				}

				var data = new CustomFileData(fileRecord.MimeType, fileData, fileRecord.Etag);
				return OperationResult<CustomFileData>.Ok(data);
			}
		}

		public async Task<IOperationResult> Update(string key, byte[] imageData)
		{
			if (!string.Equals(key, CustomerLogoKey, StringComparison.OrdinalIgnoreCase))
			{
				return OperationResult.Error(OperationStatus.NotFound);
			}

			using (var imageStream = new MemoryStream(imageData))
			using (var image = Image.FromStream(imageStream))
			{
				// Only PNG is accepted, judged by the decoded image's format and not by a name or
				// declared type.
				if (!image.RawFormat.Equals(ImageFormat.Png))
				{
					return OperationResult.Error(OperationStatus.Invalid, "Invalid image.");
				}

				try
				{
					// Image.FromStream has read from the stream, so it is rewound to save the
					// whole byte sequence.
					imageStream.Seek(0, SeekOrigin.Begin);
					await this.customFileSource.Update(CustomerLogoFilename, imageStream);
				}
				catch (Exception ex)
				{
					Log.Error($"An error occurred when saving file '{CustomerLogoFilename}'", ex);
					return OperationResult.Error(OperationStatus.Fail, "Error saving file.");
				}

				var filename = CustomerLogoFilename;
				var mimeType = "image/png";
				// The etag is hashed from the bytes that were saved, so new logo content gives a
				// new etag.
				var etag = GetEtag(imageData);
				this.customFileRepository.Update(key, filename, etag, mimeType);

				return OperationResult.Ok();
			}
		}

		public async Task<IOperationResult> Import(string filePath)
		{
			byte[] fileData = await this.customFileSource.GetFileContent(filePath);

			using (var imageStream = new MemoryStream(fileData))
			using (var image = Image.FromStream(imageStream))
			{
				if (!image.RawFormat.Equals(ImageFormat.Png) && !image.RawFormat.Equals(ImageFormat.Jpeg))
				{
					return OperationResult.Error(OperationStatus.Invalid, "Invalid image.");
				}

				var mimeType = "image/png";
				if (image.RawFormat.Equals(ImageFormat.Png))
				{
					mimeType = "image/png";
				}
				else if (image.RawFormat.Equals(ImageFormat.Jpeg))
				{
					mimeType = "image/jpeg";
				}

				// The file name is stored as it is, while GetKey normalises the key: Wound
				// Care_Logo.jpg is stored under key wound-care-logo with MIME image/jpeg.
				var filename = System.IO.Path.GetFileName(filePath);
				var key = GetKey(System.IO.Path.GetFileNameWithoutExtension(filePath));
				var etag = GetEtag(fileData);
				this.customFileRepository.Update(key, filename, etag, mimeType);

				Log.InfoFormat("Imported customfile '{0}' with key '{1}'", filename, key);
				return OperationResult.Ok();
			}
		}

		private static string GetKey(string filename)
		{
			// Trims and lowercases, turns each run of spaces or underscores into one dash, drops
			// anything outside a-z, 0-9 and dash, and cuts the result to 64 characters;
			// customer-logo has its dash removed so that it matches CustomerLogoKey.
			var key = filename.Trim().ToLowerInvariant();
			if (filename.Equals("customer-logo", StringComparison.OrdinalIgnoreCase))
			{
				key = key.Replace("-", string.Empty);
			}

			key = Regex.Replace(key, "[ ]{1,}|[_]{1,}", "-");
			key = Regex.Replace(key, "[^a-z0-9-]", string.Empty);

			// Limit the length of the key.
			const int maxLength = 64;
			if (key.Length > maxLength)
			{
				return key.Substring(0, maxLength);
			}

			return key;
		}

		private static string GetEtag(byte[] imageData)
		{
			var hashString = string.Empty;

			// Lets use SHA256. We're not approaching the point where the risk of collisions is highe enough to warrant stronger algorithms.
			using (var sha256Hash = SHA256.Create())
			{
				var hashBytes = sha256Hash.ComputeHash(imageData);
				// Each hash byte is written with the x format and the pieces are joined into the
				// string used as the etag.
				hashString = string.Concat(hashBytes.Select(b => b.ToString("x")));
			}

			return hashString;
		}

		public IOperationResult Delete(string key)
		{
			if (!string.Equals(key, CustomerLogoKey, StringComparison.OrdinalIgnoreCase))
			{
				return OperationResult.Error(OperationStatus.NotFound);
			}

			try
			{
				// The file is removed first; if that throws, the repository record is kept and
				// Fail is returned.
				this.customFileSource.Delete(CustomerLogoFilename);
			}
			catch (Exception ex)
			{
				Log.Error($"An error occurred when deleting file '{CustomerLogoFilename}'", ex);
				return OperationResult.Error(OperationStatus.Fail, "Error deleting file.");
			}

			this.customFileRepository.Delete(key);

			return OperationResult.Ok();
		}
	}
}
