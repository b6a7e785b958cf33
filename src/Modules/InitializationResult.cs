/*
 * Carries a module's initialization outcome as a status and description; the shared OK instance
 * has status None and an empty description, which ModuleManager treats as success.
 */
namespace QuabeLio.Modules
{
	public class InitializationResult
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public InitializationResult(InitializationFailureStatus failureStatus, string message)
		{
			FailureStatus = failureStatus;
			Description = message;
		}

		public InitializationFailureStatus FailureStatus { get; private set; }
		public string Description { get; private set; }

		public static InitializationResult OK = new InitializationResult(InitializationFailureStatus.None, string.Empty);

	}
}
