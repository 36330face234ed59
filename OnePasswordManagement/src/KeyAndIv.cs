/*
 * Holds the AES key and IV that the decrypter derives for one decryption.
 */
namespace OnePasswordManagement;

public class KeyAndIv
{
	#region Properties

	public byte[] Iv { get; set; }
	public byte[] Key { get; set; }

	#endregion
}
