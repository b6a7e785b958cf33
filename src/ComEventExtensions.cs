using System;

namespace QuabeLio
{
	/// <summary>
	/// Subscribes to the events of Outlook's objects late-bound, by event name, like the rest of
	/// the add-in's calls into Outlook.
	/// </summary>
	public static class ComEventExtensions
	{
		public static void AddEventHandler(this object source, string eventName, Delegate handler)
		{
			source.GetType().GetEvent(eventName).AddEventHandler(source, handler);
		}

		public static void RemoveEventHandler(this object source, string eventName, Delegate handler)
		{
			source.GetType().GetEvent(eventName).RemoveEventHandler(source, handler);
		}
	}
}
