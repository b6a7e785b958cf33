/*
 * Sets a property, reads a property, or calls a method by name, using late-bound reflection on the
 * object's runtime type. When the target member itself throws, reflection wraps the error in
 * TargetInvocationException. Each method unwraps that and rethrows the inner exception, after
 * calling PreserveStackTrace on it, so callers see the member's own exception type. Binding
 * failures, such as an unknown name, are not wrapped and propagate as they are.
 */
using System;
using System.Reflection;

namespace QuabeLio
{
	public static class ReflectionExtensions
	{
		public static void SetProperty(this object @this, string name, object value)
		{
			try
			{
				@this.GetType().InvokeMember(name, BindingFlags.SetProperty, null, @this, new[] { value });
			}
			catch (TargetInvocationException invocationException)
			{
				// InnerException holds what the property setter itself threw.
				var exception = invocationException.InnerException;

				exception.PreserveStackTrace();

				throw exception;
			}
		}

		public static T GetProperty<T>(this object @this, string name)
		{
			try
			{
				// The cast throws InvalidCastException when the value is not a T; a null result
				// casts only to a reference or nullable T.
				return (T)@this.GetType().InvokeMember(name, BindingFlags.GetProperty, null, @this, new object[] { });
			}
			catch (TargetInvocationException invocationException)
			{
				var exception = invocationException.InnerException;

				exception.PreserveStackTrace();
				throw exception;
			}
		}

		public static object InvokeMethod(this object @this, string name, params object[] arguments)
		{
			try
			{
				// Only public instance methods are searched, and the arguments decide which
				// overload is chosen.
				return @this.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, @this, arguments);
			}
			catch (TargetInvocationException invocationException)
			{
				Exception exception = invocationException.InnerException;

				exception.PreserveStackTrace();
				throw exception;
			}
		}
	}
}
