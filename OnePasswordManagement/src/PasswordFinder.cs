/*
 * Maps item types to functions that pull a password out of an item's decrypted JSON. Type names
 * are matched case-insensitively.
 */
using Newtonsoft.Json.Linq;

namespace OnePasswordManagement;

public static class PasswordFinder
{
	#region Fields

	private static readonly Dictionary<string, Func<JObject, string>> finders;

	#endregion

	#region Constructors

	static PasswordFinder()
	{
		finders = new Dictionary<string, Func<JObject, string>>(StringComparer.OrdinalIgnoreCase);
		// Plain password items keep the secret in a top-level "password" value.
		Register("passwords.Password", json => (string)json["password"]);
		// Web forms return the value of the first field whose designation is "password" or whose
		// name is "Password". If no field matches, the result is null.
		Register("webforms.WebForm", json =>
		{
			JArray fields = (JArray)json["fields"];
			foreach (JToken x in fields)
			{
				if (((string)x["designation"] == "password") || (string)x["name"] == "Password")
				{
					return (string)x["value"];
				}
			}
			return null;
		});
	}

	#endregion

	#region Methods

	public static string Find(string type, JObject json)
	{
		// An unregistered type yields null, so KeychainItem falls back to its own lookup.
		if (finders.TryGetValue(type, out Func<JObject, string> finder))
			return finder(json);

		return null;
	}

	public static void Register(string type, Func<JObject, string> finder)
	{
		// Registering an existing type replaces its finder.
		finders[type] = finder;
	}
	#endregion
}
