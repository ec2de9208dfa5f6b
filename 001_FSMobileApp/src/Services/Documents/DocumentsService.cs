/*
 * Downloads a generated document for a work order as raw bytes, using the current user's token.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Base;
using FSMobileApp.Models.User;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using FSMobileApp.Services.Settings;
using FSMobileApp.ViewModels.Base;
using System;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Documents
{
    public class DocumentsService : IDocumentsService
    {
        private readonly IRequestProvider requestProvider;
        private readonly IConfigurationService configurationService;
        #region ctor
        public DocumentsService(IRequestProvider requestProvider, IConfigurationService configurationService)
        {
            this.requestProvider = requestProvider;
            this.configurationService = configurationService;
        }

        #endregion

        public async Task<byte[]> GetDocumentContent(Guid workorderId, string docType)
        {
            // The document type is used directly as the path segment and the work order ID is
            // appended as a query string, so type T and ID G give /T?workorderId=G.
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, "/" + docType);
            url = url + "?workorderId=" + workorderId;
            var response = await requestProvider.GetDownloadAsync<string>(url, configurationService?.UserInfo?.Token);
            // Returns null when no response came back or when the body is not a byte array.
            if (response != null)
            {
                return (response?.Body as byte[]);
            }
            return null;
        }
    }
}
