using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace QuabeLio.UI
{
    /// <summary>
    /// A small modal window that runs its work on a background thread while it shows
    /// StatusMessage. It closes when the work is done, but not before MinimumDisplayTimeMilliseconds;
    /// an exception of the work is thrown again by ShowDialog once the window has closed.
    /// </summary>
    public class ProcessingDialog : Form
    {
        private readonly Action<ProcessingDialog> _work;
        private readonly Label _statusLabel;
        private Exception _error;
        private bool _workDone;

        public ProcessingDialog(Action<ProcessingDialog> work)
        {
            _work = work;

            Text = Constants.TalleRelString;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 90);

            _statusLabel = new Label { AutoEllipsis = true, Bounds = new Rectangle(15, 15, 310, 30) };
            var progress = new ProgressBar { Style = ProgressBarStyle.Marquee, Bounds = new Rectangle(15, 50, 310, 20) };
            Controls.Add(_statusLabel);
            Controls.Add(progress);
        }

        public int MinimumDisplayTimeMilliseconds { get; set; }

        /// <summary>
        /// Can be set from the work while it runs.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusLabel.Text; }
            set
            {
                if (_statusLabel.InvokeRequired)
                {
                    _statusLabel.BeginInvoke(new MethodInvoker(() => _statusLabel.Text = value));
                }
                else
                {
                    _statusLabel.Text = value;
                }
            }
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            var result = base.ShowDialog(owner);
            if (_error != null)
            {
                ExceptionDispatchInfo.Capture(_error).Throw();
            }
            return result;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            var shown = Stopwatch.StartNew();
            new Thread(() =>
            {
                try
                {
                    _work(this);
                }
                catch (Exception ex)
                {
                    _error = ex;
                }

                var remaining = MinimumDisplayTimeMilliseconds - (int)shown.ElapsedMilliseconds;
                if (remaining > 0)
                {
                    Thread.Sleep(remaining);
                }
                BeginInvoke(new MethodInvoker(() =>
                {
                    _workDone = true;
                    DialogResult = DialogResult.OK;
                }));
            }) { IsBackground = true, Name = "ProcessingDialog" }.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The window stays until the work is done.
            e.Cancel = !_workDone;
            base.OnFormClosing(e);
        }
    }
}
