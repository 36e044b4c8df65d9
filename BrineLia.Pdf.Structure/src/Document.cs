/*
 * Holds a PDF's raw bytes with its pages and an optional map of fields keyed by name, and can dump
 * them as text. Only the byte array can be replaced after construction. Pages and Fields return
 * the same list and map that were passed in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrineLia.Pdf.Structure.Fields;

namespace BrineLia.Pdf.Structure
{
    [Serializable]
    public class Document
    {
        private readonly IDictionary<string, Field> _fields;
        private readonly IList<Page> _pages;
        private byte[] _documentData;

        public Document(byte[] documentData, IList<Page> pages, IDictionary<string, Field> fields = null)
        {
            _documentData = documentData;
            _pages = pages;
            _fields = fields;
        }

        public byte[] DocumentData { get { return _documentData; } set { _documentData = value; } }

        public IList<Page> Pages { get { return _pages; } }

        public IDictionary<string,Field> Fields { get { return _fields; } }

        public override string ToString()
        {
            var res = new StringBuilder("Document dump:").AppendLine();
            res.AppendLine("\tPages:");
            // The page list must be non-null here. A null field map is skipped below instead.
            foreach(var page in _pages)
            {
                res.AppendFormat("\t\t[{0}]: \tMediaBox {1}\n",page.Order,page.MediaBox);
            }
            res.AppendLine("\tFields:");
            if (_fields != null)
            {
                foreach (var k in _fields.Keys)
                {
                    // Each entry comes from the field's own ToString, so signature fields also
                    // print their signed state and signer.
                    res.AppendFormat("\t\t[{0}]:\t{1}\n", k,_fields[k]);
                }
            }

            return res.ToString();
        }


    }
}
