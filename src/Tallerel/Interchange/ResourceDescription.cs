using System;
using System.Linq;

namespace Tallerel.Interchange
{
	[Serializable]
	public class ResourceDescription
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public bool Available { get; set; }
		public string Location { get; set; }
		public int LocationId { get; set; }
		public string LocationGroup { get; set; }
		public string Category { get; set; }
		public int Capacity { get; set; }
		public string ResourceType { get; set; }
		public string ExchangeEmailAddress { get; set; }
		public string ExchangeDistinguishedName { get; set; }
		
		public string[] ExchangeEmailAliases { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is exchange resource.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this resource is an Exchange resource; otherwise, <c>false</c>.
		/// </value>
		public bool IsExchangeResource
		{
			// Both the address and the distinguished name must be non-empty, or the resource is
			// not treated as an Exchange one.
			get { return !string.IsNullOrEmpty(ExchangeEmailAddress) && !string.IsNullOrEmpty(ExchangeDistinguishedName); }
		}

		/// <summary>
		/// Determines whether the specified SMTP email address is a known Exchange alias for this resource.
		/// </summary>
		/// <param name="smtpAddress">The SMTP address.</param>
		/// <returns>
		/// 	<c>true</c> if the address is a known alias; otherwise, <c>false</c>.
		/// </returns>
		public bool IsExchangeAlias(string smtpAddress)
		{
			if (smtpAddress == null) throw new ArgumentNullException("smtpAddress");
			// A null alias list counts as no aliases; matching ignores case, so "Room@x" equals
			// "room@x".
			return (ExchangeEmailAliases ?? new string[0]).Contains(smtpAddress, StringComparer.OrdinalIgnoreCase);
		}

		public bool HasExchangeAddress(string address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			// Null throws but empty returns false, so the two are kept apart on purpose.
			if (string.IsNullOrEmpty(address))
				return false;

			//test the distinguished name
			if (address.Equals(ExchangeDistinguishedName, StringComparison.OrdinalIgnoreCase))
				return true;

			//test the primary address
			if (address.Equals(ExchangeEmailAddress, StringComparison.OrdinalIgnoreCase))
				return true;

			//is the address among the aliases?
			if (IsExchangeAlias(address))
				return true;

			return false;
		}
	}
}
