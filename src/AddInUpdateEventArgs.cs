/*
 * Event data reporting an update check's outcome as an UpdateStatus value, fixed at construction;
 * the static fields hold the two status values for shorthand use.
 */
using System;
using System.Windows.Forms;
using Tallerel;


namespace QuabeLio
{
    public class AddInUpdateEventArgs : EventArgs
    {
        public AddInUpdateEventArgs(UpdateStatus status)
        {
            Status = status;
        }

        public  static UpdateStatus UpdateAvailable =
            UpdateStatus.UpdateAvailable;

        public  static UpdateStatus NoUpdateAvailable =
            UpdateStatus.NoUpdateAvailable;

        public UpdateStatus Status { get; private set; }

        public enum UpdateStatus
        {
            UpdateAvailable,
            NoUpdateAvailable
        }
    }
}
