/*
 * Shows a modal message box with a fixed caption and an OK button. The icon is chosen by severity:
 * information, warning or error. A null or empty message shows nothing.
 */
using System.Windows.Forms;

namespace QuabeLio
{
	public static class Notifier
	{
		public static void Information(string message)
		{
		    ShowMessage(message, MessageBoxIcon.Asterisk);
		}

		public static void Warning(string message)
		{
		    ShowMessage(message, MessageBoxIcon.Exclamation);
		}

		public static void Error(string message)
		{
			ShowMessage(message, MessageBoxIcon.Hand);
		}

		private static void ShowMessage(string message, MessageBoxIcon icon)
		{
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, "Tallerel", MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
            }
		}
	}
}
