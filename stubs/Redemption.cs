// Stand-in for the Redemption library: not Redemption. Its address book is the GAL file that the Outlook
// stand-in read, and ShowAddressBook is a small Windows Forms picker.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class RDOSession
    {
        public object MAPIOBJECT { get; set; }
        public RDOAddressBook AddressBook => new RDOAddressBook(((NameSpace)MAPIOBJECT).Gal);
    }

    public class RDOAddressBook
    {
        private readonly List<string[]> gal;

        internal RDOAddressBook(List<string[]> gal)
        {
            this.gal = gal;
        }

        public RDOAddressList GAL => gal == null ? null : new RDOAddressList { AddressEntries = new RDOAddressEntries(gal) };

        // Lists the GAL; a button per well label adds the selected entry to that well, as Type 1, 2 or 3.
        public RDORecipients ShowAddressBook(object AddressLists, string Title, bool OneAddress, bool ForceResolution, int RecipLists, string ToLabel, string CcLabel, string BccLabel, object ParentWindow)
        {
            // AddressLists, OneAddress, ForceResolution and ParentWindow are ignored here;
            // Redemption uses them to choose the lists shown, allow a single pick, resolve names
            // and own the dialog.
            List<string[]> entries = gal ?? new List<string[]>();
            RDORecipients picks = new RDORecipients();
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            ListBox picked = new ListBox { Dock = DockStyle.Right, Width = 200 };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64 };
            list.Items.AddRange(entries.Select(entry => (object)entry[0]).ToArray());
            string[] labels = { ToLabel, CcLabel, BccLabel };
            for (int type = 1; type <= RecipLists; type++)
            {
                Button well = new Button { Text = labels[type - 1] };
                int wellType = type;
                well.Click += (sender, e) =>
                {
                    if (list.SelectedIndex < 0)
                        return;
                    string[] entry = entries[list.SelectedIndex];
                    picks.Add(new RDORecipient { Name = entry[0], Address = entry[1], Type = wellType });
                    picked.Items.Add(labels[wellType - 1] + ": " + entry[0]);
                };
                buttons.Controls.Add(well);
            }
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            using (Form form = new Form { Text = Title, Width = 520, Height = 360, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.AddRange(new Control[] { list, picked, buttons });
                if (form.ShowDialog() != DialogResult.OK)
                    throw new COMException("The user cancelled the address book.");
            }
            return picks;
        }
    }

    public class RDOAddressList
    {
        public RDOAddressEntries AddressEntries { get; internal set; }
    }

    public class RDOAddressEntries : List<string[]>
    {
        internal RDOAddressEntries(List<string[]> entries) : base(entries)
        {
        }
    }

    public class RDORecipients : List<RDORecipient>
    {
        public RDORecipient Item(object Index) => this[(int)Index - 1];
    }

    public class RDORecipient
    {
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        public int Type { get; internal set; }
    }
}
