// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): not Outlook. Folders, items and
// windows live in memory for the run. The address list is read from a GAL file, a line per entry:
// Name;address;HH:mm-HH:mm;... the times being when that entry is busy every day. No file, no list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderContacts = 10 }

    public enum OlItemType { olAppointmentItem = 1, olContactItem = 2 }

    public enum OlMeetingRecipientType { olOrganizer = 0, olRequired = 1, olOptional = 2, olResource = 3 }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void InspectorEvents_10_CloseEventHandler();

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public class Application
    {
        private readonly InspectorsClass inspectors = new InspectorsClass();

        public Application(string galPath)
        {
            Session = new NameSpace(File.Exists(galPath) ? File.ReadAllLines(galPath).Where(line => line.Trim() != "").Select(line => line.Split(';').Select(part => part.Trim()).ToArray()).ToList() : null);
            Explorers.Add(new Explorer(this));
        }

        public NameSpace Session { get; }
        public Explorers Explorers { get; } = new Explorers();
        public Inspectors Inspectors => inspectors;
        public NameSpace GetNamespace(string Type) => Session;
        /// <summary>
        /// Every type but a contact gives an appointment here; Outlook creates the item of the type
        /// asked for.
        /// </summary>
        public object CreateItem(OlItemType ItemType) => ItemType == OlItemType.olContactItem ? new ContactItem(Session) : (object)new AppointmentItem(this);
        /// <summary>
        /// The last explorer opened counts as active here, not the one in front as in Outlook.
        /// </summary>
        public Explorer ActiveExplorer() => Explorers.LastOrDefault();
        public Inspector ActiveInspector() => inspectors.LastOrDefault();
    }

    public class NameSpace
    {
        internal readonly List<string[]> Gal;
        private readonly MAPIFolder contacts = new MAPIFolder("Contacts");

        internal NameSpace(List<string[]> gal)
        {
            Gal = gal;
        }

        /// <summary>
        /// The NameSpace itself here, which the Redemption classes cast back to reach the GAL;
        /// Outlook gives a MAPI session object.
        /// </summary>
        public object MAPIOBJECT => this;

        // Contacts is the one default folder this stand-in keeps.
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => contacts;
        public Recipient CreateRecipient(string RecipientName) => new Recipient(this, RecipientName);
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Description { get; set; } = "";
        public Folders Folders { get; } = new Folders();
        public Items Items { get; } = new Items();
    }

    public class Folders : List<MAPIFolder>
    {
        public MAPIFolder this[string Name] => Find(folder => folder.Name == Name) ?? throw new COMException("The attempted operation failed. An object could not be found.");

        public MAPIFolder Add(string Name, object Type)
        {
            MAPIFolder folder = new MAPIFolder(Name);
            Add(folder);
            return folder;
        }
    }

    public class Items : List<object>
    {
        public void Sort(string Property, object Descending)
        {
            string name = Property.Trim('[', ']');
            List<object> sorted = this.OrderBy(item => item.GetType().GetProperty(name).GetValue(item, null)).ToList();
            if ((bool)Descending)
                sorted.Reverse();
            Clear();
            AddRange(sorted);
        }
    }

    public class ContactItem
    {
        private readonly NameSpace session;
        private MAPIFolder folder;

        internal ContactItem(NameSpace session)
        {
            this.session = session;
        }

        public string FullName { get; set; }
        public string Email1Address { get; set; }
        public string JobTitle { get; set; }

        /// <summary>
        /// Only files a contact not yet in a folder and stores nothing; Outlook writes the item to
        /// its store.
        /// </summary>
        public void Save()
        {
            if (folder == null)
                Move(session.GetDefaultFolder(OlDefaultFolders.olFolderContacts));
        }

        public object Move(MAPIFolder DestFldr)
        {
            folder?.Items.Remove(this);
            folder = DestFldr;
            folder.Items.Add(this);
            return this;
        }

        public void Delete()
        {
            folder?.Items.Remove(this);
            folder = null;
        }
    }

    public class AppointmentItem
    {
        private readonly Application application;
        private Inspector inspector;

        internal AppointmentItem(Application application)
        {
            this.application = application;
            Recipients = new Recipients(application.Session);
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Recipients Recipients { get; }
        public Inspector GetInspector => inspector ?? (inspector = new Inspector(application, this));
        public void Display() => ((InspectorsClass)application.Inspectors).Open(GetInspector);
    }

    public class MeetingItem
    {
        private readonly AppointmentItem appointment;

        internal MeetingItem(AppointmentItem appointment)
        {
            this.appointment = appointment;
        }

        /// <summary>
        /// AddToCalendar is ignored here; in Outlook, true also adds the appointment to the
        /// calendar.
        /// </summary>
        public AppointmentItem GetAssociatedAppointment(bool AddToCalendar) => appointment;
    }

    public class Recipients : List<Recipient>
    {
        private readonly NameSpace session;

        internal Recipients(NameSpace session)
        {
            this.session = session;
        }

        public Recipient Add(string Name)
        {
            Recipient recipient = session.CreateRecipient(Name);
            Add(recipient);
            return recipient;
        }

        public bool ResolveAll() => this.Count(recipient => !recipient.Resolve()) == 0;
    }

    public class Recipient
    {
        private readonly NameSpace session;
        private string[] entry;

        internal Recipient(NameSpace session, string name)
        {
            this.session = session;
            Name = name;
        }

        public string Name { get; private set; }

        // Matches the GAL by address or name, and takes the GAL's name.
        public bool Resolve()
        {
            entry = session.Gal?.FirstOrDefault(e => e.Take(2).Any(part => string.Equals(part, Name, StringComparison.OrdinalIgnoreCase)));
            if (entry != null)
                Name = entry[0];
            return entry != null;
        }

        // A character per MinPerChar minutes from midnight of Start's day, for 30 days: "0" free, "2" busy.
        public string FreeBusy(DateTime Start, int MinPerChar, object CompleteFormat)
        {
            // CompleteFormat is ignored: busy is always '2', which Outlook writes only when
            // CompleteFormat is true, using '1' otherwise. The same busy times repeat each day; at
            // 30 minutes a character, a 10:00-10:30 entry marks slot 20 of every day.
            List<double[]> busy = entry.Skip(2).Select(times => times.Split('-').Select(time => TimeSpan.Parse(time).TotalMinutes).ToArray()).ToList();
            char[] slots = new char[30 * 24 * 60 / MinPerChar];
            for (int i = 0; i < slots.Length; i++)
            {
                double from = i * MinPerChar % (24 * 60), to = from + MinPerChar;
                slots[i] = busy.Any(times => times[0] < to && times[1] > from) ? '2' : '0';
            }
            return new string(slots);
        }
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    // Like Outlook's, a window raises Close while it is still in its collection.
    public class Explorer : ExplorerEvents_10_Event
    {
        private readonly Application application;
        private ExplorerEvents_10_CloseEventHandler close;

        internal Explorer(Application application)
        {
            this.application = application;
            CommandBars.Add("Menu Bar", MsoBarPosition.msoBarTop, true, false);
        }

        public CommandBars CommandBars { get; } = new CommandBars();

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add { close += value; } remove { close -= value; } }

        public void Close()
        {
            close?.Invoke();
            application.Explorers.Remove(this);
        }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private readonly Application application;
        private InspectorEvents_10_CloseEventHandler close;

        internal Inspector(Application application, object item)
        {
            this.application = application;
            CurrentItem = item;
        }

        public object CurrentItem { get; }
        public CommandBars CommandBars { get; } = new CommandBars();

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { close += value; } remove { close -= value; } }

        /// <summary>
        /// SaveMode is ignored here; Outlook saves or discards the item's changes according to it.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            close?.Invoke();
            ((InspectorsClass)application.Inspectors).Remove(this);
        }
    }

    public class Explorers : List<Explorer>
    {
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        internal new void Add(Explorer explorer)
        {
            base.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }
    }

    public interface Inspectors : IEnumerable
    {
        int Count { get; }
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public class InspectorsClass : List<Inspector>, Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Open(Inspector inspector)
        {
            Add(inspector);
            NewInspector?.Invoke(inspector);
        }
    }
}
