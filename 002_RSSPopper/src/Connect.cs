/*
 * Outlook add-in entry point that puts an RSS Popper toolbar on the main Outlook window and hands
 * the real work to Controller. OnConnection stores the Outlook application, registers this
 * instance as the add-in's COM object and, unless VersionExpired reports expiry, builds the
 * toolbar. If no explorer window exists yet, WaitForUIThread retries InitRssPopperToolbar every
 * 250 ms until it succeeds. Toolbar layout is restored from and saved to AddinConf.xml beside the
 * feeds. Closing the explorer disposes the controller, stops the config thread and saves the
 * layout. Button clicks forward to the controller and show any exception in a message box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

using Extensibility;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

using RssPopper.Engine;

namespace RSSPopper
{
    /// <summary>
    /// Outlook Addin, calls Controller to do the actual work
    /// </summary>
    [GuidAttribute("6440520E-2939-4BBD-A8B9-F861C87A70A8"), ProgId("RSSPopper.Connect"), ComVisible(true)]
    public partial class Connect : Extensibility.IDTExtensibility2
    {
        /// <summary>
        /// Set once in OnConnection and read by InitRssPopperToolbar, which may run on the
        /// WaitForUIThread worker.
        /// </summary>
        private Outlook.Application applicationObject;
        private object addInInstance;
        /// <summary>
        /// Typed as object because COMAddIns.Item takes a ref object; it matches the ProgId
        /// attribute so the lookup finds this add-in's own entry.
        /// </summary>
        private object _comProgId = "RSSPopper.Connect";

        private Office.CommandBarButton _buttonRefreshFeeds = null;
        private Office.CommandBarButton _buttonAbout = null;
        private Office.CommandBarButton _buttonFeeds = null;
        private Office.CommandBarButton _buttonConfig = null;

        private Office.CommandBarPopup _buttonRssPopperPopup = null;

        private Controller _controller = null;

        /// <summary>
        /// Cast to ExplorerClass to reach the Close event; cleared when that event fires.
        /// </summary>
        private Outlook.ExplorerClass _explorer = null;

        private Office.CommandBar _toolBar = null;

        /// <summary>
        /// Created only when OnConnection finds no active explorer.
        /// </summary>
        private WaitForUIThread _waitForUIThread = null;

        private PluginConfigThread _pluginConfigThread = null;

        /// <summary>
        /// Named after TOOLBAR_NAME and created without initial ownership; the field keeps the
        /// mutex referenced for the object's lifetime.
        /// </summary>
        System.Threading.Mutex _singleInstanceMutex = null;

        /// <summary>
        /// Combined with AppSettings.FeedsFilePath for load, save and the PluginConfigThread.
        /// </summary>
        private string PLUGIN_CONFIG_FILE = "AddinConf.xml";

        /// <summary>
        /// Used as the command bar name, popup caption, message box title and mutex name.
        /// </summary>
        private string TOOLBAR_NAME = "RSS Popper";

        /// <summary>
        /// Constructor
        /// </summary>
        public Connect()
        {
            bool created;
            _singleInstanceMutex = new System.Threading.Mutex(false, TOOLBAR_NAME, out created);
        }
   

        // Called when Add-in is loaded/unloaded
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            try
            {
                applicationObject = (Outlook.Application)application;

                // Set the pointer to this object
                applicationObject.COMAddIns.Item(ref _comProgId).Object = this;

                addInInstance = addInInst;
 
                if (!VersionExpired.IsVersionExpired())
                {
                    // False means Outlook has no explorer window yet, so a polling thread keeps
                    // retrying.
                    bool res = InitRssPopperToolbar();
                    if (!res)
                    {
                        _waitForUIThread = new WaitForUIThread(this);
                    }
                }
            }
            catch (Exception exp)
            {
                UnhandledException(exp);
            }
        }

        /// <summary>
        /// Builds the toolbar in the active explorer and starts the controller; false while there
        /// is no explorer yet.
        /// </summary>
        public bool InitRssPopperToolbar()
        {
            // ActiveExplorer returns null when Outlook runs without a main window, which is the
            // false case.
            Outlook.Explorer explorer = applicationObject.ActiveExplorer();
            if (explorer == null)
            {
                return false;
            }
            _explorer = (Outlook.ExplorerClass)explorer;

            // A bar with the same name is deleted before adding a new one; the loop stops at the
            // first match because the collection has just changed.
            foreach (Office.CommandBar bar in _explorer.CommandBars)
            {
                if (bar.Name == TOOLBAR_NAME)
                {
                    bar.Delete();
                    break;
                }
            }
            // Arguments are top position, not a menu bar, temporary; Office does not keep a
            // temporary bar, so its placement is kept in AddinConf.xml instead.
            _toolBar = _explorer.CommandBars.Add(TOOLBAR_NAME, Office.MsoBarPosition.msoBarTop, false, true);

            _buttonRefreshFeeds = AddButton(_toolBar.Controls, "Refresh Feeds", _buttonRefreshFeeds_Click);
            // The popup, captioned with the toolbar name, holds the Feeds, Settings and About
            // buttons.
            _buttonRssPopperPopup = (Office.CommandBarPopup)_toolBar.Controls.Add(Office.MsoControlType.msoControlPopup);
            _buttonRssPopperPopup.Caption = TOOLBAR_NAME;
            _buttonFeeds = AddButton(_buttonRssPopperPopup.Controls, "Feeds...", _buttonFeeds_Click);
            _buttonConfig = AddButton(_buttonRssPopperPopup.Controls, "Settings...", _buttonConfig_Click);
            _buttonAbout = AddButton(_buttonRssPopperPopup.Controls, "About...", _buttonAbout_Click);

            _explorer.ExplorerEvents_Event_Close += new Outlook.ExplorerEvents_CloseEventHandler(explorer_ExplorerEvents_Event_Close);

            // The controller is created only once the toolbar exists, so Subscribe uses the static
            // path until then.
            _controller = new Controller(applicationObject);

            // The saved layout is applied first; the same config object and path then go to
            // PluginConfigThread.
            PluginConfig conf = LoadPluginConfig(_toolBar);
            _pluginConfigThread = new PluginConfigThread(_toolBar, conf, Path.Combine(AppSettings.FeedsFilePath, PLUGIN_CONFIG_FILE));
            return true;
        }

        private static Office.CommandBarButton AddButton(Office.CommandBarControls controls, string caption, Office._CommandBarButtonEvents_ClickEventHandler click)
        {
            Office.CommandBarButton button = (Office.CommandBarButton)controls.Add(Office.MsoControlType.msoControlButton);
            button.Caption = caption;
            button.Click += click;
            return button;
        }

        private void UnhandledException(Exception ex)
        {
            MessageBox.Show("Unhandled exception: " + ex.ToString(), TOOLBAR_NAME);
        }

        /// <summary>
        /// Uses the static subscribe while no controller exists, either before the toolbar is built
        /// or after the explorer closed, and prefixes either result with the product name.
        /// </summary>
        public string Subscribe(string url)
        {            
            if (_controller == null)
            {
                return "RSS Popper - " + Controller.StaticSubscribe(url);                
            }
            else
            {
                return "RSS Popper - " + _controller.Subscribe(url);
            }

        }

        /// <summary>
        /// Teardown order is controller, then config thread, then a final layout save while the
        /// toolbar reference is still held.
        /// </summary>
        private void explorer_ExplorerEvents_Event_Close()
        {
            try
            {
                if (_controller != null)
                {                    
                    _controller.Dispose();
                    _controller = null;
                }

                if (_pluginConfigThread != null)
                {
                    _pluginConfigThread.Stop();
                    _pluginConfigThread = null;
                }

                if (_toolBar != null)
                {
                    SavePluginConfig(_toolBar);
                }

                _explorer = null;

                // Collecting, waiting for finalizers and collecting again lets objects freed by
                // finalizers go too, which drops COM references held by runtime wrappers.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception exp)
            {
                UnhandledException(exp);
            }
        }



        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        ///  Startup complete event 
        /// </summary>
        public void OnStartupComplete(ref System.Array custom)
        {  
        }
        /// <summary>
        ///  Shutdown event 
        /// </summary>
        public void OnBeginShutdown(ref System.Array custom)
        {          
        }

        /// <summary>
        /// When PluginConfig.Load returns null the bar is simply shown at the top; otherwise
        /// position is set before Left, RowIndex and Top.
        /// </summary>
        private PluginConfig LoadPluginConfig(Office.CommandBar bar)
        {
            string path = Path.Combine(AppSettings.FeedsFilePath, PLUGIN_CONFIG_FILE);
            PluginConfig conf = PluginConfig.Load(path);

            if (conf != null)
            {
                bar.Position = conf.Position;
                bar.Left = conf.Left;
                bar.Visible = conf.Visible;
                bar.RowIndex = conf.RowIndex;
                bar.Top = conf.Top;
            }
            else
            {
                bar.Visible = true;
                bar.Position = Office.MsoBarPosition.msoBarTop;
            }
            return conf;
        }

        /// <summary>
        /// If reading any toolbar property throws, the method returns without writing the file, so
        /// the previous saved layout stays.
        /// </summary>
        private void SavePluginConfig(Office.CommandBar bar)
        {
            string path = Path.Combine(AppSettings.FeedsFilePath, PLUGIN_CONFIG_FILE);
            PluginConfig conf = new PluginConfig();
            try
            {
                conf.Position = bar.Position;
                conf.Left = bar.Left;
                conf.Visible = bar.Visible;
                conf.RowIndex = bar.RowIndex;
                conf.Top = bar.Top;
            }
            catch
            {
                return;
            }

            conf.Save(path);
        }

        /// <summary>
        /// The four click handlers each forward to one controller call and report any exception
        /// through UnhandledException.
        /// </summary>
        private void _buttonFeeds_Click(Office.CommandBarButton button, ref bool res)
        {
            try
            {
                _controller.ModifyFeeds();
            }
            catch (Exception e)
            {
                UnhandledException(e);
            }
        }

        private void _buttonConfig_Click(Office.CommandBarButton button, ref bool res)
        {
            try
            {
                _controller.SettingsWindows();
            }
            catch (Exception exp)
            {
                UnhandledException(exp);
            }
        }

        private void _buttonAbout_Click(Office.CommandBarButton button, ref bool res)
        {
            try
            {
                _controller.AboutWindow();
            }
            catch (Exception exp)
            {
                UnhandledException(exp);
            }
        }

        private void _buttonRefreshFeeds_Click(Office.CommandBarButton button, ref bool res)
        {
            try
            {
                _controller.RefreshFeeds(true);
            }
            catch (Exception exp)
            {
                UnhandledException(exp);
            }
        }
    }

    /// <summary>
    /// Background poller that keeps calling Connect.InitRssPopperToolbar until an explorer exists
    /// or Stop is called.
    /// </summary>
    public class WaitForUIThread
    {
        private ManualResetEvent _stopEvent;
        private Thread _workerThread;
        private Connect _outlookAddInConnect;

        public WaitForUIThread(Connect outlookAddInConnect)
        {
            _outlookAddInConnect = outlookAddInConnect;

            _stopEvent = new ManualResetEvent(false);

            ThreadStart ths = new ThreadStart(this.Run);
            _workerThread = new Thread(ths);

            _workerThread.Start();

        }

        /// <summary>
        /// The finalizer calls Stop so an unstopped worker is signalled and joined.
        /// </summary>
        ~WaitForUIThread()
        {
            Stop();
        }

        public void Stop()
        {
            // WaitOne(0) tests the event without blocking, so a second Stop call does nothing.
            if (!_stopEvent.WaitOne(0))
            {
                _stopEvent.Set();
                _workerThread.Join();
            }
        }

        private void Run()
        {
            // Each pass waits up to 250 ms; setting the event ends the loop at the next wait.
            while (!_stopEvent.WaitOne(250))
            {
                // Runs on this worker thread, not on the thread that called OnConnection; on
                // success the thread exits with the event unset, so a later Stop still sets it and
                // joins the already finished thread.
                bool res = _outlookAddInConnect.InitRssPopperToolbar();
                if (res)
                {
                    return;
                }
            }
        }
    }
}
