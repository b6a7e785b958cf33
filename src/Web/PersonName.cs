using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuabeLio.Web
{
	/// <summary>
	/// First and last name read from an Outlook display name, either "Last, First" or
	/// "First [Middle] Last". Text in parentheses or brackets, such as a department, is left out.
	/// </summary>
	public class PersonName
	{
		private static readonly Regex s_annotation = new Regex(@"\([^)]*\)|\[[^\]]*\]");
		private static readonly char[] s_separators = { ' ', '-', '\t' };

		private PersonName(string firstName, string lastName)
		{
			FirstName = firstName;
			LastName = lastName;
		}

		public string FirstName { get; private set; }

		public string LastName { get; private set; }

		/// <summary>
		/// The first letter of each part of the first and last names, in capitals, e.g. "AML" for
		/// "Ann-Marie Lee".
		/// </summary>
		public string InitialsString
		{
			get
			{
				return string.Concat((FirstName + " " + LastName)
					.Split(s_separators, StringSplitOptions.RemoveEmptyEntries)
					.Select(part => char.ToUpperInvariant(part[0])));
			}
		}

		/// <summary>
		/// False when the display name holds no first and last name, e.g. a single word.
		/// </summary>
		public static bool TryParse(string displayName, out PersonName personName)
		{
			personName = null;
			var name = s_annotation.Replace(displayName ?? "", " ").Trim();

			string firstName, lastName;
			var comma = name.IndexOf(',');
			if (comma >= 0)
			{
				lastName = name.Substring(0, comma).Trim();
				firstName = name.Substring(comma + 1).Trim();
			}
			else
			{
				var parts = name.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2)
				{
					return false;
				}
				lastName = parts[parts.Length - 1];
				firstName = string.Join(" ", parts.Take(parts.Length - 1));
			}

			if (firstName.Length == 0 || lastName.Length == 0)
			{
				return false;
			}

			personName = new PersonName(firstName, lastName);
			return true;
		}
	}
}
