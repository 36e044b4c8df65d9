/*
 * Field subtype that only sets its type label to "List".
 */
namespace BrineLia.Pdf.Structure.Fields
{ 
    public class ListField : Field
    {
        public ListField(string name, Page page, Box position) : base(name, page, position)
        {
            Type = "List";
        }
    }
}
