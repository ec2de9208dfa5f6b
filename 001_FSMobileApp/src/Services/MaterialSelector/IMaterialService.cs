/*
 * Contract for looking up material items tied to a company, a location and pricebook item IDs
 * passed as one string, plus filter names.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FSMobileApp.Models.Material;

namespace FSMobileApp.Services.MaterialSelector
{
    public interface IMaterialService
    {
        Task<MaterialItemSelector> GetMaterialItemsAssociated(Guid? companyID, Guid? locationId, string pricebookItemIds);
        List<string> GetFilters();
    }
}
