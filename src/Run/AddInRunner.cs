using System;

namespace QuabeLio.Run
{
	/// <summary>
	/// Allows one add-in per process at a time; a second Run throws until Stop.
	/// </summary>
	public static class AddInRunner
	{
		#region Fields
		private static IRunable instance;
		#endregion

		#region Public methods
		public static void Run<T>(AddInWrapper<T> runner) where T : IOutlookAddIn
		{
			if (runner == null)
			{
				throw new ArgumentNullException("runner");
			}

			if (instance != null)
			{
				throw new Exception("An add-in is already running");
			}

			instance = runner;
			instance.Run();

		}
		/// <summary>
		/// Does nothing if Run was never called.
		/// </summary>
		public static void Stop()
		{
			if (instance != null)
			{
				instance.ShutDown();
				instance = null;
			}
		}
		#endregion
	}


}
