/*
 * Lists the given Feeds in a read-only grid and rebuilds that grid from the collection after every
 * add, edit, remove or import. Each action changes the Feeds object directly, and grid rows are
 * tied back to feeds through a hidden ID column. OK and Cancel only set the dialog result, so
 * Cancel here does not undo changes already made.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Rss;
using Rss.Helper;

namespace RssPopper.Engine
{
    /// <summary>
    /// The feed list: add, edit, remove, OPML import and export. It works on the feeds it is
    /// given; the caller keeps them on OK.
    /// </summary>
    public class FeedsWindow : Form
    {
        private Feeds _feeds;
        private string _defaultFolder;
        private DataGridView _grid = new DataGridView();

        public FeedsWindow(Feeds feeds, string defaultFolder)
        {
            _feeds = feeds;
            _defaultFolder = defaultFolder;
            Text = "RSS Popper - Feeds";
            Width = 800;
            Height = 400;
            StartPosition = FormStartPosition.CenterScreen;

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Several rows can be selected for Remove, while Edit refuses any selection other than
            // exactly one.
            _grid.MultiSelect = true;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Controls.Add(_grid);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Right;
            buttons.FlowDirection = FlowDirection.TopDown;
            buttons.AutoSize = true;
            // The button panel is added after the Fill grid, so WinForms docks it first and the
            // grid fills only the space that is left.
            Controls.Add(buttons);
            AddButton(buttons, "Add...", new EventHandler(AddClick));
            AddButton(buttons, "Edit...", new EventHandler(EditClick));
            AddButton(buttons, "Remove", new EventHandler(RemoveClick));
            AddButton(buttons, "Import OPML...", new EventHandler(ImportClick));
            AddButton(buttons, "Export OPML...", new EventHandler(ExportClick));
            // OK and Cancel get no click handler; their DialogResult closes a modally shown form
            // and reports the choice.
            AcceptButton = AddButton(buttons, "OK", null);
            ((Button)AcceptButton).DialogResult = DialogResult.OK;
            CancelButton = AddButton(buttons, "Cancel", null);
            ((Button)CancelButton).DialogResult = DialogResult.Cancel;

            ShowFeeds();
        }

        /// <summary>
        /// A null click adds no handler; the button is returned so that OK and Cancel can become
        /// AcceptButton and CancelButton.
        /// </summary>
        private static Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Width = 120;
            if (click != null)
            {
                button.Click += click;
            }
            parent.Controls.Add(button);
            return button;
        }

        private void ShowFeeds()
        {
            // A new table is built on every call, so the previous selection is not kept.
            DataTable dataTable = _feeds.ToDataTable();
            // A Hidden column is left out of the grid's columns but can still be read by name
            // through each row's DataRowView.
            dataTable.Columns["ID"].ColumnMapping = MappingType.Hidden;
            _grid.DataSource = dataTable;
        }

        private ArrayList SelectedFeedIDs()
        {
            ArrayList ids = new ArrayList();
            foreach (DataGridViewRow row in _grid.SelectedRows)
            {
                // Each bound row is a DataRowView, so the feed's ID is read from its "ID" field.
                ids.Add(((DataRowView)row.DataBoundItem)["ID"]);
            }
            return ids;
        }

        private void AddClick(object sender, EventArgs e)
        {
            // The new feed gets a fresh GUID as its ID and the default folder, and it is added to
            // _feeds only on OK, so Cancel simply drops it.
            Feed feed = new Feed(Guid.NewGuid().ToString(), "", "", _defaultFolder, true, 0, new Authentication(), false);
            using (FeedDialog dialog = new FeedDialog(feed))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _feeds.Add(feed);
                    ShowFeeds();
                }
            }
        }

        private void EditClick(object sender, EventArgs e)
        {
            ArrayList ids = SelectedFeedIDs();
            if (ids.Count != 1)
            {
                GuiHelper.MessageBox(StringHelper.GetResourceString(StringHelper.THIS_OPERATION_CAN_BE_PERFORMED_ON_ONLY_ONE_FEED));
                return;
            }
            // The dialog edits the feed held in _feeds in place, so after OK only the grid needs
            // rebuilding.
            using (FeedDialog dialog = new FeedDialog(_feeds.GetFeedByID((string)ids[0])))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    ShowFeeds();
                }
            }
        }

        private void RemoveClick(object sender, EventArgs e)
        {
            ArrayList ids = SelectedFeedIDs();
            // With nothing selected, it returns without asking, because `||` evaluates Ask only
            // when there is a selection.
            if (ids.Count == 0 || !Ask(StringHelper.ARE_YOU_SURE))
            {
                return;
            }
            // IDs are gathered before any removal, so the loop never walks grid rows that change
            // underneath it.
            foreach (string id in ids)
            {
                _feeds.RemoveByID(id);
            }
            ShowFeeds();
        }

        private void ImportClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "OPML files (*.opml)|*.opml|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                bool folderPerFeed = Ask(StringHelper.OPML_CREATE_NEW_FOLDER_FOR_EACH_FEED);
                using (Stream stream = dialog.OpenFile())
                {
                    // A negative result is treated as failure, and the grid is rebuilt whether or
                    // not the import succeeded.
                    if (_feeds.ImportOpml(stream, _defaultFolder, folderPerFeed) < 0)
                    {
                        GuiHelper.MessageBox("Failed to import " + dialog.FileName);
                    }
                }
                ShowFeeds();
            }
        }

        private void ExportClick(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "OPML files (*.opml)|*.opml";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // SaveFileDialog.OpenFile creates the chosen file or overwrites it, and a false
                // result from ExportOpml is reported by name.
                using (Stream stream = dialog.OpenFile())
                {
                    if (!_feeds.ExportOpml(stream))
                    {
                        GuiHelper.MessageBox("Failed to export " + dialog.FileName);
                    }
                }
            }
        }

        private bool Ask(int question)
        {
            // The number is a resource string ID; only a Yes answer returns true.
            return MessageBox.Show(this, StringHelper.GetResourceString(question), "RSS Popper", MessageBoxButtons.YesNo) == DialogResult.Yes;
        }
    }
}
