/*
 * Loads the keychain's encryptionKeys.js and indexes each stored key by its identifier. Items then
 * find their key by id, or by security level when the item body names no key.
 */
using Newtonsoft.Json;

namespace OnePasswordManagement;

public class KeyResolver
{
	#region Fields

	private readonly Dictionary<string, StoredKey> keys;
	#endregion

	#region Constructors

	public KeyResolver(string folder)
	{
		ArgumentNullException.ThrowIfNull(folder);

		if (!Directory.Exists(folder))
			throw new ArgumentException($"Folder '{folder}' does not exist", nameof(folder));

		// ToDictionary throws if two stored keys share an identifier or an identifier is null, so
		// a malformed key file fails here in the constructor.
		keys = LoadKeyList(folder).list.ToDictionary(key => key.identifier);
	}

	#endregion

		#region Methods

		/// <summary>
		/// Returns the identifier of the first key whose level matches exactly, or null when none
		/// matches. Dictionary order decides which key wins if several share a level.
		/// </summary>
		public string GetKeyID(string securityLevel) => keys.FirstOrDefault(key => key.Value.level == securityLevel).Key;

	public virtual StoredKey Resolve(string id)
	{
		if (string.IsNullOrEmpty(id))
			throw new ArgumentNullException(nameof(id));

		if (keys.TryGetValue(id, out StoredKey key))
			return key;

		throw new KeyNotFoundException($"Unknown key '{id}'");
	}

	private static StoredKeyList LoadKeyList(string folder)
	{
		// The path is fixed relative to the keychain folder, for example
		// folder/data/default/encryptionKeys.js.
		string json = File.ReadAllText(Path.Combine(folder, $"data{Path.DirectorySeparatorChar}default{Path.DirectorySeparatorChar}encryptionKeys.js"));
		return JsonConvert.DeserializeObject<StoredKeyList>(json);
	}
	#endregion
}
