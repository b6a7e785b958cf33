using System;

namespace QuabeLio.Modules
{
	/// <summary>
	/// Defines the initialization order. The higher the value, the higher the priority.
	/// </summary>
	public class InitializationOrderAttribute : Attribute
	{
		#region Constant fields
		public const int HIGEST_PRIORITY = Int32.MaxValue;
		public const int HIGH_PRIORITY = 10000;
		public const int NORMAL_PRIORITY = 0;
		public const int LOW_PRIORITY = -10000;
		/// <summary>
		/// The extremes are int bounds; CompareTo handles them without overflow.
		/// </summary>
		public const int LOWEST_PRIORITY = Int32.MinValue;
		#endregion

		/// <summary>
		/// Ctor
		/// </summary>
		public InitializationOrderAttribute(int priority)
		{
			Priority = priority;
		}

		public int Priority { get; private set; }
	}
}
