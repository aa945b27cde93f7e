/*
 * Identifies an invoice document by numeric id and GUID string, with its file name.
 */
namespace brabeRex.Core.Models
{
    public class InvoiceDocument
    {
        public int InvoiceDocumentId { get; set; }

        public string InvoiceDocumentGuid { get; set; }

        public string FileName { get; set; }
    }
}
