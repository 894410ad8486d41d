/*
 * Stores byte blobs as files in the app's private files directory, one file per pair of partition
 * key and blob name. Every operation builds the path the same way. Each does its file work under
 * one static lock, so reads, writes, deletes and existence checks within the process don't
 * interleave.
 */
using System;
using System.IO;
using Android.Content;
using Briveren.Client.PlatformSpecific.Abstract;
using Environment = System.Environment;

namespace Briveren.Client.PlatformSpecific.Android
{
	public class AndroidBlobStorage : IBlobStorage
	{
		/// <summary>
		/// Static, so instances built from different contexts still take turns with each other.
		/// </summary>
		private static object fileAccessLock = new object();

		private Context context;
		private string filesDirectory;

		public AndroidBlobStorage(Context context)
		{
			this.context = context;

			filesDirectory = context.FilesDir.AbsolutePath;
		}

		#region IBlobStorage implementation

		public byte[] GetBlobData(string partitionKey, string blobName)
		{
			var filename = GetFileName(partitionKey, blobName);
			var path = Path.Combine(filesDirectory, filename);

			lock (fileAccessLock)
			{
				// A missing blob gives null rather than an exception.
				if (!File.Exists(path))
					return null;

				return File.ReadAllBytes(path);
			}
		}

		public void PutBlobData(string partitionKey, string blobName, byte[] data)
		{
			var filename = GetFileName(partitionKey, blobName);
			var path = Path.Combine(filesDirectory, filename);

			lock (fileAccessLock)
			{
				// Creates the file, or replaces its whole content if it exists.
				File.WriteAllBytes(path, data);
			}
		}

		public void DeleteBlobIfExist(string partitionKey, string blobName)
		{
			var filename = GetFileName(partitionKey, blobName);
			var path = Path.Combine(filesDirectory, filename);

			lock (fileAccessLock)
			{
				if (File.Exists(path))
					File.Delete(path);
			}
		}

		public bool Exists(string partitionKey, string blobName)
		{
			lock (fileAccessLock)
			{
				var filename = GetFileName(partitionKey, blobName);
				var path = Path.Combine(filesDirectory, filename);
				return File.Exists(path);
			}
		}

		#endregion

		/// <summary>
		/// Joins key and name with an underscore, e.g. partition "users" and blob "42" become the
		/// file name "users_42".
		/// </summary>
		private string GetFileName(string partitionKey, string blobName)
		{
			return string.Format("{0}_{1}", partitionKey, blobName);
		}
	}
}
