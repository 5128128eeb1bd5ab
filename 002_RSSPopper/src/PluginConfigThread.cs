/*
 * A background thread, started by the constructor, copies a command bar's placement into a
 * PluginConfig about every 100 ms and saves it to the given file. It keeps doing this until Stop
 * sets the shared event and waits for the thread to end.
 */
using System;
using System.Threading;
using Microsoft.Office.Core;
using Rss.Helper;

namespace RSSPopper
{
    public class PluginConfigThread
    {
        ManualResetEvent _stopEvent;
        CommandBar _commandBar;
        PluginConfig _pluginConfig;
        Thread _workerThread;
        string _pluginConfigFileName;
        static private ILog _log = LogManager.GetLogger("PluginConfigThread");

        public PluginConfigThread(CommandBar commandBar, PluginConfig pluginConfig, string pluginConfigFileName)
        {
            this._pluginConfig = pluginConfig;
            this._pluginConfigFileName = pluginConfigFileName;
            this._stopEvent = new ManualResetEvent(false);
            this._commandBar = commandBar;
            ThreadStart threadStart = new ThreadStart(this.Run);
            _workerThread = new Thread(threadStart);
            _workerThread.Start();
        }

        ~PluginConfigThread()
        {
            Stop();
        }

        public void Stop()
        {
            // WaitOne(0) only tests the event without blocking, so a later Stop returns at once
            // instead of setting and joining again.
            if (!_stopEvent.WaitOne(0, false))
            {
                _stopEvent.Set();
                _workerThread.Join();
            }
        }

        private void Run()
        {
            PluginConfig config = new PluginConfig();
            // A failure is logged once, not on each pass while it lasts.
            bool failing = false;
            // The timeout is also the polling interval, and once Stop sets the event the loop ends
            // after the current pass.
            while (!_stopEvent.WaitOne(100, false))
            {
                try
                {
                    // One object is reused on every pass, and the file is rewritten each time
                    // whether or not anything changed.
                    config.Position = _commandBar.Position;
                    config.Left = _commandBar.Left;
                    config.Visible = _commandBar.Visible;
                    config.RowIndex = _commandBar.RowIndex;
                    config.Top = _commandBar.Top;

                    // From here on, this field refers to the worker's own object, not the one
                    // passed to the constructor.
                    _pluginConfig = config;
                    _pluginConfig.Save(_pluginConfigFileName);
                    failing = false;
                }
                catch (Exception ex)
                {
                    if (!failing)
                    {
                        _log.Error("Failed to save the toolbar placement: " + ex.ToString());
                    }
                    failing = true;
                }
            }
        }
    }
}
