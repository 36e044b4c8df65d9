/*
 * Wraps a workflow event in a signed JWT and exposes it as an AuthorizedWorkflowEvent whose
 * Originators list each signer. One constructor serializes a local event to a dictionary, signs it
 * and then verifies its own token. The other takes a received token, verifies it and rebuilds the
 * event from the innermost payload. VerifySignature peels signed layers one at a time, so a token
 * whose payload is itself a signed token records every signer. After construction the event is
 * read-only: its properties forward to the wrapped event, and their setters throw.
 */
using System;
using System.Collections.Generic;
using BrineLia.Workflow.WorkflowManager;
using System.Security.Cryptography;
using BrineLia.Common.Helper;
using WorkflowManager = BrineLia.Workflow.WorkflowManager;

namespace BrineLia.Auth.Jwt
{
    public class JwtAuthorizedWorkflowEvent : WorkflowManager.AuthorizedWorkflowEvent
    {
        /// <summary>
        /// The event the properties forward to: the caller's own event when signing locally, or the
        /// one rebuilt from the verified payload.
        /// </summary>
        private readonly WorkflowManager.WorkflowEvent _workflowEvent;

        /// <summary>
        /// The outermost token in dictionary form, with protected, payload and signature entries,
        /// kept as it was signed or received.
        /// </summary>
        public IDictionary<string, object> Jwt { get; private set; }

        public JwtAuthorizedWorkflowEvent(
                WorkflowManager.WorkflowEvent unsignedWorkflowEvent
                , string msgType
                , string signerRole
                , EcdsaKey key)
        {
            // Must exist before VerifySignature runs, because that method appends one originator
            // per signed layer.
            Originators = new List<WorkflowManager.WorkflowEventOriginator>();
            _workflowEvent = unsignedWorkflowEvent;
            var serializedWorkflowEvent = SerializeWorkflowEvent(_workflowEvent);
            this.Jwt = JsonSigner.Sign(msgType, signerRole, serializedWorkflowEvent, key);
            // even though we sign it locally we want the controller to act as ifit was verified
            VerifySignature(this.Jwt);
        }

        public JwtAuthorizedWorkflowEvent(
            IDictionary<string, object> jwt)
        {
            this.Jwt = jwt;
            Originators = new List<WorkflowManager.WorkflowEventOriginator>();
            // Verification runs before deserializing, so an event is rebuilt only from a payload
            // whose every layer passed.
            var serializedWorkflowEvent = VerifySignature(jwt);
            _workflowEvent = DeserializeWorkflowEvent(serializedWorkflowEvent);
        }

        private IDictionary<string, object> VerifySignature(IDictionary<string, object> jwt)
        {
            var serialized = jwt;
            if (JsonSigner.IsSigned(jwt) == false)
                throw new Exception("Invalid JWT format");
            // Each pass verifies one layer and descends into its payload. Example: an outer token
            // signed with role A, whose payload is a token signed with role B, yields originators
            // A then B, and the inner token's payload is returned as the event.
            while (JsonSigner.IsSigned(serialized))
            {
                var jwtObject = JsonSigner.VerifyAndConvert(serialized);
                Originators.Add(new WorkflowEventOriginator { Identity = jwtObject.Protected.Kid, Role = jwtObject.Protected.SignerRole });
                serialized = jwtObject.Payload;
            }
            return serialized;
        }

        private IDictionary<string, object> SerializeWorkflowEvent(WorkflowManager.WorkflowEvent workflowEvent)
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The event is round-tripped through JSON so it becomes a plain dictionary that Jose
            // can encode as the payload.
            var serializedWorkflowEventJson = JsonConvertHelper.ConvertToJson(workflowEvent);
            return serializer.Deserialize<Dictionary<string, object>>(serializedWorkflowEventJson);
        }

        private WorkflowManager.WorkflowEvent DeserializeWorkflowEvent(
            IDictionary<string, object> serializedWorkflowEvent)
        {
            // EntityId and EventId are required: a missing key throws KeyNotFoundException, and a
            // Params value that is not a dictionary becomes null here and fails on the next line.
            var serializedParams = serializedWorkflowEvent["Params"] as Dictionary<string, object>;
            var entityId = (string)serializedParams["EntityId"];
            var eventId = (string)serializedParams["EventId"];
            string workflowManagerId = null;
            if (serializedWorkflowEvent.ContainsKey("WorkflowManagerId"))
            {
                workflowManagerId = serializedWorkflowEvent["WorkflowManagerId"] as string;
            }

            var startNewFlow = false;
            string transientInitWorkflowId = null;
            string initState = null;
            // When StartNewFlow is present, InitWorkflowId and InitState must be present as well,
            // or their indexers throw.
            if (serializedParams.ContainsKey("StartNewFlow"))
            {
                startNewFlow = (Boolean)serializedParams["StartNewFlow"];
                transientInitWorkflowId = (string)serializedParams["InitWorkflowId"];
                initState = (string)serializedParams["InitState"];
            }

            string onFailureEvent = null;
            if (serializedParams.ContainsKey("OnFailureEvent"))
            {
                onFailureEvent = (string)serializedParams["OnFailureEvent"];
            }

            WorkflowEvent onFailureTransition = null;
            if (serializedWorkflowEvent.ContainsKey("OnFailureTransition"))
            {
                var serializedOnFailureTransition = (Dictionary<string, object>)serializedWorkflowEvent["OnFailureTransition"];
                // An OnFailureTransition of JSON null is left null; otherwise it is rebuilt
                // recursively under the same rules.
                if (serializedOnFailureTransition != null)
                {
                    onFailureTransition = DeserializeWorkflowEvent(serializedOnFailureTransition);
                }
            }

            Dictionary<string, object> parameters = null;
            if (serializedParams.ContainsKey("Parameters"))
            {
                parameters = (Dictionary<string, object>)serializedParams["Parameters"];
            }

            // Callback is not read from the payload and is set to null.
            return new WorkflowManager.WorkflowEvent
            {
                WorkflowManagerId = workflowManagerId,
                Callback = null,
                OnFailureTransition = onFailureTransition,
                Params = new WorkflowEventParams(
                            entityId
                            , eventId
                            , startNewFlow
                            , transientInitWorkflowId
                            , initState
                            , parameters
                            , onFailureEvent)
            };
        }

        #region IWorkflowEvent implementation

        /// <summary>
        /// The setters on all four overrides throw, so the values read always come from the event
        /// that was signed or verified.
        /// </summary>
        public override string WorkflowManagerId
        {
            get
            {
                return _workflowEvent.WorkflowManagerId;
            }
            set
            {
                throw new Exception("JwtAuthorizedWorkflowEvent doesn't support property setting.");
            }
        }

        public override WorkflowEventParams Params
        {
            get
            {
                return _workflowEvent.Params;
            }
            set
            {
                throw new Exception("JwtAuthorizedWorkflowEvent doesn't support property setting.");
            }
        }

        /// <summary>
        /// For a received token this returns null, since the rebuilt event has no callback, while a
        /// locally signed event keeps the caller's callback.
        /// </summary>
        public override Action<Common.ExtendedResult.IDataResult<IDictionary<string, object>>> Callback
        {
            get
            {
                return _workflowEvent.Callback;
            }
            set
            {
                throw new Exception("JwtAuthorizedWorkflowEvent doesn't support property setting.");
            }
        }

        public override WorkflowManager.WorkflowEvent OnFailureTransition
        {
            get
            {
                return _workflowEvent.OnFailureTransition;
            }
            set
            {
                throw new Exception("JwtAuthorizedWorkflowEvent doesn't support property setting.");
            }
        }
        #endregion
    }
}
