/*
 * Fetches one page of a company's discounts from the API, authorized with the current user's
 * token.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Discount
{
    public class DiscountService : IDiscountService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly IConfigurationService configurationService;
        #region ctor
        public DiscountService(IRequestProvider requestProvider, IConfigurationService configuration)
        {
            _requestProvider = requestProvider;
            configurationService = configuration;
        }

        #endregion
        //Get Discount
        public async Task<List<Models.Ticket.Discount>> GetDiscount(Guid? companyId, int pageSize, int pageNumber)
        {
            // Segments are passed in this order, so company X with page size 20 and page 1 gives
            // /companies/X, /discounts/20 and /1; a null companyId formats as an empty value.
            var url = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, String.Format("/companies/{0}", companyId),
                String.Format("/discounts/{0}", pageSize), String.Format("/{0}", pageNumber));
            var response = await _requestProvider.GetAsync<List<Models.Ticket.Discount>>(url, configurationService?.UserInfo?.Token);
            // Null when there is no response or when its body is not a discount list.
            return (response?.Body as List<Models.Ticket.Discount>);
        }
    }
}
