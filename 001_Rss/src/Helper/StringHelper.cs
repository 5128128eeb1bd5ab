/*
 * Cleans strings for use as file names or XML text by dropping, or replacing with dots, a fixed
 * set of reserved characters, and maps numeric message IDs to English user messages.
 */
using System;

namespace Rss.Helper
{
	/// <summary>
	/// Summary description for StringHelper.
	/// </summary>
	public class StringHelper
	{
		/// <summary>
		/// IDs for GetResourceString; they serve as case labels there, so each must stay distinct.
		/// </summary>
		public const int UNHANDLED_PROXY_CONFIGURATION									= 1;
		public const int UNHANDLED_AUTHENTICATION_CONFIGURATION							= 2;
		public const int REFRESH_INTERVAL_MUST_BE										= 3;
		public const int REFRESH_INTERVAL_MUST_BE_INTEGER								= 4;
		public const int PROXY_TEST_FAILED												= 5;
		public const int PROXY_TEST_OK													= 6;
		public const int ASK_TO_CHANGE_DEFAULT_FOLDER_TO_FEEDS							= 7;
		public const int CAN_NOT_EDIT_FEEDS_WHILE_SUBSCRIBING							= 8;
		public const int THIS_OPERATION_CAN_BE_PERFORMED_ON_ONLY_ONE_FEED				= 9;
		public const int OPML_CREATE_NEW_FOLDER_FOR_EACH_FEED							= 10;
		public const int ARE_YOU_SURE													= 11;

		public static string ToValidFileName(string name)
		{
			char[] invalidChars = new char[] {'/', '\\', '<', '>', '|', ':', '*', '?', '"'};
			
			foreach(char inv in invalidChars)
			{
				// Each reserved character is removed: "a/b:c?" becomes "abc". A null name throws.
				name = name.Replace(string.Format("{0}", inv), "");
			}

			return name;
		}

		/// <summary>
		/// Changes any special character that is not valid in XML to a valid string
		/// </summary>
		/// <param name="str">string to convert</param>
		/// <returns>string</returns>
		public static string ToValidXMLString(string str)
		{
			char[] invalidChars = new char[] {'/', '\\', '<', '>', '|', ':', '*', '?', '"'};
			
			foreach(char inv in invalidChars)
			{
				// Uses the same set as ToValidFileName but replaces with dots, so the length is
				// kept: "a<b>" becomes "a.b.".
				str = str.Replace(string.Format("{0}", inv), ".");
			}

			return str;
		}

		public static string GetResourceString(int resourceNumber)
		{
			switch (resourceNumber)
			{
				case UNHANDLED_PROXY_CONFIGURATION:									return "Unhandled proxy configuration";
				case UNHANDLED_AUTHENTICATION_CONFIGURATION:						return "Unhandled authentication configuration";
				// This text has {0} and {1} placeholders and needs string.Format with two values
				// before it is shown.
				case REFRESH_INTERVAL_MUST_BE:										return "Refresh interval must be {0}..{1}";
				case REFRESH_INTERVAL_MUST_BE_INTEGER:								return "Refresh interval must be an integer number";
				case PROXY_TEST_FAILED:												return "Proxy Test - FAILED";
				case PROXY_TEST_OK:													return "Proxy Text - OK";
				case ASK_TO_CHANGE_DEFAULT_FOLDER_TO_FEEDS:							return "Default destination folder was changed. Move existing feeds to the new folder ?";
				case CAN_NOT_EDIT_FEEDS_WHILE_SUBSCRIBING:							return "Openning feeds edit window is not allowed at this time";
				case THIS_OPERATION_CAN_BE_PERFORMED_ON_ONLY_ONE_FEED:				return "Can't perform this operation on multiple feeds";
				case OPML_CREATE_NEW_FOLDER_FOR_EACH_FEED:							return "Create new folder for each feed?";
				case ARE_YOU_SURE:													return "Are you sure?";
			}

			// Unknown IDs get this text rather than an exception.
			return "Failed to find resource string";
		}
	}
}
