/*
 * Bundles a work order's mode and type with the IDs of the ticket and job site it belongs to.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Services.Dialog;
using FSMobileApp.ViewModels.Base;
using Newtonsoft.Json;
using System;

namespace FSMobileApp.Models.Ticket
{
    public class WorkOrder
    {
        public WorkOrderMode WorkOrderMode { get; set; }

        public Guid TicketID { get; set; }

        public Guid JobSiteID { get; set; }

        public WorkOrderType WorkOrderType { get; set; }

    }
}
