/*
 * Fetches discounts for a company one page at a time, given a page size and number; companyId may
 * be null.
 */
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Discount
{
    public interface IDiscountService
    {
        Task<List<Models.Ticket.Discount>> GetDiscount(Guid? companyId, int pageSize, int pageNumber);
    }
}
