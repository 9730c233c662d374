// Stands in for the cloud server's SignalR 2 endpoints (long polling): /signalr (data hubs), /signalr/hubs/signalr
// (RTU and TL1 device hubs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FiberizerCloud
{
    // SignalR 2's long-polling transport as Microsoft.AspNet.SignalR.Client 2.4.2 speaks it: negotiate, connect, start,
    // poll/reconnect, send, abort, ping. Hub results go back in the send's response, client events in the polls.
    public static class SignalRServer
    {
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(20);
        private static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();

        static SignalRServer()
        {
            // Polls wait on pool threads.
            ThreadPool.SetMinThreads(64, 64);
        }

        public static bool TryHandle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            var slash = path.LastIndexOf('/');
            var root = slash < 0 ? "" : path.Substring(0, slash);
            if (!root.EndsWith("/signalr", StringComparison.OrdinalIgnoreCase))
                return false;

            var query = context.Request.QueryString;
            var command = path.Substring(slash + 1).ToLowerInvariant();
            if (command == "negotiate")
            {
                Guid.TryParse(query["projectId"], out var projectId);
                var connection = new Connection
                {
                    Id = Guid.NewGuid().ToString(),
                    ProjectId = projectId,
                    IsDeviceHubs = root.EndsWith("/hubs/signalr", StringComparison.OrdinalIgnoreCase)
                };
                Connections[connection.Id] = connection;
                // TryWebSockets is always false here, whereas ASP.NET SignalR reports true where
                // the host supports WebSockets; the DisconnectTimeout is announced, but a
                // connection is only dropped on abort, never for going quiet.
                Write(context, new JObject
                {
                    ["Url"] = root,
                    ["ConnectionToken"] = connection.Id,
                    ["ConnectionId"] = connection.Id,
                    ["KeepAliveTimeout"] = 20.0,
                    ["DisconnectTimeout"] = 30.0,
                    ["ConnectionTimeout"] = 110.0,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = query["clientProtocol"] ?? "2.1",
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0
                });
                return true;
            }
            if (command == "ping")
            {
                Write(context, new JObject { ["Response"] = "pong" });
                return true;
            }

            var token = query["connectionToken"];
            if (token == null || !Connections.TryGetValue(token, out var caller))
            {
                context.Response.StatusCode = 400;
                return true;
            }
            if (query["transport"] != "longPolling")
            {
                // Server-sent events and web sockets aren't served: the client falls back to long polling.
                context.Response.StatusCode = 400;
                return true;
            }

            switch (command)
            {
                case "connect":
                    Write(context, new JObject { ["C"] = caller.MessageId.ToString(), ["S"] = 1, ["M"] = new JArray() });
                    break;
                case "start":
                    Write(context, new JObject { ["Response"] = "started" });
                    break;
                case "poll":
                case "reconnect":
                    Write(context, caller.Poll(PollTimeout));
                    break;
                case "send":
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var data = body.Split('&').First(p => p.StartsWith("data=")).Substring(5);
                    Write(context, Invoke(caller, JObject.Parse(WebUtility.UrlDecode(data))));
                    break;
                case "abort":
                    Connections.TryRemove(caller.Id, out _);
                    caller.Abort();
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            return true;
        }

        // Pushes a client event to the project's other connections on the data hubs.
        public static void Push(Guid projectId, string connectionIdToSkip, string hub, string method, params object[] args)
        {
            foreach (var connection in Connections.Values.Where(c => !c.IsDeviceHubs && c.ProjectId == projectId && c.Id != connectionIdToSkip))
                connection.Enqueue(hub, method, args);
        }

        // Pushes a client event to the connection of a device hub's caller.
        public static void PushToCaller(string connectionId, string hub, string method, params object[] args)
        {
            if (Connections.TryGetValue(connectionId, out var connection))
                connection.Enqueue(hub, method, args);
        }

        // {"I":id,"H":hub,"M":method,"A":[args],"S":{state}} -> {"I":id,"R":result} or {"I":id,"E":error}
        private static JObject Invoke(Connection caller, JObject invocation)
        {
            var hubName = (string)invocation["H"];
            var result = new JObject { ["I"] = invocation["I"] };
            try
            {
                var hub = !caller.IsDeviceHubs ? null
                    : string.Equals(hubName, "RtuHub", StringComparison.OrdinalIgnoreCase) ? new RtuHub()
                    : string.Equals(hubName, "Tl1ServiceHub", StringComparison.OrdinalIgnoreCase) ? (DeviceHub)new Tl1ServiceHub()
                    : null;
                var args = (JArray)invocation["A"] ?? new JArray();
                var method = hub?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => string.Equals(m.Name, (string)invocation["M"], StringComparison.OrdinalIgnoreCase)
                                         && m.GetParameters().Length == args.Count);
                if (method == null)
                    throw new InvalidOperationException($"'{invocation["M"]}' method could not be resolved on '{hubName}' hub.");

                hub.ConnectionId = caller.Id;
                hub.HubName = hubName;
                hub.State = invocation["S"] as JObject ?? new JObject();
                var parameters = method.GetParameters();
                var values = args.Select((a, i) => a.ToObject(parameters[i].ParameterType)).ToArray();
                var value = method.Invoke(hub, values);
                if (method.ReturnType != typeof(void))
                    result["R"] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            catch (Exception e)
            {
                // The caller gets the raw exception message, whereas ASP.NET SignalR without
                // detailed errors enabled sends a generic error text unless the hub throws a
                // HubException.
                result["E"] = (e as TargetInvocationException)?.InnerException?.Message ?? e.Message;
            }
            // No "S" entry is sent back, unlike ASP.NET SignalR, which returns in the result any
            // changes the hub method made to the caller's state.
            return result;
        }

        private static void Write(HttpListenerContext context, JObject json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class Connection
        {
            private readonly List<JObject> _messages = new List<JObject>();
            private readonly SemaphoreSlim _signal = new SemaphoreSlim(0);
            private bool _aborted;

            public string Id { get; set; }
            public Guid ProjectId { get; set; }
            public bool IsDeviceHubs { get; set; }
            public long MessageId { get; private set; }

            public void Enqueue(string hub, string method, object[] args)
            {
                var message = new JObject
                {
                    ["H"] = hub,
                    ["M"] = method,
                    ["A"] = new JArray(args.Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a)))
                };
                lock (_messages)
                    _messages.Add(message);
                _signal.Release();
            }

            public JObject Poll(TimeSpan timeout)
            {
                if (!_aborted)
                    _signal.Wait(timeout);
                lock (_messages)
                {
                    var messages = new JArray(_messages);
                    MessageId += _messages.Count;
                    _messages.Clear();
                    while (_signal.CurrentCount > 0)
                        _signal.Wait(0);
                    return new JObject { ["C"] = MessageId.ToString(), ["M"] = messages };
                }
            }

            public void Abort()
            {
                _aborted = true;
                _signal.Release();
            }
        }
    }

    // A device hub called over /signalr/hubs/signalr: the proxy's state (ProjectId, RtuId, OtdrId ...) comes with each call.
    public abstract class DeviceHub
    {
        internal string ConnectionId { get; set; }
        internal string HubName { get; set; }
        internal JObject State { get; set; }

        protected Guid ProjectId => Guid.TryParse((string)State["ProjectId"], out var id) ? id : Guid.Empty;

        protected void Received(string message) => SignalRServer.PushToCaller(ConnectionId, HubName, "received", message);

        protected void Exception(string message) => SignalRServer.PushToCaller(ConnectionId, HubName, "exception", message);

        // A measurement saved into the project's files.
        protected Guid SaveSor(string name, byte[] sor)
        {
            return CloudData.AddFile(ProjectId, name.EndsWith(".sor", StringComparison.OrdinalIgnoreCase) ? name : name + ".sor", sor);
        }
    }
}
