using System;

namespace Daldevel.Ipc.Attributes;

/// <summary>
/// Marks the class that implements the given proxy interface by forwarding its calls; the client
/// factory looks the class up by this attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ProxyImplementationAttribute : Attribute
{
    public ProxyImplementationAttribute(Type interfaceType)
    {
        InterfaceType = interfaceType;
    }

    public Type InterfaceType { get; }
}
