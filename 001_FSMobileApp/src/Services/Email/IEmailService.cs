/*
 * Gets email content for a work order and document type, and sends email content, returning a
 * Status.
 */
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Email;
using System;
using System.Threading.Tasks;

namespace FSMobileApp.Services.Email
{
    public interface IEmailService
    {
        Task<EmailContent> GetEmailContent(Guid workOrderId, string documentType);
        Task<Status> SendEmail(EmailContent emailContent);
    }
}
