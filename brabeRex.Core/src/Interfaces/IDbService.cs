/*
 * Database contract: connect by nano app name, run string queries with a token, list vignettes and
 * invoice documents, and delete a vignette by id and plate.
 */
using System.Collections.Generic;
using brabeRex.Core.Models;

namespace brabeRex.Core.Interfaces
{
    public interface IDbService
    {
        string Connect(string nanoAppName);

        string ExecuteQuery(string token, string query);

        string ExecuteSelectQuery(string token, string query);

        List<VignetteItem> GetVignettes();

        void DeleteVignette(int vignetteId, string licensePlateNumber);

        List<InvoiceDocument> GetInvoiceDocuments();
    }
}
