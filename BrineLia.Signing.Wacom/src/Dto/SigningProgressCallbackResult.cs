/*
 * Adds a progress type tag and the captured signature points to the common result fields.
 */
using System.Collections.Generic;

namespace BrineLia.Signing.Wacom.Dto
{
    public class SigningProgressCallbackResult : WacomResult
    {
        public string Type { get; set; }
        public IList<SignaturePoint> Signature { get; set; }
    }
}
