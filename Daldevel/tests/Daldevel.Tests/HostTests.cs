using System.Diagnostics;
using System.Text;
using Daldevel.Ipc.Client;
using Daldevel.RemoteDesktopManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Daldevel.Tests;

// The host and the stand-in run as child processes with TMPDIR set to a folder of this test, so
// the application's pipe (a socket under TMPDIR) is this test's own.
public sealed class HostTests : IDisposable
{
    /// <summary>
    /// Milliseconds allowed for a child to answer or to exit.
    /// </summary>
    private const int Timeout = 20000;
    private readonly string dir = Directory.CreateTempSubdirectory("dd").FullName;
    private readonly List<Process> children = new();

    [Fact]
    public void HostRepliesWithTheApplicationsAnswerAndEmptyWithoutIt()
    {
        Process host = Start("Daldevel.dll");
        // No application is serving yet, so the host answers with an empty data string.
        Assert.Equal("", Send(host, "{\"url\":\"https://a.example/x\"}"));
        StartStandIn();
        Assert.Equal("{\"url\":\"https://a.example/x\",\"found\":[]}", Send(host, "{\"url\":\"https://a.example/x\"}"));
        // A non-ASCII character checks that the UTF-8 body and its byte length survive the round
        // trip.
        Assert.Equal("{\"url\":\"é\",\"found\":[]}", Send(host, "{\"url\":\"é\"}"));

        // The browser closes stdin when it is done; the host then ends cleanly.
        host.StandardInput.Close();
        Assert.True(host.WaitForExit(Timeout));
        Assert.Equal(0, host.ExitCode);
    }

    [Fact]
    public async Task ProxyCallsReachTheApplicationAndReturnTyped()
    {
        string pipe = Path.Combine(dir, "rdm");
        Process standIn = StartStandIn(pipe);
        IRemoteDesktopManagerProxy proxy = (await IpcClientFactory.CreateRemoteOnlyAsync<IRemoteDesktopManagerProxy>(
            new NamedPipeIpcClientOptions(pipe))).RemoteProxy;

        proxy.Open(["a.example/1", "b"], ["x"]);
        proxy.Open(["c"]);
        // The empty params array is still sent and shows up as "Open []".
        proxy.Open();
        proxy.CloseConnections(["b"]);
        Assert.Equal(["a.example/1", "c"], proxy.OpenedConnectionsID());
        proxy.RefreshConnections();
        proxy.RefreshDataSources();
        proxy.RefreshRepositories();
        Assert.Equal("{\"url\":\"https://a.example\",\"found\":[\"a.example/1\"]}", proxy.WebLoginRequest("{\"url\":\"https://a.example\"}"));

        string[] expected =
        [
            "Open [[\"a.example/1\",\"b\"],[\"x\"]]", "Open [[\"c\"]]", "Open []", "CloseConnections [[\"b\"]]",
            "OpenedConnectionsID []", "RefreshConnections []", "RefreshDataSources []", "RefreshRepositories []",
        ];
        Assert.Equal(expected, expected.Select(_ => ReadLine(standIn)));
    }

    public void Dispose()
    {
        foreach (Process child in children)
        {
            // Kills each whole process tree and waits, so that no child still holds files when the
            // folder is deleted.
            child.Kill(true);
            child.WaitForExit(Timeout);
        }

        Directory.Delete(dir, true);
    }

    private Process Start(string dll, string args = "")
    {
        // The dll path is quoted so that a base directory containing spaces stays one argument.
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, dll)}\" {args}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        info.Environment["TMPDIR"] = dir;
        Process child = Process.Start(info)!;
        children.Add(child);
        return child;
    }

    private Process StartStandIn(string pipe = "")
    {
        Process standIn = Start("RdmStandIn.dll", pipe);
        Assert.StartsWith("Serving", ReadLine(standIn));
        return standIn;
    }

    private static string ReadLine(Process child) => Wait(child.StandardOutput.ReadLineAsync())!;

    private static T Wait<T>(Task<T> task)
    {
        Assert.True(task.Wait(Timeout), "no answer in time");
        return task.Result;
    }

    // One framed message out, one framed reply back, each with a 4-byte little-endian length.
    private static string Send(Process host, string message)
    {
        byte[] body = Encoding.UTF8.GetBytes(message);
        host.StandardInput.BaseStream.Write([.. BitConverter.GetBytes(body.Length), .. body]);
        host.StandardInput.BaseStream.Flush();
        // The blocking reads run on another task so that Wait can fail the test on timeout instead
        // of hanging.
        return Wait(Task.Run(() =>
        {
            Stream stdout = host.StandardOutput.BaseStream;
            byte[] length = new byte[4];
            stdout.ReadExactly(length);
            // The 4-byte prefix gives the reply length, and ReadExactly then reads the whole body;
            // a prefix holding 40 gives a 40-byte buffer.
            byte[] reply = new byte[BitConverter.ToInt32(length)];
            stdout.ReadExactly(reply);
            return JObject.Parse(Encoding.UTF8.GetString(reply))["data"]!.ToString();
        }));
    }
}
