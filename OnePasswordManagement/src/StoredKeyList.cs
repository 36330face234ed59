/*
 * Root object of encryptionKeys.js, whose list KeyResolver indexes by identifier.
 */
namespace OnePasswordManagement;

public class StoredKeyList
{
	#region Properties

	public StoredKey[] list { get; set; }

	#endregion
}
