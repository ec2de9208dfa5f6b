/*
 * Contract for fetching one page of a company's tax groups, given a page size and a page number.
 */
using FSMobileApp.Models.Ticket;
using EvleLio.Entity.FS;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Ticket
{
    public interface ITaxGroupService
    {
        Task<List<TaxGroupDTO>> GetTaxGroupAsync(Guid? companyID, int pageSize, int PageNumber);
    }
}
