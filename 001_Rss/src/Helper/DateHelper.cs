/*
 * Turns the many date spellings found in feeds into a UTC DateTime. It rewrites common zone
 * abbreviations and layouts, then tries a fixed list of exact formats with en-US month names.
 * Null, blank or unparseable input never throws; it yields the current UTC time instead.
 */
#region Using Directives

using System;
using System.Globalization;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary description for DateHelper.
	/// </summary>
	public class DateHelper
	{
		/// <summary>
		/// Parses the given date and returns the date in universal format
		/// </summary>
		/// <param name="dateStr">the date as string</param>
		/// <returns>the date in universal format</returns>
		public static DateTime Parse(string dateStr)
		{
			if (dateStr == null)
			{
				return DateTime.Now.ToUniversalTime();
			}

			if (dateStr.Trim() == "")
			{
				return DateTime.Now.ToUniversalTime();
			}

			try
			{
				//
				// first remove redundant GMT
				//
				dateStr = dateStr.Replace(" GMT", "");
				// Abbreviations become numeric offsets that the zzz patterns accept, and the
				// leading space goes with them: "10 Jun 2002 21:12:01 EST" becomes "10 Jun 2002
				// 21:12:01-05:00", which matches "dd MMM yyyy HH:mm:sszzz".
				dateStr = dateStr.Replace(" ATL", "-04:00");
				dateStr = dateStr.Replace(" EST", "-05:00");
				dateStr = dateStr.Replace(" CST", "-06:00");
				dateStr = dateStr.Replace(" MST", "-07:00");
				dateStr = dateStr.Replace(" PST", "-08:00");
				dateStr = dateStr.Replace(" ALA", "-09:00");
				dateStr = dateStr.Replace(" HAW", "-10:00");
				dateStr = dateStr.Replace(" EDT", "-04:00");
				dateStr = dateStr.Replace(" CDT", "-05:00");
				dateStr = dateStr.Replace(" MDT", "-06:00");
				dateStr = dateStr.Replace(" PDT", "-07:00");

				//
				// check format like "2002-06-09T17:30:01Z"
				// this is not custom date format and can't be handled by DateTime.Parse
				//
				if (dateStr.Length > 10 && dateStr[10] == 'T')
				{
					// "2002-06-09T17:30:01Z" becomes "2002-06-09 17:30:01Z", which the "u" pattern
					// matches.
					dateStr = dateStr.Substring(0, 10)
						+ " "
						+ dateStr.Substring(11, dateStr.Length - 11);
				}

				//
				// remove unknow day of week which is combined with ','
				// for example: "Mon, 10 Jun 2002 21:12:01"
				//
				if (dateStr.Length > 3 && dateStr[3] == ',')
				{
					// Drops the three-letter day name and comma, so the remaining text starts with
					// the day number that the d and dd patterns expect.
					dateStr = dateStr.Substring(4).Trim();
				}

				//
				// convert date string to DateTime structure
				//
				string[] formats =
				{
					"yyyy-MM-dd HH:mm"                  ,
					"yyyy-MM-dd HH:mmz"                 ,
					"yyyy-MM-dd HH:mmzz"                ,
					"yyyy-MM-dd HH:mmzzz"               ,
					"yyyy-MM-dd HH:mm:ss"               ,
					"yyyy-MM-dd HH:mm:ssz"              ,
					"yyyy-MM-dd HH:mm:sszz"             ,
					"yyyy-MM-dd HH:mm:sszzz"            ,
					"dd MMM yyyy HH:mm:ss"              ,    // belive or not, need it
					"dd MMM yyyy HH:mm:sszzz"           ,    // this one too
					"dd MMM yyyy HH:mm:ss zzz"          ,
					"d MMM yyyy HH:mm:ss"               ,
					"d MMM yyyy HH:mm:sszzz"            ,    // example: 09 JUn 2002 00:00:00-04:00
					"yyyy-MM-dd HH:mm:ss.0000000zzz"    ,    // example: 2002-04-21 20:00:00.0000000-05:00
					"d MMM yyyy HH:mm:ss zzz"           ,
					"d MMM yyyy HH:mm zzz"              ,
					"dd MMM yy HH:mm zzz"               ,
					"d MMM yy HH:mm zzz"                ,
					"dd MMM yy HH:mm:ss"				,
					"u"									,    // UniversalSortableDateTimePattern, example: "2003-06-01 13:04:31Z"
					"r"										     // RFC1123->"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'
				};
				CultureInfo provider = new CultureInfo("en-US");
				// AssumeUniversal treats strings without an offset as UTC, and AdjustToUniversal
				// converts results that carry an offset to UTC. ParseExact throws when no pattern
				// fits, and the catch below turns that into the current time.
				return DateTime.ParseExact(
					dateStr, formats, provider, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			}
			catch
			{
				return DateTime.Now.ToUniversalTime();
			}
		}
	}
}
