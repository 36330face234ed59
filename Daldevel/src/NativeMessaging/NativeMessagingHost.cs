/*
 * Runs a read-and-reply loop over standard input and output. Each incoming message is a 4-byte
 * length followed by that many bytes of UTF-8 JSON, and its text is passed to the remote proxy's
 * WebLoginRequest. The proxy's string reply goes back as {"data": reply} behind the same kind of
 * length prefix. The IPC client and proxy sit in shared static fields, created on the first
 * message and reused afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Daldevel.Ipc.Client;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.NativeMessaging;

public static class NativeMessagingHost
{
    private static IRemoteIpcClient<IRemoteDesktopManagerProxy>? ipcClient;
    private static IRemoteDesktopManagerProxy? proxy;

    public static void StartHost()
    {
        while (true)
        {
            // A null result ends the loop, as on closed input, where the zero length prefix leaves
            // an empty payload.
            JObject? receivedMessage = Read();

            if (receivedMessage is null)
            {
                break;
            }

            string response = ProcessMessage(receivedMessage);

            Write(response);

            // This allows Chrome to close the run_host process
            if (response == "exit")
            {
                break;
            }
        }
    }

    private static string ProcessMessage(JObject data)
    {
        try
        {
            // The connection is made lazily; if creating it throws, the field stays null and the
            // next message tries again.
            if (ipcClient is null)
            {
                StartClientIpcChannel();
            }

            string response = proxy!.WebLoginRequest(data.ToString());
            return string.IsNullOrEmpty(response) ? string.Empty : response;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private static JObject? Read()
    {
        using Stream stdin = Console.OpenStandardInput();
        var bytes = new byte[4];
        stdin.ReadAtLeast(bytes, 4, throwOnEndOfStream: false);
        var bufferLength = BitConverter.ToInt32(bytes, 0);
        byte[] buffer = new byte[bufferLength];

        // Exactly the message's bytes are read, so stdin is left at the next message's prefix.
        stdin.ReadExactly(buffer, 0, bufferLength);

        return JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(buffer));
    }

    private static void StartClientIpcChannel()
    {
        // Blocks on the async factory, so a failure surfaces here as an exception, which
        // ProcessMessage catches.
        ipcClient = Task.Run(() => IpcClientFactory.CreateRemoteOnlyAsync<IRemoteDesktopManagerProxy>(
            new NamedPipeIpcClientOptions(NamedPipeUtils.CreatePipeName("RDM.Communicator")))).Result;
        proxy = ipcClient.RemoteProxy;
    }

    private static void Write(string data)
    {
        JObject json = new()
        {
            ["data"] = data,
        };

        byte[] bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None));

        Stream stdout = Console.OpenStandardOutput();
        // The length goes out least significant byte first, so a 300-byte payload is prefixed 2C
        // 01 00 00.
        stdout.WriteByte((byte)((bytes.Length >> 0) & 0xFF));
        stdout.WriteByte((byte)((bytes.Length >> 8) & 0xFF));
        stdout.WriteByte((byte)((bytes.Length >> 16) & 0xFF));
        stdout.WriteByte((byte)((bytes.Length >> 24) & 0xFF));
        stdout.Write(bytes, 0, bytes.Length);
        stdout.Flush();
    }
}
