using System;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Daldevel.Ipc.Attributes;

namespace Daldevel.Ipc.Client;

/// <summary>
/// Creates clients that only call the remote side; they serve nothing themselves.
/// </summary>
public static class IpcClientFactory
{
    // A missing application fails the call within this time instead of waiting for it to start.
    private const int ConnectTimeoutMilliseconds = 2000;

    public static async Task<IRemoteIpcClient<T>> CreateRemoteOnlyAsync<T>(NamedPipeIpcClientOptions options)
        where T : class
    {
        Type implementationType = typeof(T).Assembly.GetTypes().Single(type =>
            type.GetCustomAttribute<ProxyImplementationAttribute>()?.InterfaceType == typeof(T));

        var pipe = new NamedPipeClientStream(".", options.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            await pipe.ConnectAsync(ConnectTimeoutMilliseconds);
        }
        catch
        {
            pipe.Dispose();
            throw;
        }

        var proxy = (T)Activator.CreateInstance(implementationType, new NamedPipeProxyHandler(pipe))!;
        return new NamedPipeIpcClient<T>(proxy);
    }

    private sealed class NamedPipeIpcClient<T> : IRemoteIpcClient<T>
        where T : class
    {
        public NamedPipeIpcClient(T remoteProxy)
        {
            RemoteProxy = remoteProxy;
        }

        public T RemoteProxy { get; }
    }
}
