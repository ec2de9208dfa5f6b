/*
 * Bundles a ticket's header details (number, comments, issue, dates, requester, purchase order and
 * description) with its list of FileData attachments. Attachments is not initialised here, so it
 * is null until assigned.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace FSMobileApp.Models.Ticket
{
    public class WorkTicketAttachment
    {
        public Guid ID { get; set; }

        public string TicketNumber { get; set; }
        public string DispatchComment { get; set; }
        public string Issue { get; set; }
        public DateTime PromisedDate { get; set; }
        public DateTime ModifyDate { get; set; }
        public string RequestedBy { get; set; }
        public string CustomerPO { get; set; }
        public string Description { get; set; }

        public IList<FileData> Attachments { get; set; }
    }
}
