/*
 * Drives the booking ribbon for one open Outlook appointment. The constructor stores the
 * collaborators, wires the button and quick-booking events and builds the helpers. Start then runs
 * Initiate on a pool thread: Initiate gets an initial state from the factory, hands it to the
 * state monitor and adjusts the location. Later state changes return through
 * HandleAppointmentStateChanged, which either handles the close (server sync and descriptor cache)
 * or queues Reevaluate on the renderer's STA queue. Button clicks run LaunchTallerel, whose result
 * goes back to the monitor, and the monitor calls back through the explicit
 * IAppointmentStateContext members; _closed blocks UI work after close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Tallerel;
using Tallerel.Threading;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using QuabeLio.Localization;
using QuabeLio.Services;
using QuabeLio.UI;
using Tallerel.Interchange;
using Tallerel.Processing;

namespace QuabeLio.Booking {
    public class AppointmentController : IAppointmentStateContext, IDisposable {
        /// <summary>
        /// Last disabled reason passed to PrepareUiForMessageDisplay; MessageButton_Click shows it
        /// when no login is needed.
        /// </summary>
        private string Message { get; set; }
        protected readonly OutlookAppointmentItem Appointment;
        private readonly AddInAppointmentUI _ui;

        private readonly IApplicationService _service;
        private readonly ITallerelHttpSession _session;
        private readonly IOutlookContext _outlookContext;
        private readonly AppointmentStateFactory _stateFactory;
        private readonly AppointmentStateController _stateMonitor;
        private readonly AppointmentScenarioStrategy _scenarioStrategy;
        private readonly LocationEvaluator _locationEvaluator;
        private readonly UIRenderer _renderer;
        private readonly IQuickBookingRenderer _quickBookingRenderer;
        private readonly IProcessor _processor;
        private readonly AppointmentDescriptorCache _descriptorCache;
        private readonly ResourceService _resourceService;

        /// <summary>
        /// Set only in HandleAppointmentClosed and never reset, so every later UpdateUI call
        /// returns at once.
        /// </summary>
        private bool _closed = false;

        /// <summary>
        /// Reads through to the state monitor; GetDisplayMessage allows it to be null and reports
        /// "Closed" then.
        /// </summary>
        protected AppointmentState CurrentState
        {
            get { return _stateMonitor.CurrentState; }
        }
        
        /// <summary>
        /// Only stores and wires things; no state exists until Start (or a later Initiate) has run.
        /// </summary>
        public AppointmentController( IProcessor processor, OutlookAppointmentItem appointment, IOutlookContext outlookContext, AppointmentScenarioStrategy scenarioStrategy, AddInAppointmentUI ui, IQuickBookingRenderer quickBookingRenderer, IApplicationService service, ITallerelHttpSession session, AppointmentDescriptorCache descriptorCache, ResourceService resourceService)
        {
            Log.Info(OutlookAddInLogEvents.OpenedAppointment, "Opened appointment.", new {
                AppointmentStringified = appointment.ToString(),
                OrganizerEmail = !string.IsNullOrEmpty(appointment.ItemOwnerAddress) ? appointment.ItemOwnerAddress : "[Unknown]"
            } );

            _processor = processor;
            Appointment = appointment;
            _outlookContext = outlookContext;
            _ui = ui;
            _scenarioStrategy = scenarioStrategy;
            _service = service;
            _session = session;
            _descriptorCache = descriptorCache;
            _resourceService = resourceService;
            _quickBookingRenderer = quickBookingRenderer;

            // Quick booking, add, and edit all go through LaunchTallerel. Edit and add share one
            // handler, and the scenario is chosen from the current state.
            _quickBookingRenderer.ResourceSelected += HandleQuickBookRoom;

            _ui.AddBookingsButton.Click += LaunchButton_Click;
            _ui.EditBookingsButton.Click += LaunchButton_Click;
            _ui.MessageButton.Click += MessageButton_Click;

            _locationEvaluator = new LocationEvaluator(appointment);
            // Each Render call queues Reevaluate, so ribbon painting runs on the renderer's own
            // thread and not on the caller's.
            _renderer = new UIRenderer(Reevaluate);
            // The controller passes itself as the state context so the monitor can call
            // PerformAction, Synchronize and the other explicit members below.
            _stateMonitor = new AppointmentStateController(this);
            // Subscribed before Start, so a state change raised during the monitor's Initiate
            // reaches HandleAppointmentStateChanged.
            _stateMonitor.AppointmentStateChanged += HandleAppointmentStateChanged;
            _stateFactory = new AppointmentStateFactory(Appointment, _session, _service);
        }

        /// <summary>
        /// Initialization runs on a pool thread; an exception is logged instead of reaching the
        /// caller.
        /// </summary>
        public virtual void Start()
        {
            SafeThreadPool.Execute( () => {
                Log.Info( OutlookServiceLogEvents.StartAppointmentControllerStarted, "Initialization of AppointmentController started" );

                var stopwatch = Stopwatch.StartNew();
                Initiate();
                stopwatch.Stop();
                Log.Info( OutlookServiceLogEvents.StartAppointmentController, "Initialization of AppointmentController", new {
                    millisecondsElapsed = stopwatch.ElapsedMilliseconds
                } );

            }, ex => Log.Error(UncategorizedLogEvents.Uncategorized_598, "An error has occurred when the appointment was opened:", ex));
        }
        
        /// <summary>
        /// Also called directly from MessageButton_Click after a successful login, and then it runs
        /// on that caller's thread.
        /// </summary>
        protected void Initiate()
        {
            var initialState = _stateFactory.GetInitialState(_processor);
            // Getting the initial state can take time; if the appointment was disposed meanwhile,
            // the monitor is never initiated.
            if (Appointment.IsDisposed) {
                Log.Info(UncategorizedLogEvents.Uncategorized_291, "Appointment was closed before the initial state could be evaluated.");
                return;
            }

            _stateMonitor.Initiate(initialState);
            // A null meeting is ignored by LocationEvaluator, so an appointment with no linked
            // meeting keeps its location.
            EvaluateLocation(CurrentState.TallerelMeeting);
        }

        /// <summary>
        /// Does nothing once closed or while COM access is unsafe; otherwise it queues a repaint
        /// and does not paint inline.
        /// </summary>
        protected virtual void UpdateUI()
        {
            if (_closed || !Appointment.SafeToCOMInteract) {
                return;
            }

            SuspendButtons();
            _renderer.Render();
        }

        protected virtual void DisplayNotification(string notification)
        {
            Notifier.Information(notification);
        }

        /// <summary>
        /// Runs on the render queue and picks one of three ribbon layouts: a message, edit bookings
        /// or add bookings.
        /// </summary>
        protected void Reevaluate()
        {
            var stopwatch = Stopwatch.StartNew();
            Log.Info( OutlookServiceLogEvents.RevaluatedRibbonCreationStarted, "Ribbon evaluation and rendering started");

            SuspendButtons();
            // A non-empty result (a disabled reason, or "Closed" when there is no state) takes the
            // message layout and skips the booking buttons.
            var displayMessage = GetDisplayMessage();
            if (!string.IsNullOrEmpty( displayMessage ))
            {
                PrepareUiForMessageDisplay( displayMessage );
                // The message button then acts as a login button; MessageButton_Click checks the
                // same flag to open the login dialog.
                if ( CurrentState.NeedsAuthentication ) {
                    _ui.MessageButton.Label = Localization.Localizer.Localize(Menus.Login);
                }
                stopwatch.Stop();
                Log.Info( OutlookServiceLogEvents.RevaluatedRibbonCreationNoDisplayMessage, "Ribbon evaluation and rendering", new {
                    millisecondsElapsed = stopwatch.ElapsedMilliseconds,
                    displayMessage = true
                } );

                return;
            }
            
            if ( CurrentState.AttachedToTallerel )
            {
                // One entry per booking, joined by newlines. For example, quantity 2 of "Room A"
                // in period P gives "2 Room A", a newline, then "(P) "; with quantity 1 the count
                // is left out.
                var toolTip = string.Join(Environment.NewLine,
                    CurrentState.TallerelMeeting.BookingInfo.Select(
                        booking =>
                            $"{(booking.Quantity > 1 ? booking.Quantity + " " : string.Empty)}{booking.Name}{Environment.NewLine}({booking.BookingPeriod}) ").ToArray());

                EnableEditBookings(toolTip);
            }
            else {
                // The quick-booking menus are shown only in add mode, when the appointment is not
                // yet linked to a meeting.
                EnableAddBookings();
                _ui.QuickBookingMenu.Visible = true;
                _ui.QuickBookingMenu.Enabled = true;
                _ui.QuickBookingOtherMenu.Visible = true;
                _ui.QuickBookingOtherMenu.Enabled = true;
            }
            

            stopwatch.Stop();
            Log.Info( OutlookServiceLogEvents.RevaluatedRibbonCreation, "Ribbon evaluation and rendering", new {
                millisecondsElapsed = stopwatch.ElapsedMilliseconds,
                displayMessage = false
            } );
        }

        /// <summary>
        /// Blocks behind a modal processing dialog while the service handles the request, then logs
        /// the time taken.
        /// </summary>
        protected virtual void PerformSyncRequest(SyncRequest syncRequest)
        {
            var stopwatch = Stopwatch.StartNew();
            DisplayProcessingDialog( () => _service.SynchronizeWith(syncRequest), syncRequest.GetBusyDialogStatusMessage( Appointment.RecurrenceState ));
            stopwatch.Stop();

            Log.Info(OutlookServiceLogEvents.PerformedSyncRequest, "Performed Sync Request.", new {
                    millisecondsElapsed = stopwatch.ElapsedMilliseconds,
                    syncRequestStringified = syncRequest.ToString()
                });
        }

        protected virtual MeetingDescription Synchronize()
        {
            // The descriptor is taken before the attendee flags below are cleared.
            var appointmentDescriptor = Appointment.ToFullDescriptor();

            // When the meeting needs rescheduling, every attendee is marked as not yet invited
            // before the update is sent.
            if (CurrentState.NeedsRescheduling) {
                foreach (var invitee in Appointment.Attendees) {
                    invitee.InvitationHasBeenSent = false;
                }
            }
            var syncRequest = SyncRequest.CreateUpdateRequest( appointmentDescriptor, GetType().Name );
            // Assigned inside the dialog's action; the method returns whatever the lookup by
            // appointment id gave, which may be null.
            MeetingDescription updatedDescription = null;
            var stopwatch = Stopwatch.StartNew();
            // The update and the read-back run in the same dialog, so the description returned
            // reflects the update just sent.
            DisplayProcessingDialog(() => {
                _service.SynchronizeWith(syncRequest);
                updatedDescription = _service.GetMeetingDescriptionByAppointmentId(Appointment.GetAppointmentId());
            }, syncRequest.GetBusyDialogStatusMessage( Appointment.RecurrenceState ));
            stopwatch.Stop();

            Log.Info(OutlookServiceLogEvents.SynchronizeMeetingDescription, "Synchronize Meeting Description", new {
                millisecondsElapsed = stopwatch.ElapsedMilliseconds,
                syncRequestStringified = syncRequest.ToString(),
                needsRescheduling = CurrentState?.NeedsRescheduling
            });

            return updatedDescription;
        }

        /// <summary>
        /// Shows a modal dialog over the Outlook window that runs the action, keeps the dialog up
        /// for at least 1500 ms and shows the status text.
        /// </summary>
        private void DisplayProcessingDialog(Action action, string statusMessage)
        {
            new ProcessingDialog( dialog => {
                
                action();

            } ) { MinimumDisplayTimeMilliseconds = 1500, StatusMessage = statusMessage }
            .ShowDialog( OutlookContext.Current.OutlookWindow );
        }

        private void HandleAppointmentStateChanged(object sender, AppointmentStateChangedEventArgs e)
        {
            // Once a closed state has been seen, every later transition is dropped, so the close
            // is handled only once.
            if (e.OldState != null && e.OldState.IsClosed) {
                Log.Info(UncategorizedLogEvents.Uncategorized_292, "Ignoring state transition from already closed state");
                return;
            }

            // A transition into a closed state goes to the close handling and never to the UI
            // update.
            if (e.NewState.IsClosed) {
                HandleAppointmentClosed();
                return;
            }

            // Transitions that change nothing visible are filtered out to avoid needless repaints.
            if (!ShouldStateTransitionCauseUiUpdate(e.OldState, e.NewState)) {
                return;
            }

            // UpdateUI also suspends the buttons, but only when COM access is safe; this call does
            // the same.
            SuspendButtons();
            UpdateUI();
        }

        private void HandleAppointmentClosed()
        {
            var stopwatch = Stopwatch.StartNew();
            // Set before disposing the renderer, so any UpdateUI that runs after this point
            // returns early.
            _closed = true;
            // Disposing the queue discards renders still waiting, so no repaint runs against the
            // closing item.
            _renderer.Dispose();

            // In cases where two invitations are sent at the same time but not cached yet, clicking the second invitation results in a dead appointment item. No Subject, Start Time or Global ID, yet Outlook UI behaves like a valid AppointmentItem.
            if (_outlookContext.ExchangeConnectionMode.IsNonCachedMode() && CurrentState.IsRecurring && !CurrentState.AttachedToTallerel) {
                // In this case only the cached descriptor is dropped, no server request is made,
                // and the early return also skips the timing log below.
                _descriptorCache.RemoveDescriptor(Appointment.GetAppointmentId());
                return;
            }
            else if ( !string.IsNullOrEmpty(Appointment.GlobalAppointmentID) && CurrentState.AttachedToTallerel) {
                // An outlook appointment has been deleted
                if (Appointment.IsCancelled) {
                    // Only a sent, non-occurrence item is deleted on the server; an unsent item or
                    // a single occurrence changes neither the cache nor the server.
                    if (Appointment.WasSent && Appointment.RecurrenceState != RecurrenceState.ApptOccurrence) {
                        _descriptorCache.RemoveDescriptor(Appointment.GetAppointmentId());
                        var descriptor = Appointment.ToFullDescriptor();
                        PerformSyncRequest(SyncRequest.CreateDeleteRequest(descriptor, GetType().Name));
                    }
                }
                // A Tallerel meeting needs to be updated
                else {
                    // A still-valid linked appointment always refreshes its cached descriptor, but
                    // is sent to the server only when the state reports it needs synchronization.
                    var descriptor = Appointment.ToFullDescriptor();
                    _descriptorCache.UpdateDescriptor(descriptor);
                    if (CurrentState.NeedsSynchronization) {
                        PerformSyncRequest(SyncRequest.CreateUpdateRequest(descriptor, GetType().Name));
                    }
                }
            }

            stopwatch.Stop();
            Log.Info( OutlookServiceLogEvents.HandleAppointmentClosed, "Handling appointment closed", new {
                millisecondsElapsed = stopwatch.ElapsedMilliseconds
            } );
        }

        /// <summary>
        /// Checks run in order and the first difference wins: a new closed state returns false, a
        /// missing old state returns true, then period, disabled status and reason, link, and
        /// booking count are compared.
        /// </summary>
        private bool ShouldStateTransitionCauseUiUpdate(AppointmentState oldState, AppointmentState newState)
        {
            if (newState.IsClosed) {
                return false;
            }

            if (oldState == null) {
                return true;
            }

            if ( oldState.AppointmentPeriod != newState.AppointmentPeriod ) {
                return true;
            }

            // An empty or null reason counts as enabled; for example, old "" and new "X" differ
            // here and return true.
            var wasDisabled = !string.IsNullOrEmpty( oldState.GetDisabledReason() );
            var isDisabled = !string.IsNullOrEmpty( newState.GetDisabledReason() );

            if (wasDisabled != isDisabled)
            {
                return true;
            }

            // Reached only when both states are disabled or both are enabled; a reason change
            // matters only while disabled.
            if (isDisabled && oldState.GetDisabledReason() != newState.GetDisabledReason())
            {
                return true;
            }

            if (oldState.AttachedToTallerel != newState.AttachedToTallerel)
            {
                return true;
            }

            // The link flags are equal at this point, so the old state is linked too and its
            // meeting can be read; only the number of bookings is compared.
            if ( newState.AttachedToTallerel && oldState.TallerelMeeting.BookingInfo.Count != newState.TallerelMeeting.BookingInfo.Count) {
                return true;
            }

            return false;
        }

        private void LaunchButton_Click(object sender, EventArgs e)
        {
            // Add and edit share this handler; the current link flag and the synthesized flag
            // decide which scenario runs.
            LaunchTallerel( new AppointmentScenarioContext( CurrentState.AttachedToTallerel ){ IsSynthesizedTallerelMeeting = CurrentState.IsSynthesizedTallerelMeeting } );
        }

        private void HandleQuickBookRoom(object sender, QuickBookingEventArgs e)
        {
            // Carries the selected resource and location ids from the quick-booking menu into the
            // scenario.
            LaunchTallerel( new AppointmentScenarioContext( CurrentState.AttachedToTallerel ) { RoomsToBook = e.ResourceId, Location = e.LocationId } );
        }

        /// <summary>
        /// The same button shows the disabled reason or, when authentication is needed, acts as the
        /// login entry point.
        /// </summary>
        private void MessageButton_Click(object sender, EventArgs e)
        {
            // if user needs logging in, at this point the login to try again

            if (CurrentState.NeedsAuthentication)
            {
                BrowserDialog.ShowLoginDialog(_session);
                // The state is rebuilt only if authentication succeeds after the dialog closes;
                // otherwise nothing changes.
                if (ServiceConnectivity.Instance.Authenticate())
                {
                    Initiate();
                }
            }
            else 
            {
                // Shows the reason stored by the most recent message-layout render.
                DisplayNotification(Message);
            }
        }

        private void LaunchTallerel( AppointmentScenarioContext context )
        {
            // Buttons are suspended first so they cannot be clicked again while the scenario runs.
            SuspendButtons();

            // For some reason Outlook appends a semicolon
            // character to the address of a room that has multiple
            // owners if this window isn't closed before
            // passing control over to the Tallerel UI in
            // the Booking web page.
            SendKeys.SendWait( "{TAB}" );
            // Tab then Shift+Tab moves focus away and back before the web page takes over.
            SendKeys.SendWait( "+{TAB}" );
            SendKeys.Flush();

            // Runs the booking scenario and blocks until it returns a result.
            var result = _scenarioStrategy.ExecuteApplicationScenario(context);

            // A returned meeting rewrites the bracketed part of the location straight away.
            if (result.MeetingInfo != null)
            {
                EvaluateLocation(result.MeetingInfo);
            }

            // ExecuteApplicationScenario may result in booking rooms. Remove room booked from action panel.
            if ( !string.IsNullOrEmpty( result.Message ) ) {
                DisplayNotification( result.Message );

                // A non-empty message means something may have been booked, so cached resources
                // are dropped and loaded again next time.
                _resourceService.ClearCache();
            }
            
            // The monitor gets the result before the repaint, so the queued Reevaluate sees the
            // updated state.
            _stateMonitor.ProcessApplicationResult(result);
            UpdateUI();
        }

        private void SuspendButtons() {
            // If the appointment is disposed, the exception is swallowed and the buttons are left
            // as they are.
            try {
                if ( Appointment.SafeToCOMInteract ) {
                    _ui.SuspendButtons();
                }
            } catch ( ObjectDisposedException ) {
            }
        }

        private void PrepareUiForMessageDisplay(string message)
        {
            Message = message;
            _ui.PrepareForMessageDisplay( message );
        }

        private void EnableAddBookings() {
            _ui.EnableAddBookings();
        }

        private void EnableEditBookings(string toolTip)
        {
            _ui.EnableEditBookings(toolTip);
        }

        private string GetDisplayMessage() {
            var state = CurrentState;
            // "Closed" when there is no state, so Reevaluate shows it as a message instead of
            // reading a null state.
            return state != null ? state.GetDisabledReason() : "Closed";
        }

        private void EvaluateLocation( MeetingDescription description )
        {
            _locationEvaluator.EvaluateLocation( description );
        }

        public void Dispose()
        {
            // Only the state monitor is disposed here; the renderer is disposed in
            // HandleAppointmentClosed.
            _stateMonitor.Dispose();
        }

        #region Implementation of IAppointmentStateContext

        OfficeVersion IAppointmentStateContext.OfficeVersion
        {
            get { return _outlookContext.OfficeVersion; }
        }

        OutlookAppointmentItem IAppointmentStateContext.GetAppointment()
        {
            return Appointment;
        }

        /// <summary>
        /// Maps a transition action to a server request; None returns before the descriptor is
        /// built, and any value not listed only builds the descriptor.
        /// </summary>
        void IAppointmentStateContext.PerformAction(StateTransitionAction action)
        {
            if (action == StateTransitionAction.None) {
                return;
            }

            var descriptor = Appointment.ToFullDescriptor();

            if ( action == StateTransitionAction.Cancel ) {
                PerformSyncRequest( SyncRequest.CreateCancelRequest( descriptor, this.GetType().Name ) );
                return;
            }

            if ( action == StateTransitionAction.Delete ) {
                PerformSyncRequest( SyncRequest.CreateDeleteRequest( descriptor, this.GetType().Name ) );
                return;
            }

            if ( action == StateTransitionAction.Update ) {
                PerformSyncRequest( SyncRequest.CreateUpdateRequest( descriptor, this.GetType().Name ) );
            }
        }

        void IAppointmentStateContext.DisplayNotification(string notification)
        {
            DisplayNotification(notification);
        }

        IList<ResourceDescription> IAppointmentStateContext.GetResources()
        {
            return _resourceService.LoadResources();
        }

        /// <summary>
        /// Returns the description read back after the update, or null if the lookup found none.
        /// </summary>
        MeetingDescription IAppointmentStateContext.Synchronize()
        {
            return Synchronize();
        }

        IApplicationService IAppointmentStateContext.GetApplicationService()
        {
            return _service;
        }

        #endregion

        #region UIRenderer

        /// <summary>
        /// Runs renders one at a time on a dedicated STA thread queue; each entry is the same
        /// action, so any entry paints from the state current when it runs.
        /// </summary>
        private class UIRenderer: Tallerel.DisposableObject
        {
            private readonly Action _action;
            private readonly ActionQueue _paintQueue = new ActionQueue( ApartmentState.STA );

            public UIRenderer(Action action)
            {
                _action = action;
                // Caps the queue at two entries.
                _paintQueue.Capacity = 2;
                // Renders still queued when the renderer is disposed are thrown away, not run.
                _paintQueue.DiscardRemainingOnDispose = true;
                // Sets the queue's join timeout to 5000 ms.
                _paintQueue.JoinTimeout = 5000;
                // A failed render is logged under its own event: COM-interaction and
                // disposed-object exceptions as expected, anything else as unexpected.
                _paintQueue.ProcessingFailed += ( sender, eventArgs ) => {
                    var ex = eventArgs.Exception;
                    if (ex is UnsafeCOMInteractionException) {
                        Log.Error( UncategorizedLogEvents.Uncategorized_595, "Expected UnsafeCOMInteractionException caught on UI update thread: ", ex);
                    }
                    else if (ex is ObjectDisposedException) {
                        Log.Error(UncategorizedLogEvents.Uncategorized_596, "Expected ObjectDisposedException caught on UI update thread: ", ex);
                    }
                    else {
                        Log.Error(UncategorizedLogEvents.Uncategorized_597, "Unexpected Exception caught on UI update thread: ", ex);
                    }
                };
            }

            public void Render()
            {
                _paintQueue.Enqueue(_action);
            }

            #region Overrides of DisposableObject

            protected override void ReleaseManagedResources()
            {
                _paintQueue.Dispose();
            }

            #endregion
        }

        #endregion

        #region LocationEvaluator

        /// <summary>
        /// Keeps the meeting's address as a single bracketed segment inside the appointment's
        /// location text.
        /// </summary>
        private class LocationEvaluator
        {
            private readonly OutlookAppointmentItem _appointment;

            public LocationEvaluator(OutlookAppointmentItem appointment)
            {
                _appointment = appointment;
            }

            public void EvaluateLocation( MeetingDescription description )
            {
                if (description != null)
                {
                    var currentLocation = _appointment.Location;
                    var evaluatedLocation = EvaluateLocationValue(currentLocation, description.Location);
                    // Writes to the item only when the text actually changed and COM access is
                    // safe, which avoids needless COM writes.
                    if (!evaluatedLocation.Equals(currentLocation) && _appointment.SafeToCOMInteract)
                    {
                        _appointment.Location = evaluatedLocation;
                    }
                }
            }

            /// <summary>
            /// Examples: "Room 1" with address "Main St" gives "Room 1 [Main St]"; "" gives "[Main
            /// St]"; "Room 1 [Old]" with "New" gives "Room 1 [New]"; "Room 1 [Old]" with no address
            /// gives "Room 1 " with a trailing space.
            /// </summary>
            private static string EvaluateLocationValue(string currentLocation, string addressLocation)
            {
                var oldBracketedLocation = string.Empty;
                // The new address is wrapped in brackets here, and an empty or null address stays
                // empty.
                addressLocation = string.IsNullOrEmpty(addressLocation) ? string.Empty : "[" + addressLocation + "]";

                var oldStartIndex = currentLocation.IndexOf("[");
                // With no "[" the address is appended, separated by a space only when the current
                // text is not empty.
                if (oldStartIndex == -1)
                {
                    return !string.IsNullOrEmpty(addressLocation)
                        ? currentLocation + (string.IsNullOrEmpty(currentLocation) ? "" : " ") + addressLocation
                        : currentLocation;
                }

                int oldEndIndex = -1;
                if (oldStartIndex > -1)
                {
                    oldEndIndex = currentLocation.IndexOf("]", oldStartIndex);
                }

                if (oldStartIndex > -1 && oldEndIndex > -1 && oldEndIndex > oldStartIndex)
                {
                    // The length includes the closing bracket; for "Room 1 [Old]" the start is 7
                    // and the end 11, giving 5 and "[Old]".
                    var oldLength = oldEndIndex - oldStartIndex + "]".Length;
                    oldBracketedLocation = currentLocation.Substring(oldStartIndex, oldLength);
                }

                // Replace swaps every occurrence of the old bracketed text; a "[" with no closing
                // "]" leaves the text alone and appends the new address after a space.
                return oldEndIndex != -1 ? currentLocation.Replace(oldBracketedLocation, addressLocation) : (!string.IsNullOrEmpty(addressLocation) ? currentLocation + " " + addressLocation : currentLocation);
            }
        }

        #endregion
    }
}
