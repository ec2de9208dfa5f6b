/*
 * Value-type paging request for one company's tax codes, changed since a given sync time.
 */
using System;

namespace FSMobileApp.Services.SyncService
{
    public struct RequestTaxCode
    {
        public Guid CompanyId { get; set; }

        public DateTime LastSyncDateTime { get; set; }

        public int PageSize { get; set; }

        public int Page { get; set; }

    }

}
