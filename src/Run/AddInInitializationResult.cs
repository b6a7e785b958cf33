/*
 * Reports whether add-in host initialization succeeded: OK() gives Success true with no message,
 * Failure gives Success false with the message; AddInWrapper loads modules only on success.
 */
namespace QuabeLio.Run
{
	public class AddInInitializationResult
	{
		private AddInInitializationResult()
		{
			Success = true;
		}

		private AddInInitializationResult(string message)
		{
			Success = false;
			Message = message;
		}

		public bool Success { get; private set; }
		public string Message { get; private set; }

		public static AddInInitializationResult OK()
		{
			return new AddInInitializationResult();
		}

		public static AddInInitializationResult Failure(string message)
		{
			return new AddInInitializationResult(message);
		}
	}
}
