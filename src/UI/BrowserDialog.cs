using System.Drawing;
using System.Windows.Forms;
using QuabeLio.Booking;
using QuabeLio.Net;
using QuabeLio.Web;

namespace QuabeLio.UI
{
    /// <summary>
    /// Shows a browser scenario in a modal window of its own, which closes when the scenario is
    /// completed or when the user closes it.
    /// </summary>
    public static class BrowserDialog
    {
        public static void ShowDialog(BrowserScenario scenario)
        {
            var context = OutlookContext.Current;
            ShowDialog(scenario, context == null ? null : context.OutlookWindow);
        }

        /// <summary>
        /// Shows the forms login page, which stores the password typed there for the profile
        /// user. Logging the session in with it is left to the caller.
        /// </summary>
        public static void ShowLoginDialog(ITallerelHttpSession session)
        {
            ShowDialog(BrowserScenarioFactory.FormsLoginScenario(session));
        }

        private static void ShowDialog(BrowserScenario scenario, IWin32Window owner)
        {
            var options = scenario.PreferredWindowOptions;
            using (var form = new Form())
            using (var viewer = new WebViewer { Dock = DockStyle.Fill })
            {
                form.Text = Constants.TalleRelString;
                form.Icon = Images.TallerelIcon;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                form.MaximizeBox = scenario.Resizable;
                form.FormBorderStyle = scenario.Resizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(options.Left, options.Top, options.Width, options.Height);
                form.WindowState = options.WindowState;
                form.Controls.Add(viewer);

                viewer.ScriptErrorsSuppressed = scenario.SuppressJavaScriptErrors;
                viewer.PopupHandler = url =>
                {
                    var popup = scenario.OnPopupOpened(url);
                    if (popup == null)
                    {
                        return false;
                    }
                    // Not from inside the browser's event: the popup is modal.
                    form.BeginInvoke(new MethodInvoker(() => ShowDialog(popup, form)));
                    return true;
                };
                scenario.Browser = viewer;
                scenario.ScenarioCompleted += (sender, e) => form.BeginInvoke(new MethodInvoker(form.Close));
                form.Shown += (sender, e) => scenario.Execute();

                form.ShowDialog(owner);
            }
        }
    }
}
