/*
 * Watches Outlook's NewInspector event and, for each opened inspector whose current item is an
 * appointment, wraps the item, registers it with the context and adds a visible command bar with
 * three buttons and two popup menus. It then builds an AppointmentController over these and starts
 * it. When the wrapper raises Closed, the controller and every control are disposed. Initialize
 * must run before Dispose can detach anything, and the handler is kept in a field so Dispose
 * removes the same delegate it added.
 */
using System;
using Tallerel;
using QuabeLio.Calendar;
using QuabeLio.Modules;
using QuabeLio.Net;
using QuabeLio.Services;
using QuabeLio.UI;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Puts the booking toolbar on every appointment inspector that opens and runs an
	/// AppointmentController for it until the inspector closes.
	/// </summary>
	public class AppointmentModule : TallerelAddInModule<ThisAddIn>
	{
		/// <summary>
		/// Compared with the item's Class property; any other value makes InspectorOpened return
		/// before anything is wrapped or added.
		/// </summary>
		private const int AppointmentClass = 26;

		private readonly IApplicationService _service;
		private readonly ITallerelHttpSession _session;
		private readonly AppointmentDescriptorCache _descriptorCache;
		private object _inspectors;
		/// <summary>
		/// Kept so that Dispose removes the very delegate instance that Initialize added; a fresh
		/// lambda would not match it.
		/// </summary>
		private Action<object> _newInspector;

		public AppointmentModule(IApplicationService service, ITallerelHttpSession session, AppointmentDescriptorCache descriptorCache)
		{
			_service = service;
			_session = session;
			_descriptorCache = descriptorCache;
		}

		public override InitializationResult Initialize()
		{
			_inspectors = AddIn.Inspectors;
			_newInspector = inspector =>
			{
				// An error while opening one appointment is logged here rather than thrown out of
				// the event handler.
				try
				{
					InspectorOpened(inspector);
				}
				catch (Exception exception)
				{
					Log.Error(UncategorizedLogEvents.Uncategorized_598, "An error has occurred when the appointment was opened:", exception);
				}
			};
			_inspectors.AddEventHandler("NewInspector", _newInspector);
			return InitializationResult.OK;
		}

		public override void Dispose()
		{
			// _inspectors is still null when Initialize never ran, and Dispose then does nothing.
			if (_inspectors != null) _inspectors.RemoveEventHandler("NewInspector", _newInspector);
		}

		private void InspectorOpened(object inspector)
		{
			var item = inspector.GetProperty<object>("CurrentItem");
			if (item.GetProperty<int>("Class") != AppointmentClass) return;

			// true makes the wrapper subscribe to the item's own events.
			var appointment = new NativeAppointmentItem(item, Context, true);
			// Without an attached inspector the wrapper never raises Closed, so the cleanup below
			// would not run.
			appointment.AttachInspector(inspector);
			Context.AddAppointmentItem(appointment);

			var commandBars = inspector.GetProperty<object>("CommandBars");
			// The last argument marks the bar as temporary.
			var commandBar = commandBars.InvokeMethod("Add", Constants.TalleRelString, Type.Missing, Type.Missing, true);
			commandBar.SetProperty("Visible", true);
			var controls = commandBar.GetProperty<object>("Controls");

			var resourceService = new ResourceService(_service, appointment);
			// Chosen once per inspector; when quick booking is off, the null renderer is used.
			IQuickBookingRenderer renderer = Context.GetServerDefinedConfiguration().QuickBookingEnabled ? (IQuickBookingRenderer)new QuickBookingRenderer() : new NullQuickBookingRenderer();
			// Each popup is filled by a lambda that loads the resources and renders them, so
			// resources are loaded when that lambda runs, not here.
			var ui = new AddInAppointmentUI(
				new CommandBarButtonControl(CommandBar.AddControl(controls, CommandBar.Button), Images.AddBookings, Images.AddBookingsImageMask),
				new CommandBarButtonControl(CommandBar.AddControl(controls, CommandBar.Button), Images.EditBookings, Images.EditBookingsImageMask),
				new CommandBarButtonControl(CommandBar.AddControl(controls, CommandBar.Button), Images.Alert, Images.AlertImageMask),
				new LazyPopupMenu(new CommandBarPopupMenu(CommandBar.AddControl(controls, CommandBar.Popup), commandBars), menu => renderer.RenderRooms(resourceService.LoadResources(), menu)),
				new LazyPopupMenu(new CommandBarPopupMenu(CommandBar.AddControl(controls, CommandBar.Popup), commandBars), menu => renderer.RenderOther(resourceService.LoadResources(), menu)));

			var controller = new AppointmentController(
				new AppointmentProcessorAdapter(appointment, IoC.Resolve<TallerelCalendarEventQueue>()),
				appointment, Context, new AppointmentScenarioStrategy(appointment, _service, _session),
				ui, renderer, _service, _session, _descriptorCache, resourceService);

			// Cleanup is attached before Start. It disposes the controller first, then each of the
			// five controls.
			appointment.Closed += (sender, e) =>
			{
				controller.Dispose();
				ui.AddBookingsButton.Dispose();
				ui.EditBookingsButton.Dispose();
				ui.MessageButton.Dispose();
				ui.QuickBookingMenu.Dispose();
				ui.QuickBookingOtherMenu.Dispose();
			};
			// Runs last, once the UI, the renderer and the close handling are all wired.
			controller.Start();
		}
	}
}
