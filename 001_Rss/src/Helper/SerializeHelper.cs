/*
 * Loads an IXmlSerialize object from an XML file and saves it back, keeping the previous file as a
 * .bak copy. Both methods log failures and report them as null or false rather than throwing.
 */
#region using

using System;
using System.IO;
using System.Xml;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary: Serialize writes objects to files and deserializes them 
	/// from the files back to memory
	/// </summary>
	public class SerializeHelper
	{
		private static ILog _log = LogManager.GetLogger("SerializeHelper");

		public static IXmlSerialize Load(string fileName, IXmlSerialize obj)
		{
			if (!File.Exists(fileName))
			{
				_log.Info("File does not exists: " + fileName);
				return null;
			}

			StreamReader sr = null;
			try
			{
				sr = new StreamReader(fileName);

				XmlDocument xml = new XmlDocument();
				xml.Load(sr);

				obj.FromXml(xml);
			}
			catch (System.Exception ex)
			{
				_log.Info("Exception: " + ex.ToString());
				return null;
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}

			// Returns the same instance that was passed in, now filled by FromXml.
			return obj;
		}

		public static bool Store(string fileName, IXmlSerialize obj)
		{
			string backupFile = fileName + ".bak";
			// make user file safe

			try
			{
				// remove file.xml.bak file, because the action can fail (move method)
				if (File.Exists(backupFile))
				{
					// The old backup is removed first because File.Move fails when the target
					// already exists.
					File.Delete(backupFile);
				}

				if (File.Exists(fileName))
				{
					System.Threading.Thread.Sleep(100);
					File.Move(fileName, backupFile);
				}

				FileInfo fi = new FileInfo(fileName);
				if (!Directory.Exists(fi.DirectoryName))
				{
					Directory.CreateDirectory(fi.DirectoryName);
				}
			}
			catch(System.Exception ex)
			{
				_log.Error("Save, " + ex.ToString());
				return false;
			}

			try
			{
				// If saving fails here, the previous content survives only in the .bak file.
				obj.ToXml().Save(fileName);
			}
			catch(System.Exception ex)
			{
				_log.Error("Save, " + ex.ToString());
				return false;
			}


			return true;
		}
	}
}
