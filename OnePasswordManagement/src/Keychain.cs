/*
 * Builds an in-memory index of every keychain entry listed in contents.js and offers filtered
 * views over it. The constructor creates one shared KeyResolver, KeychainItemLoader and
 * KeychainItemDecrypter and gives all three to every KeychainItem, so decrypted keys are cached
 * once for the whole keychain. Items resolve their parent folder through ItemResolver, which reads
 * itemsById. Because that dictionary is filled before any item's Folder is read, the constructor
 * can safely link every item to its folder at the end.
 */
using System.Collections;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace OnePasswordManagement;

public class Keychain : IEnumerable<KeychainItem>
{
	#region Fields

	private readonly KeychainItemDecrypter decrypter;
	private readonly Dictionary<string, KeychainItem> itemsById;
	private readonly KeyResolver keyResolver;
	private readonly KeychainItemLoader loader;

	#endregion

	#region Constructors

	public Keychain(string folder, string password)
	{
		this.keyResolver = new KeyResolver(folder);
		this.loader = new KeychainItemLoader(folder);
		this.decrypter = new KeychainItemDecrypter(password);

		// Strip out any duplicated items
		IEnumerable<KeychainItem> items = LoadItems(folder);
		// Grouping keeps the first entry read for each id and drops later duplicates. Lookups by
		// id afterwards ignore case.
		itemsById = items.GroupBy(keySelector: (item) => item.Id, resultSelector: (_, group) => group.First())
			.ToDictionary(a => a.Id, StringComparer.OrdinalIgnoreCase);
		// Each item registers with its folder now, so a folder's children are complete from the start.
		foreach (KeychainItem item in itemsById.Values)
		{
			// The discard exists only to run the lazy Folder getter. By this point itemsById is
			// complete, so every parent can already be found.
			_ = item.Folder;
		}
	}

	#endregion

	#region Properties

	public int Count => itemsById.Count;
	public string Folder => loader.Folder;

	#endregion

	#region Indexers

	public KeychainItem this[string id]
	{
		get
		{
			if (itemsById.TryGetValue(id, out KeychainItem item))
				return item;
			else
				throw new KeyNotFoundException($"Unknown item '{id}'");
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Leaves out folders and deleted entries. The search methods below leave out only deleted
	/// entries, so folders can appear in their results.
	/// </summary>
	public IEnumerable<KeychainItem> All() => itemsById.Values.Where(x => !x.IsFolder && !x.IsDeleted);

	public IEnumerable<KeychainItem> Deleted() => itemsById.Values.Where(x => x.IsDeleted && !x.IsFolder);

	/// <summary>
	/// Names are compared case-insensitively using the invariant culture. An empty result means no
	/// live item has that name.
	/// </summary>
	public IEnumerable<KeychainItem> FindByName(string name) => itemsById.Values.Where(x => string.Compare(x.Name, name, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && !x.IsDeleted);

	public IEnumerable<KeychainItem> FindByType(string type) => itemsById.Values.Where(x => string.Compare(x.Type, type, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && !x.IsDeleted);

	/// <summary>
	/// Enumerating the keychain yields every entry, including folders and deleted items.
	/// </summary>
	public IEnumerator<KeychainItem> GetEnumerator() => itemsById.Values.GetEnumerator();

	/// <summary>
	/// A top-level folder has no FolderId, so its Folder stays null and it counts as a root.
	/// </summary>
	public IEnumerable<KeychainItem> RootFolders() => FindByType("system.folder.Regular").Where(x => x.Folder == null);

	public bool TryGetItem(string id, out KeychainItem item)
	{
		return itemsById.TryGetValue(id, out item);
	}

	public IEnumerable<KeychainItem> Unassigned() => All().Where(x => x.Folder == null);

	IEnumerator IEnumerable.GetEnumerator() => itemsById.Values.GetEnumerator();
	/// <summary>
	/// Reads contents.js, where each entry is a JSON array read by position: 0 id, 1 type, 2 name,
	/// 3 location, 4 update time, 5 folder id, 7 deleted flag. Position 6 is skipped. Entries are
	/// yielded lazily as the caller enumerates.
	/// </summary>
	private static IEnumerable<StoredItemHeader> LoadContent(string folder)
	{
		string text = File.ReadAllText(Path.Combine(folder, $"data{Path.DirectorySeparatorChar}default{Path.DirectorySeparatorChar}contents.js"));
		JArray array = JArray.Parse(text);
		foreach (JToken item in array)
		{
			// An entry that is not an array makes the cast throw, and one with fewer than eight
			// elements fails at index 7.
			JArray obj = (JArray)item;
			yield return new StoredItemHeader
			{
				Id = (string)obj[0],
				Type = (string)obj[1],
				Name = (string)obj[2],
				Location = (string)obj[3],
				UpdatedAt = (int)obj[4],
				FolderId = (string)obj[5],
				IsDeleted = (string)obj[7] == "Y",
			};
		}
	}

	/// <summary>
	/// Returns null for an unknown id. An item whose FolderId points at a missing entry therefore
	/// keeps a null Folder and is treated as a root or unassigned item.
	/// </summary>
	private KeychainItem ItemResolver(string id)
	{
		TryGetItem(id, out KeychainItem item);
		return item;
	}
	/// <summary>
	/// Lazy: items are only created when the constructor's GroupBy enumerates this sequence, and
	/// each one receives the same shared helpers.
	/// </summary>
	private IEnumerable<KeychainItem> LoadItems(string folder)
	{
		foreach (StoredItemHeader itemHeader in LoadContent(folder))
		{
			yield return new KeychainItem(itemHeader, loader: this.loader, decrypter: this.decrypter, keyResolver: this.keyResolver, itemResolver: this.ItemResolver);
		}
	}
	#endregion
}
