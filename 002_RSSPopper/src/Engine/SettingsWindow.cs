/*
 * A WinForms settings dialog built on DialogForm. The constructor fills one row per setting from
 * the given AppSettings and keeps that object for comparison. Accept checks the refresh interval
 * first, through the static CheckRefreshInterval, and stops there if the text is bad. Otherwise it
 * builds a new AppSettings from the controls into Settings. If the default folder changed, it asks
 * whether feeds should move with it and stores the answer in MoveFeeds.
 */
using System;
using System.Windows.Forms;
using Rss.Helper;

namespace RssPopper.Engine
{
    /// <summary>
    /// The settings: global refresh interval, default destination folder, proxy with its
    /// authentication, log level. On OK, Settings holds the new settings.
    /// </summary>
    public class SettingsWindow : DialogForm
    {
        /// <summary>
        /// The inclusive range of minutes Accept allows: 1 up to 1440, which is 24 × 60, a whole
        /// day.
        /// </summary>
        public const int MIN_REFRESH_INTERVAL_MINUTES = 1;
        public const int MAX_REFRESH_INTERVAL_MINUTES = 1440;

        /// <summary>
        /// Used only in Accept, to tell whether the default destination folder was changed.
        /// </summary>
        private AppSettings _oldSettings;
        private TextBox _refreshInterval = new TextBox();
        private TextBox _defaultFolder = new TextBox();
        private ComboBox _proxyMode;
        private TextBox _proxyAddress = new TextBox();
        private NumericUpDown _proxyPort = new NumericUpDown();
        private CheckBox _bypassForLocalAddresses = new CheckBox();
        private ComboBox _logLevel;

        /// <summary>
        /// Assigned only by a successful Accept, and always as a new AppSettings, so any
        /// AppSettings field that Accept does not set has the value a new AppSettings gives it.
        /// </summary>
        public AppSettings Settings;
        /// <summary>
        /// Stays false unless Accept saw a changed default folder and the user answered Yes.
        /// </summary>
        public bool MoveFeeds;

        public SettingsWindow(AppSettings settings) : base("RSS Popper - Settings")
        {
            _oldSettings = settings;
            // AppSettings holds the interval in seconds, so it is shown as whole minutes with
            // integer division: 1800 shows as 30, and 90 is truncated to 1.
            AddRow("Refresh interval (minutes)", _refreshInterval).Text = (settings.RefreshInterval / 60).ToString();
            AddRow("Default destination folder", _defaultFolder).Text = settings.DefaultDestinationFolder;
            _proxyMode = AddRow("Proxy", EnumComboBox(typeof(EProxyMode), settings.Proxy.Mode));
            AddRow("Proxy address", _proxyAddress).Text = settings.Proxy.Address;
            // Set before Value is assigned, because NumericUpDown throws when Value is outside
            // Minimum..Maximum, and the default Maximum of 100 would reject a port such as 8080.
            _proxyPort.Maximum = 65535;
            AddRow("Proxy port", _proxyPort).Value = settings.Proxy.Port;
            AddRow("Bypass proxy for local addresses", _bypassForLocalAddresses).Checked = settings.Proxy.BypassForLocalAddresses;
            AddAuthenticationRows("Proxy authentication", settings.Authentication);
            _logLevel = AddRow("Log level", EnumComboBox(typeof(LogLevel), settings.LogLevel));
            AddButtons();
        }

        /// <summary>
        /// Null when the text is a whole number of minutes in min..max, else the message to show.
        /// </summary>
        public static string CheckRefreshInterval(string text, int min, int max, out int minutes)
        {
            // Trimming lets " 30 " pass, while TryParse rejects "1.5" and "abc". On failure,
            // minutes is 0.
            if (!int.TryParse(text.Trim(), out minutes))
            {
                return StringHelper.GetResourceString(StringHelper.REFRESH_INTERVAL_MUST_BE_INTEGER);
            }
            // Both bounds are inclusive: with 1..1440, "1" and "1440" pass, and "0" gets the
            // formatted range message.
            if (minutes < min || minutes > max)
            {
                return String.Format(StringHelper.GetResourceString(StringHelper.REFRESH_INTERVAL_MUST_BE), min, max);
            }
            return null;
        }

        protected override bool Accept()
        {
            int minutes;
            // Validation comes before anything is built, so a rejected interval leaves Settings
            // and MoveFeeds as they were.
            string error = CheckRefreshInterval(_refreshInterval.Text, MIN_REFRESH_INTERVAL_MINUTES, MAX_REFRESH_INTERVAL_MINUTES, out minutes);
            if (error != null)
            {
                GuiHelper.MessageBox(error);
                return false;
            }

            Settings = new AppSettings();
            // Back to seconds for storage: 30 minutes becomes 1800.
            Settings.RefreshInterval = minutes * 60;
            Settings.DefaultDestinationFolder = _defaultFolder.Text.Trim();
            Settings.Proxy = new Proxy((EProxyMode)_proxyMode.SelectedItem, _proxyAddress.Text, (int)_proxyPort.Value, _bypassForLocalAddresses.Checked);
            Settings.Authentication = ShownAuthentication();
            Settings.LogLevel = (LogLevel)_logLevel.SelectedItem;

            // This is an ordinal string comparison of the trimmed new text with the stored old
            // value, so a change of case alone, such as "News" to "news", also triggers the
            // question.
            if (Settings.DefaultDestinationFolder != _oldSettings.DefaultDestinationFolder)
            {
                MoveFeeds = MessageBox.Show(StringHelper.GetResourceString(StringHelper.ASK_TO_CHANGE_DEFAULT_FOLDER_TO_FEEDS),
                    "RSS Popper", MessageBoxButtons.YesNo) == DialogResult.Yes;
            }
            return true;
        }
    }
}
