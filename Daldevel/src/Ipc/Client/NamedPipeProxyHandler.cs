/*
 * Turns each proxy call into one JSON line written to the connected pipe, then blocks until one
 * JSON line comes back, returning its result token or throwing its error; replies are matched to
 * calls only by their order.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

using Daldevel.Ipc.Proxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.Ipc.Client;

/// <summary>
/// Sends each call as a <see cref="ProxyCall"/> line over the pipe and waits for the
/// <see cref="ProxyReply"/> line that answers it.
/// </summary>
internal sealed class NamedPipeProxyHandler : IRemoteProxyHandler
{
    private readonly StreamReader reader;
    private readonly StreamWriter writer;

    public NamedPipeProxyHandler(NamedPipeClientStream pipe)
    {
        // No byte order mark is written, so no extra bytes come before the first JSON line the
        // remote side reads.
        var encoding = new UTF8Encoding(false);
        reader = new StreamReader(pipe, encoding);
        // AutoFlush sends the call line before the reply is awaited; without it the read could
        // wait on a call still sitting in the buffer.
        writer = new StreamWriter(pipe, encoding) { AutoFlush = true };
    }

    public object? InvokeMethod(string methodName, params object[] args)
    {
        var call = new ProxyCall { Method = methodName, Args = JArray.FromObject(args) };
        writer.WriteLine(JsonConvert.SerializeObject(call));

        string line = reader.ReadLine() ?? throw new IOException("The pipe was closed by the remote side.");
        ProxyReply reply = JsonConvert.DeserializeObject<ProxyReply>(line)!;
        if (reply.Error is not null)
        {
            throw new InvalidOperationException(reply.Error);
        }

        return reply.Result;
    }
}
