/*
 * A signature form field that adds a settable signed flag and a signer name, and extends the base
 * dump with both.
 */
using System;

namespace BrineLia.Pdf.Structure.Fields
{
    [Serializable]
    public class SignatureField : Field
    {
        public SignatureField(string name, Page page, Box position, bool isSigned, string signer = "") : base(name, page, position) {
            Type = "Signature";
            IsSigned = isSigned;
            Signer = signer;
        }

        public bool IsSigned { get; set; }
        public string Signer { get; set; }

        public override string ToString()
        {
            // Prints "Signed" or "Blank" for the flag, then the signer, which defaults to an empty
            // string.
            return string.Format("T:{0}\tN:{1}\tP:{2}\t{3}\t{4}\t{5}",Type,Name,Page.Order,Position,IsSigned ? "Signed" : "Blank",Signer);
        }
    }
}
