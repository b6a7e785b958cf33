/*
 * Serializable handshake data received from the service: server version, authentication mode,
 * suspension state, disabled modules, message, cookie names and a settings dictionary, plus a
 * reflection-based ToString that lists them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tallerel.Interchange
{
	[Serializable]
	public class ServiceHandshakeToken
	{
		public VersionInfo ServerVersion { get; set; }
		public AuthenticationMode AuthenticationMode { get; set; }
		public bool Suspended { get; set; }
		public string SuspendedReason { get; set; }
		public string[] DisabledModules { get; set; }
		public string Message { get; set; }

		public string OutlookAuthCookieName { get; set; }
		public string WebAuthCookieName { get; set; }

		public Dictionary<string, object> Settings { get; set; }

		public override string ToString()
		{
			var descriptions = new List<string>();
			// Every public property is listed as Name='value' in the order reflection returns
			// them, for example Suspended='False', and the list is wrapped in square brackets.
			foreach (var property in GetType().GetProperties())
			{
				descriptions.Add(string.Format("{0}='{1}'", property.Name, ToString(property)));
			}

			return "[" + string.Join(", ", descriptions.ToArray()) + "]";
		}

		private string ToString(PropertyInfo property)
		{
			// Null values print as empty text; dictionaries print as {key:value, ...}; anything
			// else, including the DisabledModules array, uses its own ToString.
			var value = property.GetValue(this, null) ?? "";
			if (value is IDictionary)
			{
				var dictionary = ((IDictionary) value);
				var items = new List<string>();
				foreach (var key in dictionary.Keys)
				{
					items.Add(string.Format("{0}:{1}", key, Convert.ToString(dictionary[key])));
				}
				return "{" + string.Join(", ", items.ToArray()) + "}";
			}
			else
			{
				return value.ToString();
			}
		}
	}
}
