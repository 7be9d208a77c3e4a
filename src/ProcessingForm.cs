using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn
{
    /// <summary>A modeless progress window: a step per room searched.</summary>
    public class ProcessingForm : Form
    {
        private readonly ProgressBar progress;

        public ProcessingForm(int count)
        {
            progress = new ProgressBar { Dock = DockStyle.Fill, Maximum = count, Step = 1 };
            this.Text = "Searching for free rooms...";
            this.Size = new Size(320, 80);
            this.Controls.Add(progress);
        }

        /// <summary>
        /// Shows the window over its owner. A zero handle, when no window is in the foreground, means
        /// no owner; Mono's Show(owner) cannot take one.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (owner.Handle == IntPtr.Zero)
                base.Show();
            else
                base.Show(owner);
        }

        public void incrementProgress()
        {
            progress.PerformStep();
            this.Update();
        }
    }
}
