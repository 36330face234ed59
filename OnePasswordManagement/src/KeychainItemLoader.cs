/*
 * Reads a single item's body file from the keychain's data/default folder and deserializes it. The
 * folder's existence is checked once, when the loader is constructed.
 */
using Newtonsoft.Json;

namespace OnePasswordManagement;

public class KeychainItemLoader
{
	#region Constructors

	public KeychainItemLoader(string folder)
	{
		ArgumentNullException.ThrowIfNull(folder);
		if (!Directory.Exists(folder))
			throw new ArgumentException($"Folder '{folder}' does not exist", nameof(folder));

		Folder = folder;
	}

	#endregion

	#region Properties

	public string Folder { get; private set; }

	#endregion

	#region Methods

	public virtual StoredItemBody Load(string id)
	{
		if (string.IsNullOrEmpty(id))
			throw new ArgumentNullException(nameof(id));

		// Example: id "X1" maps to folder/data/default/X1.1password. A missing file throws from
		// File.ReadAllText.
		string name = $"{id}.1password";
		string path = Path.Combine(Path.Combine(Folder, $"data{Path.DirectorySeparatorChar}default"), name);
		string json = File.ReadAllText(path);

		return JsonConvert.DeserializeObject<StoredItemBody>(json);
	}
	#endregion
}
