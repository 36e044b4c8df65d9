/*
 * Copies the server-workflow identifiers and the transaction token from the triggering event's
 * parameters into entity attributes under the same key names. It then turns an optional Base64
 * picture of the signing form into a Bitmap, stored as SigningFormInfo.
 */
using System;
using System.Drawing;
using System.IO;
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace Minolin.DranoTia.WinClient.Processors.Processors.CaptureSignaturesForServerWf {
    public class ProcessInitDataProcessor : DranoTiaConfigurableProcessor {
        protected override IResult ProcessDown(Context context) {
            Result result = new Result();

            //Data for pushing back results to server workflow
            EntityAttributes.Add("ProcessBatchWfEntityId", EventParams["ProcessBatchWfEntityId"]);
            EntityAttributes.Add("SignDocumentWfEntityIds", EventParams["SignDocumentWfEntityIds"]);
            EntityAttributes.Add("TransactionToken", EventParams["TransactionToken"]);
            EntityAttributes.Add("ServerWorkflowManagerId", EventParams["ServerWorkflowManagerId"]);
            EntityAttributes.Add("ServerKid", EventParams["ServerKid"]);

            //Signed form snapshot
            string signFormInfoBase64 = EventParams["SignFormInfoPictureBase64"] as string;
            if (signFormInfoBase64 == null) {
                EntityAttributes.Add("SigningFormInfo", null);
            }
            else {
                // Invalid Base64 throws FormatException, and bytes that are not an image make
                // Bitmap throw. The MemoryStream is left open because a Bitmap reads from its
                // source stream for its whole lifetime.
                EntityAttributes.Add("SigningFormInfo", new Bitmap(new MemoryStream(Convert.FromBase64String(signFormInfoBase64))));
            }

            return result;
        }
    }
}
