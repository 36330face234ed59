/*
 * Splits base64 ciphertext into an 8-byte salt and the encrypted bytes, following the OpenSSL
 * "Salted__" header layout.
 */
namespace OnePasswordManagement;

public class SaltyString
{
	#region Fields

	public const int HEADER_LEN = 16;
	public const string SALTED_PREFIX = "Salted__";

	#endregion

	#region Constructors

	public SaltyString(string base64EncodedString)
	{
		ArgumentNullException.ThrowIfNull(base64EncodedString);

		// Clean the data if contains the '\0' at the end
		if (base64EncodedString.EndsWith('\0'))
			base64EncodedString = base64EncodedString.Substring(0, base64EncodedString.Length - 1);

		byte[] bytes = Convert.FromBase64String(base64EncodedString);
		bool hasSalt = true;
		// The decoded data must be at least 8 bytes long, or this comparison throws.
		for (int i = 0; i < SALTED_PREFIX.Length; ++i)
		{
			if (bytes[i] != SALTED_PREFIX[i])
			{
				// Data doesn't contain the salt.
				hasSalt = false;
				break;
			}
		}

		if (hasSalt)
		{
			// Example layout: bytes 0–7 hold "Salted__", bytes 8–15 hold the salt, and bytes 16
			// onward are the ciphertext.
			Salt = bytes.Skip(SALTED_PREFIX.Length).Take(HEADER_LEN - SALTED_PREFIX.Length).ToArray();
			Data = bytes.Skip(HEADER_LEN).ToArray();
		}
		else
		{
			// Without the header, the salt is 16 zero bytes and the whole input is treated as
			// ciphertext.
			Salt = new byte[16];
			Data = bytes;
		}
	}

	#endregion

		#region Properties

		public byte[] Data { get; set; }
	public byte[] Salt { get; set; }

	#endregion
}
