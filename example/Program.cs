// Example host: plays Outlook's part for the add-in, and no more. It makes the stand-in Outlook from the
// GAL file named on its command line, loads the add-in as Outlook does at start and reads commands:
//   meeting yyyy-MM-dd HH:mm MINUTES | click CAPTION | show | close | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // args[0] names the GAL file and must be given; a path with no file behind it gives a
        // session with no GAL.
        Application app = new Application(args[0]);
        Addin addin = new Addin();
        // Load runs through Call, so an add-in that fails to connect is reported and the command
        // loop still starts.
        Call(() => Load(app, addin));
        // Reading stops at end of input or at a line that trims to quit; a failing command is
        // reported and the loop goes on.
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            Call(() => Run(app, line));
        // Shutdown follows Outlook's order: the explorer closes first, raising its Close handlers,
        // then OnBeginShutdown, then OnDisconnection.
        Array custom = new object[0];
        Call(() => app.ActiveExplorer().Close());
        Call(() => addin.OnBeginShutdown(ref custom));
        Call(() => addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
    }

    /// <summary>Runs one typed command.</summary>
    public static void Run(Application app, string line)
    {
        // At most two parts, so a caption keeps its spaces: "click Add Resources" gives "click"
        // and "Add Resources".
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        // Taken before the command runs; null when no meeting window is open.
        Inspector meeting = app.ActiveInspector();
        switch (words[0])
        {
            case "meeting":
                // "2026-12-14 10:20 30" splits into date, time and minutes, giving a meeting from
                // 10:20 to 10:50.
                string[] when = words[1].Split(' ');
                AppointmentItem item = (AppointmentItem)app.CreateItem(OlItemType.olAppointmentItem);
                item.Start = DateTime.ParseExact(when[0] + " " + when[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                item.End = item.Start.AddMinutes(int.Parse(when[2]));
                item.Display();
                break;
            // The open meeting's bars are searched before the explorer's; if no button has that
            // caption, Execute is called on null and Call reports it.
            case "click":
                (Find(meeting?.CommandBars, words[1]) ?? Find(app.ActiveExplorer().CommandBars, words[1])).Execute();
                break;
            case "show":
                Print(app.ActiveExplorer().CommandBars["Menu Bar"].Controls, "menu ");
                // Only the subfolders of Contacts are listed, each with its contacts; items kept
                // directly in Contacts are not shown.
                foreach (MAPIFolder folder in app.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Folders)
                {
                    Console.WriteLine("folder " + folder.Name);
                    foreach (ContactItem contact in folder.Items)
                        Console.WriteLine("  " + contact.FullName + " <" + contact.Email1Address + ">");
                }
                if (meeting != null)
                    foreach (Recipient recipient in ((AppointmentItem)meeting.CurrentItem).Recipients)
                        Console.WriteLine("recipient " + recipient.Name);
                break;
            // Discards the open meeting; with none open, Call reports the error. Any other command
            // word does nothing.
            case "close":
                meeting.Close(OlInspectorClose.olDiscard);
                break;
        }
    }

    /// <summary>Connects the add-in at Outlook's start.</summary>
    public static void Load(Application app, Addin addin)
    {
        Array custom = new object[0];
        addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
        addin.OnStartupComplete(ref custom);
    }

    /// <summary>The button of that caption among the bars' controls and their popups.</summary>
    private static CommandBarButton Find(CommandBars bars, string caption)
    {
        // Searches every control of every bar, popups included, returning the first button with
        // exactly that caption, or null.
        return bars?.SelectMany(bar => All(bar.Controls)).OfType<CommandBarButton>().FirstOrDefault(button => button.Caption == caption);
    }

    private static IEnumerable<CommandBarControl> All(CommandBarControls controls)
    {
        // Depth first: each control comes just before the controls of its popup, if it is one.
        return controls.SelectMany(control => new[] { control }.Concat(control is CommandBarPopup ? All(((CommandBarPopup)control).Controls) : new CommandBarControl[0]));
    }

    private static void Print(CommandBarControls controls, string indent)
    {
        foreach (CommandBarControl control in controls)
        {
            Console.WriteLine(indent + control.Caption + " [" + control.Tag + "]");
            if (control is CommandBarPopup)
                Print(((CommandBarPopup)control).Controls, indent + "  ");
        }
    }

    private static void Call(Action call)
    {
        try
        {
            call();
        }
        catch (System.Exception e)
        {
            Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
        }
    }
}
