/*
 * Declares the operations that IRemoteDesktopManagerProxy__Implementation forwards by method name
 * through its proxy handler; the native messaging host calls only WebLoginRequest.
 */
namespace Daldevel.RemoteDesktopManager;

[global::Daldevel.Ipc.Attributes.GenerateProxyAttribute]
public interface IRemoteDesktopManagerProxy
{
    void CloseConnections(string[] parameters);
    void Open(string[] parameters, string[] openingAttributes);
    void Open(string[] parameters);
    void Open();
    string[] OpenedConnectionsID();
    void RefreshConnections();
    void RefreshDataSources();
    void RefreshRepositories();
    string WebLoginRequest(string request);
}
