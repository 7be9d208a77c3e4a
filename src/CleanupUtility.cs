using System;
using System.Collections;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn
{
    public class CleanupUtility
    {
        private const string QuickRoomPopupTag = "QuickPopUp";

        public delegate void Shutdown();

        private Microsoft.Office.Interop.Outlook.Application application;

        private Explorers explorers;
        private Inspectors inspectors;
        private ArrayList eventSinks;

        private Shutdown shutdownHandlerDelegate;

        /// <summary>
        /// The last explorer is closing and no inspectors remain, so Outlook is shutting down.
        /// </summary>
        public void Explorer_Close()
        {
            if (application.Explorers.Count <= 1 &&
                application.Inspectors.Count == 0)
            {
                HandleShutdown();
            }
        }

        /// <summary>
        /// The last inspector is closing and no explorers remain.
        /// </summary>
        public void Inspector_Close()
        {
            if (application.Explorers.Count == 0 &&
                application.Inspectors.Count <= 1)
            {
                HandleShutdown();
            }
        }

        private void HandleShutdown()
        {
            explorers = null;
            inspectors = null;
            // The event references are dropped before the shutdown callback runs, so the COM
            // objects can be released.
            eventSinks.Clear();
            eventSinks = null;

            if (shutdownHandlerDelegate != null)
            {
                shutdownHandlerDelegate();
            }
        }
    }
}
