/*
 * Fetches a jobsite's attachments, where the jobsite ID may be null, and downloads a PDF from a
 * URI as bytes.
 */
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FSMobileApp.Services.JobSite
{
   public interface IJobSiteService
    {
        Task<List<JobSiteAttachment>> GetJobSiteAttachment(Guid? jobsiteID);
        Task<byte[]> DownloadPdf(string uri);
    }
}
