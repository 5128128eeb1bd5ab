/*
 * File and stream utilities: one deletes files regardless of their attributes and reports failure
 * through the log, and one reads a stream of unknown length fully into memory.
 */
#region Using Directives

using System;
using System.IO;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary description for IOHelper.
	/// </summary>
	public class IOHelper
	{
		private static ILog _log = new ILog("IOHelper");

		/// <summary>
		/// Deletes the specified file, marked as readonly
		/// </summary>
		/// <param name="fileName">name of the file to delete</param>
		public static bool ForceDelete(string fileName)
		{
			try
			{
				if (!File.Exists(fileName))
				{
					// A file that is already gone counts as deleted.
					return true;
				}

				FileInfo file = new FileInfo(fileName);
				// Resetting the attributes clears ReadOnly, which would otherwise make File.Delete
				// throw.
				file.Attributes = FileAttributes.Normal;

				File.Delete(fileName);
			}
			catch (Exception ex)
			{
				_log.Warn("Failed to delete file: " + fileName + ", reason: " + ex.Message);
				_log.Debug("Full Exception: " + ex.ToString());
				return false;
			}

			return true;
		}
		/// <summary>
		/// Reads a stream to the end and returns the buffer that was read.
		/// This is useful in reading from web response streams when you don't know
		/// ahead of time the size of the stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public static byte[] ReadStreamToEnd(Stream stream)
		{
			const int bufferLength = 1024;
			byte[] buffer = new byte[bufferLength];
			int read;
			MemoryStream mem = new MemoryStream();
			
			// Reads in 1024-byte chunks until Read returns 0 at the end of the stream; the caller
			// keeps ownership of stream, which is not closed here.
			read = stream.Read(buffer, 0, buffer.Length);
			while (read > 0)
			{
				mem.Write(buffer, 0, read);
				read = stream.Read(buffer, 0, buffer.Length);
			}

			byte[] all = new byte[mem.Length];
			mem.Seek(0, SeekOrigin.Begin);
			mem.Read(all, 0, all.Length);
			return all;
		}
	}
}
