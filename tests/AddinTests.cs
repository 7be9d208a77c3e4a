/*
 * Drives the add-in end to end: each test writes GAL lines to a temporary file, builds an
 * Application on it, connects a new Addin through Program.Load and clicks buttons through
 * Program.Run. A Windows Forms timer answers the modal dialogs those clicks open and logs their
 * text in seen, which the asserts compare. The trial's FirstUse value in the current user's
 * registry is set per test and restored on Dispose, so the tests share that key and run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using OutlookAddIn;
using OutlookAddIn.BuyNow;
using Xunit;
using Application = Microsoft.Office.Interop.Outlook.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddinTests : IDisposable
{
    private const string TrialKey = @"Software\Ellelin\ClientStorage";
    /// <summary>
    /// Room 1 is busy 10:00-10:30 every day, Room 2 10:30-11:00, Room 3 never.
    /// </summary>
    private static readonly string[] Gal = { "Room 1;r1@example;10:00-10:30", "Room 2;r2@example;10:30-11:00", "Room 3;r3@example" };
    /// <summary>
    /// Field initializers run before the constructor, so this keeps the value from before the test
    /// for Dispose to put back.
    /// </summary>
    private readonly object firstUse = Registry.CurrentUser.CreateSubKey(TrialKey).GetValue("FirstUse");
    private readonly string galPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
    private readonly List<string> seen = new List<string>();
    private Application app;

    public AddinTests()
    {
        // A first use of now leaves all 30 trial days.
        MoveFirstUse(0);
    }

    public void Dispose()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
        {
            if (firstUse == null)
                key.DeleteValue("FirstUse");
            else
                key.SetValue("FirstUse", firstUse);
        }
        File.Delete(galPath);
    }

    [Fact]
    public void LoadingAddsThePopupAndClosingTheLastWindowRemovesIt()
    {
        Load(Gal);
        CommandBarControls menu = app.ActiveExplorer().CommandBars["Menu Bar"].Controls;
        CommandBarPopup popup = (CommandBarPopup)menu.Single();
        Assert.Equal(new[] { "Add Resources", "Manage Groups" }, popup.Controls.Select(control => control.Caption));

        // The release that follows throws, since a stand-in is no COM object.
        Record.Exception(() => app.ActiveExplorer().Close());
        Assert.Empty(menu);
    }

    [Theory]
    [InlineData(0, "buy: Days left in your trial: 30.")]
    [InlineData(31, "Your trial period has exprired. The license fee is nominal.|buy: Your trial has ended.")]
    public void EachActionShowsThePurchaseFormThenGoesOn(int daysSinceFirstUse, string before)
    {
        // With 31 days used, DataStore gets 30 - 31 = -1 days left, so the trial has ended; with 0
        // it reports 30.
        MoveFirstUse(daysSinceFirstUse);
        Load(Gal);
        Click("Add Resources", "Cancel");
        Assert.Equal(before + "|Select QuickRoom2 Resources: Room 1, Room 2, Room 3", string.Join("|", seen));
    }

    [Fact]
    public void AddResourcesSavesEachPickInTheFolderOfItsWell()
    {
        Load(Gal);
        // Each room is selected, then a well button pressed; the second click is cancelled, so its
        // pick is not saved.
        Click("Add Resources", "Room 1", "Group A", "Room 2", "Group B", "Room 3", "Group C", "OK");
        Click("Add Resources", "Room 1", "Group A", "Cancel");
        MAPIFolder contacts = app.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
        // Picks go into one subfolder per well, none into Contacts itself.
        Assert.Empty(contacts.Items);
        Assert.Equal("1QuickRoom: Room 1 r1@example|2QuickRoom: Room 2 r2@example|3QuickRoom: Room 3 r3@example",
            string.Join("|", contacts.Folders.SelectMany(folder => folder.Items.Cast<ContactItem>().Select(room => folder.Name + ": " + room.FullName + " " + room.Email1Address))));
    }

    // A meeting at 09:40 for 45 minutes takes the slots from 09:30 to 10:30, one at 10:20 for 30
    // minutes those from 10:00 to 11:00.
    [Fact]
    public void AGroupButtonOffersTheFreeRoomsAndAddsThePick()
    {
        LoadWithGroups();
        Program.Run(app, "meeting 2026-12-14 10:20 30");
        Click("Group A", "Cancel");
        Assert.DoesNotContain(": Room 2", seen);
        Program.Run(app, "close");
        // Room 2 is free from 09:30 to 10:30: its busy time starts at 10:30, and a slot counts as
        // busy only when the busy time starts before the slot ends.
        Program.Run(app, "meeting 2026-12-14 09:40 45");
        Click("Group A", "Room 2", "OK");
        Assert.Equal(": Room 2", seen.Last());
        Assert.Equal("Room 2", ((AppointmentItem)app.ActiveInspector().CurrentItem).Recipients.Single().Name);
    }

    [Fact]
    public void AllGroupsFallsThroughToTheNextGroupWithAFreeRoom()
    {
        LoadWithGroups();
        // 10:00-11:00 overlaps the busy times of both rooms in group A; only Room 3, in group B,
        // is free.
        Program.Run(app, "meeting 2026-12-14 10:00 60");
        Click("Group A");
        Assert.Equal("No free room available in Group A or none selected.", seen.Last());
        Click("All Groups", "Room 3", "OK");
        Assert.Equal(": Room 3", seen.Last());
        Assert.Equal("Room 3", ((AppointmentItem)app.ActiveInspector().CurrentItem).Recipients.Single().Name);
    }

    [Fact]
    public void TheSearchSaysWhenGroupsOrTheAddressListAreMissing()
    {
        Load(Gal);
        Program.Run(app, "meeting 2026-12-14 10:00 60");
        Click("Group A");
        Assert.Contains("Could not find [1QuickRoom]. Did you set up resources from the main toolbar?", seen);
        // No lines, so the Application finds no GAL file and its session has no list.
        Load();
        Program.Run(app, "meeting 2026-12-14 10:00 60");
        Click("Group A");
        Assert.Equal("Could not get Exchange Global Address Book. Are you online?", seen.Last());
    }

    private static void MoveFirstUse(int daysBack)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
            key.SetValue("FirstUse", DateTime.Now.AddDays(-daysBack).ToString("o"));
    }

    // Loads the add-in as Outlook does, on a GAL of these lines; with none, there is no GAL file.
    private void Load(params string[] gal)
    {
        File.WriteAllLines(galPath, gal);
        app = new Application(gal.Length > 0 ? galPath : galPath + ".none");
        Program.Load(app, new Addin());
    }

    // Group A holds Room 1 and Room 2, group B Room 3.
    private void LoadWithGroups()
    {
        Load(Gal);
        Click("Add Resources", "Room 1", "Group A", "Room 2", "Group A", "Room 3", "Group B", "OK");
    }

    // Clicks the button as a user does. Purchase forms and message boxes are logged and closed; the
    // other dialog is logged with its list, then answered: list items to select, buttons to press.
    private void Click(string caption, params string[] answers)
    {
        // Reads a message box's text by reflection from a private field of the WinForms
        // message-box form, since MessageBox offers no way to read it back.
        FieldInfo messageText = typeof(MessageBox).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        HashSet<Form> handled = new HashSet<Form>();
        // A Windows Forms timer ticks on the UI thread through whatever message loop is running,
        // so the handler runs inside the modal dialogs that Program.Run blocks on.
        using (Timer timer = new Timer { Interval = 20 })
        {
            timer.Tick += (sender, e) =>
            {
                // Only modal forms are taken, leaving the modeless progress window alone;
                // handled.Add lets each dialog be answered once, and ToList copies OpenForms
                // before closing a form changes it.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.Modal && handled.Add(form)).ToList())
                {
                    if (form is BuyNowForm || messageText.DeclaringType.IsInstanceOfType(form))
                    {
                        seen.Add(form is BuyNowForm ? "buy: " + ((BuyNowForm)form).Message : (string)messageText.GetValue(form));
                        form.Close();
                        continue;
                    }
                    List<Control> controls = Controls(form).ToList();
                    ListBox list = controls.OfType<ListBox>().First();
                    seen.Add(form.Text + ": " + string.Join(", ", list.Items.Cast<string>()));
                    // Answers apply in order: one that is a list item is selected, any other must
                    // be a button caption, or First throws.
                    foreach (string answer in answers)
                    {
                        if (list.Items.Contains(answer))
                            list.SelectedItem = answer;
                        else
                            controls.OfType<Button>().First(button => button.Text == answer).PerformClick();
                    }
                }
            };
            timer.Start();
            Program.Run(app, "click " + caption);
        }
    }

    private static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Controls(control)));
    }
}
