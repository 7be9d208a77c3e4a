/*
 * Detects when Outlook's last explorer or inspector window closes, then calls a Shutdown delegate
 * supplied by the caller. It subscribes to Close on each window already open at construction and
 * on each new one. Those window objects are kept in eventSinks so they stay referenced while their
 * handlers are attached.
 */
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
        /// Windows that are already open are hooked before NewExplorer and NewInspector are
        /// subscribed.
        /// </summary>
        public CleanupUtility(Microsoft.Office.Interop.Outlook.Application application, Shutdown shutdownHandler)
        {
            this.application = application;
            this.shutdownHandlerDelegate = shutdownHandler;
            this.eventSinks = new ArrayList();
            this.explorers = application.Explorers;
            this.inspectors = application.Inspectors;
            foreach (Explorer explorer in this.explorers)
            {
                Explorers_NewExplorer(explorer);
            }
            foreach (Inspector inspector in this.inspectors)
            {
                Inspectors_NewInspector(inspector);
            }
            this.explorers.NewExplorer += new ExplorersEvents_NewExplorerEventHandler(Explorers_NewExplorer);
            this.inspectors.NewInspector += new InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
        }

        private void Explorers_NewExplorer(Explorer explorer)
        {
            ((ExplorerEvents_10_Event)explorer).Close += new ExplorerEvents_10_CloseEventHandler(Explorer_Close);
            eventSinks.Add(explorer);
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            ((InspectorEvents_10_Event)inspector).Close += new InspectorEvents_10_CloseEventHandler(Inspector_Close);
            eventSinks.Add(inspector);
        }

        public void Explorer_Close()
        {
            // The counts still include the window that is closing, so a value of 1 or less means
            // it is the last one. Inspector_Close uses the mirrored condition.
            if (application.Explorers.Count <= 1 &&
                application.Inspectors.Count == 0)
            {
                HandleShutdown();
            }
        }

        public void Inspector_Close()
        {
            if (application.Explorers.Count == 0 &&
                application.Inspectors.Count <= 1)
            {
                HandleShutdown();
            }
        }

        /// <summary>
        /// Drops the collections and window references before calling the delegate, which for Addin
        /// is PreShutdown.
        /// </summary>
        private void HandleShutdown()
        {
            explorers = null;
            inspectors = null;
            eventSinks.Clear();
            eventSinks = null;

            if (shutdownHandlerDelegate != null)
            {
                shutdownHandlerDelegate();
            }
        }
    }
}
