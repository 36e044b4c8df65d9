/*
 * Serializable WacomResult that adds a side string and a list of signature points.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class ConfirmSignatureResult : WacomResult
    {
        public string Side { get; set; }
        public List<SignaturePoint> Signature { get; set; }
    }
}
