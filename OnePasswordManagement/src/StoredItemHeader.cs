/*
 * One contents.js entry, filled by position in Keychain.LoadContent. An empty FolderId marks a
 * top-level entry.
 */
namespace OnePasswordManagement;

public class StoredItemHeader
{
	#region Properties

	public string FolderId { get; set; }
	public string Id { get; set; }
	public bool IsDeleted { get; set; }
	public string Location { get; set; }
	public string Name { get; set; }
	public string Type { get; set; }
	public int UpdatedAt { get; set; }

	#endregion
}
