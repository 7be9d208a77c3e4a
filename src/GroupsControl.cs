/*
 * Gathers the contacts filed in the three group subfolders of the default Contacts folder into one
 * list, then builds a WPF window where the selected contact's address can be edited and saved, or
 * the contact deleted. The rooms field and the ListBox rows stay in step, index for index, so each
 * handler uses the one selected index for both. GroupsControlFactory must run before ShowDialog or
 * the conversion to Window, since window stays null until its last line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace OutlookAddIn
{
    /// <summary>
    /// The "Manage Groups" window: lists the rooms saved in the three group folders, so that one whose
    /// address changed or that left the GAL can be edited or deleted. It owns its WPF window rather
    /// than deriving from one, so that the classes holding it still load where WPF is missing.
    /// </summary>
    public class GroupsControl
    {
        /// <summary>
        /// Parallel to the ListBox items: row i always describes rooms[i], and every add or removal
        /// touches both.
        /// </summary>
        private readonly List<ContactItem> rooms = new List<ContactItem>();
        private Window window;

        public void GroupsControlFactory(Microsoft.Office.Interop.Outlook.Application application, RDOSession session)
        {
            ListBox list = new ListBox { Height = 200 };
            TextBox address = new TextBox();
            Button save = new Button { Content = "Save" };
            Button delete = new Button { Content = "Delete" };
            Button close = new Button { Content = "Close", IsCancel = true };

            MAPIFolder contacts = application.GetNamespace("mapi").GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            foreach (string group in new string[] { Addin.QuickRoom1, Addin.QuickRoom2, Addin.QuickRoom3 })
            {
                try
                {
                    foreach (ContactItem room in contacts.Folders[group].Items)
                    {
                        rooms.Add(room);
                        list.Items.Add(Describe(group, room));
                    }
                }
                catch
                {
                    // A group that was never set up has no folder.
                }
            }

            // Empties the box when nothing is selected, as happens after the selected row is
            // deleted.
            list.SelectionChanged += (sender, e) => address.Text = list.SelectedIndex < 0 ? "" : rooms[list.SelectedIndex].Email1Address;
            save.Click += (sender, e) =>
            {
                int index = list.SelectedIndex;
                if (index < 0)
                    return;
                rooms[index].Email1Address = address.Text;
                rooms[index].Save();
                // The group is taken back from the row's own text, everything before its first
                // colon, so the row keeps its group while the name and address part is rebuilt.
                list.Items[index] = Describe(((string)list.Items[index]).Split(':')[0], rooms[index]);
            };
            delete.Click += (sender, e) =>
            {
                int index = list.SelectedIndex;
                if (index < 0)
                    return;
                // The contact leaves its folder and both lists together, keeping them aligned;
                // removing the selected row also clears the selection.
                rooms[index].Delete();
                rooms.RemoveAt(index);
                list.Items.RemoveAt(index);
            };
            // window is read only when clicked, by which time the factory has assigned it below.
            close.Click += (sender, e) => window.Close();

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(save);
            buttons.Children.Add(delete);
            buttons.Children.Add(close);
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(list);
            panel.Children.Add(new Label { Content = "Address" });
            panel.Children.Add(address);
            panel.Children.Add(buttons);
            window = new Window { Title = "Manage Groups", Content = panel, Width = 420, SizeToContent = SizeToContent.Height };
        }

        public bool? ShowDialog()
        {
            return window.ShowDialog();
        }

        /// <summary>
        /// Lets the instance be passed wherever a WPF Window is expected.
        /// </summary>
        public static implicit operator Window(GroupsControl groupsControl)
        {
            return groupsControl.window;
        }

        private static string Describe(string group, ContactItem room)
        {
            return group + ": " + room.FullName + " <" + room.Email1Address + ">";
        }
    }
}
