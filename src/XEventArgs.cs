using System;
using System.Windows.Forms;

namespace OutlookAddIn
{
    public delegate void XEventHandler(object sender, XEventArgs e);

    /// <summary>Carries the HashCode that keys a closed item in the add-in's table of open items.</summary>
    public class XEventArgs : EventArgs
    {
        public XEventArgs(int hashCode)
        {
            HashCode = hashCode;
        }

        public int HashCode { get; private set; }
    }

    /// <summary>An owner for Windows Forms dialogs, made from a window handle.</summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
