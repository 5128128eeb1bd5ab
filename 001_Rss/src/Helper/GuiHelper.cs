/*
 * Shows user messages in a standard message box that always carries the application's fixed
 * caption.
 */
#region Using Directives

using System.Windows.Forms;

#endregion

namespace Rss.Helper
{
	/// <summary>
	/// Summary description for GuiHelper.
	/// </summary>
	public class GuiHelper
	{
		/// <summary>
		/// Displays message box with message. This is used instead of simple
		/// MessageBox.Show because of the lack of header on the message box title.
		/// </summary>
		/// <param name="msg"></param>
		public static void MessageBox(string msg)
		{
			// Fully qualified because this method's own name would otherwise hide the Forms type.
			System.Windows.Forms.MessageBox.Show(msg, "RSS Popper");
		}
	}
}
