using System;

using Newtonsoft.Json.Linq;

namespace Daldevel.Ipc.Proxy;

/// <summary>
/// Turns the untyped result of a remote call into the return type of the proxy member.
/// </summary>
public static class ProxyTypeConverter
{
    public static T ConvertType<T>(object? value)
    {
        return value switch
        {
            null => default!,
            T typed => typed,
            JToken token => token.ToObject<T>()!,
            _ => (T)Convert.ChangeType(value, typeof(T)),
        };
    }
}
