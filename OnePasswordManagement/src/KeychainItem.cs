/*
 * Wraps one keychain entry, combining the header row from contents.js with a body file that is
 * loaded, decrypted and parsed only on demand. The chain runs from Data to ItemBody (read from the
 * loader), then to the key (from the resolver), then to the decrypter. ToJson parses the decrypted
 * text, and the password and username finders read from that JSON. Each stage is cached in a
 * field, so the file read and the decryption each happen at most once per item. The folder tree is
 * built from the child side: reading Folder registers the item with its parent's children list.
 */
using Newtonsoft.Json.Linq;

namespace OnePasswordManagement;

public class KeychainItem
{
	#region Fields

	private readonly KeychainItemDecrypter decrypter;
	private readonly StoredItemHeader itemHeader;
	private readonly Func<string, KeychainItem> itemResolver;
	private readonly KeyResolver keyResolver;
	private readonly KeychainItemLoader loader;
	/// <summary>
	/// Stays null until the first child registers. Children and HasChildren both handle the null
	/// case.
	/// </summary>
	private List<KeychainItem> children;
	private string data;
	private KeychainItem folder;
	private StoredItemBody itemBody;

	private JObject json;

	#endregion

	#region Constructors

	public KeychainItem(StoredItemHeader itemHeader, KeychainItemLoader loader, KeychainItemDecrypter decrypter, KeyResolver keyResolver, Func<string, KeychainItem> itemResolver)
	{
		this.itemHeader = itemHeader ?? throw new ArgumentNullException(nameof(itemHeader));
		this.loader = loader ?? throw new ArgumentNullException(nameof(loader));
		this.decrypter = decrypter ?? throw new ArgumentNullException(nameof(decrypter));
		this.keyResolver = keyResolver ?? throw new ArgumentNullException(nameof(keyResolver));
		this.itemResolver = itemResolver ?? throw new ArgumentNullException(nameof(itemResolver));
	}

	#endregion

	#region Properties

	/// <summary>
	/// Children are filled as each child reads its own Folder, which the keychain does for every
	/// item when it loads.
	/// </summary>
	public IEnumerable<KeychainItem> Children => (IEnumerable<KeychainItem>)children ?? Array.Empty<KeychainItem>();
	public string Data
	{
		get
		{
			// The first read loads the body, resolves its key and decrypts it. Later reads return
			// the cached text. A wrong password or an unknown key throws here, and in that case
			// nothing is cached.
			if (data is null)
			{
				StoredKey key = keyResolver.Resolve(ItemBody.keyID);
				data = decrypter.Decrypt(key, EncryptedData);
			}
			return data;
		}
	}
	/// <summary>
	/// True only after Data has been read successfully at least once.
	/// </summary>
	public bool Decrypted => data != null;
	public string EncryptedData => ItemBody.encrypted;
	public KeychainItem Folder
	{
		get
		{
			// The lookup is cached only when it succeeds. A null result is tried again on the next
			// read, and the item adds itself to its parent only when the parent is first found.
			if (folder == null && !string.IsNullOrEmpty(itemHeader.FolderId))
			{
				folder = itemResolver(itemHeader.FolderId);
				folder?.AddChild(this);
			}
			return folder;
		}
	}
	public bool HasChildren => children != null && children.Count > 0;
	public string Id => itemHeader.Id;
	public bool IsDeleted => itemHeader.IsDeleted;
	/// <summary>
	/// This is an exact, case-sensitive type match, unlike FindByType, which ignores case.
	/// </summary>
	public bool IsFolder => Type == "system.folder.Regular";
	public bool Loaded => itemBody != null;
	public string Name => itemHeader.Name;
	public IEnumerable<KeychainItem> SubFolders => Children.Where(x => x.IsFolder);
	public IEnumerable<KeychainItem> SubItems => Children.Where(x => !x.IsFolder);
	public string Type => itemHeader.Type;

	private StoredItemBody ItemBody
	{
		get
		{
			// Reads the body file on first use.
			if (itemBody is null)
			{
				itemBody = loader.Load(Id);
				// When the body names no key, the key is chosen by its security level. If no level
				// matches, keyID stays null and Resolve later throws.
				if (string.IsNullOrEmpty(itemBody.keyID))
					itemBody.keyID = keyResolver.GetKeyID(itemBody.securityLevel);
			}
			return itemBody;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Tries the type-specific finder first. If no finder is registered for the type, or the finder
	/// returns null, it falls back to the top-level "password" value.
	/// </summary>
	public string FindPassword() => PasswordFinder.Find(Type, ToJson()) ?? (string)ToJson()["password"];

	public string FindUsername() => UsernameFinder.Find(Type, ToJson()) ?? (string)ToJson()["username"];

	/// <summary>
	/// Parsing happens once and the JObject is cached. Each access to ToJson triggers decryption if
	/// Data has not been read yet.
	/// </summary>
	public JObject ToJson() => json ?? (json = JObject.Parse(Data));

	private void AddChild(KeychainItem child)
	{
		// Deleted children are never listed. The Contains check keeps a child from being added
		// twice.
		if (child != null && !child.IsDeleted)
		{
			if (children == null)
				children = new List<KeychainItem>();
			if (!children.Contains(child))
				children.Add(child);
		}
	}
	#endregion
}
