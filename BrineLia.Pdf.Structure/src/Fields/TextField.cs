/*
 * Field subtype that only sets its type label to "Text".
 */
namespace BrineLia.Pdf.Structure.Fields
{
    public class TextField : Field
    {
        public TextField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "Text";
        }
    }
}
