/*
 * Declares ServerWorkflowEntityId and Culture as ConfigAttribute-tagged string properties and
 * overrides nothing, so all of its processing comes from DranoTiaConfigurableProcessor.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;


namespace Minolin.DranoTia.WinClient.Processors.Processors
{
    public class PrepareCaptureSignatureProcessor: DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("ServerWorkflowEntityId", true)]
        public string ServerWorkflowEntityId { get; set; }

        [ConfigAttribute("Culture", true)]
        public string Culture { get; set; }
    }
}
