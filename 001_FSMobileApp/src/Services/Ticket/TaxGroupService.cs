/*
 * Fetches one page of tax groups for a company from the mobile API. The path is built from the
 * shared base endpoint, and the request carries the signed-in user's token.
 */
using FSMobileApp.Models.Base;
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using EvleLio.Entity.FS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Ticket
{
    public class TaxGroupService : ITaxGroupService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly IConfigurationService configurationService;
        public TaxGroupService(IRequestProvider requestProvider, IConfigurationService configuration)
        {
            _requestProvider = requestProvider;
            configurationService = configuration;
        }
        public async Task<List<TaxGroupDTO>> GetTaxGroupAsync(Guid? companyID,int pageSize, int PageNumber)
        {
            // Segments are passed in this order: company id, page size, page number. A null
            // companyID formats as empty, giving "/companies/".
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, String.Format("/companies/{0}", companyID), String.Format("/taxCodes/{0}", pageSize), String.Format("/{0}", PageNumber));
            var response = await _requestProvider.GetAsync<List<TaxGroupDTO>>(uri, configurationService?.UserInfo?.Token);
            // Null when there was no response or the body is not a tax group list.
            return response?.Body as List<TaxGroupDTO>;
        }
    }
}
