/*
 * Provides fixed filter labels and fetches the material items tied to given pricebook items,
 * calling the backend through the injected request provider with the configured user's token.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Models.Material;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.RequestProvider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.MaterialSelector
{
    public class MaterialService : IMaterialService
    {
        private readonly IRequestProvider _requestProvider;
        private readonly IConfigurationService configurationService;

        public MaterialService(IRequestProvider requestProvider, IConfigurationService configuration)
        {
            _requestProvider = requestProvider;
            configurationService = configuration;
        }

        public List<string> GetFilters()
        {
            return new List<string>()
            {
                "All",
                "Selected Items",
                "Frequently Used Items"
            };
        }

        public async Task<MaterialItemSelector> GetMaterialItemsAssociated(Guid? companyID, Guid? locationId, string pricebookItemIds)
        {
            // A null companyID or locationId interpolates as empty text, and a null
            // pricebookItemIds becomes an empty segment.
            string uri = UriHelper.CombineUri(GlobalSetting.Instance.BaseEndpoint, $"/companies/{companyID}/materialitem/materialforpricebookitems", $"{locationId}", pricebookItemIds ?? "");
            // A missing configuration service or UserInfo sends a null token.
            var EstimateDetailsRootobject = await _requestProvider.GetAsync<MaterialItemSelector>(uri, configurationService?.UserInfo?.Token);
            // Yields null if the response is null, or if its Body is null or is not a
            // MaterialItemSelector.
            return EstimateDetailsRootobject?.Body as MaterialItemSelector;
        }
    }
}
