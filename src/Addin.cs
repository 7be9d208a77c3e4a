/*
 * Hooks into Outlook as a COM add-in. On startup it opens a Redemption session over Outlook's MAPI
 * session, sets up the license data store and purchase form, adds a QuickRoom2 menu with two
 * buttons, and wraps newly opened appointment or meeting inspectors in XApptItem objects. Add
 * Resources lets the user pick address-book entries into three groups and stores each one as a
 * contact in one of three tier folders under the default Contacts folder; XApptItem later reads
 * those folders to find free rooms. Shutdown runs either through OnDisconnection or through the
 * CleanupUtility callback when the last Outlook window closes, and both paths end by releasing the
 * Application object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections;
using OutlookAddIn;
using Ellelin.ClientStorage;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Extensibility;
using Microsoft.Win32;


namespace OutlookAddIn
{
    [Guid("06F8FF3B-CF29-427f-86DE-9AB5CD9A1C58")]
    [ProgId("Ellelin.OutlookAddIn.Connect")]
    public partial class Addin : IDTExtensibility2
    {
        /// <summary>
        /// Names of the three tier subfolders under the default Contacts folder. XApptItem declares
        /// the same names and looks the folders up by them, so the two sets of values must stay in
        /// step.
        /// </summary>
        public const string QuickRoom1 = "1QuickRoom";
        public const string QuickRoom2 = "2QuickRoom";
        public const string QuickRoom3 = "3QuickRoom";
        private const string QuickRoomButtonCaption = "Add Resources";
        private const string QuickRoomButtonTag = "QuickRoom";
        private const string QuickRoomButtonNameGroupsCaption = "Manage Groups";
        private const string QuickRoomButtonNameGroupsTag = "ManageGroups";
        private const String QuickRoomPopupTag = "QuickPopUp";
        private const String QuickRoomPopupCaption = "QuickRoom2";
        private const string WAITMSG = "Your trial period has exprired. The license fee is nominal.";

        Microsoft.Office.Interop.Outlook.Application applicationObject;
        private CommandBarButton toolbarButtonRoomAdd;
        private CommandBarButton toolbarButtonManageResources;
        private CommandBarPopup popup;
        private Redemption.RDOSession rdoSession;
        private InspectorsClass myInspectors;
        /// <summary>
        /// Open XApptItem wrappers keyed by their HashCode. Holding them here keeps each wrapper
        /// and its button handlers referenced until its inspector closes and myAppt_Item_Closed
        /// removes it.
        /// </summary>
        private Hashtable myActiveItems;
        private CleanupUtility eventCleanup;
        private DataStore datastore;

        private OutlookAddIn.BuyNow.BuyNowForm buyMe;
        private GroupsControl manageGroups;

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetForegroundWindow();

        /// <summary>
        /// Stores the Application and creates the CleanupUtility only once. When the add-in is
        /// loaded after Outlook has already started, the host does not call OnStartupComplete, so
        /// it is called here to build the sessions and the menu.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            applicationObject = (Microsoft.Office.Interop.Outlook.Application)application;

            if (eventCleanup == null)
            {
                eventCleanup = new CleanupUtility(applicationObject, new CleanupUtility.Shutdown(PreShutdown));
            }

            if (connectMode != ext_ConnectMode.ext_cm_Startup)
            {
                OnStartupComplete(ref custom);
            }
        }

        /// <summary>
        /// At host shutdown nothing is done here, because that path is driven by CleanupUtility
        /// calling PreShutdown. Any other disconnection releases Outlook directly.
        /// </summary>
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            if (disconnectMode != ext_DisconnectMode.ext_dm_HostShutdown)
            {
                OnBeginShutdown(ref custom);
            }
        }

        public void OnStartupComplete(ref System.Array custom)
        {
            rdoSession = new Redemption.RDOSession();
            // The Redemption session reuses Outlook's logged-on MAPI session instead of logging on
            // separately.
            rdoSession.MAPIOBJECT = applicationObject.Session.MAPIOBJECT;
            datastore = new DataStore();
            buyMe = new OutlookAddIn.BuyNow.BuyNowForm();
            // The data store is given the purchase form; GetProductState is read from it on each
            // button click.
            datastore.DataStoreFactory(buyMe);
            myActiveItems = new Hashtable();
            myInspectors = (InspectorsClass)applicationObject.Inspectors;
            myInspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(myInspectors_NewInspector);

            // The popup goes on the active explorer's Menu Bar, so an explorer window must exist
            // when this runs. The final true argument makes the control temporary.
            CommandBar menuBar = applicationObject.ActiveExplorer().CommandBars["Menu Bar"];
            popup = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            popup.Caption = QuickRoomPopupCaption;
            popup.Tag = QuickRoomPopupTag;
            toolbarButtonRoomAdd = AddPopupButton(QuickRoomButtonCaption, QuickRoomButtonTag);
            toolbarButtonRoomAdd.Click += new _CommandBarButtonEvents_ClickEventHandler(OnToolbarButtonClick);
            toolbarButtonManageResources = AddPopupButton(QuickRoomButtonNameGroupsCaption, QuickRoomButtonNameGroupsTag);
            toolbarButtonManageResources.Click += new _CommandBarButtonEvents_ClickEventHandler(OnToolbarManageResourcesClick);
        }

        private CommandBarButton AddPopupButton(string caption, string tag)
        {
            CommandBarButton button = (CommandBarButton)popup.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            button.Caption = caption;
            button.Tag = tag;
            return button;
        }

        /// <summary>
        /// The CleanupUtility callback at host shutdown: removes the popup, then releases Outlook as
        /// OnDisconnection does otherwise.
        /// </summary>
        private void PreShutdown()
        {
            popup.Delete(Type.Missing);
            System.Array custom = new object[0];
            OnBeginShutdown(ref custom);
        }

        /// <summary>
        /// Drops the cleanup utility and releases the add-in's reference to the Application object.
        /// It then forces a collection with finalizers, so the remaining COM wrappers are released
        /// while Outlook shuts down.
        /// </summary>
        public void OnBeginShutdown(ref System.Array custom)
        {
            eventCleanup = null;

            System.Runtime.InteropServices.Marshal.ReleaseComObject(applicationObject);
            applicationObject = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// Shows the trial message for an expired trial, and the purchase dialog for an
        /// unregistered product or an expired trial. The Manage Groups dialog opens afterwards in
        /// every case.
        /// </summary>
        private void OnToolbarManageResourcesClick(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            if (datastore.GetProductState == ProductState.FullTrial)
            {
                MessageBox.Show(WAITMSG);
            }

            if (datastore.GetProductState == ProductState.NotRegistered || datastore.GetProductState == ProductState.FullTrial)
            {
                buyMe.ShowDialog();
                // The shown form is dropped, and a fresh one is created and handed to the data
                // store again. Later checks, and XApptItem instances created from now on, use the
                // new form.
                buyMe = null;
                System.GC.Collect();
                buyMe = new OutlookAddIn.BuyNow.BuyNowForm();
                datastore.DataStoreFactory(buyMe);
            }

            // A new GroupsControl is built on each click; the previous one is dropped and
            // collected first.
            this.manageGroups = null;
            System.GC.Collect();
            this.manageGroups = new GroupsControl();
            this.manageGroups.GroupsControlFactory(this.applicationObject, this.rdoSession);
            var helper = new System.Windows.Interop.WindowInteropHelper(this.manageGroups);
            // Owning the dialog by the window that was in the foreground at click time keeps the
            // dialog in front of that window while it is modal.
            helper.Owner = new IntPtr(GetForegroundWindow());
            try
            {
                this.manageGroups.ShowDialog();
            }
            catch (InvalidOperationException ioe)
            {
                System.Windows.Forms.MessageBox.Show("Exception on ShowDialog:" + ioe.Message);
            }
        }

        /// <summary>
        /// Lets the user choose resources in a three-list address-book dialog and files each one as
        /// a contact in a tier folder, creating missing folders along the way. Nothing is changed
        /// if the dialog throws or returns no entries.
        /// </summary>
        private void OnToolbarButtonClick(CommandBarButton cmdBarbutton, ref bool cancel)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder roomfolderA = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder roomfolderB = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder roomfolderC = null;
            Microsoft.Office.Interop.Outlook.ContactItem room = null;
            Redemption.RDORecipients recipientlist = null;

            if (datastore.GetProductState == ProductState.FullTrial)
            {
                MessageBox.Show(WAITMSG);
            }

            if (datastore.GetProductState == ProductState.NotRegistered || datastore.GetProductState == ProductState.FullTrial)
            {
                buyMe.ShowDialog();
                buyMe = null;
                System.GC.Collect();
                buyMe = new OutlookAddIn.BuyNow.BuyNowForm();
                datastore.DataStoreFactory(buyMe);
            }

            try
            {
                // Three selection lists, labelled Group A, B and C. Any exception is swallowed and
                // leaves recipientlist null.
                recipientlist = rdoSession.AddressBook.ShowAddressBook(System.Reflection.Missing.Value, "Select QuickRoom2 Resources", false, true, 3, "Group A", "Group B", "Group C", System.Reflection.Missing.Value);
            }
            catch (System.Exception)
            {
            }
            if (recipientlist != null && recipientlist.Count > 0)
            {
                Microsoft.Office.Interop.Outlook.NameSpace oNs = applicationObject.GetNamespace("mapi");
                Microsoft.Office.Interop.Outlook.MAPIFolder rootRoomFolder = oNs.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

                // Indexing Folders with a name that does not exist throws, so the catch creates
                // the tier as a contacts folder and fetches it again. The same is done for each of
                // the three tiers.
                try
                { roomfolderA = rootRoomFolder.Folders[QuickRoom1]; }
                catch
                {
                    rootRoomFolder.Folders.Add(QuickRoom1, OlDefaultFolders.olFolderContacts);
                    roomfolderA = rootRoomFolder.Folders[QuickRoom1];
                }

                try
                { roomfolderB = rootRoomFolder.Folders[QuickRoom2]; }
                catch
                {
                    rootRoomFolder.Folders.Add(QuickRoom2, OlDefaultFolders.olFolderContacts);
                    roomfolderB = rootRoomFolder.Folders[QuickRoom2];
                }

                try
                { roomfolderC = rootRoomFolder.Folders[QuickRoom3]; }
                catch
                {
                    rootRoomFolder.Folders.Add(QuickRoom3, OlDefaultFolders.olFolderContacts);
                    roomfolderC = rootRoomFolder.Folders[QuickRoom3];
                }

                // Redemption collections are 1-based, so i runs from 1 to Count.
                for (int i = 1; i <= recipientlist.Count; i++)
                {
                    Redemption.RDORecipient thisrecipient = recipientlist.Item(i);
                    try
                    {
                        try
                        {
                            // A failure while creating or filling the contact skips only this
                            // recipient.
                            room = applicationObject.CreateItem(OlItemType.olContactItem) as Microsoft.Office.Interop.Outlook.ContactItem;
                            room.Email1Address = thisrecipient.Address;
                            room.FullName = thisrecipient.Name;
                        }
                        catch (System.Exception e)
                        { MessageBox.Show("A selected room [" + thisrecipient.Name + "] could not be converted from recipient to contact, becuase: " + e.Message); continue; }
                        // A failed save is reported, and the move below is still attempted.
                        try { room.Save(); }
                        catch (System.Exception e)
                        { MessageBox.Show("A selected room [" + thisrecipient.Name + "] could not be saved, becuase: " + e.Message); }

                        // The recipient's Type selects the tier: 1 (olRequired) goes to
                        // 1QuickRoom, 2 (olOptional) goes to 2QuickRoom, and 3 (olResource) or any
                        // other value goes to 3QuickRoom.
                        switch (thisrecipient.Type)
                        {
                            case ((int)OlMeetingRecipientType.olRequired):
                                room.Move(roomfolderA);
                                break;
                            case ((int)OlMeetingRecipientType.olOptional):
                                room.Move(roomfolderB);
                                break;
                            case ((int)OlMeetingRecipientType.olResource):
                                room.Move(roomfolderC);
                                break;
                            default:
                                room.Move(roomfolderC);
                                break;
                        }
                    }
                    catch (System.Exception e)
                    { MessageBox.Show("A selected room [" + thisrecipient.Name + "] could not be added to QuickRoom, becuase: " + e.Message); }
                }
            }
        }

        /// <summary>
        /// Only meeting and appointment items get a wrapper. Any failure, including a HashCode
        /// already in myActiveItems (which makes Hashtable.Add throw), is shown in a message box
        /// instead of reaching Outlook.
        /// </summary>
        private void myInspectors_NewInspector(Inspector Inspector)
        {
            try
            {
                object myitem = Inspector.CurrentItem;
                if (myitem is Microsoft.Office.Interop.Outlook.MeetingItem || myitem is Microsoft.Office.Interop.Outlook.AppointmentItem)
                {
                    XApptItem myAppt = new XApptItem(myitem, applicationObject, rdoSession, ref datastore, this.buyMe);
                    myAppt.Item_Closed += new XEventHandler(myAppt_Item_Closed);
                    myActiveItems.Add(myAppt.HashCode, myAppt);
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Raised by XApptItem when its inspector closes. Removing the entry lets the wrapper and
        /// its COM references be collected, and the forced collection does that at once.
        /// </summary>
        private void myAppt_Item_Closed(object sender, XEventArgs e)
        {
            myActiveItems.Remove(e.HashCode);
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

    }
}
