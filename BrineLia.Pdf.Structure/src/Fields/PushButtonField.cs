/*
 * Field subtype that only sets its type label to "PushButton".
 */
namespace BrineLia.Pdf.Structure.Fields
{
    public class PushButtonField : Field
    {
        public PushButtonField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "PushButton";
        }
    }

}
