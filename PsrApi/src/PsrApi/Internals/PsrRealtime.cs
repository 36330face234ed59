using Newtonsoft.Json;
using PsrApi.Data;
using PsrApi.Data.Enums;
using PsrApi.Internals.ServiceClients;
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading.Tasks;
using WebSocketSharp;

namespace PsrApi.Internals
{
    internal class PsrRealtime
    {
        /// <summary>
        /// Wire shape of every incoming message; Data holds a second JSON string that is parsed
        /// according to Channel.
        /// </summary>
        private class RealtimeEvent { public string Channel { get; set; } public string Data { get; set; } public int Type { get; set; } }

        // Events
        public event EventHandler<PsrRealtimeEventServerMessageArgs> ServerMessageReceived;
        public event EventHandler<PsrRealtimeEventContainerChangedArgs> ContainerChanged;
        public event EventHandler<PsrRealtimeEventRoleChangedArgs> RoleChanged;
        public event EventHandler<PsrRealtimeEventUserChangedArgs> UserChanged;
        public event EventHandler<PsrRealtimeEventGroupChangedArgs> GroupChanged;
        public event EventHandler<PsrRealtimeEventProgressStepArgs> ProgressStep;
        public event EventHandler<PsrRealtimeEventProgressExceptionArgs> ProgressException;
        public event EventHandler<PsrRealtimeEventProgressFinishedArgs> ProgressFinished;
        public event EventHandler<PsrRealtimeEventDataBindingChangedArgs> DataBindingChanged;

        public bool IsConnected { get; set; }

        private readonly Action<bool> _onConnectionStateChanged;

        private readonly string _endpoint;
        private readonly object _isConnectingLock = new object();
        private readonly object _wsCreationLock = new object();
        private WebSocket _ws;

        private IAuthenticationToken _token;
        private bool _isConnecting;
        private TaskCompletionSource<bool> _connectionCompleted;
        private ExpectedConnectionState _expectedConnectionState;

