/*
 * Builds the same kind of event as HandleEventProcessor, but wraps the WorkflowEvent in a
 * JwtAuthorizedWorkflowEvent. The wrapper also carries a message type, a signer role and an ECDSA
 * key decoded from configuration. The wrapped event is then handed to the workflow manager.
 */
using BrineLia.Auth.Jwt;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Workflow.WorkflowManager;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BrineLia.Processors.Workflow
{
    public class HandleJwtEventProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWorkflowManager _workflowManager;

        public HandleJwtEventProcessor(IWorkflowManager workflowManager)
        {
            _workflowManager = workflowManager;
        }

        [ConfigAttribute("EventId", true)]
        public string EventId { get; set; }

        [ConfigAttribute("EntityId")]
        public string EntityId { get; set; }

        [ConfigAttribute("StartNewFlow")] 
        public bool StartNewFlow { get; set; }

        [ConfigAttribute("WorkflowManagerId")]
        public string WorkflowManagerId { get; set; }

        [ConfigAttribute("InitWorkflowId")]
        public string InitWorkflowId { get; set; }

        [ConfigAttribute("InitState")]
        public string InitState { get; set; }

        [ConfigAttribute("Parameters")] 
        public object Parameters { get; set; }

        [ConfigAttribute("OnFailureEvent")] 
        public string OnFailureEvent { get; set; }

        [ConfigAttribute("EntityEcdsaKey", true)]
        public string EntityEcdsaKey { get; set; }

        [ConfigAttribute("MsgType", true)]
        public string MsgType { get; set; }

        [ConfigAttribute("SignerRole", true)]
        public string SignerRole { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // The key is decoded first, so a null or non-Base64 EntityEcdsaKey throws from
            // Convert.FromBase64String before any id is resolved or any event is sent. The decoded
            // bytes go to EccHelper.ImportEphemeralPrivateBlob.
            EcdsaKey ecdsaKey = EccHelper.ImportEphemeralPrivateBlob(Convert.FromBase64String(EntityEcdsaKey));

            // As in HandleEventProcessor, only empty strings are replaced by the manager's own id
            // or the context entity's id, and the replacement is stored back on the property.
            if (WorkflowManagerId == string.Empty) { WorkflowManagerId = _workflowManager.WorkflowManagerId; }
            if (EntityId == string.Empty) { EntityId = context.WfEntity.EntityId; }

            // The inner event takes the same parameters as in HandleEventProcessor, and a
            // Parameters value that is not a dictionary becomes null. MsgType, SignerRole and the
            // decoded key go to the wrapper.
            var jwtWorkflowEvent = new JwtAuthorizedWorkflowEvent(
                new WorkflowEvent()
                {
                    Params = new WorkflowEventParams(EntityId, EventId, StartNewFlow,
                        InitWorkflowId, InitState,
                        Parameters as IDictionary<string, object>, OnFailureEvent),
                    WorkflowManagerId = WorkflowManagerId
                }, MsgType, SignerRole, ecdsaKey);

            _workflowManager.HandleEvent(jwtWorkflowEvent);

            return result;
        }
    }
}
