/*
 * Orders FileInfo objects by last write time, oldest first; any other object type fails the cast.
 */
using System;
using System.IO;
using System.Collections;

namespace Rss.Helper
{
	public class FileInfoComparer: IComparer
	{
		public int Compare(Object x, Object y)
		{
			FileInfo fi_x = (FileInfo)x;
			FileInfo fi_y = (FileInfo)y;
			return DateTime.Compare(fi_x.LastWriteTime, fi_y.LastWriteTime);
		}
	}
}
