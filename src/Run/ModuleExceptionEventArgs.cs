/*
 * Carries the module type, the thrown exception and the phase, such as loading, initializing or
 * disposing, in which a module operation failed.
 */
using System;

namespace QuabeLio.Run
{
	public class ModuleExceptionEventArgs : EventArgs
	{
		public ModuleExceptionEventArgs(Type moduleType, Exception ex, ModuleExceptionKind kind)
		{
			ModuleType = moduleType;
			Exception = ex;
			Kind = kind;
		}

		public Type ModuleType { get; private set; }
		public Exception Exception { get; private set; }
		public ModuleExceptionKind Kind { get; private set; }
	}
}
