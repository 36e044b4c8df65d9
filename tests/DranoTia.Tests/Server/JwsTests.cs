/*
 * Signs a small workflow-event payload with JsonSigner and fresh EccHelper keys into a dictionary
 * of base64url members ("protected", "payload", "signature"), then checks what verification
 * returns or refuses. The tamper tests decode one member, edit it and encode it again while the
 * signature stays unchanged. Other tests round-trip a private key blob, and a whole
 * JwtAuthorizedWorkflowEvent through its Jwt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrineLia.Auth.Jwt;
using BrineLia.Common.Helper;
using BrineLia.Workflow.WorkflowManager;
using Jose;
using Xunit;

namespace DranoTia.Tests.Server
{
    public class JwsTests
    {
        /// <summary>
        /// Built anew on each call; the nested "Params" dictionary is what the first test casts
        /// back to read EventId after verification.
        /// </summary>
        private static IDictionary<string, object> Payload() => new Dictionary<string, object>
        {
            { "Params", new Dictionary<string, object> { { "EntityId", "entity1" }, { "EventId", "CaptureSignature" } } }
        };

        [Fact]
        public void Signed_event_verifies_to_its_payload_and_kid_with_a_64_byte_signature()
        {
            var key = EccHelper.GenerateEphemeralKey();
            var signed = JsonSigner.Sign("dranotia-workflow-event", "winclient-entity", Payload(), key);

            var jwt = JsonSigner.VerifyAndConvert(signed);

            Assert.Equal(EccHelper.KeyToId(key), jwt.Protected.Kid);
            Assert.Equal("winclient-entity", jwt.Protected.SignerRole);
            Assert.Equal("CaptureSignature", ((IDictionary<string, object>)jwt.Payload["Params"])["EventId"]);
            Assert.Equal(64, Base64Url.Decode((string)signed["signature"]).Length);
        }

        [Fact]
        public void Tampered_payload_is_refused()
        {
            var signed = JsonSigner.Sign("t", "r", Payload(), EccHelper.GenerateEphemeralKey());
            // Only the payload changes, to EventId "Finish"; header and signature are the
            // originals, so verification must fail on integrity.
            signed["payload"] = Base64Url.Encode(Encoding.UTF8.GetBytes("{\"Params\":{\"EntityId\":\"entity1\",\"EventId\":\"Finish\"}}"));

            Assert.Throws<IntegrityException>(() => JsonSigner.VerifyAndConvert(signed));
        }

        [Fact]
        public void Kid_not_matching_the_jwk_is_refused()
        {
            var signed = JsonSigner.Sign("t", "r", Payload(), EccHelper.GenerateEphemeralKey());
            var header = Encoding.UTF8.GetString(Base64Url.Decode((string)signed["protected"]));
            var foreignKid = EccHelper.KeyToId(EccHelper.GenerateEphemeralKey());
            // The kid is read through Verify while the header is still untouched, since verifying
            // after the edit is expected to throw. Replace swaps the kid text in the header JSON
            // and leaves the rest of the header as it was.
            var kid = (string)JsonSigner.Verify(signed)["kid"];
            signed["protected"] = Base64Url.Encode(Encoding.UTF8.GetBytes(header.Replace(kid, foreignKid)));

            var ex = Assert.Throws<ArgumentException>(() => JsonSigner.VerifyAndConvert(signed));
            Assert.Equal("kid and jwk inconsistent", ex.Message);
        }

        [Fact]
        public void Private_blob_round_trip_keeps_the_kid_and_the_signing_key()
        {
            var key = EccHelper.GenerateEphemeralKey();
            var blob = EccHelper.ExportPrivateBlob(key);

            var imported = EccHelper.ImportEphemeralPrivateBlob(blob);

            Assert.Equal(104, blob.Length);
            Assert.Equal("ECS2", Encoding.ASCII.GetString(blob, 0, 4));
            // The imported D must sign for the imported X, Y, and those must give the original kid.
            var jwt = JsonSigner.VerifyAndConvert(JsonSigner.Sign("t", "r", Payload(), imported));
            // Signing with the imported key and matching the original key's kid shows the blob
            // kept both the private and the public parts.
            Assert.Equal(EccHelper.KeyToId(key), jwt.Protected.Kid);
        }

        [Fact]
        public void Received_event_keeps_its_manager_id_and_failure_transition()
        {
            var sent = new JwtAuthorizedWorkflowEvent(new WorkflowEvent
            {
                WorkflowManagerId = "server-wm",
                Params = new WorkflowEventParams("entity1", "CaptureSignature"),
                OnFailureTransition = new WorkflowEvent { Params = new WorkflowEventParams("batch1", "ExternalFailure") }
            }, "dranotia-workflow-event", "server", EccHelper.GenerateEphemeralKey());

            // Built only from the sent event's Jwt, so every asserted value, including the nested
            // OnFailureTransition, must travel inside the signed token.
            var received = new JwtAuthorizedWorkflowEvent(sent.Jwt);

            Assert.Equal("server-wm", received.WorkflowManagerId);
            Assert.Equal("ExternalFailure", received.OnFailureTransition.Params.EventId);
            Assert.Equal(sent.Originators[0].Identity, received.Originators[0].Identity);
        }
    }
}
