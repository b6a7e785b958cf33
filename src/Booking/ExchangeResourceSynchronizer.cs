using System.Collections.Generic;
using System.Linq;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
	/// <summary>
	/// Keeps the resource mailboxes invited to an Outlook appointment in step with the resources
	/// booked for its meeting on the server.
	/// </summary>
	public class ExchangeResourceSynchronizer : IExchangeResourceSynchronizer
	{
		private const int ResourceRecipient = 3;

		public bool IsInSyncWithMeetingDescription(OutlookAppointmentItem appointmentItem, MeetingDescription description, IList<ResourceDescription> coexistedExchangeResources)
		{
			var booked = GetBookedResources(description).Select(x => x.Id).ToList();
			var invited = GetInvitedResources(appointmentItem, coexistedExchangeResources).Select(x => x.Value.Id).ToList();
			return booked.All(invited.Contains) && invited.All(booked.Contains);
		}

		/// <summary>
		/// Removes invited resource mailboxes that are no longer booked, then invites the booked
		/// ones that are missing.
		/// </summary>
		public void SyncAppointmentWithMeetingDescription(OutlookAppointmentItem appointmentItem, MeetingDescription description, IList<ResourceDescription> coexistedExchangeResources)
		{
			var booked = GetBookedResources(description);
			var recipients = appointmentItem.Item.GetProperty<object>("Recipients");
			var invited = GetInvitedResources(appointmentItem, coexistedExchangeResources);
			foreach (var recipient in invited.Where(x => !booked.Any(b => b.Id == x.Value.Id)).OrderByDescending(x => x.Key))
			{
				recipients.InvokeMethod("Remove", recipient.Key);
			}
			foreach (var resource in booked.Where(x => !invited.Any(i => i.Value.Id == x.Id)))
			{
				var recipient = recipients.InvokeMethod("Add", resource.ExchangeEmailAddress);
				recipient.SetProperty("Type", ResourceRecipient);
				recipient.InvokeMethod("Resolve");
			}
		}

		private static List<ResourceDescription> GetBookedResources(MeetingDescription description)
		{
			return (description.BookingInfo ?? new List<BookingDescription>())
				.Where(x => x.Resource != null && x.Resource.IsExchangeResource)
				.Select(x => x.Resource)
				.ToList();
		}

		/// <summary>
		/// The recipients, by their 1-based index, that are resource mailboxes of the owner.
		/// </summary>
		private static List<KeyValuePair<int, ResourceDescription>> GetInvitedResources(OutlookAppointmentItem appointmentItem, IList<ResourceDescription> coexistedExchangeResources)
		{
			var invited = new List<KeyValuePair<int, ResourceDescription>>();
			var participants = new RecipientParticipantResolver().GetAppointmentParticipants(appointmentItem, false);
			for (var index = 1; index <= participants.Count; index++)
			{
				var participant = participants[index - 1];
				var resource = coexistedExchangeResources.FirstOrDefault(x => x.HasExchangeAddress(participant.ExchangeAddress ?? "") || x.HasExchangeAddress(participant.SmtpAddress ?? ""));
				if (resource != null)
				{
					invited.Add(new KeyValuePair<int, ResourceDescription>(index, resource));
				}
			}
			return invited;
		}
	}
}
