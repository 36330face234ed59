/*
 * Each pair of output lines feeds a cipher or signature straight back into its inverse operation,
 * so a correct run prints the input text again or True. The program returns 1 on wrong arguments
 * and 0 at the end.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NorbeMex;
using NorbeMex.AsymmetricEncryption;
using NorbeMex.Utils;
using PsrApi.Internals.EncryptionHelpers;

// Encrypts and decrypts a text with a password and with a fresh RSA key pair, then signs it:
// dotnet run --project PsrApi/example -- <text> <password>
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

// A new RSA pair is made on each run, so the cipher and the signature differ between runs.
PsrRsa rsa = new PsrRsa();
cipher = PsrEncryption.EncryptWithPublicKey(rsa.PublicKey, clear);
Console.WriteLine($"rsa cipher:       {Convert.ToBase64String(cipher)}");
Console.WriteLine($"rsa decrypt:      {Encoding.UTF8.GetString(PsrEncryption.DecryptWithPrivateKey(rsa.PrivateKey, cipher))}");

byte[] signature = rsa.SignData(clear);
Console.WriteLine($"signature:        {Convert.ToBase64String(signature)}");
// The verifier holds only the public key, copied as base64, so the check uses no private key
// material.
Console.WriteLine($"signature valid:  {new PsrRsa { PublicKeyBase64 = rsa.PublicKeyBase64 }.VerifySignData(clear, signature)}");
Console.WriteLine($"md5:              {PsrEncryption.CalculateMd5Hash(args[0])}");

// NorbeMex: a new P-521 key pair to bytes and back, and an ECC signature of the text
using ECDsa ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP521);
// Passing true exports the private scalar D as well as the public point, and the serializer calls
// below need both.
ECParameters ecc = ecdsa.ExportParameters(true);
byte[] eccPrivateKey = EncryptionSerializer.PrivateKeyToBytes(ecc);
byte[] eccPublicKey = EncryptionSerializer.PublicKeyToBytes(ecc);
// Reads both byte forms back into keys and writes the private key again; equality with the first
// bytes shows the round trip loses nothing.
byte[] roundTrip = EncryptionSerializer.PrivateKeyToBytes(EncryptionSerializer.BytesToPrivateKey(eccPrivateKey), EncryptionSerializer.BytesToPublicKey(eccPublicKey));
Console.WriteLine($"ecc key bytes:    {eccPrivateKey.Length}, round trip equal: {roundTrip.SequenceEqual(eccPrivateKey)}");
SignatureEngine signatureEngine = new SignatureEngine();
// The private key bytes are used to sign here; the public key bytes verify the signature below.
signature = signatureEngine.SignData(JalrotorAsymmetricEncryptionAlgorithm.Ecc, eccPrivateKey, clear);
Console.WriteLine($"ecc signature:    {Convert.ToBase64String(signature)}");
Console.WriteLine($"ecc valid:        {signatureEngine.VerifyData(JalrotorAsymmetricEncryptionAlgorithm.Ecc, eccPublicKey, clear, signature)}");
return 0;
