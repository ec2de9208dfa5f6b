/*
 * Fetches the bytes of a work order document of a given document type.
 */
using System;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Documents
{
    public interface IDocumentsService
    {
        Task<byte[]> GetDocumentContent(Guid workOrderId, string docType);
    }
}
