using System.Collections.Generic;
using QuabeLio.Descriptors;

namespace QuabeLio
{
	/// <summary>
	/// Reads an appointment's participants from the Recipients of its Outlook item.
	/// </summary>
	public class RecipientParticipantResolver : IParticipantResolver
	{
		private const int ResourceRecipient = 3;

		public IList<ParticipantDescriptor> GetAppointmentParticipants(OutlookAppointmentItem appointmentItem, bool includeFreeBusy)
		{
			var participants = new List<ParticipantDescriptor>();
			var recipients = appointmentItem.Item.GetProperty<object>("Recipients");
			var count = recipients.GetProperty<int>("Count");
			for (var index = 1; index <= count; index++)
			{
				participants.Add(ToParticipant(recipients.InvokeMethod("Item", index)));
			}
			return participants;
		}

		/// <summary>
		/// An Exchange recipient carries its legacy distinguished name as its address and its
		/// SMTP address on the Exchange user; any other recipient has only an SMTP address.
		/// </summary>
		private static ParticipantDescriptor ToParticipant(object recipient)
		{
			var addressEntry = recipient.GetProperty<object>("AddressEntry");
			var address = recipient.GetProperty<string>("Address");
			var participant = new ParticipantDescriptor
			{
				Firstname = recipient.GetProperty<string>("Name"),
				Lastname = "",
				SmtpAddress = address,
				ResponseType = (ParticipantResponseType)recipient.GetProperty<int>("MeetingResponseStatus"),
				IsExchangeResource = recipient.GetProperty<int>("Type") == ResourceRecipient
			};
			if (addressEntry.GetProperty<string>("Type") == OutlookConstants.EXCHANGE_ADDRESSENTRY_TYPE)
			{
				var exchangeUser = addressEntry.InvokeMethod("GetExchangeUser");
				participant.ExchangeAddress = address;
				participant.SmtpAddress = exchangeUser.GetProperty<string>("PrimarySmtpAddress");
				participant.Firstname = exchangeUser.GetProperty<string>("FirstName");
				participant.Lastname = exchangeUser.GetProperty<string>("LastName");
				participant.Company = exchangeUser.GetProperty<string>("CompanyName");
			}
			return participant;
		}
	}
}
