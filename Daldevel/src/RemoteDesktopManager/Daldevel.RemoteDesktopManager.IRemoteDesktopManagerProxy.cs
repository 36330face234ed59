/*
 * Implements IRemoteDesktopManagerProxy by turning each call into proxyHandler.InvokeMethod,
 * passing the method's name and its arguments packed into an object array in declaration order.
 * Methods with a return value pass the handler's result through ProxyTypeConverter.ConvertType to
 * the declared type, while the void ones discard it. The attribute ties this class to the
 * interface it implements.
 */
namespace Daldevel.RemoteDesktopManager;

[global::Daldevel.Ipc.Attributes.ProxyImplementationAttribute(typeof(IRemoteDesktopManagerProxy))]
public class IRemoteDesktopManagerProxy__Implementation : IRemoteDesktopManagerProxy
{
    /// <summary>
    /// Receives every call; it is supplied once by the constructor and never replaced.
    /// </summary>
    private readonly global::Daldevel.Ipc.Proxy.IRemoteProxyHandler proxyHandler;

    public IRemoteDesktopManagerProxy__Implementation(global::Daldevel.Ipc.Proxy.IRemoteProxyHandler proxyHandler)
    {
        this.proxyHandler = proxyHandler;
    }

    public void CloseConnections(string[] parameters)
    {
        object[] args = new object[]
        {
            parameters,
        };

        proxyHandler.InvokeMethod("CloseConnections", args);
    }

    /// <summary>
    /// All three Open overloads send the same name "Open", so only the argument array tells them
    /// apart.
    /// </summary>
    public void Open(string[] parameters, string[] openingAttributes)
    {
        object[] args = new object[]
        {
            parameters,
            openingAttributes,
        };

        proxyHandler.InvokeMethod("Open", args);
    }

    public void Open(string[] parameters)
    {
        object[] args = new object[]
        {
            parameters,
        };

        proxyHandler.InvokeMethod("Open", args);
    }

    /// <summary>
    /// Calls without arguments omit the array entirely.
    /// </summary>
    public void Open()
    {
        proxyHandler.InvokeMethod("Open");
    }

    public string[] OpenedConnectionsID()
    {
        return global::Daldevel.Ipc.Proxy.ProxyTypeConverter.ConvertType<string[]>(proxyHandler.InvokeMethod("OpenedConnectionsID"));
    }

    public void RefreshConnections()
    {
        proxyHandler.InvokeMethod("RefreshConnections");
    }

    public void RefreshDataSources()
    {
        proxyHandler.InvokeMethod("RefreshDataSources");
    }

    public void RefreshRepositories()
    {
        proxyHandler.InvokeMethod("RefreshRepositories");
    }

    public string WebLoginRequest(string request)
    {
        object[] args = new object[]
        {
            request,
        };

        return global::Daldevel.Ipc.Proxy.ProxyTypeConverter.ConvertType<string>(proxyHandler.InvokeMethod("WebLoginRequest", args));
    }
}
