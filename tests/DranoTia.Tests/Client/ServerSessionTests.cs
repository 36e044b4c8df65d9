/*
 * Runs the client online against a DranoTiaServer on a free loopback port, scripted by Session,
 * which maps tokens to entity ids and lists rules. Starting a process whose name holds the test's
 * marker and a token lets the client's polling filter pick up the token. The server then sends
 * events by its rules, and the tests read the server's log and the client's log for what each side
 * handled. Each test stops its token processes, server and client in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DranoTia.StandIn;
using Xunit;

namespace DranoTia.Tests.Client
{
    /// <summary>
    /// The capture-signatures session with the DranoTia server stand-in: a process carrying a
    /// token starts it, the client signs its events and the server answers with its own.
    /// </summary>
    public class ServerSessionTests
    {
        /// <summary>
        /// T1 and T2 map to separate entity sets. The rules send CaptureSignature after each
        /// WinClientSynced, then Finish after a ConfirmSignature for wc1 or after a
        /// CancelSigningByWinClient for wc2.
        /// </summary>
        private const string Session = @"{""WorkflowManagerId"":""srv"",
            ""Tokens"":{
              ""T1"":{""WinClientEntityId"":""wc1"",""ProcessBatchWfEntityId"":""b1"",""SignDocumentWfEntityIds"":[""d1""]},
              ""T2"":{""WinClientEntityId"":""wc2"",""ProcessBatchWfEntityId"":""b2"",""SignDocumentWfEntityIds"":[""d2""]}},
            ""Rules"":[
              {""After"":""WinClientSynced"",""Send"":""CaptureSignature"",""To"":""wc1"",""Params"":{""ServerWorkflowEntityId"":""d1""}},
              {""After"":""ConfirmSignature"",""Send"":""Finish"",""To"":""wc1""},
              {""After"":""WinClientSynced"",""Send"":""CaptureSignature"",""To"":""wc2"",""Params"":{""ServerWorkflowEntityId"":""d2""}},
              {""After"":""CancelSigningByWinClient"",""Send"":""Finish"",""To"":""wc2""}]}";

        /// <summary>
        /// A marker unique to each test instance keeps the filter from matching token processes
        /// that other tests start.
        /// </summary>
        private readonly string _marker = "DranoTiaTest-" + Guid.NewGuid().ToString("N");
        private readonly string _penFile = Path.Combine(Path.GetTempPath(), "dranotia-pen-" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly StringWriter _serverLog = new StringWriter();
        private readonly TextWriter _serverWriter;

        public ServerSessionTests()
        {
            // The synchronized writer locks itself, so reads take the same lock.
            _serverWriter = TextWriter.Synchronized(_serverLog);
        }

        private ClientHost StartClient(string serverUrl)
        {
            Environment.SetEnvironmentVariable("DRANOTIA_PEN_FILE", _penFile);
            // The filter captures the token group from text such as "<marker> token=T1", and
            // polling runs at a 500 interval.
            return ClientHost.Start(new Dictionary<string, string>
            {
                ["Online"] = "true",
                ["DranoTiaServerUrl"] = serverUrl,
                ["PollingServiceRegexFilter"] = _marker + " token=(?<token>\\S+)",
                ["PollingInterval"] = "500"
            });
        }

        private Process StartTokenProcess(string token)
        {
            // bash's exec -a names the sleeping process "<marker> token=<token>", the text the
            // filter matches; the process lives 60 seconds unless Stop kills it.
            return Process.Start(new ProcessStartInfo("bash", $"-c 'exec -a \"{_marker} token={token}\" sleep 60'") { UseShellExecute = false });
        }

        private static void Stop(Process process)
        {
            if (process != null && !process.HasExited) process.Kill();
        }

        private bool ServerLogged(string text) => SpinWait.SpinUntil(() => ServerLog.Contains(text), 30000);

        private string ServerLog
        {
            get { lock (_serverWriter) return _serverLog.ToString(); }
        }

        [Fact]
        public void Session_syncs_sends_the_confirmed_signature_or_the_cancel_and_the_tray_follows_the_server()
        {
            var prefix = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            var server = new DranoTiaServer(Session, false, _serverWriter);
            server.Start(prefix);
            var client = StartClient(prefix);
            Process first = null, second = null;
            try
            {
                // The first session confirms. The server must log ConfirmSignature to d1, a
                // WinClientSynced to b1 and a signature array starting at Index 0, and the client
                // then logs wc1 as finished.
                File.WriteAllText(_penFile, LocalSigningTests.Signature + LocalSigningTests.Confirm);
                first = StartTokenProcess("T1");
                Assert.True(ServerLogged("HandleEvent ConfirmSignature to d1, verified kid"), ServerLog);
                Assert.Contains("HandleEvent WinClientSynced to b1, verified kid", ServerLog);
                Assert.Contains("\"Signature\":[{\"Index\":0", ServerLog);
                Assert.True(client.WaitForLog("EntityId:wc1 finished"));

                // The second session taps Cancel, so the event sent for d2 is
                // CancelSigningByWinClient.
                File.WriteAllText(_penFile, LocalSigningTests.Signature + LocalSigningTests.Cancel);
                second = StartTokenProcess("T2");
                Assert.True(ServerLogged("HandleEvent CancelSigningByWinClient to d2, verified kid"), ServerLog);

                // The tray text the client logs while connected must appear, then, once the server
                // is disposed, the tray text it logs while reconnecting.
                Assert.True(client.WaitForLog("Tray:  Připojeno k serveru DranoTia."));
                server.Dispose();
                Assert.True(client.WaitForLog("Tray:  Opětovné připojování k serveru DranoTia…"));
            }
            finally
            {
                // This runs even when an assertion throws, so the processes, server and client are
                // stopped on every outcome.
                Stop(first);
                Stop(second);
                server.Dispose();
                client.Dispose();
            }
        }

        [Fact]
        public void An_event_signed_with_a_key_the_rules_do_not_grant_is_refused()
        {
            var prefix = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            // Only the second constructor argument differs from the first test. With it, the
            // client answers the server's CaptureSignature with Unauthorized access, and no
            // ConfirmSignature reaches the server.
            var server = new DranoTiaServer(Session, true, _serverWriter);
            server.Start(prefix);
            var client = StartClient(prefix);
            Process process = null;
            try
            {
                File.WriteAllText(_penFile, LocalSigningTests.Signature + LocalSigningTests.Confirm);
                process = StartTokenProcess("T1");
                Assert.True(ServerLogged("-> HandleEvent CaptureSignature to wc1"), ServerLog);

                Assert.True(client.WaitForLog("Message: Unauthorized access."));
                Assert.Contains("EventId:CaptureSignature, EntityId:wc1", client.Log());
                Assert.DoesNotContain("ConfirmSignature to d1", ServerLog);
            }
            finally
            {
                Stop(process);
                server.Dispose();
                client.Dispose();
            }
        }
    }
}
