using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn
{
    /// <summary>
    /// A modal list of the free rooms. returnValue is the picked index, or -1 when nothing is picked
    /// or the form is cancelled.
    /// </summary>
    public class FreeRoomForm : Form
    {
        public int returnValue = -1;

        public FreeRoomForm(List<string> rooms, string title)
        {
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(rooms.ToArray());
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                returnValue = list.SelectedIndex;
                this.DialogResult = DialogResult.OK;
            };
            this.Text = title;
            this.Size = new Size(320, 260);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
            this.Controls.AddRange(new Control[] { list, ok, cancel });
        }
    }
}
