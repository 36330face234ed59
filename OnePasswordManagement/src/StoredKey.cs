/*
 * One entry of encryptionKeys.js: the encrypted key, its PBKDF2 iteration count, its security
 * level and its validation blob.
 */
namespace OnePasswordManagement;

public class StoredKey
{
	#region Properties

	public string data { get; set; }
	public string identifier { get; set; }
	public int iterations { get; set; }
	public string level { get; set; }
	public string validation { get; set; }

	#endregion
}
