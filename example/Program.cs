// Example host: does Outlook's part for the add-in, on the stand-in Outlook types in stubs/.
// Loads the add-in, then reads lines: a button's caption presses it, "subscribe URL" subscribes
// through the add-in's COM object, "quit" closes the explorer and shuts the add-in down.
using System;
using System.Collections.Generic;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

class Program
{
    [STAThread]
    static void Main()
    {
        // The Application constructor picks the on-disk store from OUTLOOK_STORE, or else the
        // OutlookStore folder under the current directory.
        Outlook.Application application = new Outlook.Application();
        // The ProgId is registered before OnConnection, so the entry exists when the add-in
        // connects. The "subscribe" command later reads that entry's Object, which the tests show
        // is this Connect instance.
        application.COMAddIns.Add("RSSPopper.Connect");
        RSSPopper.Connect connect = new RSSPopper.Connect();
        // An empty custom array, passed by ref to every add-in callback, including the shutdown
        // call at the end.
        Array custom = new object[0];
        connect.OnConnection(application, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
        connect.OnStartupComplete(ref custom);

        Outlook.Explorer explorer = application.ActiveExplorer();
        Dictionary<string, Office.CommandBarButton> buttons = new Dictionary<string, Office.CommandBarButton>();
        // Buttons are gathered once, after startup, so only controls that exist at this point can
        // be pressed.
        foreach (Office.CommandBar bar in explorer.CommandBars)
        {
            FindButtons(bar.Controls, buttons);
        }
        Console.WriteLine("Buttons: " + string.Join(", ", buttons.Keys));
        Console.WriteLine("Type a button's caption, \"subscribe URL\" or \"quit\".");

        string line;
        // The loop ends on "quit" or at the end of input, when ReadLine returns null.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            line = line.Trim();
            // The whole line is trimmed first, so a bare "subscribe" no longer has its trailing
            // space and is reported as unknown. Spaces inside the address part are kept.
            if (line.StartsWith("subscribe "))
            {
                object progId = "RSSPopper.Connect";
                RSSPopper.Connect addIn = (RSSPopper.Connect)application.COMAddIns.Item(ref progId).Object;
                Console.WriteLine(addIn.Subscribe(line.Substring("subscribe ".Length)));
            }
            else if (buttons.ContainsKey(line))
            {
                buttons[line].Execute();
                Console.WriteLine("Pressed " + line);
            }
            else if (line != "")
            {
                Console.WriteLine("Unknown command: " + line);
            }
        }

        // Closing the explorer raises its Close event before the add-in is told to shut down.
        explorer.Close();
        connect.OnBeginShutdown(ref custom);
    }

    static void FindButtons(Office.CommandBarControls controls, Dictionary<string, Office.CommandBarButton> buttons)
    {
        foreach (Office.CommandBarControl control in controls)
        {
            if (control is Office.CommandBarPopup)
            {
                FindButtons(((Office.CommandBarPopup)control).Controls, buttons);
            }
            else
            {
                // Every control that is not a popup is cast to a button. If two buttons share a
                // caption, the later one overwrites the earlier in the dictionary.
                buttons[control.Caption] = (Office.CommandBarButton)control;
            }
        }
    }
}
