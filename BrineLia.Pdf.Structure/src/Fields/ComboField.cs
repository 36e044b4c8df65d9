/*
 * Field subtype that only sets its type label to "Combo".
 */
namespace BrineLia.Pdf.Structure.Fields
{
    public class ComboField : Field
    {
        public ComboField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "Combo";
        }
    }
}
