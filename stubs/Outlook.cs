// Stand-in for Outlook's Microsoft.Office.Interop.Outlook types. Outlook's store is kept on disk:
// each folder is a directory under $OUTLOOK_STORE (else ./OutlookStore), and each posted item is
// an .html file in its folder, with its attachments beside it.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderInbox = 6
    }

    public enum OlItemType
    {
        olPostItem = 6
    }

    public class Application
    {
        private ExplorerClass _explorer = new ExplorerClass();
        private NameSpace _session;

        public Application()
        {
            string store = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
            if (string.IsNullOrEmpty(store))
            {
                store = Path.Combine(Environment.CurrentDirectory, "OutlookStore");
            }
            _session = new NameSpace(store);
            COMAddIns = new COMAddIns();
        }

        public COMAddIns COMAddIns { get; private set; }

        public NameSpace Session
        {
            get { return _session; }
        }

        /// <summary>The open explorer window, or null once it was closed.</summary>
        public Explorer ActiveExplorer()
        {
            return _explorer.IsClosed ? null : _explorer;
        }
    }

    public class NameSpace
    {
        private MAPIFolder _root;

        internal NameSpace(string storePath)
        {
            _root = new MAPIFolder(storePath, null);
        }

        /// <summary>
        /// FolderType is ignored in this stub, which always returns an Inbox subfolder of the
        /// store, whereas Outlook returns the default folder of the requested type.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return _root.Folders.Add("Inbox");
        }
    }

    public delegate void ExplorerEvents_CloseEventHandler();

    public interface Explorer
    {
        CommandBars CommandBars { get; }
        void Close();
    }

    public class ExplorerClass : Explorer
    {
        private CommandBars _commandBars = new CommandBars();

        public event ExplorerEvents_CloseEventHandler ExplorerEvents_Event_Close;

        internal bool IsClosed { get; private set; }

        public CommandBars CommandBars
        {
            get { return _commandBars; }
        }

        /// <summary>Closes the window: raises its Close event.</summary>
        public void Close()
        {
            IsClosed = true;
            if (ExplorerEvents_Event_Close != null)
            {
                ExplorerEvents_Event_Close();
            }
        }
    }

    public class MAPIFolder
    {
        private string _path;
        private MAPIFolder _parent;

        internal MAPIFolder(string path, MAPIFolder parent)
        {
            _path = path;
            _parent = parent;
            Directory.CreateDirectory(path);
        }

        public string Name
        {
            get { return Path.GetFileName(_path); }
        }

        public object Parent
        {
            get { return _parent; }
        }

        public Folders Folders
        {
            get { return new Folders(this, _path); }
        }

        public Items Items
        {
            get { return new Items(_path); }
        }
    }

    public class Folders : IEnumerable
    {
        private MAPIFolder _owner;
        private string _path;

        internal Folders(MAPIFolder owner, string path)
        {
            _owner = owner;
            _path = path;
        }

        /// <summary>Makes the subfolder (a directory) and returns it.</summary>
        public MAPIFolder Add(string Name)
        {
            return new MAPIFolder(Path.Combine(_path, Name), _owner);
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList folders = new ArrayList();
            foreach (string dir in Directory.GetDirectories(_path))
            {
                folders.Add(new MAPIFolder(dir, _owner));
            }
            return folders.GetEnumerator();
        }
    }

    public class Items
    {
        private string _path;

        internal Items(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Type is ignored in this stub, which always returns a PostItem, whereas Outlook creates
        /// an item of the requested type.
        /// </summary>
        public object Add(object Type)
        {
            return new PostItem(_path);
        }
    }

    public class Attachments
    {
        internal ArrayList Files = new ArrayList();

        public void Add(object Source)
        {
            Files.Add((string)Source);
        }
    }

    public class PostItem
    {
        private static int _counter;
        private string _folderPath;

        internal PostItem(string folderPath)
        {
            _folderPath = folderPath;
            Attachments = new Attachments();
        }

        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public Attachments Attachments { get; private set; }

        /// <summary>Writes the post, and copies its attachments beside it.</summary>
        public void Post()
        {
            string name = "post" + Interlocked.Increment(ref _counter) + "-" + DateTime.Now.Ticks;
            File.WriteAllText(Path.Combine(_folderPath, name + ".html"),
                "<h1>" + WebUtility.HtmlEncode(Subject) + "</h1>\r\n" + HTMLBody);
            foreach (string file in Attachments.Files)
            {
                File.Copy(file, Path.Combine(_folderPath, name + "-" + Path.GetFileName(file)));
            }
        }
    }
}
