/*
 * Chooses and runs a browser-based scenario for one appointment and turns its outcome into an
 * AppointmentScenarioResult. ExecuteApplicationScenario picks a scenario through CreateScenario,
 * plays it back through PlaybackScenario, and then reads the meeting description and message the
 * scenario stored. CreateScenario tries login, resume, room booking and new workflow in that
 * order. Both methods are virtual, so a subclass can replace the selection or the playback.
 */
using System;
using System.Diagnostics;
using Tallerel;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using QuabeLio.Services;
using QuabeLio.UI;
using QuabeLio.Web;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    public class AppointmentScenarioStrategy
    {
        private readonly ITallerelHttpSession session;
        private readonly IApplicationService service;
        private readonly OutlookAppointmentItem appointment;
        /// <summary>
        /// Captured once from ItemOwnerAddress, and resolved to a user id each time a new-workflow
        /// or room-booking scenario is built.
        /// </summary>
        private readonly string appointmentOwnerDistinguishedName;

        public AppointmentScenarioStrategy(OutlookAppointmentItem appointment, IApplicationService service, ITallerelHttpSession session)
        {
            this.appointment = appointment;
            this.session = session;
            this.service = service;
            this.appointmentOwnerDistinguishedName = appointment.ItemOwnerAddress;
        }

        public AppointmentScenarioResult ExecuteApplicationScenario(AppointmentScenarioContext context)
        {
            // Only scenario creation is timed; that includes building the descriptor and looking
            // up the user id, but not playback.
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var scenario = this.CreateScenario(context);
            stopwatch.Stop();
            Log.Info(OutlookAddInLogEvents.AppointmentScenarioCreated, "Finished creating scenario", new { Milliseconds = stopwatch.ElapsedMilliseconds });
            scenario.SuppressJavaScriptErrors = appointment.OutlookContext.GetServerDefinedConfiguration().SuppressJavaScriptErrors;
            PlaybackScenario(scenario);
            MeetingDescription outputDescription;
            // When the scenario stored no CompletionData, the description is fetched from the
            // service by appointment id instead.
            if (!scenario.TryGetData("CompletionData", out outputDescription))
            {
                //we are probably resuming an existing meeting...do a server fetch
                outputDescription = this.service.GetMeetingDescriptionByAppointmentId(appointment.GetAppointmentId());
            }
            string message;
            scenario.TryGetData("Message", out message);

            return new AppointmentScenarioResult(scenario.WasSuccessful, outputDescription, message);
        }

        protected virtual BrowserScenario CreateScenario(AppointmentScenarioContext context)
        {
            // The order matters: a missing login wins over everything, so a logged-out user gets
            // the login scenario even when rooms are requested. Example: if the user is logged in,
            // the meeting is attached but synthesized, and RoomsToBook is "A", the resume check is
            // skipped and rooms are booked; a null or empty RoomsToBook falls through to a new
            // workflow.
            if (!this.session.IsLoggedIn)
            {
                return this.CreateLoginScenario();
            }
            if (context.IsAttachedToTallerel && !context.IsSynthesizedTallerelMeeting)
            {
                return this.CreateResumeWorkflowScenario();
            }
            if (!string.IsNullOrEmpty(context.RoomsToBook))
            {
                return this.CreateBookRoomsScenario(context);
            }
           return this.CreateNewWorkflowScenario();
        }

        protected virtual void PlaybackScenario(BrowserScenario scenarioToExecute)
        {
            BrowserDialog.ShowDialog(scenarioToExecute);
        }

        private BrowserScenario CreateLoginScenario()
        {
            return BrowserScenarioFactory.FormsLoginScenario(this.session);
        }

        private BrowserScenario CreateNewWorkflowScenario()
        {
            return BrowserScenarioFactory.CreateWorkflowScenario(this.session, this.CreateAppointmentDescriptor(), this.service.GetUserIdByDistinguishedName(appointmentOwnerDistinguishedName));
        }

        private BrowserScenario CreateBookRoomsScenario(AppointmentScenarioContext context)
        {
            return BrowserScenarioFactory.CreateWorkflowScenario(this.session, this.CreateAppointmentDescriptor(), this.service.GetUserIdByDistinguishedName(appointmentOwnerDistinguishedName), context.RoomsToBook, context.Location);
        }

        private BrowserScenario CreateResumeWorkflowScenario()
        {
            return BrowserScenarioFactory.ResumeWorkflowScenario(this.session, this.CreateAppointmentDescriptor());
        }

        private AppointmentDescriptor CreateAppointmentDescriptor()
        {
            // Participants are resolved with ExcludeFreeBusy, and the descriptor is logged before
            // it is handed to the factory.
            var descriptor = this.appointment.ToFullDescriptor(ParticipantResolution.ExcludeFreeBusy);
            this.LogBrowserScenarioAppointment(descriptor);
            return descriptor;
        }

        private void LogBrowserScenarioAppointment(AppointmentDescriptor descriptor)
        {
            // Logging failures are caught and logged as errors, so they cannot stop the scenario
            // from being created.
            try
            {
                var formatter = new AppointmentLogFormatter(descriptor);
                Log.Info(UncategorizedLogEvents.Uncategorized_293, "Appointment used for browser scenario: " + Environment.NewLine + formatter);

            }
            catch (Exception ex)
            {
                Log.Error(UncategorizedLogEvents.Uncategorized_599, "Error when logging appointment", ex);
            }
        }
    }
}