        public PsrRealtime(string baseEndpoint, Action<bool> onConnectionStateChanged = null)
        {
            // Lowercased first so the suffix checks below match regardless of case.
            baseEndpoint = baseEndpoint.ToLowerInvariant();
            _onConnectionStateChanged = onConnectionStateChanged;

            // Only the first matching suffix is removed, for example "host:11016/" becomes "host"
            // and marks the port-based variant.
            var delimiters = new[] { ":11016", ":11016/", "/api", "/api/" };
            var isDevEnv = false;

            foreach (var d in delimiters)
            {
                if (baseEndpoint.EndsWith(d))
                {
                    if (d.StartsWith(":11016")) isDevEnv = true;
                    baseEndpoint = baseEndpoint.Substring(0, baseEndpoint.LastIndexOf(d, StringComparison.Ordinal));
                    break;
                }
            }

            var ip = baseEndpoint;
            // IPv6 literals need brackets in a URI, for example "::1" becomes "[::1]" before the
            // path or port is added.
            if (IPAddress.TryParse(baseEndpoint, out var ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                ip = "[" + baseEndpoint + "]";
            }
            var wsEndpoint = isDevEnv ? ":11018" : "/realtime";
            _endpoint = "wss://" + ip + wsEndpoint;
        }

        public async Task Connect(IAuthenticationToken token)
        {
            _token = token;

            if (_ws == null)
            {
                // Double-checked so concurrent Connect calls create and wire only one socket and
                // never attach handlers twice.
                lock (_wsCreationLock)
                {
                    if (_ws == null)
                    {
                        _ws = new WebSocket(_endpoint);

                        _ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls11 | SslProtocols.Tls12;
                        _ws.OnMessage += OnWebSocketMessage;
                        _ws.OnClose += OnWebSocketClose;
                        _ws.OnOpen += OnWebSocketOpen;
                    }
                }
            }

            _expectedConnectionState = ExpectedConnectionState.ShouldBeConnected;

            await ConnectAsync();

            // Blocking on Result is safe here because ConnectAsync has already awaited this same
            // task, so it is complete; the value is false after a timeout. A CloseConnection in
            // the meantime has cleared it, which counts as not connected.
            IsConnected = _connectionCompleted?.Task.Result == true;
        }

        public async Task ConnectAsync()
        {
            // Already connected
            var connectionInProgress = _connectionCompleted;
            // A non-null completion source means an attempt is running or has finished, so a
            // second caller waits on that result instead of starting another loop; CloseConnection
            // and a reconnect after an abnormal close clear it.
            if (connectionInProgress != null)
            {
                await connectionInProgress.Task;
                return;
            }

            // Set connection in progress
            connectionInProgress = new TaskCompletionSource<bool>();
            _connectionCompleted = connectionInProgress;

            // Try connecting -> timeout if not working
            var connectingTask = Task.Run(() =>
            {
                // Checked before taking the lock so a second task returns at once instead of
                // queueing behind a loop that may never end.
                if (_isConnecting) return;

                lock (_isConnectingLock)
                {
                    _isConnecting = true;

                    // Retries with no delay until the socket reports Open; only the expected state
                    // changing to ShouldNotBeConnected or the open state ends the loop.
                    do
                    {
                        // Closed by a call of CloseConnection
                        if (_expectedConnectionState == ExpectedConnectionState.ShouldNotBeConnected)
                        {
                            _isConnecting = false;
                            return;
                        }

                        try
                        {
                            _ws.Connect();
                        }
                        catch
                        {
                            // Can't connect
                        }
                    } while (_ws.ReadyState != WebSocketState.Open);

                    _isConnecting = false;
                    _connectionCompleted?.TrySetResult(true);
                }
            });

            // WaitAny returns -1 when the 10000 ms pass without a result, so any index of zero or
            // more means a loop, this one or one still running from before, reached an open socket
            // in time. A task that returned early sets no result.
            var successful = Task.WaitAny(new [] { connectionInProgress.Task }, 10000) >= 0;
            if (!successful)
            {
                _isConnecting = false;
                // The connect task keeps running after a timeout; a later success leaves this result.
                connectionInProgress.TrySetResult(false);
            }

            await connectionInProgress.Task;
        }

        public void CloseConnection()
        {
            // Reset the value otherwise it will be marked as connected 
            // if the first reconnect will fail
            _connectionCompleted = null;
            // The retry loop reads this flag on each pass, so setting it before Close stops an
            // attempt already running.
            _expectedConnectionState = ExpectedConnectionState.ShouldNotBeConnected;

            // An exception will be thrown because the connection will be
            // closed during the connecting process
            try
            {
                _ws.Close(CloseStatusCode.Away);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnWebSocketOpen(object sender, System.EventArgs e)
        {
            // Registration sends the sign-in token as soon as the socket opens, so Connect must
            // set _token before the socket is opened.
            _ws.Send("{ Command: \"Register\", Data: \"" + _token.Serialize() + "\" }");
            ConnectionStateChanged(true);
        }

        /// <summary>
        /// async void because it is an event handler; exceptions from the reconnect are not
        /// observed by any caller.
        /// </summary>
        private async void OnWebSocketClose(object sender, CloseEventArgs e)
        {
            ConnectionStateChanged(false);

            // Only abnormal closes reconnect; a close from CloseConnection uses Away and so stays
            // closed.
            if (e.Code == (ushort)CloseStatusCode.Abnormal)
            {
                // A finished attempt is cleared so that ConnectAsync starts a new loop; one still
                // running is awaited.
                if (_connectionCompleted?.Task.IsCompleted == true) _connectionCompleted = null;
                await ConnectAsync();
            }
        }

        private void OnWebSocketMessage(object sender, MessageEventArgs e)
        {
            var message = JsonConvert.DeserializeObject<RealtimeEvent>(e.Data);
            // Messages without a channel are dropped before any payload is parsed.
            if (message.Channel == null)
                return;
            var channel = message.Channel;
            var data = message.Data;
            var type = IntEventTypeToEventType(message.Type);

            // switch over channels
            switch (channel)
            {
                // These channels are known but raise no event.
                case "LicenseInfo":
                case "Reconnect":
                    break;

                case "ServerMessage":
                    var serverMessage = JsonConvert.DeserializeObject<PsrServerMessage>(data);
                    ServerMessageReceived?.Invoke(this, new PsrRealtimeEventServerMessageArgs { ServerMessage = serverMessage });
                    return;

                case "ContainerChanged":
                    var container = JsonConvert.DeserializeObject<PsrContainer>(data);
                    ContainerChanged?.Invoke(this, new PsrRealtimeEventContainerChangedArgs { EventType = type, Container = container });
                    return;

                case "RoleChanged":
                    var role = JsonConvert.DeserializeObject<PsrRole>(data);
                    RoleChanged?.Invoke(this, new PsrRealtimeEventRoleChangedArgs { EventType = type, Role = role });
                    return;

                case "OrganisationUnitUserChanged":
                    var user = JsonConvert.DeserializeObject<PsrOrganisationUnitUser>(data);
                    UserChanged?.Invoke(this, new PsrRealtimeEventUserChangedArgs { EventType = type, User = user });
                    return;

                case "OrganisationUnitGroupChanged":
                    var group = JsonConvert.DeserializeObject<PsrOrganisationUnitGroup>(data);
                    GroupChanged?.Invoke(this, new PsrRealtimeEventGroupChangedArgs { EventType = type, Group = group });
                    return;

                case "OnProgressStep":
                    var progressToken = JsonConvert.DeserializeObject<PsrProgressTokenArgs>(data);
                    ProgressStep?.Invoke(this, new PsrRealtimeEventProgressStepArgs { EventType = type, ProgressToken = progressToken });
                    return;

                case "OnProgressException":
                    var progressTokenError = JsonConvert.DeserializeObject<PsrProgressTokenErrorArgs>(data);
                    ProgressException?.Invoke(this, new PsrRealtimeEventProgressExceptionArgs { EventType = type, Error = progressTokenError });
                    return;

                case "OnProgressFinished":
                    // The payload here is a plain number, not JSON; a non-numeric value makes
                    // Convert.ToInt32 throw inside the message handler.
                    ProgressFinished?.Invoke(this, new PsrRealtimeEventProgressFinishedArgs { EventType = type, TokenIdentity = Convert.ToInt32(data) });
                    return;

                case "DataBindingChanged":
                    var dataBinding = JsonConvert.DeserializeObject<PsrDataBinding>(data);
                    DataBindingChanged?.Invoke(this, new PsrRealtimeEventDataBindingChangedArgs { EventType = type, DataBinding = dataBinding });
                    return;

                default:
                    break;
            }
        }

        private void ConnectionStateChanged(bool newState)
        {
            IsConnected = newState;
            _onConnectionStateChanged?.Invoke(newState);
        }

        /// <summary>
        /// Converts int value to realtime event type - if it doesn't exist it gives unknown
        /// </summary>
        /// <param name="intEventType">The int event value</param>
        /// <returns>The PsrRealtimeEventType</returns>
        private PsrRealtimeEventType IntEventTypeToEventType(int intEventType)
        {
            // Values not defined in the enum map to Unknown, so a newer server type code does not
            // produce an undefined enum value.
            if (intEventType >= 0 && Enum.IsDefined(typeof(PsrRealtimeEventType), intEventType))
                return (PsrRealtimeEventType)intEventType;
            return PsrRealtimeEventType.Unknown;
        }

        internal enum ExpectedConnectionState
        {
            ShouldBeConnected,
            ShouldNotBeConnected
        }
    }
}
