/*
 * Body of one .1password item file as read from JSON. KeychainItem uses the encrypted, keyID and
 * securityLevel values.
 */
namespace OnePasswordManagement;

public class StoredItemBody
{
    public string contentsHash { get; set; }
    public int createdAt { get; set; }
    public string encrypted { get; set; }
    public string folderUuid { get; set; }
    public string keyID { get; set; }
    public string location { get; set; }
    public string locationKey { get; set; }
    public string securityLevel { get; set; }
    public string title { get; set; }
    public string typeName { get; set; }
    public int updatedAt { get; set; }
    public string uuid { get; set; }
}
