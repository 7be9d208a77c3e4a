/*
 * Attaches a temporary four-button QuickRoom2 toolbar to one open appointment or meeting
 * inspector. On a button click it searches the matching tier contacts folder for rooms that are
 * free for the whole meeting, lets the user pick one, and adds it as a recipient. The tiers are
 * the 1QuickRoom, 2QuickRoom and 3QuickRoom subfolders of the default Contacts folder, and the All
 * Groups button tries them in that order. Free time is read for each room from Outlook's FreeBusy
 * string in 30-minute slots. When the inspector closes, the toolbar is deleted and Item_Closed
 * reports this wrapper's HashCode so the owner can drop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Redemption;
using System.Windows.Forms;
using Ellelin.ClientStorage;


using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn;

namespace OutlookAddIn
{
    public class XApptItem
    {
        private const string groupAll = "All Groups";
        private const string groupA = "Group A";
        private const string groupB = "Group B";
        private const string groupC = "Group C";
        public const string QuickRoom1 = "1QuickRoom";
        public const string QuickRoom2 = "2QuickRoom";
        public const string QuickRoom3 = "3QuickRoom";
        private const string WAITMSG = "Your trial period has exprired. The license fee is nominal.";
        
        /// <summary>
        /// License state shared with Addin; it is checked on every click before searching.
        /// </summary>
        private DataStore thedatastore;
        private OutlookAddIn.BuyNow.BuyNowForm thebuyMe;
        
        private AppointmentItem myApptItem;
        private Microsoft.Office.Interop.Outlook.Application applicationObject;
        private RDOSession rdoSession;
        private Inspector myInspector;

        private XEventHandler itemClosedHandler;

        /// <summary>
        /// Stays 0 until HashCode first computes it; button tags embed this value.
        /// </summary>
        private int myID;
        /// <summary>
        /// Tag of the button clicked last on this bar, used to tell a repeat click from a click on
        /// another button.
        /// </summary>
        private String lastButtonID;
        /// <summary>
        /// Name of the room added by the last click, or empty after a search found nothing.
        /// </summary>
        private String lastFullName;

        private CommandBar myCommandBar;
        private CommandBarButton myButtonGroupA;
        private CommandBarButton myButtonGroupB;
        private CommandBarButton myButtonGroupC;
        private CommandBarButton myButtonGroupAll;

        private object myMissing;

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetForegroundWindow();

        /// <summary>
        /// A meeting item is replaced by its associated appointment; false asks Outlook not to add
        /// that appointment to the calendar.
        /// </summary>
        public XApptItem(object item, Microsoft.Office.Interop.Outlook.Application application, RDOSession session, ref DataStore datastore, OutlookAddIn.BuyNow.BuyNowForm buyMe)
        {
            this.myApptItem = item is MeetingItem ? ((MeetingItem)item).GetAssociatedAppointment(false) : (AppointmentItem)item;
            this.applicationObject = application;
            this.rdoSession = session;
            this.thedatastore = datastore;
            this.thebuyMe = buyMe;
            this.myMissing = System.Reflection.Missing.Value;
            this.myInspector = this.myApptItem.GetInspector;

            // A temporary bar of four buttons, tagged with this item's ID and the group's letter.
            this.myCommandBar = this.myInspector.CommandBars.Add("QuickRoom2", MsoBarPosition.msoBarTop, false, true);
            this.myButtonGroupA = this.AddGroupButton(groupA, "A");
            this.myButtonGroupB = this.AddGroupButton(groupB, "B");
            this.myButtonGroupC = this.AddGroupButton(groupC, "C");
            this.myButtonGroupAll = this.AddGroupButton(groupAll, "Z");
            ((InspectorEvents_10_Event)this.myInspector).Close += new InspectorEvents_10_CloseEventHandler(this.myInspector_Close);
        }

        /// <summary>
        /// Each tag is the HashCode followed by one letter, so ID 12345 with A gives 12345A. The
        /// first call computes HashCode, so all four buttons share the same ID.
        /// </summary>
        private CommandBarButton AddGroupButton(string caption, string group)
        {
            CommandBarButton button = (CommandBarButton)this.myCommandBar.Controls.Add(MsoControlType.msoControlButton, this.myMissing, this.myMissing, this.myMissing, true);
            button.Caption = caption;
            button.Tag = this.HashCode + group;
            button.Click += new _CommandBarButtonEvents_ClickEventHandler(this.myButton_Click);
            return button;
        }

        /// <summary>
        /// Deletes the toolbar, then notifies subscribers with this wrapper's ID. Addin uses that
        /// ID to remove the wrapper from its table.
        /// </summary>
        private void myInspector_Close()
        {
            this.myCommandBar.Delete();
            if (this.itemClosedHandler != null)
            {
                this.itemClosedHandler(this, new XEventArgs(this.HashCode));
            }
        }

        public event XEventHandler Item_Closed
        {
            add
            {
                this.itemClosedHandler += value;
            }
            remove
            {
                this.itemClosedHandler -= value;
            }
        }

        /// <summary>
        /// Computed once and cached: the item's hash code plus the current minute, second and
        /// millisecond. For example, 1000 + 5 + 30 + 250 = 1285.
        /// </summary>
        public int HashCode
        {
            get
            {
                if (this.myID == 0)
                {
                    this.myID = this.myApptItem.GetHashCode() + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond;
                }


                return this.myID;
            }
        }

        /// <summary>
        /// The tag without its last character must match this wrapper's ID, or the click is
        /// ignored. For tag 12345A the ID part is 12345.
        /// </summary>
        public void myButton_Click(CommandBarButton control, ref bool CancelDefault)
        {
            String buttonTagID = control.Tag.Remove(control.Tag.Length - 1, 1);
            if (buttonTagID != myID.ToString())
                return;

            Microsoft.Office.Interop.Outlook.Recipient mailRoom = null;
            RDOAddressList gal = null;
            Boolean first = false;

            // Same license check as in Addin; the search below runs after the dialog closes.
            if (thedatastore.GetProductState == ProductState.FullTrial)
            {
                MessageBox.Show(WAITMSG);
            }

            if (thedatastore.GetProductState == ProductState.NotRegistered || thedatastore.GetProductState == ProductState.FullTrial)
            {
                thebuyMe.ShowDialog();
                thebuyMe = null;
                System.GC.Collect();
                thebuyMe = new OutlookAddIn.BuyNow.BuyNowForm();
                thedatastore.DataStoreFactory(thebuyMe);
            }

            NameSpace oNs = applicationObject.GetNamespace("mapi");
            Inspector thisinspector = applicationObject.ActiveInspector();
            // The item comes from whichever inspector is active at click time, and its Start and
            // End bound the search.
            AppointmentItem apptItem = thisinspector.CurrentItem as AppointmentItem;

            Microsoft.Office.Interop.Outlook.MAPIFolder rootRoomFolder = oNs.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

            // Without a Global Address List the search cannot run, so the click ends with a
            // message.
            if (rdoSession.AddressBook.GAL == null)
            {
                MessageBox.Show("Could not get Exchange Global Address Book. Are you online?", "QuickRoom");
                return;
            }

            try
            {
                gal = rdoSession.AddressBook.GAL;
            }
            catch
            {
            }

            RDOAddressEntries galdisplay = gal.AddressEntries;

            // first is true only when this button differs from the one clicked last on this bar.
            if (control.Tag == lastButtonID)
            {
                first = false;
            }
            else
            {
                first = true;
                lastButtonID = control.Tag;
            }

            // Keeps only the tag's last letter. A, B and C map to the three tier folders, and Z
            // means all groups.
            buttonTagID = control.Tag.Remove(0, control.Tag.Length - 1);
            if (buttonTagID != "Z")
            {
                switch (buttonTagID)
                {   
                    case "A":
                        buttonTagID = QuickRoom1;
                        break;
                    case "B":
                        buttonTagID = QuickRoom2;
                        break;
                    case "C":
                        buttonTagID = QuickRoom3;
                        break;
                    default:
                        buttonTagID = QuickRoom1;
                        break;
                }

                // A null result means no room was free or the user chose none. It clears
                // lastFullName and ends the click.
                mailRoom = this.findFreeRoom(rootRoomFolder, galdisplay, buttonTagID, apptItem.Start, apptItem.End, lastFullName, first);
                if (mailRoom == null)
                {
                    lastFullName = "";
                    MessageBox.Show("No free room available in " + control.Caption + " or none selected.", "QuickRoom2");
                    return;
                }

                lastFullName = mailRoom.Name;
                // The room is added by display name and then resolved together with the other
                // recipients.
                apptItem.Recipients.Add(mailRoom.Name);
                apptItem.Recipients.ResolveAll();
            }
            else
            {
                // All Groups tries tier 1, then 2, then 3, and stops at the first tier that
                // returns a room. Cancelling the picker for one tier moves the search on to the
                // next.
                mailRoom = this.findFreeRoom(rootRoomFolder, galdisplay, QuickRoom1, apptItem.Start, apptItem.End, lastFullName, first);
                if (mailRoom == null)
                {
                    mailRoom = this.findFreeRoom(rootRoomFolder, galdisplay, QuickRoom2, apptItem.Start, apptItem.End, lastFullName, first);
                    if (mailRoom == null)
                    {
                        mailRoom = this.findFreeRoom(rootRoomFolder, galdisplay, QuickRoom3, apptItem.Start, apptItem.End, lastFullName, first);
                        if (mailRoom == null)
                        {
                            lastFullName = "";
                            MessageBox.Show("No free resource available or none selected.", "QuickRoom2");
                            return;
                        }
                        else
                        {
                            lastFullName = mailRoom.Name;
                            apptItem.Recipients.Add(mailRoom.Name);
                            apptItem.Recipients.ResolveAll();
                        }
                    }
                    else
                    {
                        lastFullName = mailRoom.Name;
                        apptItem.Recipients.Add(mailRoom.Name);
                        apptItem.Recipients.ResolveAll();
                    }
                }
                else
                {
                    lastFullName = mailRoom.Name;
                    apptItem.Recipients.Add(mailRoom.Name);
                    apptItem.Recipients.ResolveAll();
                }
            }
        }
        /// <summary>
        /// Returns the recipient for the room the user picks among rooms in the tier folder that
        /// are free for the whole meeting. It returns null when the folder is missing or empty,
        /// nothing is free, or the picker is cancelled.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Recipient findFreeRoom(Microsoft.Office.Interop.Outlook.MAPIFolder maincontactfolder, RDOAddressEntries gal, String roomtier, DateTime meetingStartDateTime, DateTime meetingEndDateTime, String theLastName, Boolean firstTimeFired)
        {
            Boolean roomIsFree = true;
            Microsoft.Office.Interop.Outlook.MAPIFolder tier = null;
            Microsoft.Office.Interop.Outlook.Items tiercontacts = null;
            Microsoft.Office.Interop.Outlook.Recipient thisroom = null;

            int halfHourIndex = 0;

            string sortProperty = "JobTitle";//Defaults to Job Title

            // freeRooms and allrooms are filled together, so the picker's index into the names
            // list selects the same room in allrooms.
            List<string> freeRooms = new List<string>();
            List<Microsoft.Office.Interop.Outlook.Recipient> allrooms = new List<Microsoft.Office.Interop.Outlook.Recipient>();

            try
            {
                tier = maincontactfolder.Folders[roomtier];
            }
            catch
            {
                MessageBox.Show("Could not find [" + roomtier + "]. Did you set up resources from the main toolbar?", "QuickRoom2");
                return null;
            }

            if (tier.Items.Count == 0)
                return null;

            try
            {
                tiercontacts = tier.Items;
                // Contacts are checked in ascending job-title order; a sort failure is reported
                // and the search continues.
                tiercontacts.Sort("[" + sortProperty + "]", false);
            }
            catch
            {
                MessageBox.Show("Could not sort [" + roomtier + "].","QuickRoom2");
            }
            TimeSpan ts = meetingEndDateTime.Subtract(meetingStartDateTime);
            IFormatProvider culture = new CultureInfo("en-US", true);

            // Index of the half-hour slot the meeting starts in: hour times 2, plus 1 for the
            // second half of the hour. For example, 09:50 gives 18 + 1 = 19, and 00:40 gives 0 + 1
            // = 1.
            if (meetingStartDateTime.TimeOfDay < DateTime.ParseExact("01:00", "HH:mm", culture).TimeOfDay)
            {
                halfHourIndex = (int)Math.Truncate((double)meetingStartDateTime.Minute / 30);
            }
            else
            {
                halfHourIndex = meetingStartDateTime.Hour * 60 / 30;
                halfHourIndex += (int)Math.Truncate((double)meetingStartDateTime.Minute / 30);
            }


            // The progress form spans the contact count, advances once per contact, and is closed
            // in finally even when the loop throws.
            ProcessingForm processingWithProgress = new ProcessingForm(tiercontacts.Count);
            processingWithProgress.Show(new WindowWrapper(new IntPtr(GetForegroundWindow())));

            try
            {
                foreach (Microsoft.Office.Interop.Outlook.ContactItem mailRoom in tiercontacts)
                {
                    // A contact whose address does not resolve is reported and treated as not
                    // free.
                    thisroom = applicationObject.Session.CreateRecipient(mailRoom.Email1Address);
                    if (thisroom.Resolve() == false)
                    {
                        MessageBox.Show("[" + mailRoom.FullName + "] is not in the Global Address List. QuickRoom2 will continue searching, but you will need to edit or delete this resource using the [Manage Resources] dialog.", "QuickRoom2");
                        roomIsFree = false;
                        thisroom = null;
                    }
                    else
                    {
                        // One character per 30-minute slot, indexed from halfHourIndex. With
                        // CompleteFormat false, 0 means free, so any other character marks the
                        // room busy.
                        string busyTimes = thisroom.FreeBusy(meetingStartDateTime, 30, false);
                        // The check covers every slot from the start slot to the one the meeting ends
                        // in, so a 30-minute meeting at 09:50 checks 09:30 and 10:00.
                        for (int i = halfHourIndex; i < halfHourIndex + (int)Math.Ceiling((ts.TotalMinutes + meetingStartDateTime.TimeOfDay.TotalMinutes % 30) / 30); i++)
                        {
                            if (busyTimes.Substring(i, 1) != "0")
                            {
                                roomIsFree = false;
                                thisroom = null;
                                break;
                            }
                            else
                            {
                                roomIsFree = true;
                            }
                        }

                        if (roomIsFree == true)
                        {
                            freeRooms.Add(thisroom.Name);
                            allrooms.Add(thisroom);
                            roomIsFree = false;
                            thisroom = null;
                        }
                    }

                    processingWithProgress.incrementProgress();
                }
            }
            finally
            {
                processingWithProgress.Close();
            }

            if (freeRooms.Count > 0)
            {
                // The picker lists the free names under the tier folder's Description. returnValue
                // is -1 when nothing is chosen; otherwise it is the index into allrooms.
                FreeRoomForm freeRoomForm = new FreeRoomForm(freeRooms, tier.Description);
                freeRoomForm.ShowDialog(new WindowWrapper(new IntPtr(GetForegroundWindow())));
                int returnValue = freeRoomForm.returnValue;
                if (returnValue == -1)
                {
                    freeRoomForm.Dispose();
                    return null;
                }
                else
                {
                    freeRoomForm.Dispose();
                    return allrooms[returnValue];
                }
            }
            return null;
        }
    }
}
