// Stand-in for Outlook's Microsoft.Office.Core interop types: plain objects for the add-ins list,
// toolbars and buttons, with only the members the add-in and the example host use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public class COMAddIn
    {
        public object Object { get; set; }
    }

    public class COMAddIns
    {
        private Dictionary<string, COMAddIn> _addIns = new Dictionary<string, COMAddIn>();

        /// <summary>Registers an add-in under its ProgId, as installing it does.</summary>
        public COMAddIn Add(string progId)
        {
            COMAddIn addIn = new COMAddIn();
            _addIns[progId] = addIn;
            return addIn;
        }

        public COMAddIn Item(ref object Index)
        {
            return _addIns[(string)Index];
        }
    }

    public class CommandBars : IEnumerable
    {
        private List<CommandBar> _bars = new List<CommandBar>();

        /// <summary>
        /// MenuBar and Temporary are ignored in this stub; in Office, a bar added with Temporary
        /// set is deleted when the application closes.
        /// </summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(this, (string)Name);
            bar.Position = (MsoBarPosition)Position;
            _bars.Add(bar);
            return bar;
        }

        internal void Remove(CommandBar bar)
        {
            _bars.Remove(bar);
        }

        public IEnumerator GetEnumerator()
        {
            return _bars.GetEnumerator();
        }
    }

    public class CommandBar
    {
        private CommandBars _owner;

        internal CommandBar(CommandBars owner, string name)
        {
            _owner = owner;
            Name = name;
            Controls = new CommandBarControls();
        }

        public string Name { get; private set; }
        public MsoBarPosition Position { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int RowIndex { get; set; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; private set; }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }

    public class CommandBarControls : IEnumerable
    {
        private List<CommandBarControl> _controls = new List<CommandBarControl>();

        /// <summary>
        /// Any type other than a popup gives a button in this stub, and Office's other Add
        /// arguments (Id, Parameter, Before, Temporary) cannot be passed; Office creates a control
        /// of the requested type.
        /// </summary>
        public CommandBarControl Add(object Type)
        {
            CommandBarControl control;
            if ((MsoControlType)Type == MsoControlType.msoControlPopup)
            {
                control = new CommandBarPopup();
            }
            else
            {
                control = new CommandBarButton();
            }
            _controls.Add(control);
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return _controls.GetEnumerator();
        }
    }

    public class CommandBarControl
    {
        public string Caption { get; set; }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Presses the button: raises its Click event.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            if (Click != null)
            {
                Click(this, ref cancelDefault);
            }
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup()
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }
}
