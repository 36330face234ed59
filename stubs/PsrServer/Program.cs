// Stand-in for the password server that PsrApi's service clients and PsrRealtime call: a plain
// console program, not the server product. It listens on a loopback address only, with a
// self-signed certificate made at start, and answers from what it receives:
//   https://<Host>:<ServicesPort>/WebMaintenanceService/<call> and /auth/<call>
//   wss://<Host>:<RealtimePort>/ (any path) for realtime events.
// Settings (command line "--Name value" or environment): Host (127.0.0.1), ServicesPort (11016),
// RealtimePort (11018), Databases and Users (comma lists), ApiKey, EncryptionVersion (2).
// It prints one ready line with its certificate's thumbprint, then "Register <token>" for each
// realtime client that registers. Each stdin line {Channel, Data, Type} goes to every registered
// client; it ends when stdin closes.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var host = IPAddress.Parse(config["Host"] ?? "127.0.0.1");
if (!IPAddress.IsLoopback(host))
{
    Console.Error.WriteLine("Host must be a loopback address");
    return 1;
}
int servicesPort = int.Parse(config["ServicesPort"] ?? "11016"), realtimePort = int.Parse(config["RealtimePort"] ?? "11018");
string[] databases = (config["Databases"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
string[] users = (config["Users"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
string apiKey = config["ApiKey"], encryptionVersion = config["EncryptionVersion"] ?? "2";

var certificate = new CertificateRequest("CN=PsrServer", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
// The key the server holds, handed out as base64 of its XML form, as PsrRsa.PublicKey holds it
string publicKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(RSA.Create(2048).ToXmlString(false)));
string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
var registered = new ConcurrentDictionary<WebSocket, string>();

builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(host, servicesPort, listen => listen.UseHttps(certificate));
    kestrel.Listen(host, realtimePort, listen => listen.UseHttps(certificate));
});
var app = builder.Build();
app.UseWebSockets();
app.Run(context => context.Connection.LocalPort == realtimePort ? Realtime(context) : Service(context));
await app.StartAsync();
Console.WriteLine($"PsrServer on https://{host}:{servicesPort} and wss://{host}:{realtimePort}, certificate {certificate.Thumbprint}");

string line;
while ((line = Console.ReadLine()) != null)
{
    JObject realtimeEvent;
    try
    {
        realtimeEvent = JObject.Parse(line);
    }
    catch (JsonReaderException e)
    {
        Console.Error.WriteLine(e.Message);
        continue;
    }
    var message = Encoding.UTF8.GetBytes(new JObject { ["Channel"] = realtimeEvent["Channel"], ["Data"] = realtimeEvent["Data"], ["Type"] = realtimeEvent["Type"] ?? 0 }.ToString(Formatting.None));
    foreach (var client in registered.Keys)
    {
        try
        {
            await client.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception)
        {
            // a client that is going away
        }
    }
}
await app.StopAsync();
return 0;

async Task Service(HttpContext context)
{
    var request = context.Request;
    string call = string.Join("/", request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries));
    string token = request.Headers["AuthenticationToken"], key = request.Headers["ApiKey"];
    var body = JObject.Parse(request.Method == "POST" ? await new StreamReader(request.Body).ReadToEndAsync() : "{}");

    if (call.StartsWith("auth/") && token == null && key == null || call.EndsWith("/GetActiveDatabaseNames") && token == null)
    {
        context.Response.StatusCode = 401;
        return;
    }
    if (call.StartsWith("auth/") && key != null && key != apiKey)
    {
        context.Response.StatusCode = 403;
        return;
    }
    switch (call)
    {
        case "WebMaintenanceService/GetEncryptionVersion":
            await Reply(context, 200, int.Parse(encryptionVersion));
            return;
        case "WebMaintenanceService/GetOrganisationUnitUserSalt":
            await Reply(context, 200, salt);
            return;
        case "WebMaintenanceService/GetOrganisationUnitServerPublicKey":
            await Reply(context, 200, publicKey);
            return;
        case "WebMaintenanceService/GetActiveDatabaseNames":
            await Reply(context, 200, databases);
            return;
        case "WebMaintenanceService/GetOrganisationUnitUserGuid":
            string username = (string)body["username"];
            if (string.IsNullOrEmpty(username))
            {
                // A request naming no user fails before the service is reached: a web server error page
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("<html><body><h1>Bad Request</h1></body></html>");
            }
            else if (!users.Contains(username))
            {
                await Reply(context, 500, new { Message = $"The user {username} does not exist", ExceptionCode = 404 });
            }
            else
            {
                await Reply(context, 200, new Guid(MD5.HashData(Encoding.UTF8.GetBytes(username))));
            }
            return;
        // The login steps: credential requirements first, then a configuration or credential completes it
        case "auth/GetFirstAuthentication":
            await ReplyAuthResult(context, "PossibleAuthCredentialRequirements");
            return;
        case "auth/InitializeFirstFactorReset":
            await ReplyAuthResult(context, "PossibleAuthConfigurationRequirements");
            return;
        case "auth/Authenticate":
            await ReplyAuthResult(context, "AuthenticationUserKeySignatureRequirement");
            return;
        case "auth/ConfigureAuthentication":
        case "auth/AuthenticateUserKeySignatureCredential":
            await ReplyAuthResult(context, "AuthenticationResultCompleted");
            return;
        case "auth/AuthenticateApiKey":
            await ReplyAuthResult(context, key == null ? "AuthenticationResultLoginFailed" : "AuthenticationResultCompleted");
            return;
    }
    context.Response.StatusCode = 404;
}

Task ReplyAuthResult(HttpContext context, string resultType)
{
    return Reply(context, 200, new JObject { ["$type"] = $"PsrAuthenticationObjectLib.Authentication.AuthResult.{resultType}, PsrAuthenticationObjectLib" });
}

Task Reply(HttpContext context, int status, object value)
{
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    return context.Response.WriteAsync(JsonConvert.SerializeObject(value));
}

async Task Realtime(HttpContext context)
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = 400;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    var buffer = new byte[65536];
    try
    {
        while (true)
        {
            int length = 0;
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), CancellationToken.None);
                length += result.Count;
            } while (!result.EndOfMessage);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                break;
            }
            // The client writes its command with unquoted names, which Json.NET reads
            var command = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, length));
            if ((string)command["Command"] == "Register")
            {
                registered[socket] = (string)command["Data"];
                Console.WriteLine("Register " + command["Data"]);
            }
        }
        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }
    catch (WebSocketException)
    {
        // the client went away without a close
    }
    registered.TryRemove(socket, out _);
}
