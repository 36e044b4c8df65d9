/*
 * Field subtype that only sets its type label to "RadioButton".
 */
namespace BrineLia.Pdf.Structure.Fields
{ 
    public class RadioButtonField : Field
    {
        public RadioButtonField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "RadioButton";
        }
    }
}
