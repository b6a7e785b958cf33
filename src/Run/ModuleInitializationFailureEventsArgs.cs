/*
 * Carries a module whose Initialize returned a status other than None, with that status and
 * description, to AddInWrapper's ModuleInitializationFailed subscribers.
 */
using System;
using QuabeLio.Modules;

namespace QuabeLio.Run
{
	public class ModuleInitializationFailureEventsArgs : EventArgs
	{
		public ModuleInitializationFailureEventsArgs(IAddInModule module, InitializationFailureStatus failureStatus, string description)
		{
			Module = module;
			FailureStatus = failureStatus;
			Description = description;
		}

		public IAddInModule Module { get; private set; }
		public InitializationFailureStatus FailureStatus { get; private set; }
		public string Description { get; private set; }
	}
}
