/*
 * Drives the appointment ribbon controls for the booking add-in: three buttons and two popup menus
 * are handed in, and the class switches them between a few display states. The constructor puts
 * them in a waiting state. Callers then pick one of PrepareForMessageDisplay, EnableAddBookings or
 * EnableEditBookings once the appointment's booking status is known, and SuspendButtons returns to
 * a waiting look while work is in progress. Each state method first hides the controls that belong
 * to the other states, so the states replace one another rather than stacking.
 */
using QuabeLio.Booking;
using QuabeLio.Localization;

namespace QuabeLio
{
	public class AddInAppointmentUI
	{
		public AddInAppointmentUI(IOutlookButton addBookingsButton, IOutlookButton editBookingsButton, IOutlookButton messageButton, IOutlookPopupMenu quickBookingMenu, IOutlookPopupMenu quickBookingOtherMenu)
		{
			Initialize(addBookingsButton, editBookingsButton, messageButton, quickBookingMenu, quickBookingOtherMenu);
		}

		/// <summary>
		/// Initializes the user interface for the specified active appointment.
		/// </summary>
		/// <param name="addBookingsButton"></param>
		/// <param name="editBookingsButton"></param>
		/// <param name="messageButton"></param>
		/// <param name="quickBookingMenu"></param>
		/// <param name="quickBookingOtherMenu"></param>
		private void Initialize(IOutlookButton addBookingsButton, IOutlookButton editBookingsButton, IOutlookButton messageButton, IOutlookPopupMenu quickBookingMenu, IOutlookPopupMenu quickBookingOtherMenu)
		{
			// Only the add button keeps the visibility and enabled state it was handed in with,
			// showing the localized please-wait text followed by three dots; every other control
			// starts hidden until a state method reveals it.
			AddBookingsButton = addBookingsButton;
			AddBookingsButton.Label = Localizer.Localize(Messages.PleaseWait) + "...";

			EditBookingsButton = editBookingsButton;
			EditBookingsButton.Visible = false;

			MessageButton = messageButton;
			MessageButton.Visible = false;
			MessageButton.Label = Localizer.Localize(Buttons.ImportantMessage);

			QuickBookingMenu = quickBookingMenu;
			QuickBookingMenu.Visible = false;
			QuickBookingMenu.Label = Localizer.Localize(Buttons.BookRoom);

			QuickBookingOtherMenu = quickBookingOtherMenu;
			QuickBookingOtherMenu.Visible = false;
			QuickBookingOtherMenu.Label = Localizer.Localize(Buttons.BookOther);
		}

		public IOutlookButton AddBookingsButton { get; private set; }
		public IOutlookButton EditBookingsButton { get; private set; }
		public IOutlookButton MessageButton { get; private set; }
		public IOutlookPopupMenu QuickBookingMenu { get; private set; }
		public IOutlookPopupMenu QuickBookingOtherMenu { get; private set; }

		/// <summary>
		/// Suspends all buttons that are usually put in the UI overriding the standard display for this appointment.
		/// </summary>
		public void SuspendButtons()
		{
			// The three buttons keep their current visibility but are disabled with the
			// please-wait text and no image, whereas both menus are disabled and hidden outright.
			SuspendButton(AddBookingsButton);
			SuspendButton(EditBookingsButton);
			SuspendButton(MessageButton);
			QuickBookingMenu.Enabled = false;
			QuickBookingMenu.Visible = false;
			QuickBookingOtherMenu.Enabled = false;
			QuickBookingOtherMenu.Visible = false;
		}

		/// <summary>
		/// Enables the message button and suspends the other that may be irrelevant.
		/// </summary>
		/// <param name="message">The message to be displayed.</param>
		public void PrepareForMessageDisplay(string message)
		{
			AddBookingsButton.Visible = false;
			EditBookingsButton.Visible = false;
			QuickBookingMenu.Visible = false;
			QuickBookingOtherMenu.Visible = false;

			// The label is set again because SuspendButton may have replaced it with the
			// please-wait text.
			MessageButton.Label = Localizer.Localize(Buttons.ImportantMessage);
			MessageButton.ToolTip = message.Truncate(1000);
			MessageButton.Visible = true;
			MessageButton.Enabled = true;
			MessageButton.ShowImage = true;
		}

		/// <summary>
		/// Enables the UI components for adding bookings to a meeting.
		/// </summary>
		public void EnableAddBookings()
		{
			EditBookingsButton.Visible = false;
			MessageButton.Visible = false;

			AddBookingsButton.Label = Localizer.Localize(Buttons.AddBookings);
			AddBookingsButton.ToolTip = Localizer.Localize(Messages.NoBookingsOnMeeting);
			AddBookingsButton.ShowImage = true;
			AddBookingsButton.Enabled = true;
			AddBookingsButton.Visible = true;

			// Both quick booking menus are shown but left disabled here; this method never enables
			// them.
			QuickBookingMenu.Enabled = false;
			QuickBookingMenu.Visible = true;
			QuickBookingOtherMenu.Enabled = false;
			QuickBookingOtherMenu.Visible = true;
		}

		/// <summary>
		/// Enables the UI for editing bookings on a meeting.
		/// </summary>
		public void EnableEditBookings(string toolTip)
		{
			AddBookingsButton.Visible = false;
			QuickBookingMenu.Visible = false;
			QuickBookingOtherMenu.Visible = false;
			MessageButton.Visible = false;

			EditBookingsButton.Label = Localizer.Localize(Buttons.EditBookings);
			// The tooltip defaults to the localized no-bookings text and is replaced only when a
			// non-empty toolTip is given, passed through Truncate(1000) as in the message state.
			EditBookingsButton.ToolTip = Localizer.Localize(Messages.NoBookingsOnMeeting);
			if (!string.IsNullOrEmpty(toolTip))
			{
				EditBookingsButton.ToolTip = toolTip.Truncate(1000);
			}
			EditBookingsButton.ShowImage = true;
			EditBookingsButton.Enabled = true;
			EditBookingsButton.Visible = true;
		}

		private static void SuspendButton(IOutlookButton button)
		{
			// SuspendButtons uses this for all three buttons; it leaves Visible untouched, so a
			// hidden button stays hidden.
			button.Enabled = false;
			button.ShowImage = false;
			button.Label = Localizer.Localize(Messages.PleaseWait) + "...";
			button.ToolTip = Localizer.Localize(Messages.PleaseWait) + "...";
		}
	}
}
