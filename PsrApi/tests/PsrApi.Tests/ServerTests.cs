/*
 * Runs integration tests against a separate server process. PsrServerFixture starts that process
 * once for the test class with dotnet, queues its standard output line by line, and takes the
 * certificate thumbprint from the startup line so its handler accepts only that certificate. The
 * tests call the maintenance and auth clients and check that error statuses become exceptions.
 * They drive the realtime client by writing events to the server's standard input and then waiting
 * for the lines the server prints. Restart kills and relaunches the process so reconnecting can be
 * tested.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using PsrApi.Data.Authentication.AuthConfiguration;
using PsrApi.Data.Authentication.AuthData;
using PsrApi.Data.Authentication.AuthResult;
using PsrApi.Data.Authentication.Request;
using PsrApi.Internals;
using PsrApi.Internals.EncryptionHelpers;
using PsrApi.Internals.ServiceClients;
using Xunit;

namespace PsrApi.Tests
{
    /// <summary>
    /// The stand-in password server (stubs/PsrServer) as a child process, on a loopback address of
    /// this test process's own, so that two test runs at once do not meet on ports 11016 / 11018.
    /// </summary>
    public sealed class PsrServerFixture : IDisposable
    {
        /// <summary>
        /// Kept so that Restart launches the process with the same host, databases, user and API
        /// key.
        /// </summary>
        private readonly string _arguments;
        private Process _server;
        /// <summary>
        /// Each Start replaces this collection, and the output handler captures the local copy, so
        /// lines from a killed process never reach the queue that Next reads.
        /// </summary>
        private BlockingCollection<string> _lines;
        /// <summary>
        /// Set again on each Start. The validation callback reads the field when it runs, so it
        /// also accepts the restarted server's new certificate.
        /// </summary>
        private string _thumbprint;
        public readonly string Endpoint;
        public readonly HttpClientHandler Handler;

        public PsrServerFixture()
        {
            int pid = Process.GetCurrentProcess().Id;
            // Example: pid 70000 gives (1 + 1).17.112, so the host is 127.2.17.112.
            string host = $"127.{(pid >> 16) + 1}.{pid >> 8 & 255}.{pid & 255}";
            Endpoint = host + ":11016";
            // The server DLL path comes from the test assembly's AssemblyMetadata attribute with
            // key PsrServer; First throws if that attribute is absent.
            string dll = typeof(PsrServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "PsrServer").Value;
            _arguments = $"\"{dll}\" --Host {host} --Databases Main,Archive --Users alice --ApiKey key1";
            // Start blocks until the server prints its startup line, so the thumbprint is known
            // before the handler can be used.
            Start();
            // a caller's handler that trusts the certificate the stand-in made
            Handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => c.Thumbprint == _thumbprint };
        }

        private void Start()
        {
            BlockingCollection<string> lines = _lines = new BlockingCollection<string>();
            _server = Process.Start(new ProcessStartInfo("dotnet", _arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            // A null Data marks the end of output, and CompleteAdding lets a waiting Next give up
            // at once instead of waiting out its timeout.
            _server.OutputDataReceived += (s, e) => { if (e.Data == null) lines.CompleteAdding(); else lines.Add(e.Data); };
            _server.BeginOutputReadLine();
            // The thumbprint is the last space-separated word of the startup line.
            _thumbprint = Next("PsrServer on").Split(' ').Last();
        }

        /// <summary>
        /// Kills the server, which drops its connections without a close, and starts it again
        /// </summary>
        public void Restart()
        {
            // Waiting for the exit before Start keeps the old and the new process from running at
            // the same time on the same address.
            _server.Kill();
            _server.WaitForExit();
            Start();
        }

        /// <summary>
        /// Consumes lines until one starts with the prefix, so skipped lines are lost. If 30
        /// seconds pass without a new line, or the output has ended, it throws TimeoutException
        /// with the prefix as its message.
        /// </summary>
        public string Next(string start)
        {
            while (_lines.TryTake(out string line, 30000))
            {
                if (line.StartsWith(start)) return line;
            }
            throw new TimeoutException(start);
        }

        /// <summary>
        /// Writes one line to the server's standard input; the realtime test sends its JSON events
        /// this way.
        /// </summary>
        public void Send(string realtimeEvent) => _server.StandardInput.WriteLine(realtimeEvent);

        public void Dispose()
        {
            // Closes standard input first, and kills the process only if it has not exited within
            // 10 seconds.
            _server.StandardInput.Close();
            if (!_server.WaitForExit(10000)) _server.Kill();
        }
    }

    public class ServerTests : IClassFixture<PsrServerFixture>
    {
        /// <summary>
        /// A maintenance-service client that calls the base class's Get and Post with no result
        /// type, to reach error statuses whose body holds no Message.
        /// </summary>
        private class ResultlessClient : PsrWebServiceClientBase
        {
            public ResultlessClient(string baseUrl, HttpMessageHandler handler) : base($"{baseUrl}/WebMaintenanceService/", handler) { }
            public Task Missing() => Get();
            public Task MissingPost() => Post(new object());
        }

        private readonly PsrServerFixture _server;

        public ServerTests(PsrServerFixture server) => _server = server;

        [Fact]
        public async Task MaintenanceCalls()
        {
            PsrWebMaintenanceServiceClient client = new PsrWebMaintenanceServiceClient(_server.Endpoint, _server.Handler);
            int recalculated = 0;
            // Each of the five successful calls below raises this event once; the failing auth
            // calls in the error test raise it no times.
            client.OnRecalculateSessionExpiration += (s, e) => recalculated++;

            Assert.Equal(2, await client.GetEncryptionVersion());
            Assert.Equal(32, Convert.FromBase64String(await client.GetOrganisationUnitUserSalt()).Length);
            byte[] message = Encoding.UTF8.GetBytes("m");
            // The server's public key arrives as a string, and PsrRsa takes its UTF-8 bytes as the
            // key. Encrypting with it shows that the key is usable.
            Assert.NotEmpty(new PsrRsa { PublicKey = Encoding.UTF8.GetBytes(await client.GetOrganisationUnitServerPublicKey()) }.Encrypt(message));
            Assert.NotEqual(Guid.Empty, await client.GetOrganisationUnitUserGuid("alice"));
            // The names and their order come from the --Databases argument the fixture passes.
            Assert.Equal(new[] { "Main", "Archive" }, await client.GetActiveDatabaseNames("Test", new Version(8, 1)));
            Assert.Equal(5, recalculated);
        }

        [Fact]
        public async Task AuthCallsReturnTheResultTheServerNames()
        {
            PsrWebAuthServiceClient client = new PsrWebAuthServiceClient(_server.Endpoint, _server.Handler)
            {
                Token = new AuthenticationToken { ClientType = "Test", ClientVersion = "8.1" }
            };
            // The calls return base result types, and IsType checks the exact subclass each one
            // yields.
            Assert.IsType<PossibleAuthCredentialRequirements>(await client.GetFirstAuthentication(new FirstAuthenticatorRequest()));
            Assert.IsType<PossibleAuthConfigurationRequirements>(await client.InitializeFirstFactorReset(new InitializeFirstFactorResetRequest()));
            Assert.IsType<AuthenticationResultCompleted>(await client.ConfigureAuthentication(new AuthenticationConfiguration()));
            Assert.IsType<AuthenticationResultCompleted>(await client.AuthenticateUserKeySignatureCredential(new AuthenticationUserKeySignatureCredential()));
            Assert.IsType<AuthenticationUserKeySignatureRequirement>(await client.Authenticate(new AuthCredential()));
            // With no API key, AuthenticateApiKey gives a failed login; with key1, the key passed
            // as --ApiKey, it completes.
            Assert.IsType<AuthenticationResultLoginFailed>(await client.AuthenticateApiKey(new AuthenticationApiKeyCredential()));

            client = new PsrWebAuthServiceClient(_server.Endpoint, _server.Handler) { ApiKeyToken = "key1" };
            Assert.IsType<AuthenticationResultCompleted>(await client.AuthenticateApiKey(new AuthenticationApiKeyCredential()));
        }

        [Fact]
        public async Task ErrorResponsesBecomeExceptions()
        {
            // no token: 401; an API key the server does not hold: 403
            PsrWebAuthServiceClient auth = new PsrWebAuthServiceClient(_server.Endpoint, _server.Handler);
            int recalculated = 0;
            auth.OnRecalculateSessionExpiration += (s, e) => recalculated++;
            // A 401 maps to Unauthorized and a 403 to Forbidden, and neither failure raises
            // OnRecalculateSessionExpiration.
            Assert.Equal(PsrApiExceptionCode.Unauthorized, (await Assert.ThrowsAsync<PsrApiException>(() => auth.Authenticate(new AuthCredential()))).ExceptionCode);
            auth.ApiKeyToken = "key2";
            Assert.Equal(PsrApiExceptionCode.Forbidden, (await Assert.ThrowsAsync<PsrApiException>(() => auth.AuthenticateApiKey(new AuthenticationApiKeyCredential()))).ExceptionCode);
            Assert.Equal(0, recalculated);

            // an address given with its scheme reaches the same calls
            PsrWebMaintenanceServiceClient maintenance = new PsrWebMaintenanceServiceClient("https://" + _server.Endpoint, _server.Handler);
            // A fault in the response body becomes PsrServiceException with the server's message
            // and code 404. An empty user name instead gives ConnectionToServerDown.
            PsrServiceException fault = await Assert.ThrowsAsync<PsrServiceException>(() => maintenance.GetOrganisationUnitUserGuid("bob"));
            Assert.Equal("The user bob does not exist", fault.Message);
            Assert.Equal(404, fault.ExceptionCode);
            Assert.Equal(PsrApiExceptionCode.ConnectionToServerDown, (await Assert.ThrowsAsync<PsrApiException>(() => maintenance.GetOrganisationUnitUserGuid(""))).ExceptionCode);

            // a call without a result fails on an error status whose body holds no Message
            ResultlessClient resultless = new ResultlessClient(_server.Endpoint, _server.Handler);
            // xUnit's ThrowsAsync<Exception> requires exactly Exception, not a subclass such as
            // PsrApiException.
            await Assert.ThrowsAsync<Exception>(() => resultless.Missing());
            await Assert.ThrowsAsync<Exception>(() => resultless.MissingPost());
        }

        [Fact]
        public async Task RealtimeEventsReachTheirHandlers()
        {
            List<bool> states = new List<bool>();
            // states collects every connection state the client reports.
            PsrRealtime realtime = new PsrRealtime(_server.Endpoint, states.Add);
            // Events can arrive after Send has returned, so they are queued and each one is taken
            // with a wait of up to 10 seconds.
            BlockingCollection<string> events = new BlockingCollection<string>();
            realtime.ServerMessageReceived += (s, e) => events.Add("Message " + e.ServerMessage);
            realtime.ContainerChanged += (s, e) => events.Add(e.EventType + " " + e.Container);
            realtime.RoleChanged += (s, e) => events.Add(e.EventType + " " + e.Role);
            realtime.UserChanged += (s, e) => events.Add(e.EventType + " " + e.User);
            realtime.GroupChanged += (s, e) => events.Add(e.EventType + " " + e.Group);
            realtime.ProgressStep += (s, e) => events.Add(e.EventType + " " + e.ProgressToken);
            realtime.ProgressException += (s, e) => events.Add(e.EventType + " " + e.Error);
            realtime.ProgressFinished += (s, e) => events.Add(e.EventType + " " + e.TokenIdentity);
            realtime.DataBindingChanged += (s, e) => events.Add(e.EventType + " " + e.DataBinding);

            AuthenticationToken token = new AuthenticationToken { ClientType = "Test", ClientVersion = "8.1" };
            await realtime.Connect(token);
            Assert.True(realtime.IsConnected);
            // The client registers by sending its serialized token, which the server prints as a
            // Register line.
            Assert.Equal("Register " + token.Serialize(), _server.Next("Register"));

            // a message without a channel raises nothing; an unknown type code gives Unknown
            _server.Send("{Data:'{}',Type:1}");
            string[] channels = { "ServerMessage", "ContainerChanged", "RoleChanged", "OrganisationUnitUserChanged", "OrganisationUnitGroupChanged",
                "OnProgressStep", "OnProgressException", "OnProgressFinished", "DataBindingChanged" };
            foreach (string channel in channels)
            {
                // OnProgressFinished carries the number 7 instead of an object. RoleChanged is
                // sent with type 9, which gives Unknown; the rest use type 1, which gives Updated.
                _server.Send("{Channel:'" + channel + "',Data:'" + (channel == "OnProgressFinished" ? "7" : "{}") + "',Type:" + (channel == "RoleChanged" ? 9 : 1) + "}");
            }
            string[] expected = { "Message PsrApi.Data.PsrServerMessage", "Updated PsrApi.Data.PsrContainer", "Unknown PsrApi.Data.PsrRole",
                "Updated PsrApi.Data.PsrOrganisationUnitUser", "Updated PsrApi.Data.PsrOrganisationUnitGroup", "Updated PsrApi.Data.PsrProgressTokenArgs",
                "Updated PsrApi.Data.PsrProgressTokenErrorArgs", "Updated 7", "Updated PsrApi.Data.PsrDataBinding" };
            // Takes one event per expected entry, in order; a missing event shows up as "none"
            // after the wait instead of blocking. The first, channel-less message adds nothing, so
            // the first event taken is the ServerMessage one.
            Assert.Equal(expected, expected.Select(_ => events.TryTake(out string e, 10000) ? e : "none"));

            // the server drops the connection: the client connects again and registers anew
            _server.Restart();
            // After the restart, the client reconnects and sends Register again with the same
            // token.
            Assert.Equal("Register " + token.Serialize(), _server.Next("Register"));

            // Closing reports false to the state callback, which makes the last false in the
            // sequence after repeated states are collapsed.
            realtime.CloseConnection();
            Assert.False(realtime.IsConnected);
            // each failed attempt while the server is away reports false once more
            Assert.Equal(new[] { true, false, true, false }, states.Where((state, i) => i == 0 || state != states[i - 1]));
        }
    }
}
