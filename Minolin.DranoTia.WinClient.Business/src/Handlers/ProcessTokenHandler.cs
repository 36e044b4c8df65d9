/*
 * Turns a transaction token into a started workflow. ProcessToken fetches open-store data for the
 * token from the server hub proxy, unpacks the nested JSON into a parameter dictionary, adds the
 * token, and hands it to the workflow manager as an Init event. Each failure ends the method early
 * with a Result holding violations, either merged from the proxy or workflow manager or added
 * here; success returns a Result with none.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.WinClient.Infrastructure.ProcessPolling;
using BrineLia.WinClient.Infrastructure.SignalR;
using BrineLia.Workflow.WorkflowManager;
using log4net;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Minolin.DranoTia.WinClient.Business.Handlers;

/// <summary>
/// TokenHandler
/// </summary>
public class ProcessTokenHandler : ITokenHandler
{
    private readonly IDranoTiaServerHubProxy _dranoTiaServerHubProxy;
    private readonly IWorkflowManager _workflowManager;
    private readonly ILog _logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ProcessTokenHandler(IDranoTiaServerHubProxy dranoTiaServerHubProxy, IWorkflowManager workflowManager)
    {
        _dranoTiaServerHubProxy = dranoTiaServerHubProxy;
        _workflowManager = workflowManager;
        _logger = LogManager.GetLogger(GetType());
    }

    /// <summary>
    /// ProcessToken
    /// </summary>
    public IResult ProcessToken(string token)
    {
        Result result = new Result();

        _logger.Debug("Processing token");

        IDataResult<object> openStoreResult = _dranoTiaServerHubProxy.OpenStoreGetData(token);

        if (openStoreResult.HasViolations)
        {
            result.MergeViolations(openStoreResult.Violations);
            return result;
        }
        var data = openStoreResult.Data;

        if (data == null)
        {
            result.AddViolation("Open-store data are empty", true);
            return result;
        }

        var serializer = new JavaScriptSerializer();
        // The payload is JSON whose Data member is itself an object; the indexer throws if Data is
        // absent, while the as cast yields null when Data is not an object.
        var storeData = serializer.Deserialize<Dictionary<string, object>>(data.ToString())["Data"] as Dictionary<string, object>;

        if (storeData == null)
        {
            result.AddViolation("Open-store data deserialization error", true);
            return result;
        }

        var winClientData = storeData["WinClient"] as string;
        // WinClient holds a second JSON document as a string, and it supplies the workflow
        // parameters, including WinClientEntityId.
        Dictionary<string, object> parameters = serializer.Deserialize<Dictionary<string, object>>(winClientData);
        // Add throws if the decoded parameters already contain a TransactionToken key.
        parameters.Add("TransactionToken", token);

        var eventParams = new WorkflowEventParams(parameters["WinClientEntityId"] as string, "Init", true, "IxnezoWinClient:CaptureSignaturesForServer", "Start", parameters, null);

        IResult handleResult = _workflowManager.HandleEvent(eventParams, null, null, null);

        if (handleResult.HasViolations)
        {
            result.MergeViolations(handleResult.Violations);
            return result;
        }

        return result;
    }
}
