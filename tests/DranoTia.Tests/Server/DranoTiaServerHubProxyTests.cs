/*
 * Tests DranoTiaServerHubProxy against a DranoTiaServer started on a free loopback port with a
 * scripted session. The session declares server manager srv and token T1 for client entity wc1. It
 * has one rule: after WinClientSynced, send CaptureSignature to wc1. The proxy connects,
 * registers, reads the store data for T1 and sends a signed WinClientSynced, and the reply arrives
 * through RecordingWorkflowManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using BrineLia.Auth.Jwt;
using BrineLia.Common.Helper;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;
using BrineLia.WinClient.Infrastructure.SignalR;
using DranoTia.StandIn;
using Xunit;

namespace DranoTia.Tests.Server
{
    public class DranoTiaServerHubProxyTests
    {
        /// <summary>
        /// The test expects the rule's Params to arrive as the parameters of CaptureSignature, with
        /// ServerWorkflowEntityId d1.
        /// </summary>
        private const string Session = @"{""WorkflowManagerId"":""srv"",
            ""Tokens"":{""T1"":{""WinClientEntityId"":""wc1"",""ProcessBatchWfEntityId"":""b1"",""SignDocumentWfEntityIds"":[""d1""],""ServerWorkflowManagerId"":""srv""}},
            ""Rules"":[{""After"":""WinClientSynced"",""Send"":""CaptureSignature"",""To"":""wc1"",""Params"":{""ServerWorkflowEntityId"":""d1""}}]}";

        [Fact]
        public void Proxy_registers_gets_store_data_and_exchanges_signed_events_over_long_polling()
        {
            var prefix = "http://127.0.0.1:" + Loopback.FreePort() + "/";
            var log = new StringWriter();
            using (var server = new DranoTiaServer(Session, false, log))
            {
                server.Start(prefix);
                var manager = new RecordingWorkflowManager();
                var proxy = new DranoTiaServerHubProxy(manager, null, prefix, "DranoTiaServerHub");

                Assert.False(proxy.ConnectionStart().HasViolations);
                proxy.RegisterWorkflowManagerOnDranoTiaServer();
                // Registration reaches the manager on another thread, hence the wait. The proxy it
                // receives carries the server's manager id, srv.
                Assert.True(manager.ProxyRegistered.Wait(10000));
                Assert.Equal("srv", manager.Proxy.WorkflowManagerId);

                var js = new JavaScriptSerializer();
                // The store data's WinClient entry is itself a JSON string, decoded a second time
                // to read ServerKid.
                var data = (Dictionary<string, object>)js.Deserialize<Dictionary<string, object>>(proxy.OpenStoreGetData("T1").Data.ToString())["Data"];
                Assert.Equal(server.ServerKid, js.Deserialize<Dictionary<string, object>>((string)data["WinClient"])["ServerKid"]);

                var clientKey = EccHelper.GenerateEphemeralKey();
                // Signed with a fresh client key, whose id the server log must name by the end of
                // the test.
                manager.Proxy.HandleEvent(new JwtAuthorizedWorkflowEvent(new WorkflowEvent
                {
                    WorkflowManagerId = "srv",
                    Params = new WorkflowEventParams("b1", "WinClientSynced", parameters: new Dictionary<string, object> { { "TransactionToken", "T1" } })
                }, "dranotia-workflow-event", "winclient-entity", clientKey));

                var received = (JwtAuthorizedWorkflowEvent)manager.Next();
                Assert.Equal("CaptureSignature", received.Params.EventId);
                Assert.Equal("d1", received.Params.Parameters["ServerWorkflowEntityId"]);
                // The returned event's single originator is the server's key id, not the client's.
                Assert.Equal(server.ServerKid, received.Originators.Single().Identity);
                Assert.Equal(RecordingWorkflowManager.Id, received.WorkflowManagerId);
                Assert.Contains(EccHelper.KeyToId(clientKey), log.ToString());
            }
        }
    }
}
