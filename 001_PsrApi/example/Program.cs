using System;
using System.Text;
using PsrApi.Internals.EncryptionHelpers;

// Encrypts and decrypts a text with a password and with a fresh RSA key pair, then signs it:
// dotnet run --project 001_PsrApi/example -- <text> <password>
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: <text> <password>");
    return 1;
}

byte[] clear = Encoding.UTF8.GetBytes(args[0]);
byte[] password = Encoding.UTF8.GetBytes(args[1]);

byte[] cipher = PsrEncryption.EncryptWithPassword(password, clear);
Console.WriteLine($"password cipher:  {Convert.ToBase64String(cipher)}");
Console.WriteLine($"password decrypt: {Encoding.UTF8.GetString(PsrEncryption.DecryptWithPassword(password, cipher))}");

PsrRsa rsa = new PsrRsa();
cipher = PsrEncryption.EncryptWithPublicKey(rsa.PublicKey, clear);
Console.WriteLine($"rsa cipher:       {Convert.ToBase64String(cipher)}");
Console.WriteLine($"rsa decrypt:      {Encoding.UTF8.GetString(PsrEncryption.DecryptWithPrivateKey(rsa.PrivateKey, cipher))}");

byte[] signature = rsa.SignData(clear);
Console.WriteLine($"signature:        {Convert.ToBase64String(signature)}");
Console.WriteLine($"signature valid:  {new PsrRsa { PublicKeyBase64 = rsa.PublicKeyBase64 }.VerifySignData(clear, signature)}");
Console.WriteLine($"md5:              {PsrEncryption.CalculateMd5Hash(args[0])}");
return 0;
