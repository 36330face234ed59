namespace Daldevel.Ipc.Client;

/// <summary>
/// A connection to the remote side, with the proxy whose calls go over it.
/// </summary>
public interface IRemoteIpcClient<T>
    where T : class
{
    T RemoteProxy { get; }
}
