// Stand-in for the DranoTia server, which commands the client over SignalR 2: it serves the part of
// the protocol the client uses (negotiate, long polling, server-sent events, start, send, abort) on a
// loopback HttpListener, with the hub DranoTiaServerHub. Its events are signed with the project's own
// JsonSigner/EccHelper, the client's are verified with JsonSigner.VerifyAndConvert, and what it answers
// comes from a session file (token data, server WorkflowManagerId, rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using BrineLia.Auth.Jwt;
using BrineLia.Common.Helper;

namespace DranoTia.StandIn
{
    public class DranoTiaServer : IDisposable
    {
        private const string Hub = "DranoTiaServerHub";
        private readonly Dictionary<string, object> _session;
        private readonly List<Dictionary<string, object>> _rules;
        private readonly HashSet<Dictionary<string, object>> _usedRules = new HashSet<Dictionary<string, object>>();
        private readonly EcdsaKey _signingKey;
        private readonly TextWriter _log;
        private readonly Dictionary<string, Connection> _connections = new Dictionary<string, Connection>();
        private HttpListener _listener;

        /// <summary>The kid handed out as ServerKid; with foreignKey the events are signed with another key.</summary>
        public string ServerKid { get; }

        public DranoTiaServer(string sessionJson, bool foreignKey, TextWriter log)
        {
            _session = Js().Deserialize<Dictionary<string, object>>(sessionJson);
            _rules = ((System.Collections.IEnumerable)Get(_session, "Rules") ?? new object[0]).Cast<Dictionary<string, object>>().ToList();
            var key = EccHelper.GenerateEphemeralKey();
            ServerKid = EccHelper.KeyToId(key);
            _signingKey = foreignKey ? EccHelper.GenerateEphemeralKey() : key;
            _log = TextWriter.Synchronized(log);
        }

