// Stand-in for the desktop application that the native-messaging host (Daldevel) reaches: a
// plain console program, not the application. It serves the application's named pipe in the host's
// wire form (one ProxyCall line in, one ProxyReply line out), dispatches each call by name and
// argument count to StandInApplication, and logs every call on stdout. Optional argument: the pipe
// name to serve instead of the application's.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Daldevel.Ipc.Proxy;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RdmStandIn;

public static class Program
{
    public static async Task Main(string[] args)
    {
        string pipeName = args.Length > 0 ? args[0] : NamedPipeUtils.CreatePipeName("RDM.Communicator");
        var application = new StandInApplication();
        for (bool first = true; ; first = false)
        {
            var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            if (first)
            {
                Console.WriteLine($"Serving {pipeName}");
            }

            await pipe.WaitForConnectionAsync();
            _ = Task.Run(() => Serve(pipe, application));
        }
    }

    private static void Serve(NamedPipeServerStream pipe, StandInApplication application)
    {
        var encoding = new UTF8Encoding(false);
        using var reader = new StreamReader(pipe, encoding);
        using var writer = new StreamWriter(pipe, encoding) { AutoFlush = true };
        string? line;
        while ((line = reader.ReadLine()) is not null)
        {
            writer.WriteLine(JsonConvert.SerializeObject(Dispatch(application, JsonConvert.DeserializeObject<ProxyCall>(line)!)));
        }
    }

    private static ProxyReply Dispatch(StandInApplication application, ProxyCall call)
    {
        Console.WriteLine($"{call.Method} {call.Args.ToString(Formatting.None)}");
        try
        {
            MethodInfo method = typeof(IRemoteDesktopManagerProxy).GetMethods()
                .Single(m => m.Name == call.Method && m.GetParameters().Length == call.Args.Count);
            object?[] arguments = method.GetParameters().Select((p, i) => call.Args[i].ToObject(p.ParameterType)).ToArray();
            object? result = method.Invoke(application, arguments);
            return new ProxyReply { Result = result is null ? null : JToken.FromObject(result) };
        }
        catch (Exception exception)
        {
            return new ProxyReply { Error = (exception.InnerException ?? exception).Message };
        }
    }
}

/// <summary>
/// Keeps the ids of the opened connections; the Refresh calls have nothing to refresh here.
/// </summary>
internal sealed class StandInApplication : IRemoteDesktopManagerProxy
{
    private readonly List<string> opened = new();

    public void CloseConnections(string[] parameters)
    {
        lock (opened)
        {
            opened.RemoveAll(parameters.Contains);
        }
    }

    public void Open(string[] parameters, string[] openingAttributes)
    {
        Open(parameters);
    }

    public void Open(string[] parameters)
    {
        lock (opened)
        {
            opened.AddRange(parameters);
        }
    }

    public void Open()
    {
    }

    public string[] OpenedConnectionsID()
    {
        lock (opened)
        {
            return opened.ToArray();
        }
    }

    public void RefreshConnections()
    {
    }

    public void RefreshDataSources()
    {
    }

    public void RefreshRepositories()
    {
    }

    /// <summary>
    /// Answers with the url of the request and the opened connections whose id names its host.
    /// </summary>
    public string WebLoginRequest(string request)
    {
        string url = (string?)JObject.Parse(request)["url"] ?? string.Empty;
        string host = Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) ? uri.Host : url;
        string[] found = OpenedConnectionsID().Where(id => host.Length > 0 && id.Contains(host)).ToArray();
        return new JObject { ["url"] = url, ["found"] = new JArray(found) }.ToString(Formatting.None);
    }
}
