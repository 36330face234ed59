/*
 * Each test opens its own keychain folder written by KeychainBuilder, because xUnit sets the field
 * on a new instance for every test. The tests check counting, listing, lookup, lazy decryption,
 * finding usernames and passwords, and the folder tree.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace OnePasswordManagement.Tests;

public class KeychainTests
{
	private readonly string folder = KeychainBuilder.Build();

	private Keychain Open() => new Keychain(folder, KeychainBuilder.Password);

	/// <summary>
	/// Sorting the names makes the checks independent of enumeration order.
	/// </summary>
	private static string[] Names(IEnumerable<KeychainItem> items) => items.Select(x => x.Name).OrderBy(x => x).ToArray();

	[Fact]
	public void OpensAKeychainFolder()
	{
		Keychain keychain = Open();

		// There are six distinct ids among the seven rows, so the repeated W1 counts once.
		Assert.Equal(6, keychain.Count);
	}

	[Fact]
	public void ListsAndLooksUpItems()
	{
		Keychain keychain = Open();

		// All leaves out the folders and the deleted item.
		Assert.Equal(new[] { "Note", "Pwd", "Site" }, Names(keychain.All()));
		Assert.Equal(new[] { "Old" }, Names(keychain.Deleted()));
		Assert.Equal(new[] { "Site" }, Names(keychain.FindByName("SITE")));
		// Name search skips deleted items.
		Assert.Empty(keychain.FindByName("Old"));
		Assert.Equal(new[] { "Site" }, Names(keychain.FindByType("webforms.webform")));
		// Lookup by id ignores case, and the repeated W1 keeps the name from its first row.
		Assert.Equal("Site", keychain["w1"].Name);
		Assert.Throws<KeyNotFoundException>(() => keychain["nope"]);
		Assert.True(keychain.TryGetItem("P1", out KeychainItem item));
		Assert.Equal("Pwd", item.Name);
		Assert.False(keychain.TryGetItem("nope", out _));
	}

	[Fact]
	public void DecryptsItemsWithTheirKey()
	{
		Keychain keychain = Open();
		KeychainItem site = keychain["W1"];

		// Nothing is read or decrypted until Data is first asked for.
		Assert.False(site.Loaded);
		Assert.False(site.Decrypted);
		Assert.Equal("alice", (string)JObject.Parse(site.Data)["fields"][0]["value"]);
		Assert.True(site.Loaded);
		Assert.True(site.Decrypted);
		// no keyID: the key is found by its security level; the data fills whole blocks
		Assert.Equal("0123456789abcdefg", (string)keychain["P1"].ToJson()["password"]);
	}

	[Fact]
	public void AWrongMasterPasswordFails()
	{
		Keychain keychain = new Keychain(folder, "wrong");

		// With a wrong master password, the first key needed (K5 for W1) fails to decrypt when the
		// data is read.
		InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => keychain["W1"].Data);
		Assert.Equal("Cannot decrypt key K5", error.Message);
	}

	[Fact]
	public void FindsUsernamesAndPasswords()
	{
		Keychain keychain = Open();

		Assert.Equal("alice", keychain["W1"].FindUsername());
		Assert.Equal("s1", keychain["W1"].FindPassword());
		Assert.Equal("0123456789abcdefg", keychain["P1"].FindPassword());
		Assert.Equal("bob", keychain["N1"].FindUsername());
		Assert.Equal("s3", keychain["N1"].FindPassword());

		// The registration is static, and the keychain opened after it uses the new finder for
		// that type.
		UsernameFinder.Register("securenotes.SecureNote", json => "note:" + (string)json["username"]);
		Assert.Equal("note:bob", Open()["N1"].FindUsername());
	}

	[Fact]
	public void BuildsTheFolderTree()
	{
		Keychain keychain = Open();

		// a freshly opened folder knows its children before any of them is read
		Assert.Equal(new[] { "Site", "Sub" }, Names(keychain["F1"].Children));
		// Note is the only item without a folder; the Copy row of W1, which has no folder, does
		// not appear.
		Assert.Equal(new[] { "Note" }, Names(keychain.Unassigned()));
		KeychainItem work = Assert.Single(keychain.RootFolders());
		Assert.Equal("Work", work.Name);
		KeychainItem sub = Assert.Single(work.SubFolders);
		// A subfolder's Folder is the same instance as its parent.
		Assert.Same(work, sub.Folder);
		Assert.Equal(new[] { "Site" }, Names(work.SubItems));
		Assert.Equal(new[] { "Pwd" }, Names(sub.Children));
	}
}
