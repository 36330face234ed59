/*
 * Maps item types to functions that pull a username out of an item's decrypted JSON. Type names
 * are matched case-insensitively.
 */
using Newtonsoft.Json.Linq;

namespace OnePasswordManagement;

public static class UsernameFinder
{
	#region Fields

	private static readonly Dictionary<string, Func<JObject, string>> finders;

	#endregion

	#region Constructors

	static UsernameFinder()
	{
		finders = new Dictionary<string, Func<JObject, string>>(StringComparer.OrdinalIgnoreCase);

		// Username items keep the value at the top-level "username" value.
		Register("usernames.Username", json => (string)json["username"]);

		// Web forms return the value of the first field whose designation is "username" or whose
		// name is "Username". If no field matches, the result is null.
		Register("webforms.WebForm", json =>
		{
			JArray fields = (JArray)json["fields"];
			foreach (JToken x in fields)
			{
				if (((string)x["designation"] == "username") || (string)x["name"] == "Username")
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
		// An unregistered type yields null, so KeychainItem falls back to the top-level "username"
		// value.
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
