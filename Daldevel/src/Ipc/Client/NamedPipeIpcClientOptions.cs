namespace Daldevel.Ipc.Client;

/// <summary>
/// Where a named-pipe client connects: the pipe on this machine.
/// </summary>
public sealed class NamedPipeIpcClientOptions
{
    public NamedPipeIpcClientOptions(string pipeName)
    {
        PipeName = pipeName;
    }

    public string PipeName { get; }
}
