/*
 * Lays out a fixed-border modal form that sizes itself to its content: a wrapped message on top,
 * three labelled text boxes, and OK and Cancel buttons below. The properties read and write the
 * boxes directly, so a caller can fill them before showing the form and read them after it closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuabeLio.UI
{
    /// <summary>
    /// Asks for the user name, password and domain that the booking server's Windows
    /// authentication wants. OK closes it with DialogResult.OK, Cancel with DialogResult.Cancel.
    /// </summary>
    public class DomainAuthDialog : Form
    {
        private readonly TextBox _userName = new TextBox { Width = 220 };
        private readonly TextBox _password = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly TextBox _domain = new TextBox { Width = 220 };

        public DomainAuthDialog(Icon icon, string title, string userNameLabel, string passwordLabel, string domainLabel,
            string okText, string cancelText, string message)
        {
            Icon = icon;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // When the form is shown modally, a button's DialogResult closes it with that result,
            // with no click handler needed.
            var ok = new Button { Text = okText, DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // The flow runs right to left, so Cancel, added first, sits at the right edge and OK
            // sits to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            // A maximum height of 0 means no height limit, so the text wraps at 330 pixels and the
            // label grows downward.
            var messageLabel = new Label { Text = message, AutoSize = true, MaximumSize = new Size(330, 0), Margin = new Padding(3, 3, 3, 12) };
            layout.Controls.Add(messageLabel, 0, 0);
            layout.SetColumnSpan(messageLabel, 2);
            // Rows 1 to 3 hold the fields; row 0 holds the message and row 4 the buttons, and both
            // of those span the two columns.
            AddRow(layout, 1, userNameLabel, _userName);
            AddRow(layout, 2, passwordLabel, _password);
            AddRow(layout, 3, domainLabel, _domain);
            layout.Controls.Add(buttons, 0, 4);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);

            // Enter in a text box clicks OK and Escape clicks Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Username
        {
            get { return _userName.Text; }
            set { _userName.Text = value; }
        }

        public string Password
        {
            get { return _password.Text; }
            set { _password.Text = value; }
        }

        public string Domain
        {
            get { return _domain.Text; }
            set { _domain.Text = value; }
        }

        private static void AddRow(TableLayoutPanel layout, int row, string label, TextBox box)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            layout.Controls.Add(box, 1, row);
        }
    }
}
