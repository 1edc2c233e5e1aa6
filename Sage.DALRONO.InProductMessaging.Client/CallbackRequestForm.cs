using System.Drawing;
using System.Windows.Forms;
using Sage.Common.Controls;

namespace Sage.DALRONO.InProductMessaging.Client
{
    /// <summary>
    /// Asks for the name and telephone number to call back.
    /// </summary>
    public class CallbackRequestForm : ThemedForm
    {
        public TextBox txtName = new TextBox();
        public TextBox txtNumber = new TextBox();

        public CallbackRequestForm()
        {
            LayOut(this, "Request a call back", new Size(320, 130));
            Controls.Add(new Label { Text = "Name", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Telephone number", Location = new Point(12, 47), AutoSize = true });
            txtName.SetBounds(130, 12, 178, 20);
            txtNumber.SetBounds(130, 44, 178, 20);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 92) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 92) };
            Controls.AddRange(new Control[] { txtName, txtNumber, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Lays out a fixed Live Link dialog.
        /// </summary>
        internal static void LayOut(Form dialog, string title, Size size)
        {
            dialog.Text = title;
            dialog.ClientSize = size;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
        }
    }

    /// <summary>
    /// Says that a call back needs support cover.
    /// </summary>
    public class NoSageCoverCallbackRequestForm : ThemedForm
    {
        public NoSageCoverCallbackRequestForm()
        {
            CallbackRequestForm.LayOut(this, "Request a call back", new Size(320, 110));
            Controls.Add(new Label
            {
                Text = "A call back needs a support cover. Please contact us to add cover to your account.",
                Location = new Point(12, 12),
                Size = new Size(296, 50)
            });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(233, 75) };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }

    /// <summary>
    /// A message box in the Live Link style.
    /// </summary>
    public class ConnectMessage : ThemedForm
    {
        private ConnectMessage(string title, string message)
        {
            CallbackRequestForm.LayOut(this, title, new Size(340, 110));
            Controls.Add(new Label { Name = "lblMessage", Text = message, Location = new Point(12, 12), Size = new Size(316, 50) });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(253, 75) };
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public static void Show(string title, string message, IWin32Window owner)
        {
            using (ConnectMessage form = new ConnectMessage(title, message))
            {
                form.ShowDialog(owner);
            }
        }
    }
}
