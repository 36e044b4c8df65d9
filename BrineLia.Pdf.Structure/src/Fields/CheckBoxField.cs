/*
 * Form field subtype whose constructor only sets the type label to "Checkbox".
 */
using System.Runtime.Remoting.Messaging;

namespace BrineLia.Pdf.Structure.Fields
{ 
    public class CheckBoxField : Field
    {
        public CheckBoxField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "Checkbox";
        }
    }
}
