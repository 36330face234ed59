/*
 * Each call builds a fresh keychain folder and returns its path. The folder holds two random keys
 * stored encrypted under the password, a contents table of seven rows, and three item files
 * encrypted with those keys.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace OnePasswordManagement.Tests;

/// <summary>
/// Writes a small agile keychain to a temp folder, encrypted the way KeychainItemDecrypter reads it.
/// </summary>
public static class KeychainBuilder
{
	public const string Password = "master secret";

	/// <summary>
	/// Key K5 ends in the byte 5 and item "Pwd" is 32 bytes long (a whole block of padding).
	/// </summary>
	public static string Build()
	{
		string folder = Path.Combine(Path.GetTempPath(), "keychain-" + Guid.NewGuid().ToString("N"));
		string data = Path.Combine(folder, "data", "default");
		Directory.CreateDirectory(data);

		// Both keys are 1024 random bytes; only the last byte of each is fixed.
		byte[] k5 = RandomNumberGenerator.GetBytes(1024);
		k5[^1] = 5;
		byte[] k3 = RandomNumberGenerator.GetBytes(1024);
		k3[^1] = 200;
		File.WriteAllText(Path.Combine(data, "encryptionKeys.js"), JsonConvert.SerializeObject(new { list = new[] { Key("K5", "SL5", k5), Key("K3", "SL3", k3) } }));

		// The tests use the id, type, name, parent folder id (F2 sits in F1) and the last flag,
		// where "Y" marks D1 as deleted; the second W1 row repeats an existing id.
		object[][] rows =
		{
			new object[] { "F1", "system.folder.Regular", "Work", "", 1, null, "", "N" },
			new object[] { "F2", "system.folder.Regular", "Sub", "", 1, "F1", "", "N" },
			new object[] { "W1", "webforms.WebForm", "Site", "https://site", 1, "F1", "", "N" },
			new object[] { "P1", "passwords.Password", "Pwd", "", 1, "F2", "", "N" },
			new object[] { "N1", "securenotes.SecureNote", "Note", "", 1, null, "", "N" },
			new object[] { "D1", "webforms.WebForm", "Old", "", 1, "F1", "", "Y" },
			new object[] { "W1", "webforms.WebForm", "Copy", "", 1, null, "", "N" },
		};
		File.WriteAllText(Path.Combine(data, "contents.js"), JsonConvert.SerializeObject(rows));

		Item(data, "W1", "K5", "SL5", k5, "{\"fields\":[{\"name\":\"user\",\"designation\":\"username\",\"value\":\"alice\"},{\"name\":\"Password\",\"value\":\"s1\"}]}");
		// The keyID is empty, so this item's key has to be chosen by its security level alone.
		Item(data, "P1", "", "SL3", k3, "{\"password\":\"0123456789abcdefg\"}");
		Item(data, "N1", "K3", "SL3", k3, "{\"username\":\"bob\",\"password\":\"s3\"}");
		return folder;
	}

	private static object Key(string id, string level, byte[] key)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(8);
		// PBKDF2-SHA1 over 1000 iterations gives 32 bytes, which Salted splits into a 16-byte AES
		// key and a 16-byte IV.
		byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Password, salt, 1000, HashAlgorithmName.SHA1, 32);
		// The validation field holds the key encrypted with itself through OpenSsl.
		return new { identifier = id, level, iterations = 1000, data = Salted(derived, salt, key), validation = OpenSsl(key, key) };
	}

	private static void Item(string data, string id, string keyId, string level, byte[] key, string json) =>
		File.WriteAllText(Path.Combine(data, id + ".1password"), JsonConvert.SerializeObject(new { uuid = id, keyID = keyId, securityLevel = level, encrypted = OpenSsl(key, Encoding.UTF8.GetBytes(json)) }));

	private static string OpenSsl(byte[] secret, byte[] plain)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(8);
		byte[] derived = Array.Empty<byte>(), prev = Array.Empty<byte>();
		// Each round hashes the previous digest, the secret and the salt with MD5, giving 16
		// bytes, so two rounds reach the 32 needed.
		while (derived.Length < 32)
			derived = derived.Concat(prev = MD5.HashData(prev.Concat(secret).Concat(salt).ToArray())).ToArray();
		return Salted(derived, salt, plain);
	}

	private static string Salted(byte[] keyAndIv, byte[] salt, byte[] plain)
	{
		using Aes aes = Aes.Create();
		aes.Key = keyAndIv[..16];
		// EncryptCbc pads with PKCS7 by default, so the 32-byte "Pwd" JSON gains a whole 16-byte
		// block and gives 48 bytes of cipher.
		byte[] cipher = aes.EncryptCbc(plain, keyAndIv[16..32]);
		// The result is base64 of the ASCII marker "Salted__", the 8-byte salt and the cipher.
		return Convert.ToBase64String(Encoding.ASCII.GetBytes("Salted__").Concat(salt).Concat(cipher).ToArray());
	}
}
