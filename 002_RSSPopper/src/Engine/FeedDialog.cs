/*
 * Edits one feed's settings and, when Accept finds them valid, writes them back into the same Feed
 * object it was given, so the caller sees the changes in place. The feed keeps its refresh
 * interval in seconds, but the dialog shows and reads it in whole minutes.
 */
using System;
using System.Windows.Forms;
using Rss;
using Rss.Helper;

namespace RssPopper.Engine
{
    /// <summary>
    /// Edits one feed: link, title, destination folder, refresh interval, enabled, download
    /// enclosures, authentication. OK writes the fields back to the feed.
    /// </summary>
    public class FeedDialog : DialogForm
    {
        private Feed _feed;
        private TextBox _link = new TextBox();
        private TextBox _title = new TextBox();
        private TextBox _folder = new TextBox();
        private TextBox _refreshInterval = new TextBox();
        private CheckBox _enabled = new CheckBox();
        private CheckBox _downloadEnclosures = new CheckBox();

        public FeedDialog(Feed feed) : base("RSS Popper - Feed")
        {
            _feed = feed;
            AddRow("Link", _link).Text = feed.Link;
            AddRow("Title", _title).Text = feed.Title;
            AddRow("Destination folder", _folder).Text = feed.DestinationFolder;
            // Integer division drops any leftover seconds: a stored 90 shows as 1 and is saved
            // back as 60.
            AddRow("Refresh interval (minutes, 0 = global)", _refreshInterval).Text = (feed.RefreshInterval / 60).ToString();
            AddRow("Enabled", _enabled).Checked = feed.Enabled;
            AddRow("Download enclosures", _downloadEnclosures).Checked = feed.DownloadEnclosures;
            AddAuthenticationRows("Authentication", feed.Authentication);
            AddButtons();
        }

        /// <summary>
        /// Null when the text gives a feed address, else the message to show.
        /// </summary>
        public static string CheckLink(string text)
        {
            // Whitespace-only text counts as no address; text must not be null, since Trim is
            // called on it directly.
            return text.Trim() == "" ? Controller.NO_FEED_ADDRESS : null;
        }

        protected override bool Accept()
        {
            int minutes;
            // The interval is checked first, and `??` runs the link check only when the interval
            // is valid, so only one message is ever shown; minutes is used only once error is
            // null.
            string error = SettingsWindow.CheckRefreshInterval(_refreshInterval.Text, 0, SettingsWindow.MAX_REFRESH_INTERVAL_MINUTES, out minutes) ?? CheckLink(_link.Text);
            if (error != null)
            {
                GuiHelper.MessageBox(error);
                return false;
            }
            // Nothing is written until both checks pass, so a rejected OK leaves the feed
            // unchanged; the title is stored as typed while the folder is trimmed.
            _feed.Link = NetHelper.FixUrl(_link.Text);
            _feed.Title = _title.Text;
            _feed.DestinationFolder = _folder.Text.Trim();
            // For example, 15 minutes is stored as 900; 0 stays 0, which the label calls the
            // global interval.
            _feed.RefreshInterval = minutes * 60;
            _feed.Enabled = _enabled.Checked;
            _feed.DownloadEnclosures = _downloadEnclosures.Checked;
            _feed.Authentication = ShownAuthentication();
            return true;
        }
    }
}
