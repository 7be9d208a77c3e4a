using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn.BuyNow
{
    /// <summary>
    /// The purchase form shown before an action while the product is not bought; the DataStore sets
    /// its message. It closes with OK or Escape.
    /// </summary>
    public class BuyNowForm : Form
    {
        private readonly Label message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public BuyNowForm()
        {
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            this.Text = "Buy QuickRoom2";
            this.Size = new Size(360, 160);
            this.AcceptButton = ok;
            this.CancelButton = ok;
            this.Controls.Add(message);
            this.Controls.Add(ok);
        }

        public string Message
        {
            get { return message.Text; }
            set { message.Text = value; }
        }
    }
}
