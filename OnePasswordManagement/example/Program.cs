using OnePasswordManagement;

// Prints every item of an agile keychain: dotnet run -- <keychain folder> <master password>
if (args.Length != 2)
{
	Console.Error.WriteLine("usage: <keychain folder> <master password>");
	return 1;
}

Keychain keychain = new Keychain(args[0], args[1]);
Console.WriteLine($"{keychain.Count} entries in {keychain.Folder}");
foreach (KeychainItem item in keychain.All())
	Console.WriteLine($"{item.Folder?.Name ?? "-"} | {item.Type} | {item.Name} | {item.FindUsername()} | {item.FindPassword()}");

Console.WriteLine("Deleted:");
foreach (KeychainItem item in keychain.Deleted())
	Console.WriteLine($"  {item.Type} | {item.Name}");
return 0;
