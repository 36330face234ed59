using Newtonsoft.Json.Linq;

namespace Daldevel.Ipc.Proxy;

/// <summary>
/// One call as it goes over the pipe: a JSON object on one line.
/// </summary>
public sealed class ProxyCall
{
    public string Method { get; set; } = string.Empty;

    public JArray Args { get; set; } = new();
}

/// <summary>
/// The answer to one call, a JSON object on one line: the result, or the error the remote side met.
/// </summary>
public sealed class ProxyReply
{
    public JToken? Result { get; set; }

    public string? Error { get; set; }
}
