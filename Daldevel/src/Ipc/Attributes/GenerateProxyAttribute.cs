using System;

namespace Daldevel.Ipc.Attributes;

/// <summary>
/// Marks an interface whose calls are forwarded over IPC by a matching __Implementation class.
/// </summary>
[AttributeUsage(AttributeTargets.Interface)]
public sealed class GenerateProxyAttribute : Attribute
{
}