        public void Start(string prefix)
        {
            if (!new Uri(prefix).IsLoopback)
            {
                throw new ArgumentException("loopback prefixes only: " + prefix);
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            var signingKid = EccHelper.KeyToId(_signingKey);
            _log.WriteLine("DranoTia server stand-in on {0}signalr, WorkflowManagerId={1}, ServerKid={2}{3}", prefix,
                Get(_session, "WorkflowManagerId"), ServerKid, signingKid == ServerKid ? "" : ", signing with the foreign kid " + signingKid);
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    new Thread(() => Serve(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener?.Close();
            lock (_connections)
            {
                foreach (var c in _connections.Values)
                {
                    c.Abort();
                }
            }
        }

        #region SignalR 2 transport

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string operation = request.Url.AbsolutePath.TrimEnd('/').Split('/').Last();
            string token = request.QueryString["connectionToken"];
            bool sse = request.QueryString["transport"] == "serverSentEvents";
            try
            {
                switch (operation)
                {
                    case "negotiate":
                        token = Guid.NewGuid().ToString("N");
                        lock (_connections)
                        {
                            _connections[token] = new Connection();
                        }
                        // TryWebSockets is always false here, so the client never tries
                        // WebSockets, whereas a SignalR 2 server that supports them offers them.
                        Reply(context, Js().Serialize(new Dictionary<string, object> {
                            { "Url", "/signalr" }, { "ConnectionToken", token }, { "ConnectionId", Guid.NewGuid().ToString() },
                            { "KeepAliveTimeout", 20.0 }, { "DisconnectTimeout", 30.0 }, { "ConnectionTimeout", 110.0 },
                            { "TryWebSockets", false }, { "ProtocolVersion", "1.5" }, { "TransportConnectTimeout", 5.0 }, { "LongPollDelay", 0.0 } }));
                        break;
                    case "connect" when sse:
                    case "reconnect" when sse:
                        ServerSentEvents(context, Find(token));
                        break;
                    case "connect":
                        Reply(context, "{\"C\":\"" + Find(token).Count + "\",\"S\":1,\"M\":[]}");
                        break;
                    case "poll":
                    case "reconnect":
                        var connection = Find(token);
                        int cursor = int.TryParse(request.QueryString["messageId"], out var c) ? c : connection.Count;
                        var messages = connection.WaitFrom(ref cursor, 20000);
                        Reply(context, "{\"C\":\"" + cursor + "\",\"M\":[" + string.Join(",", messages) + "]}");
                        break;
                    case "start":
                        Reply(context, "{\"Response\":\"started\"}");
                        break;
                    case "send":
                        string body;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        {
                            body = reader.ReadToEnd();
                        }
                        var data = body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).First(p => p[0] == "data")[1];
                        Reply(context, Invoke(Find(token), request.QueryString["clientId"], WebUtility.UrlDecode(data)));
                        break;
                    case "abort":
                        lock (_connections)
                        {
                            Find(token).Abort();
                            _connections.Remove(token ?? "");
                        }
                        Reply(context, "");
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Mostly the client going away; anything else is shown.
                if (!(ex is HttpListenerException || ex is IOException || ex is ObjectDisposedException))
                {
                    _log.WriteLine("   error in {0}: {1}", operation, ex.Message);
                }
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private Connection Find(string token)
        {
            lock (_connections)
            {
                // A token from before a restart gets a fresh connection instead of a refusal.
                if (!_connections.TryGetValue(token ?? "", out var connection))
                {
                    _connections[token ?? ""] = connection = new Connection();
                }
                return connection;
            }
        }

        private static void Reply(HttpListenerContext context, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void ServerSentEvents(HttpListenerContext context, Connection connection)
        {
            context.Response.ContentType = "text/event-stream";
            context.Response.SendChunked = true;
            var stream = context.Response.OutputStream;
            int cursor = int.TryParse(context.Request.QueryString["messageId"], out var c) ? c : connection.Count;
            WriteEvent(stream, "initialized");
            WriteEvent(stream, "{\"C\":\"" + cursor + "\",\"S\":1,\"M\":[]}");
            while (!connection.Aborted)
            {
                var messages = connection.WaitFrom(ref cursor, 5000);
                WriteEvent(stream, messages.Length == 0 ? "{}" : "{\"C\":\"" + cursor + "\",\"M\":[" + string.Join(",", messages) + "]}");
            }
            context.Response.Close();
        }

        private static void WriteEvent(Stream stream, string data)
        {
            var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>The server-to-client messages of one connection; a cursor is an index into them.</summary>
        private class Connection
        {
            private readonly List<string> _messages = new List<string>();
            public bool Aborted { get; private set; }
            public int Count
            {
                get
                {
                    lock (_messages)
                    {
                        return _messages.Count;
                    }
                }
            }

            public void Add(string message)
            {
                lock (_messages)
                {
                    _messages.Add(message);
                    Monitor.PulseAll(_messages);
                }
            }

            public void Abort()
            {
                lock (_messages)
                {
                    Aborted = true;
                    Monitor.PulseAll(_messages);
                }
            }

            public string[] WaitFrom(ref int cursor, int timeoutMs)
            {
                var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                lock (_messages)
                {
                    cursor = Math.Min(cursor, _messages.Count);
                    while (_messages.Count == cursor && !Aborted && DateTime.UtcNow < until)
                    {
                        Monitor.Wait(_messages, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero);
                    }
                    var messages = _messages.Skip(cursor).ToArray();
                    cursor = _messages.Count;
                    return messages;
                }
            }
        }

        #endregion

        #region Hub DranoTiaServerHub

        private string Invoke(Connection connection, string clientId, string invocationJson)
        {
            var invocation = Js().Deserialize<Dictionary<string, object>>(invocationJson);
            var id = invocation["I"];
            var argument = (string)((System.Collections.IList)invocation["A"])[0];
            try
            {
                object result = null;
                switch ((string)invocation["M"])
                {
                    case "RegisterClientWorkflowManager":
                        _log.WriteLine("<- RegisterClientWorkflowManager {0}", Js().Deserialize<string>(argument));
                        Send(connection, "RegisterWorkflowManager", Js().Serialize(Get(_session, "WorkflowManagerId")));
                        break;
                    case "OpenStoreGetData":
                        var token = Js().Deserialize<string>(argument);
                        _log.WriteLine("<- OpenStoreGetData {0}", token);
                        if (!(Get((Dictionary<string, object>)Get(_session, "Tokens"), token) is Dictionary<string, object> stored))
                        {
                            throw new ArgumentException("unknown token " + token);
                        }
                        var winClient = new Dictionary<string, object>(stored) { ["ServerKid"] = ServerKid };
                        if (!winClient.ContainsKey("ServerWorkflowManagerId"))
                        {
                            winClient["ServerWorkflowManagerId"] = Get(_session, "WorkflowManagerId");
                        }
                        if (!winClient.ContainsKey("SignFormInfoPictureBase64"))
                        {
                            winClient["SignFormInfoPictureBase64"] = null;
                        }
                        result = new Dictionary<string, object> { { "Data", new Dictionary<string, object> { { "WinClient", Js().Serialize(winClient) } } } };
                        break;
                    case "HandleEvent":
                        HandleEvent(connection, clientId, argument);
                        break;
                    default:
                        throw new ArgumentException("no hub method " + invocation["M"]);
                }
                return Js().Serialize(new Dictionary<string, object> { { "I", id }, { "R", result } });
            }
            catch (Exception ex)
            {
                _log.WriteLine("   refused: {0}", ex.Message);
                return Js().Serialize(new Dictionary<string, object> { { "I", id }, { "E", ex.Message } });
            }
        }

        private void HandleEvent(Connection connection, string clientId, string eventJson)
        {
            IDictionary<string, object> workflowEvent = Js().Deserialize<Dictionary<string, object>>(eventJson);
            if (!JsonSigner.IsSigned(workflowEvent))
            {
                throw new ArgumentException("unsigned event");
            }
            var originators = new List<string>();
            while (JsonSigner.IsSigned(workflowEvent))
            {
                var jwt = JsonSigner.VerifyAndConvert(workflowEvent);
                originators.Add(jwt.Protected.Kid + " (" + jwt.Protected.SignerRole + ")");
                workflowEvent = jwt.Payload;
            }
            var eventParams = (IDictionary<string, object>)workflowEvent["Params"];
            var eventId = (string)eventParams["EventId"];
            var parameters = Js().Serialize(Get(eventParams, "Parameters"));
            _log.WriteLine("<- HandleEvent {0} to {1}, verified kid {2}, params {3}", eventId, eventParams["EntityId"],
                string.Join(" / ", originators), parameters.Length > 1000 ? parameters.Substring(0, 1000) + "... (" + parameters.Length + " chars)" : parameters);

            Dictionary<string, object> rule;
            lock (_usedRules)
            {
                // Each rule fires once, in file order.
                rule = _rules.FirstOrDefault(r => (string)Get(r, "After") == eventId && !_usedRules.Contains(r));
                if (rule == null)
                {
                    return;
                }
                _usedRules.Add(rule);
            }
            if (Get(rule, "Notify") is Dictionary<string, object> notification)
            {
                _log.WriteLine("-> Notify {0}", Get(notification, "Name"));
                Send(connection, "Notify", Js().Serialize(notification));
            }
            if (Get(rule, "Send") is string send)
            {
                var payload = new Dictionary<string, object> {
                    { "WorkflowManagerId", clientId },
                    { "Params", new Dictionary<string, object> { { "EntityId", Get(rule, "To") }, { "EventId", send }, { "Parameters", Get(rule, "Params") } } } };
                _log.WriteLine("-> HandleEvent {0} to {1}, params {2}", send, Get(rule, "To"), Js().Serialize(Get(rule, "Params")));
                Send(connection, "HandleEvent", Js().Serialize(JsonSigner.Sign("dranotia-workflow-event", "dranotia-server", payload, _signingKey)));
            }
        }

        private static void Send(Connection connection, string method, string argument)
        {
            connection.Add(Js().Serialize(new Dictionary<string, object> { { "H", Hub }, { "M", method }, { "A", new[] { argument } } }));
        }

        #endregion

        private static object Get(IDictionary<string, object> dictionary, string key)
        {
            return dictionary != null && dictionary.TryGetValue(key, out var value) ? value : null;
        }

        private static JavaScriptSerializer Js() => new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    }
}
