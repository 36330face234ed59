namespace Daldevel.Ipc.Proxy;

/// <summary>
/// Carries a proxy call, by member name and arguments, to the remote side and returns its untyped
/// result.
/// </summary>
public interface IRemoteProxyHandler
{
    object? InvokeMethod(string methodName, params object[] args);
}
