using System;
using QuabeLio.Net;
using Tallerel.Interchange;
using Tallerel.Serialization;

namespace QuabeLio.Web
{
	/// <summary>
	/// A booking workflow on the server's pages. It ends on the finalized page, which carries the
	/// booked meeting as JSON in the element "CompletionData" and a text for the user in the
	/// element "Message", or on the close page when the user cancels. What the finalized page
	/// carries is stored under the same keys; without it the caller asks the server.
	/// </summary>
	public abstract class WorkflowBrowserScenario : BrowserScenario
	{
		private const string CompletionDataKey = "CompletionData";
		private const string MessageKey = "Message";

		protected readonly ITallerelHttpSession session;

		protected WorkflowBrowserScenario(ITallerelHttpSession session)
		{
			this.session = session;
		}

		/// <summary>
		/// Booking lines are edited in a popup window of their own.
		/// </summary>
		public override BrowserScenario OnPopupOpened(Uri url)
		{
			return url.Contains(new Uri(Urls.BookingLineEditUrl).AbsolutePath)
				? BrowserScenarioFactory.EditBookingScenario(url)
				: null;
		}

		protected override bool IsScenarioCompleted(ScenarioContext context)
		{
			if (!base.IsScenarioCompleted(context)) {
				return false;
			}

			return context.CurrentUrl.Contains(Urls.FINALIZED_PATH, Urls.GENERIC_COMPLETION_PATH);
		}

		/// <summary>
		/// Only the finalized page counts as success; the close page means the workflow was
		/// cancelled.
		/// </summary>
		protected override CompletionStatus OnScenarioCompleted()
		{
			string json;
			if (Browser.TryGetPageElementValue(CompletionDataKey, out json) && !string.IsNullOrEmpty(json))
			{
				try
				{
					var meeting = Serializer.JsonDeserialize<MeetingDescription>(json);
					if (meeting != null)
					{
						StoreData(CompletionDataKey, meeting);
					}
				}
				catch (FormatException)
				{
					// Unreadable page data is left out; the meeting is then read from the server.
				}
			}

			string message;
			if (Browser.TryGetPageElementValue(MessageKey, out message) && !string.IsNullOrWhiteSpace(message))
			{
				StoreData(MessageKey, message.Trim());
			}

			return Browser.CurrentDocument.Url.Contains(Urls.FINALIZED_PATH) ? CompletionStatus.Success : CompletionStatus.Failure;
		}
	}
}
