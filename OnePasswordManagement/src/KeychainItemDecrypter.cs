/*
 * Decrypts item payloads in two stages. First, a stored key is unlocked with the master password:
 * PBKDF2-SHA1 derives the AES key and IV, and the result is checked against the key's validation
 * blob. Second, the unlocked key bytes feed an MD5-based, OpenSSL-style derivation together with
 * the payload's salt to decrypt the item itself. Both stages use AES-CBC with manual padding
 * removal. Unlocked keys are cached by identifier, so the costly PBKDF2 step runs once per key.
 */
using System.Security.Cryptography;
using System.Text;

namespace OnePasswordManagement;

public class KeychainItemDecrypter
{
	#region Fields

	/// <summary>
	/// Keys are matched case-insensitively by identifier. Only keys that pass validation are stored
	/// here.
	/// </summary>
	private readonly Dictionary<string, byte[]> cachedDecryptedKeys = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
	private readonly string password;

	#endregion

	#region Constructors

	public KeychainItemDecrypter(string password)
	{
		this.password = password ?? throw new ArgumentNullException(nameof(password));
		Encoding = Encoding.UTF8;
	}

	#endregion

	#region Properties

	public Encoding Encoding { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// The returned text is decoded with Encoding, which defaults to UTF-8 and can be changed by
	/// callers.
	/// </summary>
	public virtual string Decrypt(StoredKey key, string base64Data)
	{
		ArgumentNullException.ThrowIfNull(key);
		ArgumentNullException.ThrowIfNull(base64Data);

		byte[] decryptedKey = DecryptKey(key);
		byte[] decData = DecryptData(decryptedKey, base64Data);

		return Encoding.GetString(decData);
	}

	internal static byte[] Concat(params byte[][] args)
	{
		// Example: joining {1,2} and {3} gives {1,2,3}. Every argument must be non-null.
		byte[] joined = new byte[args.Sum(x => x.Length)];
		int i = 0;
		foreach (byte[] arg in args)
		{
			foreach (byte a in arg)
			{
				joined[i] = a;
				i++;
			}
		}

		return joined;
	}

	/// <summary>
	/// Compares length first, then each byte in turn, and returns at the first difference.
	/// </summary>
	internal static bool SameBytes(byte[] a, byte[] b)
	{
		if (a.Length != b.Length)
			return false;

		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
				return false;
		}

		return true;
	}

	/// <summary>
	/// A final byte above 16 is taken as no padding and the array is returned whole; an empty
	/// array throws.
	/// </summary>
	internal static byte[] StripPadding(byte[] decrypted)
	{
		// Last byte of byte array is a hint about the length of
		// padding added. Padding length will never be longer than
		// block size, ie. 16 bytes. 
		int paddingByte = decrypted[decrypted.Length - 1];
		// Example: a final byte of 4 removes the last 4 bytes. A final byte of 0 removes nothing.
		if (paddingByte > 16)
		{
			return decrypted;
		}
		return decrypted.Take(decrypted.Length - paddingByte).ToArray();
	}

	private static byte[] AesDecrypt(KeyAndIv ki, byte[] encryptedData)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = ki.Key;
			aes.IV = ki.Iv;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.None;
			using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
			{
				// The transform leaves the padding in place; StripPadding is the one place that removes it.
				return StripPadding(decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length));
			}
		}
	}

	private static byte[] DecryptData(byte[] decryptedKey, string base64Data)
	{
		SaltyString saltedData = new SaltyString(base64Data);
		return AesDecrypt(DeriveOpenSSL(decryptedKey, saltedData.Salt), encryptedData: saltedData.Data);
	}

	/// <summary>
	/// Each round hashes the previous digest plus the key and the salt. Two rounds give 32 bytes:
	/// the first 16 become the AES-128 key and the next 16 the IV.
	/// </summary>
	private static KeyAndIv DeriveOpenSSL(byte[] key, byte[] salt)
	{
		byte[] genKey = Array.Empty<byte>();
		byte[] prev = Array.Empty<byte>();
		while (genKey.Length < 32)
		{
			prev = MD5.HashData(Concat(prev, key, salt));
			genKey = Concat(genKey, prev);
		}

		return new KeyAndIv()
		{
			Key = genKey.Take(16).ToArray(),
			Iv = genKey.Skip(16).Take(16).ToArray()
		};
	}

	/// <summary>
	/// 32 PBKDF2-SHA1 bytes are split into a 16-byte AES key and a 16-byte IV. The iteration count
	/// comes from the stored key.
	/// </summary>
	private static KeyAndIv DerivePbkdf2(StoredKey key, SaltyString encryptedKey, string passwordIn)
	{
		Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(passwordIn, encryptedKey.Salt, key.iterations, HashAlgorithmName.SHA1);
		byte[] derivedBytes = deriveBytes.GetBytes(32);

		return new KeyAndIv()
		{
			Key = derivedBytes.Take(16).ToArray(),
			Iv = derivedBytes.Skip(16).Take(16).ToArray()
		};
	}

	private static bool ValidateDecryptedKey(byte[] decryptedKey, string validation)
	{
		// Decrypting the validation blob with the candidate key must reproduce that key byte for
		// byte. A wrong password gives different bytes.
		byte[] validationBytes = DecryptData(decryptedKey, validation);
		return SameBytes(validationBytes, decryptedKey);
	}

	private byte[] DecryptKey(StoredKey key)
	{
		// On a miss, the key is unlocked with the password and validated. A failed validation
		// throws and caches nothing, so later calls repeat the PBKDF2 work.
		if (!cachedDecryptedKeys.TryGetValue(key.identifier, out byte[] decryptedKey))
		{
			SaltyString saltedKey = new SaltyString(key.data);
			decryptedKey = AesDecrypt(ki: DerivePbkdf2(key, saltedKey, password), encryptedData: saltedKey.Data);

			if (ValidateDecryptedKey(decryptedKey, key.validation))
			{
				cachedDecryptedKeys[key.identifier] = decryptedKey;
			}
			else
			{
				throw new InvalidOperationException($"Cannot decrypt key {key.identifier}");
			}
		}
		return decryptedKey;
	}
	#endregion
}
